/*
 * VirComAll's 0x03 equals VirCom0 | VirCom1, and VpnCom skips 0x04.
 */
namespace BoxV2_02_Aiot.Business.VirtualTrans
{
    public enum FrpFunc
    {
        VirCom0=0x01,
        VirCom1=0x02,
        VirComAll=0x03,
        VpnCom = 0x05
    }

}
