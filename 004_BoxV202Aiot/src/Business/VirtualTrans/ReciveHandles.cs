/*
 * Callbacks of the pass-through links: ReciveHandle hands on bytes a serial port received, and
 * RecivePrintHandle hands on a line of VPN client output for display.
 */
namespace BoxV2_02_Aiot.Business.VirtualTrans
{
    public delegate void RecivePrintHandle(string printinfo);

    internal delegate void ReciveHandle(byte[] date);
}
