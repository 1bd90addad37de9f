/*
 * Stand-in for VpnParam of the HMI panel communication library: the panel's VPN address settings.
 */
namespace HmiCommunication
{
    public class VpnParam
    {
        public string Gateway { get; set; }
        public string Mask { get; set; }
        public string VirStartIp { get; set; }
        public string VirEndIp { get; set; }
    }
}
