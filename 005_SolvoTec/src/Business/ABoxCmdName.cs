/*
 * Commands the configuration pages send to a V2.03 box; DevComm.SendCommand puts the name in
 * the "Type" field of the request.
 */
namespace SolvoTec.Business
{
    public enum ABoxCmdName
    {
        ConfigEnable,
        DataMonitorEnable,
        VirtualSerialEnable,
        VPNEnable,
        OpenFrp,
        ABoxInitial,
        SysupgradeApp,
        SysupgradeBin
    }
}
