/*
 * Which ports a tunnel client opens: serial port 0, serial port 1, both, or the VPN port.
 */
namespace BoxV2_02_Aiot.Business.VirtualTrans
{
    public enum FrpFunc
    {
        VirCom0 = 0x01,
        VirCom1 = 0x02,
        VirComAll = 0x03,
        VpnCom = 0x05
    }
}
