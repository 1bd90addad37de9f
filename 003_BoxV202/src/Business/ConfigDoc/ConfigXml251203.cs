/*
 * Holds a default gateway configuration template as one JSON string, and a row type for commands
 * imported from a spreadsheet. ExcelTopic21 is mostly a property bag filled by the importer. Its
 * ObjFormat setter normalizes the format spelling, and ObjNumber and ABoxObjNum read MqttType,
 * MqttNum and ObjFormat to size the data. Both getters compare ObjFormat against the canonical
 * spellings, so ObjFormat must be set through its setter before they are read. Setting ErrorType
 * to either duplicate-name value also rewrites ErrorMsg, which keeps the two paired.
 */
using System;

using BasePublicLib;

namespace BoxV2_02.Business.ConfigDoc
{
    /// <summary>
    /// Carries only the static template; the empty constructor gives instances no state, so the
    /// field is read through the class name.
    /// </summary>
    class ConfigXml20
    {
        public ConfigXml20()
        { }

        /// <summary>
        /// Despite the field name, this is JSON text, and every value in it is a string. It holds a
        /// timestamp, ten COM sections whose fields are all "0", one route, RemoteCfg, and an
        /// ABoxInfo section with interface, Wireless, Serial, FRP, VirtualSerial and VPN entries.
        /// The field is public static and not readonly, so any code can replace the template for
        /// all later readers.
        /// </summary>
        public static string XmlJsonStr = "{\"XNetCfg_Linux\":{\"Timestamp\":\"20190705050607\",\"XNet\":{\"COMCfg\":{\"COM1\":{\"NetSort\":\"0\",\"ComportNo\":\"0\",\"BindCnt\":\"0\",\"CfgType\":\"0\",\"XnetCfg\":{\"Net\":\"0\",\"Station\":\"0\",\"DLLType\":\"0\",\"XnetDLL\":{\"OMMSCfg\":{\"OMMSAttr\":\"0\",\"BdrEnum\":\"0\",\"SlaverList\":\"0\"},\"EtherCfg\":{\"MacAddr\":\"0\",\"IPAddr\":\"0\",\"NetMask\":\"0\",\"Gateway\":\"0\"}}}},\"COM2\":{\"NetSort\":\"0\",\"ComportNo\":\"0\",\"BindCnt\":\"0\",\"CfgType\":\"0\",\"XnetCfg\":{\"Net\":\"0\",\"Station\":\"0\",\"DLLType\":\"0\",\"XnetDLL\":{\"OMMSCfg\":{\"OMMSAttr\":\"0\",\"BdrEnum\":\"0\",\"SlaverList\":\"0\"},\"EtherCfg\":{\"MacAddr\":\"0\",\"IPAddr\":\"0\",\"NetMask\":\"0\",\"Gateway\":\"0\"}}}},\"COM3\":{\"NetSort\":\"0\",\"ComportNo\":\"0\",\"BindCnt\":\"0\",\"CfgType\":\"0\",\"XnetCfg\":{\"Net\":\"0\",\"Station\":\"0\",\"DLLType\":\"0\",\"XnetDLL\":{\"OMMSCfg\":{\"OMMSAttr\":\"0\",\"BdrEnum\":\"0\",\"SlaverList\":\"0\"},\"EtherCfg\":{\"MacAddr\":\"0\",\"IPAddr\":\"0\",\"NetMask\":\"0\",\"Gateway\":\"0\"}}}},\"COM4\":{\"NetSort\":\"0\",\"ComportNo\":\"0\",\"BindCnt\":\"0\",\"CfgType\":\"0\",\"XnetCfg\":{\"Net\":\"0\",\"Station\":\"0\",\"DLLType\":\"0\",\"XnetDLL\":{\"OMMSCfg\":{\"OMMSAttr\":\"0\",\"BdrEnum\":\"0\",\"SlaverList\":\"0\"},\"EtherCfg\":{\"MacAddr\":\"0\",\"IPAddr\":\"0\",\"NetMask\":\"0\",\"Gateway\":\"0\"}}}},\"COM5\":{\"NetSort\":\"0\",\"ComportNo\":\"0\",\"BindCnt\":\"0\",\"CfgType\":\"0\",\"XnetCfg\":{\"Net\":\"0\",\"Station\":\"0\",\"DLLType\":\"0\",\"XnetDLL\":{\"OMMSCfg\":{\"OMMSAttr\":\"0\",\"BdrEnum\":\"0\",\"SlaverList\":\"0\"},\"EtherCfg\":{\"MacAddr\":\"0\",\"IPAddr\":\"0\",\"NetMask\":\"0\",\"Gateway\":\"0\"}}}},\"COM6\":{\"NetSort\":\"0\",\"ComportNo\":\"0\",\"BindCnt\":\"0\",\"CfgType\":\"0\",\"XnetCfg\":{\"Net\":\"0\",\"Station\":\"0\",\"DLLType\":\"0\",\"XnetDLL\":{\"OMMSCfg\":{\"OMMSAttr\":\"0\",\"BdrEnum\":\"0\",\"SlaverList\":\"0\"},\"EtherCfg\":{\"MacAddr\":\"0\",\"IPAddr\":\"0\",\"NetMask\":\"0\",\"Gateway\":\"0\"}}}},\"COM7\":{\"NetSort\":\"0\",\"ComportNo\":\"0\",\"BindCnt\":\"0\",\"CfgType\":\"0\",\"XnetCfg\":{\"Net\":\"0\",\"Station\":\"0\",\"DLLType\":\"0\",\"XnetDLL\":{\"OMMSCfg\":{\"OMMSAttr\":\"0\",\"BdrEnum\":\"0\",\"SlaverList\":\"0\"},\"EtherCfg\":{\"MacAddr\":\"0\",\"IPAddr\":\"0\",\"NetMask\":\"0\",\"Gateway\":\"0\"}}}},\"COM8\":{\"NetSort\":\"0\",\"ComportNo\":\"0\",\"BindCnt\":\"0\",\"CfgType\":\"0\",\"XnetCfg\":{\"Net\":\"0\",\"Station\":\"0\",\"DLLType\":\"0\",\"XnetDLL\":{\"OMMSCfg\":{\"OMMSAttr\":\"0\",\"BdrEnum\":\"0\",\"SlaverList\":\"0\"},\"EtherCfg\":{\"MacAddr\":\"0\",\"IPAddr\":\"0\",\"NetMask\":\"0\",\"Gateway\":\"0\"}}}},\"COM9\":{\"NetSort\":\"0\",\"ComportNo\":\"0\",\"BindCnt\":\"0\",\"CfgType\":\"0\",\"XnetCfg\":{\"Net\":\"0\",\"Station\":\"0\",\"DLLType\":\"0\",\"XnetDLL\":{\"OMMSCfg\":{\"OMMSAttr\":\"0\",\"BdrEnum\":\"0\",\"SlaverList\":\"0\"},\"EtherCfg\":{\"MacAddr\":\"0\",\"IPAddr\":\"0\",\"NetMask\":\"0\",\"Gateway\":\"0\"}}}},\"COM10\":{\"NetSort\":\"0\",\"ComportNo\":\"0\",\"BindCnt\":\"0\",\"CfgType\":\"0\",\"XnetCfg\":{\"Net\":\"0\",\"Station\":\"0\",\"DLLType\":\"0\",\"XnetDLL\":{\"OMMSCfg\":{\"OMMSAttr\":\"0\",\"BdrEnum\":\"0\",\"SlaverList\":\"0\"},\"EtherCfg\":{\"MacAddr\":\"0\",\"IPAddr\":\"0\",\"NetMask\":\"0\",\"Gateway\":\"0\"}}}}},\"RouteList\":{\"Route1\":{\"Net\":\"49320\",\"COM_No\":\"8\",\"Gateway\":\"0\"}},\"RemoteCfg\":{\"COM_No\":\"136\",\"SecurityLevel\":\"1\",\"Password\":\"12345678\",\"DispatchServerIP\":\"...\",\"DispatchServerName\":\"www.remote-net.example\"}},\"ABoxInfo\":{\"WorkMode\":\"LLLAP4G\",\"InterfaceInfo\":{\"WAN\":{\"IfDHCP\":\"DHCP\",\"IP\":\"192.168.20.33\",\"Mask\":\"255.255.255.0\",\"Gate\":\"192.168.20.1\"},\"LAN\":{\"IfDHCP\":\"TRUE\",\"IP\":\"192.168.1.1\",\"Mask\":\"255.255.255.0\"},\"DNSInfo\":{\"DNSAuto\":\"TRUE\",\"MasterDNS\":\"114.114.114.114\",\"SlaveDNS\":\"223.5.5.5\"}},\"Wireless\":{\"Enable\":\"TRUE\",\"Mode\":\"AP\",\"APInfo\":{\"ESSID\":\"PELTARO ABOX\",\"Password\":\"XINJEABOX\"},\"STAInfo\":{\"Channel\":\"11\",\"Encryption\":\"psk2\",\"ESSID\":\"A_BOX\",\"Password\":\"12345678\"}},\"Serial\":{\"Com0\":{\"SerialNo\":\"ttyS0\",\"BaudRate\":\"19200\",\"DataBit\":\"8\",\"CheckBit\":\"EVEN\",\"StopBit\":\"1\"},\"Com1\":{\"SerialNo\":\"ttyS1\",\"BaudRate\":\"19200\",\"DataBit\":\"8\",\"CheckBit\":\"EVEN\",\"StopBit\":\"1\"}},\"FRP\":{\"Enable\":\"TRUE\",\"ServerName\":\"www.remote-net.example\",\"Token\":\"<FRP_TOKEN>\",\"DevicePassword\":\"12345678\"},\"VirtualSerial\":{\"Enable\":\"TRUE\",\"ttyS0\":\"NO\",\"ttyS1\":\"NO\"},\"VPN\":{\"Enable\":\"TRUE\",\"VPNGate\":\"192.168.1.1\",\"VPNMask\":\"255.255.255.0\",\"StartIp\":\"192.168.1.252\",\"EndIp\":\"192.168.1.254\"}}}}";
    }

    public class ExcelTopic21
    {
        /// <summary>
        /// Public field with no initializer that is not written anywhere in this class, so it keeps
        /// its default until outside code assigns it.
        /// </summary>
        public ConfigDoc.Config21.ComTopic ABoxTopic;

        /// <summary>
        /// Each new row starts as FormatError, so it counts as failed until the importer assigns
        /// another ErrorType. ErrorMsg is cleared after ErrorType is set. That order matters only
        /// for the two duplicate-name values, whose messages a later blank assignment would wipe.
        /// </summary>
        public ExcelTopic21()
        {
            ErrorType = ExcelCmdError.FormatError;
            ErrorMsg = "";
        }

        public string DevName { get; set; }
        public string TopicName { get; set; }
        private string _objformat;
        public string ObjFormat {
            get
            {
                return _objformat;
            }
            set
            {
                // Matches BIT, BYTE, WORD and DWORD case-insensitively and stores the spelling the
                // size getters compare against, so "dword" becomes "DWord". Any other text is
                // stored unchanged and falls into the getters' non-matching branches. A null value
                // throws from ToUpper.
                if (value.ToUpper() == "BIT") _objformat = "Bit";
                else if (value.ToUpper() == "BYTE") _objformat = "Byte";
                else if (value.ToUpper() == "WORD") _objformat = "Word";
                else if (value.ToUpper() == "DWORD") _objformat = "DWord";
                else _objformat = value;
            }
        }
        /// <summary>
        /// Only for RemoteCmd
        /// </summary>
        public string ObjName { get; set; }
        public double ObjOffset { get; set; }

        /// <summary>
        /// 只用于MqttCmd
        /// </summary>
        public string ShowObjName { get; set; }
        /// <summary>
        /// 只用于MqttCmd
        /// </summary>
        public double ShowObjOffset { get; set; }
        /// <summary>
        /// 只用于MqttCmd
        /// </summary>
        public double ShowDecOffset { get; set; }


        /// <summary>
        /// Counts how many ObjFormat-sized objects MqttNum values of MqttType occupy; the
        /// arithmetic is done in int and widened to double. Type names are matched
        /// case-sensitively, so "Float" matches but "FLOAT" falls through to 0.
        /// </summary>
        public double ObjNumber
        {
            get
            {
                // Bool and 8-bit types take one object per value whatever the format.
                if (MqttType == "BOOL" || MqttType == "INT8U" || MqttType == "INT8S") return MqttNum;
                else if (MqttType == "INT16U" || MqttType == "INT16S")
                {
                    // For 16-bit types only Byte doubles the count; Word, DWord and any other
                    // format return MqttNum.
                    if (ObjFormat == "Byte") return 2 * MqttNum;
                    else return MqttNum;
                }
                else if (MqttType == "INT32U" || MqttType == "INT32S" || MqttType == "Float")
                {
                    // Example: 3 INT32U values take 12 Byte, 6 Word or 3 DWord objects. A Bit or
                    // unknown format matches no case and reaches the final return 0.
                    switch (ObjFormat)
                    {
                        case "Byte": return 4 * MqttNum;
                        case "Word": return 2 * MqttNum;
                        case "DWord": return MqttNum;
                    }
                }
                else if (MqttType == "INT64S" || MqttType == "Double")
                {
                    // 64-bit types scale the same way: 2 Double values take 16 Byte, 8 Word or 4
                    // DWord objects.
                    switch (ObjFormat)
                    {
                        case "Byte": return 8 * MqttNum;
                        case "Word": return 4 * MqttNum;
                        case "DWord": return 2 * MqttNum;
                    }
                }
                else if (MqttType == "Char[]")
                {
                    // Char[] counts characters and rounds up with integer division before
                    // widening: 5 chars need (5+1)/2 = 3 Words or (5+3)/4 = 2 DWords.
                    switch (ObjFormat)
                    {
                        case "Byte": return MqttNum;
                        case "Word": return (MqttNum + 1) / 2;
                        case "DWord": return (MqttNum + 3) / 4;
                    }
                }
                // Reached by an unknown or null MqttType, or by a 32-bit, 64-bit or Char[] type
                // whose format matched no case.
                return 0;
            }
        }
        public int AboxOffset { get; set; }
        /// <summary>
        /// Sizes the same data as ObjNumber but counts every non-Byte format as Word. For example,
        /// one Float value gives ObjNumber 1 under DWord but ABoxObjNum 2. Char[] is always
        /// (MqttNum + 1) / 2 whatever the format.
        /// </summary>
        public int ABoxObjNum
        {
            get
            {
                if (MqttType == "BOOL" || MqttType == "INT8U" || MqttType == "INT8S") return MqttNum;
                else if (MqttType == "INT16U" || MqttType == "INT16S")
                {
                    if (ObjFormat == "Byte") return 2 * MqttNum;
                    else return MqttNum;
                }
                else if (MqttType == "INT32U" || MqttType == "INT32S" || MqttType == "Float")
                {
                    // A 32-bit type under a format other than Byte, Word or DWord skips both
                    // branches and reaches return 0.
                    if (ObjFormat == "Byte") return 4 * MqttNum;
                    else if (ObjFormat == "Word" || ObjFormat == "DWord") return 2 * MqttNum;
                }
                else if (MqttType == "INT64S" || MqttType == "Double")
                {
                    // Unlike the 32-bit branch, any non-Byte format here, including Bit or an
                    // unknown one, yields 4 per value.
                    if (ObjFormat == "Byte") return 8 * MqttNum;
                    else return 4 * MqttNum;
                }
                else if (MqttType == "Char[]") return (MqttNum + 1) / 2;
                // Reached by an unknown or null MqttType, or by a 32-bit type with an unmatched
                // format.
                return 0;
            }
        }

        /// <summary>
        /// Only for MqttCmd
        /// </summary>
        public string MqttType { get; set; }
        /// <summary>
        /// Only for MqttCmd
        /// </summary>
        public bool AddMode { get; set; }
        /// <summary>
        /// Only for MqttCmd
        /// </summary>
        public int MqttNum { get; set; }
        /// <summary>
        /// Only for MqttCmd
        /// </summary>
        public string PubMode { get; set; }
        /// <summary>
        /// Only for MqttCmd
        /// </summary>
        public string Trigger { get; set; }
        /// <summary>
        /// Only for MqttCmd
        /// </summary>
        public string Condition { get; set; }
        /// <summary>
        /// Only for MqttCmd
        /// </summary>
        public double MinValue { get; set; }
        /// <summary>
        /// Only for MqttCmd
        /// </summary>
        public double MaxValue { get; set; }
        /// <summary>
        /// Only for MqttCmd
        /// </summary>
        public int Interval { get; set; }
        /// <summary>
        /// Only for MqttCmd
        /// </summary>
        public bool MsgCache { get; set; }
        public string Note { get; set; }
        private ExcelCmdError _errortype;
        public ExcelCmdError ErrorType
        {
            get
            {
                return _errortype;
            }
            set
            {
                // Only the two duplicate-name values set ErrorMsg. AlreadyName gives a message
                // that the name repeats an existing command, and OverrideName one that the name
                // was added more than once. Other values leave ErrorMsg as it was, so a message
                // from an earlier duplicate setting stays unless ErrorMsg is assigned afterwards.
                if (value == ExcelCmdError.AlreadyName)
                    ErrorMsg = "指令名称与原指令重复";
                else if (value == ExcelCmdError.OverrideName)
                    ErrorMsg = "指令名称重复添加";
                _errortype = value;
            }
        }
        public string ErrorMsg { get; set; }
        public int RowIndex { get; set; }
    }
}
