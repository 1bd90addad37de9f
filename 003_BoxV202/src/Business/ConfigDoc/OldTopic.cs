/*
 * Holds the data types behind the command grids: a shared pair of row collections, a row type, and
 * OldTopic, one monitor command read from the settings document. The row type links each grid row
 * back to the topic object it came from. OldTopic splits its CmdName into a device part and a
 * command part and maps protocol file names between two naming schemes. It also turns a raw device
 * offset into display text using the protocol's XML description and works out the range of ABox
 * addresses a command occupies. Its LinkFlagSDOffset text is the status flag number that the
 * document class assigns and compares through LinkFlagInt.
 */
using BoxV2_02.Business.ConfigDoc.Config21;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;

namespace BoxV2_02.Business.ConfigDoc
{
    /// <summary>
    /// One shared instance reached through Init; the private constructor makes both collections
    /// non-null from the start.
    /// </summary>
    public class DgridOrder
    {
        private static DgridOrder _init;
        private DgridOrder()
        {
            OrderInfoList = new ObservableCollection<OrderInfo>();
            WOrderList = new ObservableCollection<OrderInfo>();
        }
        public static DgridOrder Init
        {
            get { if (_init == null) { _init = new DgridOrder(); } return _init; }
            set { _init = value; }
        }

        public ObservableCollection<OrderInfo> OrderInfoList { get; set; }
        public ObservableCollection<OrderInfo> WOrderList { get; set; }
    }

    /// <summary>
    /// One grid row: display strings plus references to source topic objects of several kinds.
    /// </summary>
    public class OrderInfo
    {
        public string OderName { get; set; }
        public string DevName { get; set; }
        public string ConnectFlag { get; set; }
        public string ComProtocol { get; set; }
        public string ObjAddre { get; set; }
        public string ObjNum { get; set; }
        public string ObjValue { get; set; }
        public string ObjForAbox { get; set; }
        public string ReMark { get; set; }

        public DevConfig.MTopic OrderObject { get; set; }
        public WOrder WOrderObj { get; set; }
        public OldTopic OldTopicObj { get; set; }
        public NornedorMTopic NornedorTopicObj { get; set; }

        public ComTopic MTopicObj21 { get; set; }
        public WriteTopic WTopicObj21 { get; set; }

    }
    /// <summary>
    /// One command from the monitoring list; address and count fields are kept as text and parsed
    /// on demand by the computed properties.
    /// </summary>
    public class OldTopic : IComparable<OldTopic>
    {
        /// <summary>
        /// Orders commands by their first gateway address, as the gap searches that sort them expect.
        /// </summary>
        public int CompareTo(OldTopic other)
        {
            if (other == null)
            {
                return 1;
            }
            return ABoxStartAdder.CompareTo(other.ABoxStartAdder);
        }

        private string _cmdtype;
        private string _cmdname;
        private string _deviceName;
        private string _protocol;
        private string _protocolname;
        private string _serialno;
        private string _deviceStation;
        private string _netIP;
        private string _netPort;
        private string _dataFormat;
        private string _objName;
        private string _deviceOffset;
        private string _showobjname;
        private string _showoffset;
        private string _num;
        private string _aBoxObj;
        private string _aBoxOffset;
        private string _linkFlag;


        /// <summary>
        /// Commands are read-only unless cleared, which the document class does for CmdType
        /// "Write".
        /// </summary>
        private bool _readonly = true;

        public bool ReadOnly { get => _readonly; set => _readonly = value; }
        public string CmdType { get => _cmdtype; set => _cmdtype = value; }
        public string CmdName
        {
            get => (_cmdname); set => _cmdname = value;
        }
        /// <summary>
        /// Device part of CmdName, the text before the first underscore. Example: "Pump1_ReadTemp"
        /// gives "Pump1", and "A_B_C" gives "A". A null CmdName gives an empty string; a name
        /// without an underscore throws, and the catch replaces that message with the general
        /// resolution error.
        /// </summary>
        public string DeviceName
        {
            get
            {
                try
                {
                    if (CmdName == null)
                    { return ""; }
                    else if (CmdName.Contains("_"))
                    { return CmdName.Substring(0, CmdName.IndexOf("_")); }
                    else { throw (new Exception(MLanguage.Switch("设备名为空，解析异常", "Device name null, resolve exception"))); }
                }
                catch (Exception ex) { throw new Exception(MLanguage.Switch("设备名解析异常", "Device name resolution exception")); }
            }
            // Rebuilds CmdName from the new device part and the current command part. On a null
            // CmdName, OrderName is empty, so setting "A" gives "A_"; on a name without an
            // underscore, reading OrderName throws.
            set
            {
                CmdName = value + "_" + OrderName;
            }
        }
        /// <summary>
        /// Command part of CmdName, everything after the first underscore, so "A_B_C" gives "B_C";
        /// null and no-underscore names behave as in DeviceName.
        /// </summary>
        public string OrderName
        {
            get
            {
                try
                {
                    if(CmdName == null)
                    { return ""; }
                    else if (CmdName.Contains("_"))
                    { return CmdName.Substring(CmdName.IndexOf("_") + 1); }
                    else { throw (new Exception(MLanguage.Switch("指令名为空，解析异常","Command name null, resolve exception"))); }
                }
                catch (Exception ex) { throw new Exception(MLanguage.Switch("指令名解析异常", "Command name resolution exception")); }
            }
            // Example: setting "X" on "A_B_C" gives "A_X".
            set
            {
                CmdName = DeviceName + "_" + value;
            }
        }
        public string Protocol { get => _protocol; set => _protocol = value; }
        public string ProtocolName { get => _protocolname; set => _protocolname = value; }
        public string SerialNo { get => _serialno; set => _serialno = value; }
        public string NewPrtcolFileName
        {
            get
            {
                return PrtcolFileNameOldToNew(ProtocolName);
            }
        }
        /// <summary>
        /// Maps an old protocol file name to its prefixed new name; names not listed, including
        /// names that are already new, come back unchanged.
        /// </summary>
        public static string PrtcolFileNameOldToNew(string OldPrtcolFileName)
        {
            switch (OldPrtcolFileName)
            {
                case "ModbusTcp":
                    return "E-MODBUS-ModbusTcp";
                case "OmronFinsTCP":
                    return "E-OMRON-FinsTCP";
                case "S7_200smart":
                    return "E-SIEMENS-S7_200Smart";
                case "S7_300PLC":
                    return "E-SIEMENS-S7_300PLC";
                case "S7_1200PLC":
                    return "E-SIEMENS-S7_1200PLC";
                case "S7_1500PLC":
                    return "E-SIEMENS-S7_1500PLC";
                case "PELTARO_XDE":
                    return "E-PELTARO-XDE";
                case "MitsubishFX":
                    return "S-MITSUBISHI-FX";
                case "S7_200PLC":
                    return "S-SIEMENS-S7_200PLC";
                case "ModbusRtu":
                    return "S-MODBUS-ModbusRtu";
                case "PELTARO_XC3_Modbus":
                    return "S-PELTARO-XC3_Modbus";
                case "PELTARO_XD3_Modbus":
                    return "S-PELTARO-XD3_Modbus";
                case "PELTARO_XD5_Modbus":
                    return "S-PELTARO-XD5_Modbus";
                default:
                    return OldPrtcolFileName;
            }
        }
        /// <summary>
        /// Exact inverse of PrtcolFileNameOldToNew for the listed names; anything else, including
        /// old names, comes back unchanged. Matching is case-sensitive.
        /// </summary>
        public static string PrtcolFileNameNewToOld(string NewPrtcolFileName)
        {
            switch (NewPrtcolFileName)
            {
                case "E-MODBUS-ModbusTcp":
                    return "ModbusTcp";
                case "E-OMRON-FinsTCP":
                    return "OmronFinsTCP";
                case "E-SIEMENS-S7_200Smart":
                    return "S7_200smart";
                case "E-SIEMENS-S7_300PLC":
                    return "S7_300PLC";
                case "E-SIEMENS-S7_1200PLC":
                    return "S7_1200PLC";
                case "E-SIEMENS-S7_1500PLC":
                    return "S7_1500PLC";
                case "E-PELTARO-XDE":
                    return "PELTARO_XDE";
                case "S-MITSUBISHI-FX":
                    return "MitsubishFX";
                case "S-SIEMENS-S7_200PLC":
                    return "S7_200PLC";
                case "S-MODBUS-ModbusRtu":
                    return "ModbusRtu";
                case "S-PELTARO-XC3_Modbus":
                    return "PELTARO_XC3_Modbus";
                case "S-PELTARO-XD3_Modbus":
                    return "PELTARO_XD3_Modbus";
                case "S-PELTARO-XD5_Modbus":
                    return "PELTARO_XD5_Modbus";
                default:
                    return NewPrtcolFileName;
            }
        }

        /// <summary>
        /// A null value is replaced by "0" on first read and stored, so these three getters never
        /// return null.
        /// </summary>
        public string DeviceStation
        {
            get => _deviceStation == null ? _deviceStation = "0" : _deviceStation; set => _deviceStation = value;
        }
        public string NetIP
        {
            get => _netIP == null ? _netIP = "0" : _netIP; set => _netIP = value;
        }
        public string NetPort
        {
            get => _netPort == null ? _netPort = "0" : _netPort; set => _netPort = value;
        }
        public string DataFormat { get => _dataFormat; set => _dataFormat = value; }
        public string ObjName { get => _objName; set => _objName = value; }
        public string DeviceOffset
        {
            get => _deviceOffset; set => _deviceOffset = value;
        }
        /// <summary>
        /// Each read calls GetProtocolXmlObj again with the new-style file name; a failure is shown
        /// to the user and yields null instead of an exception.
        /// </summary>
        public XmlDocument ProtocolXmlDoc
        {
            get
            {
                try
                {
                    return DevConfig.DevComProtocol.GetProtocolXmlObj(PrtcolFileNameOldToNew(ProtocolName));
                }
                catch (Exception ex)
                {
                    MsgHint.Show(MLanguage.Switch("协议文件读取失败:", "Protocol file read failed :") + ex.Message);
                    return null;
                }
            }
        }
        /// <summary>
        /// Fills ShowObjName and ShowOffset, which stay null until this runs. Every path that finds
        /// no match sets both to empty strings.
        /// </summary>
        public void RefreshShowInfo()
        {
            if (DeviceOffset != null && DeviceOffset.Length > 0)
            {
                // ProtocolXmlDoc is read twice below, so the protocol file is requested twice. For
                // an offset without a dot, the document must contain /Info/DataFormat, or mf is
                // null and the loop throws.
                if (ProtocolXmlDoc != null)
                {
                    XmlNode mf = ProtocolXmlDoc.SelectSingleNode("/Info/DataFormat");
                    // An offset with a dot is shown as given. Example: ObjName "DB" with offset
                    // "5.2" shows "DB-5.2".
                    if (DeviceOffset.Contains("."))
                    {
                        _showobjname = ObjName;
                        _showoffset = ObjName + "-" + DeviceOffset;
                        return;
                    }
                    else
                    {
                        // Searches the element named after DataFormat for the object whose
                        // MapObject name attribute equals ObjName; when that attribute is missing,
                        // the element's own name is used.
                        foreach (XmlNode item in mf.ChildNodes)     //遍历所有编码
                        {
                            if (item.Name == DataFormat)        //寻找当前编码
                            {
                                foreach (XmlNode NewItem in item.ChildNodes)       //查找对象
                                {
                                    string oname;
                                    try { oname = NewItem.SelectSingleNode("MapObject").Attributes["name"].Value; } //定义了映射对象名
                                    catch { oname = NewItem.Name; }                                               //未定义了映射对象名
                                    if (oname == ObjName)
                                    {
                                        string vp;
                                        // Missing settings fall back to defaults: ViewPower 10,
                                        // StartValue "0", ValueMin 0 and ValueMax 9999999999, so
                                        // an object without limits accepts any offset from 0 up to
                                        // that maximum.
                                        try { vp = NewItem.SelectSingleNode("ViewPower").InnerXml; }
                                        catch { vp = "10"; }
                                        string sv;
                                        try { sv = NewItem.SelectSingleNode("StartValue").InnerXml; }
                                        catch { sv = "0"; }
                                        Int64 omin;
                                        try { omin = Convert.ToInt64(NewItem.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml); }
                                        catch { omin = 0; }
                                        Int64 omax;
                                        try { omax = Convert.ToInt64(NewItem.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml); }
                                        catch { omax = 9999999999; }

                                        // A non-numeric offset throws here and is not caught in
                                        // this method.
                                        Int64 dOffset = Convert.ToInt64(DeviceOffset);
                                        // The offset is shifted so that ValueMin maps to
                                        // StartValue read in base ViewPower. Example: ViewPower
                                        // "16", StartValue "10", ValueMin 100 and offset 120 give
                                        // vs "16" and num 120 − 100 + 16 = 36, which JinZhiConvert
                                        // then formats using ViewPower.
                                        if (omin <= dOffset && omax >= dOffset)
                                        {
                                            string vs = SysConvert(sv, vp);
                                            Int64 num = Convert.ToInt64(DeviceOffset) - omin + Convert.ToInt64(vs);
                                            string numstr = StringFormat.JinZhiConvert(num, vp);
                                            // A StartValue of "0" becomes a space, so the Replace
                                            // below removes spaces from the element name; any
                                            // other StartValue text is itself removed from the
                                            // name.
                                            if (sv == "0")
                                            {
                                                sv = " ";
                                            }
                                            _showobjname = NewItem.Name;
                                            _showoffset = _showobjname.Replace(sv, "") + "-" + numstr;
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            _showobjname = "";
            _showoffset = "";
        }
        public string ShowObjName { get => _showobjname; }

        public string ShowOffset
        {
            get
            {
                return _showoffset;
            }
        }
        /// <summary>
        /// Text after the first dash of ShowOffset, so "DB-5.2" gives "5.2"; without a dash the
        /// whole text is returned. ShowOffset is null before RefreshShowInfo runs, and then this
        /// throws.
        /// </summary>
        public string ShowOffsetNum
        {
            get
            {
                if (ShowOffset.Contains("-"))
                {
                    return ShowOffset.Substring(ShowOffset.IndexOf("-") + 1);
                }
                else
                    return ShowOffset;

            }
        }
        public string Num { get => _num; set => _num = value; }
        /// <summary>
        /// Count of ABox units: BIT, BYTE and WORD map one to one, while DWORD doubles. Example:
        /// Num "3" with DWORD gives 6. An unknown format, a null DataFormat or a non-numeric Num
        /// throws the general calculation error, because the catch replaces the inner message.
        /// </summary>
        public int NumABox
        {
            get
            {
                try
                {
                    int num = Convert.ToInt32(Num);
                    switch (DataFormat.ToUpper())
                    {
                        case "BIT":
                            return num;
                        case "BYTE":
                            return num;
                        case "WORD":
                            return num;
                        case "DWORD":
                            return num * 2;
                        default:
                            throw (new Exception(MLanguage.Switch("计算ABox对象数量没有满足条件的PLC对象类型" ,"Calculating the number of ABox objects does not satisfy the criteria for PLC object types.")));
                    }
                }
                catch { throw (new Exception(MLanguage.Switch("计算ABox对象数量失败", "Failed to calculate the number of ABox objects"))); }
            }
        }
        public string ABoxObj { get => _aBoxObj; set => _aBoxObj = value; }
        public string ABoxOffset { get => _aBoxOffset; set => _aBoxOffset = value; }
        public int ABoxStartAdder
        {
            get
            {
                try
                {
                    return Convert.ToInt32(ABoxOffset);
                }
                catch { throw (new Exception(MLanguage.Switch("计算ABox对象起始偏移地址失败", "Failed to compute the start offset address of ABox object"))); }
            }
        }
        /// <summary>
        /// Last ABox address used, inclusive. Example: ABoxOffset "10" with NumABox 6 gives 15. Any
        /// failure inside NumABox is replaced by this getter's own message.
        /// </summary>
        public int ABoxEndAdder
        {
            get
            {
                try
                {
                    return Convert.ToInt32(ABoxOffset) + NumABox - 1;
                }
                catch { throw (new Exception(MLanguage.Switch("计算ABox对象结束偏移地址失败", "Failed to compute the end offset address of ABox object"))); }
            }
        }


        public string LinkFlagSDOffset { get => _linkFlag; set => _linkFlag = value; }
        /// <summary>
        /// Text that does not parse, such as an empty string, gives 0, which the flag numbering
        /// treats as not yet assigned.
        /// </summary>
        public int LinkFlagInt
        {
            get
            {
                try
                {
                    return Convert.ToInt32(LinkFlagSDOffset);

                }
                catch (Exception ex)
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Reads ConverNum as a number in base Jinzhi from right to left, adding each digit times
        /// the base raised to its position. Example: "1A" in base 16 gives 10 × 1 + 1 × 16 = 26,
        /// returned as "26". Letters A–F count only for base 16; any other non-digit or a
        /// non-numeric base returns an empty string, and an empty ConverNum returns "0".
        /// </summary>
        public static string SysConvert(string ConverNum, string Jinzhi)
        {
            try
            {
                int JinZhi = Convert.ToInt32(Jinzhi);
                Int64 newNum = 0;
                for (int i = ConverNum.Length - 1, j = 0; i >= 0; i--, j++)
                {
                    int chfNum = 0;
                    if (JinZhi == 16)
                    {
                        switch (ConverNum.Substring(i, 1).ToUpper())
                        {
                            case "A":
                                chfNum = 10; break;
                            case "B":
                                chfNum = 11; break;
                            case "C":
                                chfNum = 12; break;
                            case "D":
                                chfNum = 13; break;
                            case "E":
                                chfNum = 14; break;
                            case "F":
                                chfNum = 15; break;
                            default:
                                chfNum = Convert.ToInt32(ConverNum.Substring(i, 1)); break;
                        }
                    }
                    else
                    {
                        chfNum = Convert.ToInt32(ConverNum.Substring(i, 1));
                    }
                    newNum = Convert.ToInt64(newNum + chfNum * Math.Pow(JinZhi, j));
                }
                return newNum.ToString();
            }
            catch { return ""; }
        }
    }
}
