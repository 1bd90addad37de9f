/*
 * Keeps the gateway's network settings as properties and moves them to and from one JSON section:
 * work mode and priority, Wi-Fi and wired WAN addressing and DNS, LAN, whitelist, and the Wi-Fi AP
 * and station settings. LoadJsonInfo reads fixed nested paths into the properties, and WorkMode
 * and Priority pass through setters that normalize what they receive. SaveConfigInfo rebuilds the
 * whole section from the properties through CreatConfigJson and puts it into the parent document
 * in place of the old one. Boolean settings are written as "True"/"False" strings, and
 * StaEncryptShow translates the stored encryption code to and from display text.
 */
using System;
using Newtonsoft.Json.Linq;

namespace BoxV2_02_Aiot.Business.ConfigDoc
{
    public class NetWork
    {
        /// <summary>
        /// Only ever holds one of "LLLAP4G", "LLLSta" or "LLWAP" once set, because the setter maps
        /// every input onto these three codes.
        /// </summary>
        private string _workMode;
        public string WorkMode
        {
            get
            {
                // Lazily gives an object that was never loaded the "LLLAP4G" mode, so the getter
                // never returns null.
                if (_workMode == null)
                {
                    _workMode = "LLLAP4G";
                }
                return _workMode ;
            }
            set
            {
                // Accepts both the stored codes and the alternative names "4G", "WIFI" and "Cable"
                // and stores the matching code, so "WIFI" becomes "LLLSta" and "Cable" becomes
                // "LLWAP"; the match is case-sensitive.
                switch (value)
                {
                    case "LLLAP4G":
                        _workMode = "LLLAP4G";
                        break;
                    case "4G":
                        _workMode = "LLLAP4G";
                        break;
                    case "LLLSta":
                        _workMode = "LLLSta";
                        break;
                    case "WIFI":
                        _workMode = "LLLSta";
                        break;
                    case "LLWAP":
                        _workMode = "LLWAP";
                        break;
                    case "Cable":
                        _workMode = "LLWAP";
                        break;
                    // Any other text, including null or "wifi" in lower case, falls back to
                    // "LLLAP4G" instead of failing.
                    default:
                        _workMode = "LLLAP4G";
                        break;
                }
            }
        }
        private string _priority;
        /// <summary>
        /// Kept as text but limited to whole numbers 0 to 12; an accepted value is stored exactly
        /// as given, so " 5" stays " 5".
        /// </summary>
        public string Priority
        {
            get{return _priority;}
            set
            {
                try
                {
                    // Example: "13" parses but fails the range check, and "abc" throws
                    // FormatException, which is caught; both end with "0". A null value converts
                    // to 0, passes the check and is stored as null.
                    int vPriority = Convert.ToInt32(value);
                    if (vPriority >= 0 && vPriority <= 12)
                    {
                        _priority = value;
                        return;
                    }
                } 
                catch
                {
                }
                // Reached for every rejected value, whether it was out of range or not a number.
                _priority = "0";
            }
        }

        /// <summary>
        /// Addressing and DNS for the WAN side over Wi-Fi; they are read from and written to
        /// InterfaceInfo.WAN.WiFiWan and WiFiDns, and none of them is checked.
        /// </summary>
        public bool IsDhcpWiFi { get; set; }
        public string IPWanWiFi { get; set; }
        public string MaskWiFi { get; set; }
        public string GatewayWiFi { get; set; }
        public bool IsAutoDnsWiFi { get; set; }
        public string MasterDNSWiFi { get; set; }
        public string SlaveDNSWiFi { get; set; }

        /// <summary>
        /// The same set for the wired WAN, under InterfaceInfo.WAN.WiredWan and WiredDns.
        /// </summary>
        public bool IsDhcp{ get; set; }
        public string IPWan { get; set; }
        public string Mask { get; set; }
        public string Gateway { get; set; }
        public bool IsAutoDns { get; set; }
        public string MasterDNS { get; set; }
        public string SlaveDNS { get; set; }

        private bool _ifdhcplan;
        public bool IfDhcpLan 
        {
            get { return _ifdhcplan; }
            set{_ifdhcplan = value;}
        }

        private string _iplan;
        public string IPLan 
        {
            get { return _iplan; }
            set{_iplan = value;}
        }

        private string _masklan;
        public string MaskLan 
        {
            get { return _masklan; }
            set{_masklan = value;}
        }

        /// <summary>
        /// Written to Wireless.WorkMode.Mode, which is unrelated to the WorkMode property above; it
        /// is stored and saved without any mapping.
        /// </summary>
        private string _wifimode;
        public string WifiMode 
        {
            get { return _wifimode; }
            set{_wifimode = value;}
        }

        private bool _apenable;
        public bool ApEnable 
        {
            get { return _apenable; }
            set{_apenable = value;}
        }

        private string _apname;
        public string ApName 
        {
            get { return _apname; }
            set{_apname = value;}
        }

        private string _appassword;
        public string ApPassword 
        {
            get { return _appassword; }
            set{_appassword = value;}
        }

        private string _stachannel;
        public string StaChannel 
        {
            get { return _stachannel; }
            set{_stachannel = value;}
        }

        /// <summary>
        /// Holds the raw code from the document, such as "psk2", and is saved unchanged;
        /// LoadJsonInfo sets it directly, so an unrecognized code survives a load and save round
        /// trip.
        /// </summary>
        private string _staencrypt;
        public string StaEncrypt 
        {
            get { return _staencrypt; }
            set{_staencrypt = value;}
        }
        /// <summary>
        /// Display form of StaEncrypt. Both directions map unknown input to the WPA2-PSK pair, so a
        /// stored "wep" reads as "WPA2-PSK" here while StaEncrypt itself still holds "wep".
        /// </summary>
        public string StaEncryptShow
        {
            get
            {
                string vStaEncryptShow;
                switch (StaEncrypt)
                {
                    case "psk2":
                        vStaEncryptShow = "WPA2-PSK";
                        break;
                    case "psk":
                        vStaEncryptShow = "WPA-PSK";
                        break;
                    case "psk-mixed":
                        vStaEncryptShow = "WPA/WPA2 Mixed";
                        break;
                    case "none":
                        vStaEncryptShow = "None";
                        break;
                    default:
                        vStaEncryptShow = "WPA2-PSK";
                        break;
                }
                return vStaEncryptShow;
            }
            set
            {
                switch (value)
                {
                    case "WPA2-PSK":
                        StaEncrypt = "psk2";
                        break;
                    case "WPA-PSK":
                        StaEncrypt = "psk";
                        break;
                    case "WPA/WPA2 Mixed":
                        StaEncrypt = "psk-mixed";
                        break;
                    case "None":
                        StaEncrypt = "none";
                        break;
                    // Setting unrecognized display text overwrites StaEncrypt with "psk2", unlike
                    // setting StaEncrypt directly.
                    default:
                        StaEncrypt = "psk2";
                        break;
                }
            }
        }
        private string _staname;
        public string StaName 
        {
            get { return _staname; }
            set{_staname = value;}
        }

        private string _stapassword;
        public string StaPassword 
        {
            get { return _stapassword; }
            set{_stapassword = value;}
        }
        
        private bool _iswhitelist;
        public bool IsWhiteList 
        {
            get { return _iswhitelist; }
            set{_iswhitelist = value;}
        }

        private string _whitelistip;
        public string WhiteListIP 
        {
            get { return _whitelistip; }
            set{_whitelistip = value;}
        }

        /// <summary>
        /// Every path must exist: a missing key makes the indexer return null, and the chained
        /// lookup then throws NullReferenceException, leaving the properties read before it already
        /// changed.
        /// </summary>
        public void LoadJsonInfo(JObject jsobj)
        {
            // Goes through the WorkMode setter, so a document holding "4G" loads as "LLLAP4G" and
            // is saved back as "LLLAP4G".
            WorkMode = jsobj["NetMode"]["WorkMode"].ToString();
            Priority = jsobj["NetMode"]["Priority"].ToString();
            // ToString turns both a JSON true and the string "true" into text Convert.ToBoolean
            // accepts; any other text, such as "1", throws FormatException.
            IsDhcpWiFi = Convert.ToBoolean(jsobj["InterfaceInfo"]["WAN"]["WiFiWan"]["IfDHCP"].ToString());
            // A JSON null reads back as an empty string here, since the token exists and its text
            // is empty.
            IPWanWiFi = jsobj["InterfaceInfo"]["WAN"]["WiFiWan"]["IP"].ToString();
            MaskWiFi = jsobj["InterfaceInfo"]["WAN"]["WiFiWan"]["Mask"].ToString();
            GatewayWiFi = jsobj["InterfaceInfo"]["WAN"]["WiFiWan"]["Gateway"].ToString();
            IsAutoDnsWiFi = Convert.ToBoolean(jsobj["InterfaceInfo"]["WAN"]["WiFiDns"]["DNSAuto"].ToString());
            MasterDNSWiFi = jsobj["InterfaceInfo"]["WAN"]["WiFiDns"]["MasterDNS"].ToString();
            SlaveDNSWiFi = jsobj["InterfaceInfo"]["WAN"]["WiFiDns"]["SlaveDNS"].ToString();
            IsDhcp = Convert.ToBoolean(jsobj["InterfaceInfo"]["WAN"]["WiredWan"]["IfDHCP"].ToString());
            IPWan = jsobj["InterfaceInfo"]["WAN"]["WiredWan"]["IP"].ToString();
            Mask = jsobj["InterfaceInfo"]["WAN"]["WiredWan"]["Mask"].ToString();
            Gateway = jsobj["InterfaceInfo"]["WAN"]["WiredWan"]["Gateway"].ToString();
            IsAutoDns = Convert.ToBoolean(jsobj["InterfaceInfo"]["WAN"]["WiredDns"]["DNSAuto"].ToString());
            MasterDNS = jsobj["InterfaceInfo"]["WAN"]["WiredDns"]["MasterDNS"].ToString();
            SlaveDNS = jsobj["InterfaceInfo"]["WAN"]["WiredDns"]["SlaveDNS"].ToString();
            IfDhcpLan = Convert.ToBoolean(jsobj["InterfaceInfo"]["LAN"]["IfDHCP"].ToString());
            IPLan = jsobj["InterfaceInfo"]["LAN"]["IP"].ToString();
            MaskLan = jsobj["InterfaceInfo"]["LAN"]["Mask"].ToString();
            IsWhiteList = Convert.ToBoolean(jsobj["InterfaceInfo"]["WhiteList"]["Enable"].ToString());
            WhiteListIP = jsobj["InterfaceInfo"]["WhiteList"]["IP"].ToString();
            WifiMode = jsobj["Wireless"]["WorkMode"]["Mode"].ToString();
            ApEnable = Convert.ToBoolean(jsobj["Wireless"]["APInfo"]["Enable"].ToString());
            ApName = jsobj["Wireless"]["APInfo"]["ESSID"].ToString();
            ApPassword = jsobj["Wireless"]["APInfo"]["Password"].ToString();
            StaChannel = jsobj["Wireless"]["STAInfo"]["Channel"].ToString();
            StaEncrypt = jsobj["Wireless"]["STAInfo"]["Encryption"].ToString();
            StaName = jsobj["Wireless"]["STAInfo"]["ESSID"].ToString();
            StaPassword = jsobj["Wireless"]["STAInfo"]["Password"].ToString();
        }

        /// <summary>
        /// jsobj must be the value of a named property in the larger document, because the new
        /// section is attached through that parent property. The old object is emptied, and then
        /// the property is given a freshly built object, so jsobj ends up empty and detached and
        /// must not be reused to load. Keys that CreatConfigJson does not produce are dropped from
        /// the section.
        /// </summary>
        public void SaveConfigInfo(JObject jsobj)
        {
            //修改Json文档  先删除原有配置，再写入新的配置
             JProperty jp = jsobj.Parent as JProperty;
            (jp.Value as JObject).RemoveAll();
            jp.Value = CreatConfigJson();
        }

        /// <summary>
        /// Builds the leaf values first, then the empty containers, and then nests them; filling a
        /// container after it was added still works, because it is added by reference. Keys come
        /// out in the order NetMode, InterfaceInfo (WAN, LAN, WhiteList), Wireless.
        /// </summary>
        private JObject CreatConfigJson()
        {
            JProperty NetMode_WM = new JProperty("WorkMode", WorkMode);
            JProperty NetMode_PR = new JProperty("Priority", Priority);
            // bool.ToString gives "True" or "False", so these are saved as JSON strings, which
            // LoadJsonInfo's Convert.ToBoolean reads back.
            JProperty WiFiWan_DHCP = new JProperty("IfDHCP", IsDhcpWiFi.ToString());
            // A null property becomes a JSON null value instead of a missing key, so the path
            // still exists for the next load.
            JProperty WiFiWan_IP = new JProperty("IP", IPWanWiFi);
            JProperty WiFiWan_Mask = new JProperty("Mask", MaskWiFi);
            JProperty WiFiWan_Gateway = new JProperty("Gateway", GatewayWiFi);
            JProperty WiFiDns_Auto = new JProperty("DNSAuto", IsAutoDnsWiFi.ToString());
            JProperty WiFiDns_Master = new JProperty("MasterDNS", MasterDNSWiFi);
            JProperty WiFiDns_Slave = new JProperty("SlaveDNS", SlaveDNSWiFi);
            JProperty WiredWan_DHCP = new JProperty("IfDHCP", IsDhcp.ToString());
            JProperty WiredWan_IP = new JProperty("IP", IPWan);
            JProperty WiredWan_Mask = new JProperty("Mask", Mask);
            JProperty WiredWan_Gateway = new JProperty("Gateway", Gateway);
            JProperty WiredDns_Auto = new JProperty("DNSAuto", IsAutoDns.ToString());
            JProperty WiredDns_Master = new JProperty("MasterDNS", MasterDNS);
            JProperty WiredDns_Slave = new JProperty("SlaveDNS", SlaveDNS);
            JProperty LAN_DHCP = new JProperty("IfDHCP", IfDhcpLan.ToString());
            JProperty LAN_IP = new JProperty("IP", IPLan);
            JProperty LAN_Mask = new JProperty("Mask", MaskLan);
            JProperty WhiteList_Enable = new JProperty("Enable", IsWhiteList.ToString());
            JProperty WhiteList_IP = new JProperty("IP", WhiteListIP);
            JProperty WorkMode_Mode = new JProperty("Mode", WifiMode);
            JProperty Wireless_AP_Enable = new JProperty("Enable", ApEnable.ToString());
            JProperty Wireless_AP_ESSID = new JProperty("ESSID", ApName);
            JProperty Wireless_AP_Password = new JProperty("Password", ApPassword);
            JProperty Wireless_STA_Channel = new JProperty("Channel", StaChannel);
            JProperty Wireless_STA_Encryption = new JProperty("Encryption", StaEncrypt);
            JProperty Wireless_STA_ESSID = new JProperty("ESSID", StaName);
            JProperty Wireless_STA_Password = new JProperty("Password", StaPassword);
            JProperty NetMode = new JProperty("NetMode", new JObject());
            JProperty InterfaceInfo = new JProperty("InterfaceInfo", new JObject());
            JProperty WAN = new JProperty("WAN", new JObject());
            JProperty WiFiWan = new JProperty("WiFiWan", new JObject());
            JProperty WiFiDns = new JProperty("WiFiDns", new JObject());
            JProperty WiredWan = new JProperty("WiredWan", new JObject());
            JProperty WiredDns = new JProperty("WiredDns", new JObject());
            JProperty LAN = new JProperty("LAN", new JObject());
            JProperty WhiteList = new JProperty("WhiteList", new JObject());
            JProperty Wireless = new JProperty("Wireless", new JObject());
            // The key "WorkMode" appears twice in the tree: under NetMode it holds the work mode
            // string, and under Wireless it is an object holding Mode, so it needs its own
            // variable here.
            JProperty WorkMode2 = new JProperty("WorkMode", new JObject());
            JProperty APInfo = new JProperty("APInfo", new JObject());
            JProperty STAInfo = new JProperty("STAInfo", new JObject());
            JObject vJsonObj = new JObject();
            vJsonObj.Add(NetMode);
            vJsonObj.Add(InterfaceInfo);
            vJsonObj.Add(Wireless);
            (NetMode.Value as JObject).Add(NetMode_WM);   
            (NetMode.Value as JObject).Add(NetMode_PR);   
            (InterfaceInfo.Value as JObject).Add(WAN);
            (InterfaceInfo.Value as JObject).Add(LAN);
            (InterfaceInfo.Value as JObject).Add(WhiteList);
            (WAN.Value as JObject).Add(WiFiWan);
            (WAN.Value as JObject).Add(WiFiDns);
            (WAN.Value as JObject).Add(WiredWan);
            (WAN.Value as JObject).Add(WiredDns);
            (WiFiWan.Value as JObject).Add(WiFiWan_DHCP);   
            (WiFiWan.Value as JObject).Add(WiFiWan_IP);   
            (WiFiWan.Value as JObject).Add(WiFiWan_Mask);   
            (WiFiWan.Value as JObject).Add(WiFiWan_Gateway);   
            (WiFiDns.Value as JObject).Add(WiFiDns_Auto);   
            (WiFiDns.Value as JObject).Add(WiFiDns_Master);   
            (WiFiDns.Value as JObject).Add(WiFiDns_Slave);   
            (WiredWan.Value as JObject).Add(WiredWan_DHCP);   
            (WiredWan.Value as JObject).Add(WiredWan_IP);   
            (WiredWan.Value as JObject).Add(WiredWan_Mask);   
            (WiredWan.Value as JObject).Add(WiredWan_Gateway);   
            (WiredDns.Value as JObject).Add(WiredDns_Auto);   
            (WiredDns.Value as JObject).Add(WiredDns_Master);   
            (WiredDns.Value as JObject).Add(WiredDns_Slave);   
            (LAN.Value as JObject).Add(LAN_DHCP);
            (LAN.Value as JObject).Add(LAN_IP);
            (LAN.Value as JObject).Add(LAN_Mask);
            (WhiteList.Value as JObject).Add(WhiteList_Enable);
            (WhiteList.Value as JObject).Add(WhiteList_IP);
            (Wireless.Value as JObject).Add(WorkMode2);
            (Wireless.Value as JObject).Add(APInfo);
            (Wireless.Value as JObject).Add(STAInfo);
            (WorkMode2.Value as JObject).Add(WorkMode_Mode);
            (APInfo.Value as JObject).Add(Wireless_AP_Enable);
            (APInfo.Value as JObject).Add(Wireless_AP_ESSID);
            (APInfo.Value as JObject).Add(Wireless_AP_Password);
            (STAInfo.Value as JObject).Add(Wireless_STA_Channel);
            (STAInfo.Value as JObject).Add(Wireless_STA_Encryption);
            (STAInfo.Value as JObject).Add(Wireless_STA_ESSID);
            (STAInfo.Value as JObject).Add(Wireless_STA_Password);
            // Holds only freshly created tokens, so it can be attached to the document without
            // copying.
            return vJsonObj;
        }
    }
}
