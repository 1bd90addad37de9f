/*
 * Builds an in-memory model of PLC protocols from the XML documents in
 * DevComProtocol.Init.ProtocolXmlDoc, once, when the shared PlcComm is first created. Each
 * document becomes a PlcComProtocol with a version range and one PlcObjFormat per data format.
 * Each format holds PlcObject entries. Objects link back to their format and formats to their
 * protocol, so an object's increment and decimal limit fall back to the format's values when the
 * object sets none. GetPlcComProtocol looks a protocol up by the key it was loaded under.
 */
using BoxV2_02.Business.ConfigDoc.DevConfig;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

namespace BoxV2_02.Business.ConfigDoc
{
    public class PlcComm
    {
        /// <summary>
        /// Filled only by the constructor, in the order ProtocolXmlDoc enumerates its documents.
        /// </summary>
        public List<PlcComProtocol> ProtocolList = new List<PlcComProtocol>();

        private static PlcComm _init;
        /// <summary>
        /// This is a lazy singleton with no locking. The XML is parsed when Init is first read, so
        /// ProtocolXmlDoc must already hold the documents at that point.
        /// </summary>
        public static PlcComm Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new PlcComm();
                }
                return PlcComm._init;
            }
            set
            {
                PlcComm._init = value;
            }
        }

        public PlcComm()
        {
            try
            {
                // A document that fails at any step is dropped whole by the inner catch, and the
                // rest still load. An exception from ProtocolXmlDoc itself leaves the protocols
                // loaded so far.
                foreach (var item in DevComProtocol.Init.ProtocolXmlDoc)
                {
                    try
                    {
                        XmlDocument plcdoc = item.Value;
                        PlcComProtocol plc = new PlcComProtocol();
                        // These five /Info nodes are required. SelectSingleNode gives null for a
                        // missing one, and reading InnerText then throws, which drops the
                        // protocol.
                        plc.ProtocolName = plcdoc.SelectSingleNode("/Info/Protocol").InnerText;
                        plc.FileName = item.Key;
                        plc.Brand = plcdoc.SelectSingleNode("/Info/Brand").InnerText;
                        plc.BusName = plcdoc.SelectSingleNode("/Info/BusName").InnerText;
                        plc.Interface = plcdoc.SelectSingleNode("/Info/Interface").InnerText;
                        plc.MinVersion = plcdoc.SelectSingleNode("/Info/AboxVersion").InnerText;
                        // AboxMaxVersion is optional; without it the upper bound becomes
                        // "V99999.0.0".
                        try
                        {
                            plc.MaxVersion = plcdoc.SelectSingleNode("/Info/AboxMaxVersion").InnerText;
                        }
                        catch { plc.MaxVersion = "V99999.0.0"; }
                        XmlNode formatNode = plcdoc.SelectSingleNode("/Info/DataFormat");
                        // Each child element of DataFormat is one format, named by its tag.
                        // Without a DataFormat node, formatNode is null, the loop throws and the
                        // protocol is dropped.
                        foreach (XmlNode format in formatNode)
                        {
                            if (format.NodeType != XmlNodeType.Element) continue;
                            PlcObjFormat plcformat = new PlcObjFormat();
                            plcformat.FormatName = format.Name;
                            plcformat.Protocol = plc;
                            // These defaults apply when the format element lacks the matching
                            // attribute.
                            plcformat.Increment = 1;
                            plcformat.MaxDecimalNum = 7;
                            plcformat.MaxNumOneCmd = 99999;
                            plcformat.ObjectNumScale = 2;
                            // maxnum2 wins in either attribute order. Once maxnum2 is read, bl
                            // blocks a later maxNumOneCmd, and a later maxnum2 overwrites an
                            // earlier value. Example: maxNumOneCmd="64" with maxnum2="32" gives
                            // 32, and so does the reverse order.
                            bool bl = false;
                            foreach (var fo in format.Attributes)
                            {
                                XmlAttribute fe = fo as XmlAttribute;
                                switch (fe.Name)
                                {
                                    case "increment":
                                        // A non-numeric attribute value throws here and drops the
                                        // whole protocol.
                                        plcformat.Increment = Convert.ToDouble(fe.Value, CultureInfo.InvariantCulture);
                                        break;
                                    case "maxDecimalNum":
                                        plcformat.MaxDecimalNum = Convert.ToInt32(fe.Value);
                                        break;
                                    case "maxNumOneCmd":
                                        if (!bl) plcformat.MaxNumOneCmd = Convert.ToInt32(fe.Value);
                                        break;
                                    case "maxnum2":
                                        plcformat.MaxNumOneCmd = Convert.ToInt32(fe.Value);
                                        bl = true;
                                        break;
                                    case "objectNumScale":
                                        plcformat.ObjectNumScale = Convert.ToInt32(fe.Value);
                                        break;
                                    default:
                                        break;
                                }
                            }
                            foreach (XmlNode formNode in format)
                            {
                                if (formNode.NodeType != XmlNodeType.Element) continue;
                                PlcObject plcobj = new PlcObject();
                                plcobj.ObjectName = formNode.Name;
                                // Every element whose name contains "DB" becomes one object named
                                // "DB". The first such element is kept and later ones are skipped.
                                // Example: DB1 followed by DB2 gives a single DB entry carrying
                                // DB1's attributes.
                                if (plcobj.ObjectName.Contains("DB"))
                                {
                                    if (plcformat.GetContainDB() != null) continue;
                                    plcobj.ObjectName = "DB";
                                }
                                foreach (var fo in formNode.Attributes)
                                {
                                    XmlAttribute fe = fo as XmlAttribute;
                                    switch (fe.Name)
                                    {
                                        case "increment":
                                            // Stored as text so that PlcObject can tell an absent
                                            // attribute (null, use the format's value) from one
                                            // that was set.
                                            plcobj.IncrementStr = fe.Value;
                                            break;
                                        case "maxDecimalNum":
                                            plcobj.MaxDecimalNumStr = fe.Value;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                // Defaults that child elements below may override. MapObjectName
                                // starts as the object's own name.
                                plcobj.ViewPower = "10";
                                plcobj.StartValue = "";
                                plcobj.MapObjectName = plcobj.ObjectName;
                                plcobj.ValueMin = 0;
                                plcobj.ValueMax = 0;
                                foreach (XmlNode no in formNode.ChildNodes)
                                {
                                    if (no.Name == "ViewPower") plcobj.ViewPower = no.InnerText;
                                    else if (no.Name == "StartValue") plcobj.StartValue = no.InnerText;
                                    else if (no.Name == "MapObject")
                                    {
                                        // A MapObject element without a name attribute throws and
                                        // drops the protocol.
                                        plcobj.MapObjectName = no.Attributes["name"].Value;
                                        foreach (XmlNode map in no.ChildNodes)
                                        {
                                            // ValueMin and ValueMax stay 0 unless the map gives
                                            // them; non-integer text throws.
                                            if (map.Name == "ValueMin") plcobj.ValueMin = Convert.ToInt32(map.InnerText);
                                            else if (map.Name == "ValueMax") plcobj.ValueMax = Convert.ToInt32(map.InnerText);
                                        }
                                    }
                                    else if (no.Name == "ReadOnly")
                                    {
                                        plcobj.ReadOnly = Convert.ToBoolean(no.InnerText);
                                    }
                                }
                                // This back-reference is what the Increment and MaxDecimalNum
                                // fallbacks read.
                                plcobj.ObjFormat = plcformat;
                                plcformat.PlcObjectList.Add(plcobj);
                            }
                            plc.DataFormat.Add(plcformat);
                        }
                        ProtocolList.Add(plc);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Compares against the ProtocolXmlDoc key stored as FileName, case-sensitively. Returns
        /// the first match, or null.
        /// </summary>
        public PlcComProtocol GetPlcComProtocol(string filename)
        {
            foreach (var item in ProtocolList)
            {
                if (filename == item.FileName)
                    return item;
            }
            return null;
        }
    }

    public class PlcComProtocol
    {
        private string _brand;

        public string ProtocolName { get; set; }
        public string FileName { get; set;}
        public string Brand { get; set; }
        /// <summary>
        /// Matches the upper-cased Brand by substring and passes a Chinese and an English label to
        /// MLanguage.Switch. An unrecognised brand is returned as it is.
        /// </summary>
        public string BrandShow
        {
            get
            {
                string str = Brand.ToUpper();
                if (str.Contains("MITSUBISHI")) return MLanguage.Switch("三菱","MITSUBISHI");
                else if (str.Contains("OMRON")) return MLanguage.Switch("欧姆龙", "OMRON");
                else if (str.Contains("PELTARO")) return MLanguage.Switch("信捷", "PELTARO");
                else if (str.Contains("SIEMENS")) return MLanguage.Switch("西门子", "SIEMENS");
                else if (str.Contains("DELTA")) return MLanguage.Switch("台达", "Delta");
                else return Brand;
            }
        }
        public string BusName { get; set; }

        /// <summary>
        /// Unlike BrandShow, these tests are case-sensitive. "FX" must match exactly, while the
        /// others match by substring in this order, so "FX5U" is caught by the first test.
        /// </summary>
        public string BusNameShow
        {
            get
            {
                if (BusName.Contains("FX5U")) return MLanguage.Switch("FX5U系列", "FX5U Series");
                else if (BusName == "FX") return MLanguage.Switch("FX3U/3G系列", "FX3U/3G Series");
                else if (BusName.Contains("XC3_Modbus")) return MLanguage.Switch("XC_Modbus系列", "XC_Modbus Series");
                else if (BusName.Contains("XD5_Modbus")) return MLanguage.Switch("XD/XL/XG系列(Modbus)", "XD/XL/XG Series");
                else if (BusName.Contains("ModbusEx")) return MLanguage.Switch("XD/XL/XG系列(ModbusTcpEx)", "XD/XL/XG Series(ModbusTcpEx)");
                else return BusName;
            }
        }
        public string Interface { get; set; }

        private string _minversion;

        public string MinVersion
        {
            get { return _minversion; }
            // Setting the text also recomputes MinVersionInfo through
            // DevComProtocol.DoneAboxVersion, so the two agree unless MinVersionInfo is later
            // assigned directly.
            set {
                MinVersionInfo = DevComProtocol.DoneAboxVersion(value);
                _minversion = value; }
        }

        private string _maxversion;

        public string MaxVersion
        {
            get { return _maxversion; }
            set {
                MaxVersionInfo = DevComProtocol.DoneAboxVersion(value);
                _maxversion = value;
            }
        }

        public ABoxVersion MinVersionInfo { get; set; }

        public ABoxVersion MaxVersionInfo { get; set; }

        public List<PlcObjFormat> DataFormat = new List<PlcObjFormat>();
    }

    public class PlcObjFormat
    {
        public PlcComProtocol Protocol { get; set; }
        public string FormatName { get; set; }
        public double Increment { get; set; }
        public int MaxDecimalNum { get; set; }
        public int MaxNumOneCmd { get; set; }
        public int ObjectNumScale { get; set; }
            
        public List<PlcObject> PlcObjectList = new List<PlcObject>();

        /// <summary>
        /// Uses a substring match, so any name containing "DB" counts. The loader uses this to keep
        /// a single DB entry per format.
        /// </summary>
        public PlcObject GetContainDB()
        {
            foreach (var item in PlcObjectList)
            {
                if (item.ObjectName.Contains("DB"))
                    return item;
            }
            return null;
        }
    }

    public class PlcObject
    {
        public PlcObjFormat ObjFormat { get; set; }
        public string ObjectName { get; set; }

        public string IncrementStr { get; set; }
        public string MaxDecimalNumStr { get; set; }

        /// <summary>
        /// Returns the object's own value when one was set, else the format's. A non-numeric
        /// IncrementStr throws on every read, because it is parsed each time.
        /// </summary>
        public double Increment
        {
            get { 
                if (IncrementStr==null) return ObjFormat.Increment;
                else return Convert.ToDouble(IncrementStr, CultureInfo.InvariantCulture);
            }
        }

        public int MaxDecimalNum
        {
            get
            {
                if (MaxDecimalNumStr == null) return ObjFormat.MaxDecimalNum;
                else return Convert.ToInt32(MaxDecimalNumStr);
            }
        }

        /// <summary>
        /// Kept as text read from XML; the loader starts ViewPower at "10" and StartValue empty.
        /// </summary>
        public string ViewPower { get; set; }
        public string StartValue { get; set; }
        public bool ReadOnly { get; set; }
        public string MapObjectName { get; set; }
        public int ValueMin {get;set;}
        public int ValueMax { get; set; }
    }
}
