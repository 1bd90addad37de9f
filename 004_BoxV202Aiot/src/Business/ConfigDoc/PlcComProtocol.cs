/*
 * Builds the catalogue of PLC protocols once from the XML documents in
 * DevComProtocol.Init.ProtocolXmlDoc. This happens the first time PlcComm.Init is read. Each
 * document becomes a PlcComProtocol holding header fields from /Info and one PlcObjFormat per
 * child of /Info/DataFormat. Each format holds one PlcObject per child node. A PlcObject uses its
 * own increment and decimal-place strings when present and falls back to its format's values
 * otherwise. A document that fails anywhere is left out silently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BoxV2_02_Aiot.Business.ConfigDoc.DevConfig;
using System.Xml;
using System.Globalization;

namespace BoxV2_02_Aiot.Business.ConfigDoc
{
    public class PlcComm
    {
        private static PlcComm _init;
        public static PlcComm Init 
        {
            get
            {
                // The instance is created lazily on the first get. Assigning null through the
                // setter makes the next get build it again from the current protocol documents.
                if (_init == null)
                {
                    _init = new PlcComm();
                }

                return _init;
            }
            set
            {
                _init = value;
            }
        }

        public List<PlcComProtocol> ProtocolList = new List<PlcComProtocol>();

        public PlcComm() 
        {
            try
            {
                #region 初始化时读取内部的PLC协议文件
                // Each dictionary key becomes the protocol's FileName, which GetPlcComProtocol
                // later matches on.
                foreach (KeyValuePair<string, XmlDocument> item in DevComProtocol.Init.ProtocolXmlDoc)
                {
                    // A missing Protocol, Brand, BusName, Interface or AboxVersion node throws
                    // NullReferenceException here. That protocol is dropped, and since Add is the
                    // last step, no half-built protocol is kept.
                    try
                    {
                        XmlDocument protocoldoc = item.Value;

                        PlcComProtocol protocol = new PlcComProtocol();
                        protocol.ProtocolName = protocoldoc.SelectSingleNode("/Info/Protocol").InnerText;
                        protocol.FileName = item.Key;
                        protocol.Brand = protocoldoc.SelectSingleNode("/Info/Brand").InnerText;
                        protocol.BusName = protocoldoc.SelectSingleNode("/Info/BusName").InnerText;
                        protocol.Interface = protocoldoc.SelectSingleNode("/Info/Interface").InnerText;
                        protocol.MinVersion = protocoldoc.SelectSingleNode("/Info/AboxVersion").InnerText;
                        try
                        {
                            // A missing AboxMaxVersion falls back to "V99999.0.0", which serves as
                            // an open upper bound.
                            protocol.MaxVersion = protocoldoc.SelectSingleNode("/Info/AboxMaxVersion").InnerText;
                        }
                        catch 
                        {
                            protocol.MaxVersion = "V99999.0.0";
                        }

                        // A missing DataFormat node makes the loop throw, which drops the whole
                        // protocol.
                        XmlNode fmtnode = protocoldoc.SelectSingleNode("/Info/DataFormat");
                        foreach (XmlNode prt in fmtnode)
                        {
                            if (prt.NodeType != XmlNodeType.Element)
                                continue;
                            PlcObjFormat objfmt = new PlcObjFormat();
                            objfmt.FormatName = prt.Name;
                            objfmt.Protocol = protocol;
                            // These defaults apply unless the format node carries the matching
                            // attribute.
                            objfmt.Increment = 1;
                            objfmt.MaxDecimalNum = 7;
                            objfmt.MaxNumOneCmd = 99999;
                            objfmt.ObjectNumScale = 2;

                            //兼容老配置文件读取
                            Boolean isolds = false;
                            foreach (XmlAttribute attr in prt.Attributes)
                            {
                                switch (attr.Name)
                                {
                                    case "increment":
                                        objfmt.Increment = Convert.ToDouble(attr.Value, CultureInfo.InvariantCulture);
                                        break;
                                    case "maxDecimalNum":
                                        objfmt.MaxDecimalNum = Convert.ToInt32(attr.Value);
                                        break;
                                    case "maxNumOneCmd":
                                        if(isolds == false)
                                            objfmt.MaxNumOneCmd = Convert.ToInt32(attr.Value);
                                        break;
                                    case "maxnum2":
                                        objfmt.MaxNumOneCmd = Convert.ToInt32(attr.Value);
                                        isolds = true;
                                        break;
                                    case "objectNumScale":
                                        objfmt.ObjectNumScale = Convert.ToInt32(attr.Value);
                                        break;
                                }
                            }

                            foreach (XmlNode obj in prt)
                            {
                                if (obj.NodeType != XmlNodeType.Element)
                                    continue;
                                PlcObject plco = new PlcObject();
                                plco.ObjectName = obj.Name;
                                // Every child whose name contains "DB", such as DB1 or DB2, is
                                // merged into one object named "DB". The ones after the first are
                                // skipped once objfmt.GetContainDB() returns non-null.
                                if (plco.ObjectName.Contains("DB"))
                                {
                                    if (objfmt.GetContainDB() != null)
                                    {
                                        continue;
                                    }
                                    plco.ObjectName = "DB";
                                }
                                // Object-level attributes are kept as raw strings and are only
                                // converted when Increment or MaxDecimalNum is read.
                                foreach (XmlAttribute attr3 in obj.Attributes)
                                {
                                    switch (attr3.Name)
                                    {
                                        case "increment":
                                            plco.IncrementStr = attr3.Value;
                                            break;
                                        case "maxDecimalNum":
                                            plco.MaxDecimalNumStr = attr3.Value;
                                            break;
                                    }
                                }

                                // These defaults hold unless child nodes override them.
                                // MapObjectName defaults to the object's own name, after any
                                // rename to "DB".
                                plco.ViewPower = "10";
                                plco.StartValue = "";
                                plco.MapObjectName = plco.ObjectName;
                                plco.ValueMin = 0;
                                plco.ValueMax = 0;
                                foreach (XmlNode obj2 in obj.ChildNodes)
                                {
                                    if (obj2.Name == "ViewPower")
                                        plco.ViewPower = obj2.InnerText;
                                    else if (obj2.Name == "StartValue")
                                        plco.StartValue = obj2.InnerText;
                                    else if (obj2.Name == "MapObject")
                                    {
                                        // A MapObject node without a name attribute throws and
                                        // drops the whole protocol. The same happens with
                                        // non-integer ValueMin or ValueMax text.
                                        plco.MapObjectName = obj2.Attributes["name"].Value;
                                        foreach (XmlNode obj3 in obj2.ChildNodes)
                                        {
                                            if (obj3.Name == "ValueMin")
                                                plco.ValueMin = Convert.ToInt32(obj3.InnerText);
                                            else if (obj3.Name == "ValueMax")
                                                plco.ValueMax = Convert.ToInt32(obj3.InnerText);
                                        }
                                    }
                                    else if (obj2.Name == "ReadOnly")
                                    {
                                        // ReadOnly stays false unless a ReadOnly child is present.
                                        // Convert.ToBoolean accepts only "true" or "false",
                                        // ignoring case, and any other text drops the protocol.
                                        plco.ReadOnly = Convert.ToBoolean(obj2.InnerText);
                                    }
                                }

                                // The object and its format reference each other, which the
                                // object's Increment and MaxDecimalNum fallbacks depend on.
                                plco.ObjFormat = objfmt;
                                objfmt.PlcObjectList.Add(plco);
                            }

                            protocol.DataFormat.Add(objfmt);
                        }

                        this.ProtocolList.Add(protocol);
                    }
                    catch (Exception)
                    {
                    }
                }
                #endregion 初始化时读取内部的PLC协议文件
            }
            catch (Exception)
            {
            }
        }

        public PlcComProtocol GetPlcComProtocol(string filename) 
        {
            // This is a linear search with an exact, case-sensitive file-name match. It returns
            // the first match, or null when there is none.
            foreach (PlcComProtocol item in ProtocolList)
            {
                if (filename == item.FileName)
                    return item;
            }

            return null;
        }
    }

    public class PlcComProtocol
    {
        public string ProtocolName { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// 设备品牌
        /// </summary>
        private string _brand;
        public string Brand 
        {
            get 
            {
                return _brand;
            }
            set 
            {
                _brand = value;
            }
        }
        /// <summary>
        /// 设备品牌（中文）
        /// </summary>
        public string BrandShow 
        {
            get 
            {
                // The checks run in order on the upper-cased brand, so the first contained match
                // decides the label. Unknown brands show as stored, and a null Brand throws.
                string l = Brand.ToUpper();
                if (l.Contains("MITSUBISHI"))
                    return MLanguage.Switch("三菱", "MITSUBISHI");
                else if (l.Contains("OMRON"))
                    return MLanguage.Switch("欧姆龙", "OMRON");
                else if (l.Contains("PELTARO"))
                    return MLanguage.Switch("信捷", "PELTARO");
                else if (l.Contains("SIEMENS"))
                    return MLanguage.Switch("西门子", "SIEMENS");
                else if (l.Contains("DELTA"))
                    return MLanguage.Switch("台达", "Delta");
                else
                    return Brand;
            }
        }

        /// <summary>
        /// 设备总线名称
        /// </summary>
        public string BusName { get; set; }

        /// <summary>
        /// 设备总线名称-显示用中文
        /// </summary>
        public string BusNameShow 
        {
            get 
            {
                // "FX" must match exactly, while the others only need to be contained. "FX5U" is
                // checked first, so "FX5U" never reaches the FX3U/3G label. A null BusName throws.
                if (BusName.Contains("FX5U"))
                    return MLanguage.Switch("FX5U系列", "FX5U Series");
                else if (BusName == "FX")
                    return MLanguage.Switch("FX3U/3G系列", "FX3U/3G Series");
                else if (BusName.Contains("XC3_Modbus"))
                    return MLanguage.Switch("XC_Modbus系列", "XC_Modbus Series");
                else if (BusName.Contains("XD5_Modbus"))
                    return MLanguage.Switch("XD/XL/XG系列(Modbus)", "XD/XL/XG Series");
                else if (BusName.Contains("ModbusEx"))
                    return MLanguage.Switch("XD/XL/XG系列(ModbusTcpEx)", "XD/XL/XG Series(ModbusTcpEx)");
                else
                    return BusName;
            }
        }

        /// <summary>
        /// PLC的通讯接口
        /// </summary>
        public string Interface { get; set; }

        private string _minversion;
        public string MinVersion 
        {
            get 
            {
                return _minversion;
            }
            // Setting the string also parses it into MinVersionInfo, so the two stay consistent
            // only when changes go through this setter.
            set 
            {
                //将字符串转为版本类
                MinVersionInfo = DevComProtocol.DoneAboxVersion(value);

                _minversion = value;
            }
        }

        private string _maxversion;
        public string MaxVersion 
        {
            get 
            {
                return _maxversion;
            }
            // The same pairing applies here: MaxVersionInfo is rebuilt whenever MaxVersion is set.
            set 
            {
                //将字符串转为版本类
                MaxVersionInfo = DevComProtocol.DoneAboxVersion(value);

                _maxversion = value;
            }
        }

        /// <summary>
        /// A-Box最小版本限制
        /// </summary>
        public ABoxVersion MinVersionInfo { get; set; }

        /// <summary>
        /// A-Box最大版本限制
        /// </summary>
        public ABoxVersion MaxVersionInfo { get; set; }

        /// <summary>
        /// Plc格式种类
        /// </summary>
        public List<PlcObjFormat> DataFormat = new List<PlcObjFormat>();
    }
    /// <summary>
    /// Plc中一种格式对象
    /// </summary>
    public class PlcObject
    {
        /// <summary>
        /// 所属格式类别（格式类别有长度属性
        /// </summary>
        public PlcObjFormat ObjFormat { get; set; }

        /// <summary>
        /// PLC的数据类型名称，如xw、D、Y等，也有文本格式的数据类型，如DB
        /// </summary>
        public string ObjectName { get; set; }

        /// <summary>
        /// PLC对当前数据类型标记的小数位和增值
        /// </summary>
        public string IncrementStr { get; set; }

        public string MaxDecimalNumStr { get; set; }

        /// <summary>
        /// PLC对当前数据类型标记的小数位和增值
        /// </summary>
        public double Increment
        {
            get
            {
                // The object's own string overrides the format value, so IncrementStr "0.1" gives
                // 0.1 and null gives the format's Increment. Invalid text throws FormatException
                // at read time, not at load. A null ObjFormat with null IncrementStr throws.
                if (IncrementStr == null)
                    return ObjFormat.Increment;
                else
                    return Convert.ToDouble(IncrementStr, CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// PLC的最大小数位
        /// </summary>
        public int MaxDecimalNum 
        { 
            get 
            {
                // The same override rule applies: MaxDecimalNumStr "3" gives 3, and null falls
                // back to the format's MaxDecimalNum, which defaults to 7.
                if (MaxDecimalNumStr == null)
                    return ObjFormat.MaxDecimalNum;
                else
                    return Convert.ToInt32(MaxDecimalNumStr);
            } 
        }

        /// <summary>
        /// PLC浏览其参数的权限
        /// </summary>
        public string ViewPower { get; set; }

        /// <summary>
        /// 对象开始值，即该对象从什么地址开始有效或被协议包括，字符串
        /// 该字段仅Modbus协议中Config-RSCSettingWrite/ Config-RSCReading/ SystemTransceive
        /// 三个文件中用到，用于标识高位地址段开始的基址，如
        /// M0，则代表该对象Modbus协议中高位地址为0，1KW指D数据类型Modbus地址是1000，2KW是5000。
        /// 自SolvoTec.02.00版本后，当此字段值非空时，配置工具中将只能设置相应偏移地址，如M0，
        /// 只能设置偏移为0；S513，只能设置513等；幅度较，当值为空时，沿用之前的方式，即配置工具
        /// 中可以设置任意偏移地址，仅点开的过程会根据M0换算为0等。
        /// </summary>
        public string StartValue { get; set; }

        /// <summary>
        /// This is set only from a ReadOnly child node during loading, and is false otherwise.
        /// </summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Modbus协议中，指定的对象
        /// </summary>
        public string MapObjectName { get; set; }

        /// <summary>
        /// Modbus协议中，指定的对象可访问的最小地址
        /// </summary>
        public int ValueMin { get; set; }

        /// <summary>
        /// Modbus协议中，指定的对象可访问的最大地址
        /// </summary>
        public int ValueMax { get; set; }
    }
}
