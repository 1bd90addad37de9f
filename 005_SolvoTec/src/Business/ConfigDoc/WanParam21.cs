/*
 * Holds WAN and Wi-Fi station settings as plain auto-properties with no logic. Nothing here
 * validates addresses, masks or channels, or clears the static fields when DHCP or automatic DNS
 * is chosen.
 */
namespace SolvoTec.Business.ConfigDoc
{
    public class WanParam21
    {       
        public string WorkMode { get; set; }

        public bool IsDhcpWan { get; set; }

        public string IPWan { get; set; }

        public string Mask { get; set; }

        public string Gateway { get; set; }

        public string StaChannel { get; set; }

        public string StaEncryptShow { get; set; }

        public string StaName { get; set; }

        public string StaPassword { get; set; }

        public bool IsAutoDns { get; set; }

        public string MasterDNS { get; set; }
    }
}
