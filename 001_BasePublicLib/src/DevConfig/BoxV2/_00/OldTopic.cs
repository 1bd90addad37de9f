/*
 * Describes one monitoring command in the older device configuration format, with helpers that
 * turn its string fields into display text and numeric addresses. Most fields are plain strings
 * filled from XML by OldTopicDoc. DeviceName and OrderName are not stored; they are split from
 * CmdName at its first underscore, and setting either one rebuilds CmdName from the other.
 * NumABox, ABoxStartAdder and ABoxEndAdder parse Num, DataFormat and ABoxOffset on each read and
 * throw a localized exception on bad text. RefreshShowInfo fills ShowObjName and ShowOffset, and
 * ShowOffsetNum depends on it having run.
 */
using System;
using System.Xml;
using System.Linq;

namespace BasePublicLib.DevConfig.BoxV2._00
{
    public class OldTopic
    {
        /// <summary>
        ///  topic控制为只读
        /// </summary>
        public bool ReadOnly
        {
            get { return _readonly; }
            set { _readonly = value; }
        }
        /// <summary>
        /// Defaults to read-only. OldTopicDoc clears it only for commands whose CmdType is Write.
        /// </summary>
        private bool _readonly = true;
        /// <summary>
        /// Topic功能指令类型（读取、写入）
        /// </summary>
        private string _cmdtype;
        public string CmdType
        {
            get { return _cmdtype; }
            set { _cmdtype = value; }
        }
        /// <summary>
        /// 设备名_指令名 EMU1
        /// </summary>
        private string _cmdname;
        public string CmdName
        {
            get { return _cmdname; }
            set { _cmdname = value; }
        }
        /// <summary>
        /// 设备名（数据来源CmdName）
        /// </summary>
        public string DeviceName
        {
            // Returns the text before the first underscore of CmdName: "EMU1_Temp_A" gives "EMU1".
            // A null CmdName gives an empty string. A CmdName with no underscore throws, and the
            // catch replaces that error, and any other, with the generic resolution message.
            get
            {
                try
                {
                    if (CmdName == null) { return ""; }
                    if (CmdName.Contains("_"))
                    {
                        return CmdName.Substring(0, CmdName.IndexOf("_"));
                    }
                    else
                    {
                        throw new Exception(MLanguage.Switch("设备名为空，解析异常", "Device name null, resolve exception"));
                    }
                }
                catch (Exception)
                {
                    throw new Exception(MLanguage.Switch("设备名解析异常", "Device name resolution exception"));
                }
            }
            // Rebuilds CmdName from the new device part and the current OrderName. On a fresh
            // topic CmdName is null, so OrderName is empty and setting DeviceName "Dev" gives
            // "Dev_"; setting OrderName "Run" afterwards gives "Dev_Run". If CmdName has no
            // underscore, the OrderName read throws.
            set { CmdName = value + "_" + OrderName; }
        }
        /// <summary>
        /// Topic参数标识
        /// </summary>
        public string OrderName
        {
            get
            {
                try
                {
                    if (CmdName == null) { return ""; }
                    if (CmdName.Contains("_"))
                    {
                        // Returns everything after the first underscore, so any further
                        // underscores stay in the order part: "EMU1_Temp_A" gives "Temp_A".
                        return CmdName.Substring(CmdName.IndexOf("_") + 1);
                    }
                    else
                    {
                        throw new Exception(MLanguage.Switch("指令名为空，解析异常", "Command name null, resolve exception"));
                    }
                }
                catch (Exception)
                {
                    throw new Exception(MLanguage.Switch("指令名解析异常", "Command name resolution exception"));
                }
            }
            set { CmdName = DeviceName + "_" + value; }
        }
        /// <summary>
        /// Topic通讯协议
        /// </summary>
        private string _protocol;
        public string Protocol
        {
            get { return _protocol; }
            set { _protocol = value; }
        }
        /// <summary>
        /// Topic通讯协议文件名
        /// </summary>
        private string _protocolname;
        public string ProtocolName
        {
            get { return _protocolname; }
            set { _protocolname = value; }
        }
        /// <summary>
        /// 设备的序号
        /// </summary>
        private string _serialno;
        public string SerialNo
        {
            get { return _serialno; }
            set { _serialno = value; }
        }
        /// <summary>
        /// 根据旧协议名返回新协议名称
        /// </summary>
        public string NewPrtcolFileName
        {
            get
            {
                // Computed on each read from ProtocolName. Names not in the table come back
                // unchanged, and a null ProtocolName gives null.
                return PrtcolFileNameOldToNew(ProtocolName);
            }
        }
        /// <summary>
        /// 协议旧名称转换为新协议名称
        /// </summary>
        /// <param name="OldPrtcolFileName"></param>
        /// <returns></returns>
        public static string PrtcolFileNameOldToNew(string OldPrtcolFileName)
        {
            // Maps each of thirteen old protocol file names to a new name that starts with E- or
            // S-. Matching is exact and case-sensitive, and any other name is returned as given.
            switch (OldPrtcolFileName)
            {
                case "ModbusTcp": return "E-MODBUS-ModbusTcp";
                case "OmronFinsTCP": return "E-OMRON-FinsTCP";
                case "S7_200smart": return "E-SIEMENS-S7_200Smart";
                case "S7_300PLC": return "E-SIEMENS-S7_300PLC";
                case "S7_1200PLC": return "E-SIEMENS-S7_1200PLC";
                case "S7_1500PLC": return "E-SIEMENS-S7_1500PLC";
                case "PELTARO_XDE": return "E-PELTARO-XDE";
                case "MitsubishFX": return "S-MITSUBISHI-FX";
                case "S7_200PLC": return "S-SIEMENS-S7_200PLC";
                case "ModbusRtu": return "S-MODBUS-ModbusRtu";
                case "PELTARO_XC3_Modbus": return "S-PELTARO-XC3_Modbus";
                case "PELTARO_XD3_Modbus": return "S-PELTARO-XD3_Modbus";
                case "PELTARO_XD5_Modbus": return "S-PELTARO-XD5_Modbus";
                default: return OldPrtcolFileName;
            }
        }
        /// <summary>
        /// 协议新名称转换为旧名称
        /// </summary>
        /// <param name="NewPrtcolFileName"></param>
        /// <returns></returns>
        public static string PrtcolFileNameNewToOld(string NewPrtcolFileName)
        {
            // The exact inverse of PrtcolFileNameOldToNew for the same thirteen pairs, so an old
            // known name converted to new and back comes out unchanged. Unknown names pass
            // through.
            switch (NewPrtcolFileName)
            {
                case "E-MODBUS-ModbusTcp": return "ModbusTcp";
                case "E-OMRON-FinsTCP": return "OmronFinsTCP";
                case "E-SIEMENS-S7_200Smart": return "S7_200smart";
                case "E-SIEMENS-S7_300PLC": return "S7_300PLC";
                case "E-SIEMENS-S7_1200PLC": return "S7_1200PLC";
                case "E-SIEMENS-S7_1500PLC": return "S7_1500PLC";
                case "E-PELTARO-XDE": return "PELTARO_XDE";
                case "S-MITSUBISHI-FX": return "MitsubishFX";
                case "S-SIEMENS-S7_200PLC": return "S7_200PLC";
                case "S-MODBUS-ModbusRtu": return "ModbusRtu";
                case "S-PELTARO-XC3_Modbus": return "PELTARO_XC3_Modbus";
                case "S-PELTARO-XD3_Modbus": return "PELTARO_XD3_Modbus";
                case "S-PELTARO-XD5_Modbus": return "PELTARO_XD5_Modbus";
                default: return NewPrtcolFileName;
            }
        }
        /// <summary>
        /// 设备站号
        /// </summary>
        private string _deviceStation;
        public string DeviceStation
        {
            get
            {
                // A null station reads as "0", and that default is stored, so later reads see the
                // stored "0". NetIP and NetPort below follow the same rule.
                if (_deviceStation == null)
                {
                    _deviceStation = "0";
                }
                return _deviceStation;
            }
            set { _deviceStation = value; }
        }
        /// <summary>
        /// 设备IP
        /// </summary>
        private string _netIP;
        public string NetIP
        {
            get
            {
                if (_netIP == null)
                {
                    _netIP = "0";
                }
                return _netIP;
            }
            set { _netIP = value; }
        }
        /// <summary>
        /// 设备端口
        /// </summary>
        private string _netPort;
        public string NetPort
        {
            get
            {
                if (_netPort == null)
                {
                    _netPort = "0";
                }
                return _netPort;
            }
            set { _netPort = value; }
        }
        /// <summary>
        /// 数据格式
        /// </summary>
        private string _dataFormat;
        public string DataFormat
        {
            get { return _dataFormat; }
            set { _dataFormat = value; }
        }
        /// <summary>
        /// 映射对象名
        /// </summary>
        private string _objName;
        public string ObjName
        {
            get { return _objName; }
            set { _objName = value; }
        }
        /// <summary>
        /// 设备偏移地址
        /// </summary>
        private string _deviceOffset;
        public string DeviceOffset
        {
            get { return _deviceOffset; }
            set { _deviceOffset = value; }
        }
        #region 用于显示界面
        public XmlDocument ProtocolXmlDoc
        {
            get { return null; }
        }
        /// <summary>
        /// 用于界面显示设备协议格式下的设备对象名与偏移地址
        /// </summary>
        public void RefreshShowInfo() {            
            // RefreshShowInfo returns early with both display fields set only when DeviceOffset is
            // non-empty, ProtocolXmlDoc supplies a document, and a matching object is found. Every
            // other path reaches the end and clears both fields to empty strings.
            if (DeviceOffset != null && DeviceOffset.Length>0)
            {
                if (ProtocolXmlDoc != null)
                {
                    XmlNode DataFormatXmlNode = ProtocolXmlDoc.SelectSingleNode("/Info/DataFormat");
                    // A dotted offset is shown as given after the object name: ObjName "M" with
                    // offset "10.3" gives "M-10.3".
                    if (DeviceOffset.Contains("."))
                    {
                        _showobjname = ObjName;
                        _showoffset = ObjName + "-" + DeviceOffset;
                        return;
                    }
                    else {
                        // Children of /Info/DataFormat are matched by element name against this
                        // topic's DataFormat. That node must exist once an offset without a dot
                        // reaches this loop.
                        foreach (XmlNode tempDataFormat in DataFormatXmlNode.ChildNodes)
                        {
                            if (tempDataFormat.Name == DataFormat)//首先找到“数据格式”如Bit格式
                            {
                                foreach (XmlNode Object in tempDataFormat.ChildNodes)
                                {
                                    string _objname;
                                    try
                                    {
                                        // The match name is the MapObject name attribute, or the
                                        // element's own name when MapObject or the attribute is
                                        // missing.
                                        _objname = Object.SelectSingleNode("MapObject").Attributes["name"].Value.ToString();
                                    }
                                    catch {
                                        _objname = Object.Name.ToString();
                                    }
                                    if (_objname == ObjName)
                                    {
                                        string JinZhiInfo;//寄存器进制
                                        try
                                        {
                                            // Each optional setting has a fallback when its node
                                            // is missing: radix 10, start value 0, and a range of
                                            // 0 to 9999999999.
                                            JinZhiInfo = Object.SelectSingleNode("ViewPower").InnerXml.ToString();
                                        }
                                        catch {
                                            JinZhiInfo = "10";
                                        }

                                        string StartValue;//编码 起始值 显示为10进制
                                        try
                                        {
                                            StartValue = Object.SelectSingleNode("StartValue").InnerXml.ToString();
                                        }
                                        catch
                                        {
                                            StartValue = "0";
                                        }

                                        long MapObjectValueMin;//映射寄存器起始地址
                                        try
                                        {
                                            MapObjectValueMin = Convert.ToInt64(Object.SelectSingleNode("MapObject").SelectSingleNode("ValueMin").InnerXml.ToString());
                                        }
                                        catch {
                                            MapObjectValueMin = 0;
                                        }
                                        long MapObjectValueMax;//映射寄存器结束地址
                                        try
                                        {
                                            MapObjectValueMax = Convert.ToInt64(Object.SelectSingleNode("MapObject").SelectSingleNode("ValueMax").InnerXml.ToString());
                                        }
                                        catch {
                                            MapObjectValueMax = 9999999999;
                                        }
                                        // Unlike the settings above, this parse has no fallback,
                                        // so a non-numeric DeviceOffset throws FormatException out
                                        // of RefreshShowInfo.
                                        long xishuA = Convert.ToInt64(DeviceOffset);
                                        // An object whose range does not contain the offset is
                                        // skipped, and the search continues with the next object.
                                        if (MapObjectValueMin <= xishuA && xishuA <= MapObjectValueMax)
                                        {
                                            string StartValueConvert = SysConvert(StartValue, JinZhiInfo);
                                            // The displayed number is the offset's distance from
                                            // the range start, plus the start value read in its
                                            // radix. For example, offset 120, ValueMin 100 and
                                            // StartValue "10" with ViewPower "16" give SysConvert
                                            // "16", so the value is 120 - 100 + 16 = 36, which
                                            // StringFormat.JinZhiConvert then renders for radix
                                            // 16. If SysConvert fails it returns an empty string,
                                            // and Convert.ToInt64 throws.
                                            long showoffsetvalue = Convert.ToInt64(DeviceOffset) - MapObjectValueMin + Convert.ToInt64(StartValueConvert);
                                            string xishua = StringFormat.JinZhiConvert(showoffsetvalue, JinZhiInfo);
                                            // A start value of "0" is swapped for a space before
                                            // the Replace below, so zeros inside the element name
                                            // survive and only spaces are stripped. Any other
                                            // start value is cut out of the name: element "D10"
                                            // with StartValue "10" shows as "D-" followed by the
                                            // number.
                                            if (StartValue == "0") {
                                                StartValue = " ";
                                            }
                                            _showobjname = Object.Name.ToString();
                                            _showoffset = _showobjname.Replace(StartValue, "") + "-" + xishua;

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
        private string _showobjname;
        public string ShowObjName {
            get {
                return _showobjname;
            }
        }
        private string _showoffset;
        public string ShowOffset
        {
            get
            {
                return _showoffset;
            }
        }       
        public string ShowOffsetNum
        {
            get
            {
                // Returns the text after the first hyphen of ShowOffset, or all of it when there
                // is no hyphen. ShowOffset is null until RefreshShowInfo runs, so reading this
                // earlier throws NullReferenceException.
                if (ShowOffset.Contains("-"))
                {
                    return ShowOffset.Substring(ShowOffset.IndexOf("-") + 1);
                }
                else return ShowOffset;
            }
        }

        #endregion

        #region 用于ABox通讯
        /// <summary>
        /// 数量
        /// </summary>
        private string _num;
        public string Num
        {
            get { return _num; }
            set { _num = value; }
        }
        /// <summary>
        /// 返回ABox对象数量
        /// </summary>
        public int NumABox
        {
            get
            {
                try
                {
                    // Num is parsed on each read, and a null Num counts as 0. BIT, BYTE and WORD
                    // count one ABox object per item and DWORD counts two, in any letter case: Num
                    // "5" with DWORD gives 10. The unknown-format exception, and any parse or null
                    // error, are caught and replaced by the single generic failure message.
                    int X = Convert.ToInt32(Num);
                    switch (DataFormat.ToUpper())
                    {
                        case "BIT": return X;
                        case "BYTE": return X;
                        case "WORD": return X;
                        case "DWORD": return X * 2;
                        default:
                            throw new Exception(MLanguage.Switch("计算ABox对象数量没有满足条件的PLC对象类型", "Calculating the number of ABox objects does not satisfy the criteria for PLC object types."));
                    }
                }
                catch
                {
                    throw new Exception(MLanguage.Switch("计算ABox对象数量失败", "Failed to calculate the number of ABox objects"));
                }
            }
        }
        /// <summary>
        /// ABox对象
        /// </summary>
        private string _aBoxObj;
        public string ABoxObj
        {
            get { return _aBoxObj; }
            set { _aBoxObj = value; }
        }
        /// <summary>
        /// ABox偏移
        /// </summary>
        private string _aBoxOffset;
        public string ABoxOffset
        {
            get { return _aBoxOffset; }
            set { _aBoxOffset = value; }
        }
        /// <summary>
        /// ABox对象起始偏移地址
        /// </summary>
        public int ABoxStartAdder
        {
            get
            {
                try
                {
                    // Parses ABoxOffset on every read. A null offset gives 0 through
                    // Convert.ToInt32, while non-numeric text throws the localized error.
                    return Convert.ToInt32(ABoxOffset);
                }
                catch
                {
                    throw new Exception(MLanguage.Switch("计算ABox对象起始偏移地址失败", "Failed to compute the start offset address of ABox object"));
                }
            }
        }
        /// <summary>
        /// ABox对象结束偏移地址
        /// </summary>
        public int ABoxEndAdder
        {
            get
            {
                try
                {
                    // Gives the inclusive last address: ABoxOffset "20" with Num "5" and DWORD
                    // gives 20 + 10 - 1 = 29. Num "0" yields an end one below the start.
                    return Convert.ToInt32(ABoxOffset) + NumABox - 1;
                }
                catch
                {
                    throw new Exception(MLanguage.Switch("计算ABox对象结束偏移地址失败", "Failed to compute the end offset address of ABox object"));
                }
            }
        }
        /// <summary>
        /// 通信标记SD偏移地址
        /// </summary>
        private string _linkFlag;
        public string LinkFlagSDOffset
        {
            get { return _linkFlag; }
            set { _linkFlag = value; }
        }
        public int LinkFlagInt
        {
            get
            {
                try
                {
                    // Non-numeric text falls back to 0, and Convert.ToInt32 returns 0 for null.
                    // OldTopicDoc therefore treats both like an unassigned flag below 1000.
                    return Convert.ToInt32(LinkFlagSDOffset);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }
        #endregion
        /// <summary>
        /// Converts a digit string in the given radix to a decimal string. It walks from the last
        /// character and weights each digit by the radix raised to its position from the right:
        /// "1F" in radix 16 is 15 * 1 + 1 * 16 = 31. Letters A to F, in either case, count only
        /// when the radix is 16; other radices read each character as a decimal digit. Any parse
        /// failure, including a non-numeric radix or a null input, returns an empty string.
        /// </summary>
        public static string SysConvert(string ConverNum, string Jinzhi)
        {
            try
            {

                int k = Convert.ToInt32(Jinzhi);
                long count = 0;
                for (int j = ConverNum.Length - 1, ii = 0; j >= 0; j--, ii++)
                {
                    int tempNum = 0;
                    if (k == 16)
                    {
                        switch (ConverNum.Substring(j, 1).ToUpper())
                        {
                            case "A": tempNum = 10; break;
                            case "B": tempNum = 11; break;
                            case "C": tempNum = 12; break;
                            case "D": tempNum = 13; break;
                            case "E": tempNum = 14; break;
                            case "F": tempNum = 15; break;
                            default: tempNum = Convert.ToInt32(ConverNum.Substring(j, 1)); break;
                        }

                    }
                    else
                    {
                        tempNum = Convert.ToInt32(ConverNum.Substring(j, 1));
                    }
                    // Math.Pow returns a double, so each step goes through floating point before
                    // Convert.ToInt64 rounds it back to a long.
                    count = Convert.ToInt64(count + tempNum * Math.Pow(k, ii));
                }

                return count.ToString();
            }
            catch
            {
                return "";
            }
        }
    }
}
