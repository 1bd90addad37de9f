/*
 * The box port a device hangs on: serial port 0, serial port 1 or Ethernet.
 */
namespace BoxV2_02_Aiot.Business
{
    public enum DevPort
    {
        SerialCom0 = 0,
        SerialCom1 = 1,
        Ethernet = 2
    }
}
