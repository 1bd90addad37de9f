/*
 * Finds the protocol description XML files in one shared folder under the public documents path
 * and serves them in three cached forms. A singleton instance holds a dictionary from file name to
 * document and, built from it, a dictionary from file name to protocol text. Static properties
 * each load one built-in protocol document on first use, and GetProtocolXmlObj picks among them by
 * file name or loads any other file fresh. GetProtocolInfos, cached by ProtocolFiles, reads each
 * file's box version range through DoneAboxVersion and returns the usable files as ProtocolInfo
 * records. No cache reloads by itself; setting the instance dictionaries or ProtocolFiles to null
 * makes the next read rebuild them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace SolvoTec.Business.ConfigDoc.DevConfig
{
    /// <summary>
    /// 设备通讯协议说明
    /// </summary>
    public class DevComProtocol
    {
        /// <summary>
        /// 通讯协议文件目录
        /// </summary>
        public static string ProtocolPath = GlbObj.Init.PublicDocPath + "\\PELTARO\\BoxManager\\ProtocolInfo\\";

        /// <summary>
        /// Backing field for the shared instance. It is created on the first read of Init and can
        /// be replaced or cleared through the setter, after which the next read builds a new
        /// instance.
        /// </summary>
        private static DevComProtocol _init;
        /// <summary>
        /// 实例化
        /// </summary>
        public static DevComProtocol Init
        {
            get
            {
                if (_init == null)
                {
                    // A new instance starts with both dictionaries unset, so its first reads scan
                    // the protocol folder again.
                    _init = new DevComProtocol();
                }
                return _init;
            }
            set
            {
                _init = value;
            }
        }

        /// <summary>
        /// 获取协议说明Dictionary(文件名，内容)
        /// 协议文件名格式:IFType-CompanyName-Protocol
        /// </summary>
        private Dictionary<string, string> _protocolname;
        public Dictionary<string, string> ProtocolName
        {
            get
            {
                if (_protocolname == null)
                {
                    var names = new Dictionary<string, string>();
                    // This reads ProtocolXmlDoc, so the first read of ProtocolName also triggers
                    // the folder scan, and its keys are exactly that dictionary's keys, e.g.
                    // "E-OMRON-FinsTCP".
                    foreach (var item in ProtocolXmlDoc)
                    {
                        XmlDocument doc = item.Value;
                        // Every loaded document must have an /Info/Protocol node; the entry's
                        // value is that node's text.
                        var name = doc.SelectSingleNode("/Info/Protocol").InnerText;
                        names.Add(item.Key, name);
                    }
                    _protocolname = names;
                }
                return _protocolname;
            }
            set { _protocolname = value; }
        }

        //Protocol Xml Configs Memeger
        private Dictionary<string, XmlDocument> _protocolxmldoc;
        public Dictionary<string, XmlDocument> ProtocolXmlDoc
        {
            get
            {
                if (_protocolxmldoc == null)
                {
                    var docs = new Dictionary<string, XmlDocument>();
                    // Directory.GetFiles throws if the folder is missing, and nothing in this
                    // getter catches it, so the exception reaches the caller of the property.
                    var files = Directory.GetFiles(ProtocolPath);
                    foreach (var item in files)
                    {
                        // The test looks for "S-" or "E-" anywhere in the full path, so it is
                        // looser than the three-part name check in GetProtocolInfos: a file named
                        // "E-FOO.xml" is loaded here but left out of ProtocolFiles.
                        if(item.Contains("S-") || item.Contains("E-")) {
                            XmlDocument doc = new XmlDocument();
                            // Load throws on a file that is not well-formed XML, and that
                            // exception leaves the property.
                            doc.Load(item);
                            // The key is the file name with its folder and every ".xml" removed:
                            // "...\ProtocolInfo\S-MODBUS-ModbusRtu.xml" becomes
                            // "S-MODBUS-ModbusRtu", the same form GetProtocolXmlObj accepts.
                            var protocolKey = item.Substring(item.LastIndexOf("\\") + 1).Replace(".xml", "");
                            docs.Add(protocolKey, doc);
                        }
                    }
                    _protocolxmldoc = docs;
                }
                return _protocolxmldoc;
            }
            set { _protocolxmldoc = value; }
        }

        #region 协议文件XmlDocument
        //ModbusTcp配置文件
        private static XmlDocument _ModbusTcpDoc;
        /// <summary>
        /// Each static property below loads one fixed file from ProtocolPath on its first read and
        /// returns that same XmlDocument afterwards, so all callers share one object. These objects
        /// are separate from the documents in ProtocolXmlDoc, which loads the same files again into
        /// other objects.
        /// </summary>
        public static XmlDocument ModbusTcpDoc
        {
            get
            {
                if (_ModbusTcpDoc == null)
                {
                    _ModbusTcpDoc = new XmlDocument();
                    _ModbusTcpDoc.Load(ProtocolPath + "E-MODBUS-ModbusTcp.xml");
                }
                return _ModbusTcpDoc;
            }
        }

        //OmronFinsTCP配置文件
        private static XmlDocument _omronfinstcp;
        public static XmlDocument OmronFinsTCP
        {
            get
            {
                if (_omronfinstcp == null)
                {
                    _omronfinstcp = new XmlDocument();
                    _omronfinstcp.Load(ProtocolPath + "E-OMRON-FinsTCP.xml");
                }
                return _omronfinstcp;
            }
        }

        //Siemens-S7_200Smart配置文件
        private static XmlDocument _s200smart;
        public static XmlDocument S200smart
        {
            get
            {
                if (_s200smart == null)
                {
                    _s200smart = new XmlDocument();
                    _s200smart.Load(ProtocolPath + "E-SIEMENS-S7_200Smart.xml");
                }
                return _s200smart;
            }
        }

        //Siemens-S7_300PLC配置文件
        private static XmlDocument _s300plc;
        public static XmlDocument S300PLC
        {
            get
            {
                if (_s300plc == null)
                {
                    _s300plc = new XmlDocument();
                    _s300plc.Load(ProtocolPath + "E-SIEMENS-S7_300PLC.xml");
                }
                return _s300plc;
            }
        }

        //Siemens-S7_1200PLC配置文件
        private static XmlDocument _s1200plc;
        public static XmlDocument S1200PLC
        {
            get
            {
                if (_s1200plc == null)
                {
                    _s1200plc = new XmlDocument();
                    _s1200plc.Load(ProtocolPath + "E-SIEMENS-S7_1200PLC.xml");
                }
                return _s1200plc;
            }
        }

        //Siemens-S7_1500PLC配置文件
        private static XmlDocument _s1500plc;
        public static XmlDocument S1500PLC
        {
            get
            {
                if (_s1500plc == null)
                {
                    _s1500plc = new XmlDocument();
                    _s1500plc.Load(ProtocolPath + "E-SIEMENS-S7_1500PLC.xml");
                }
                return _s1500plc;
            }
        }

        //Peltaro-PLC协议配置1
        private static XmlDocument _xde;
        public static XmlDocument XDE
        {
            get
            {
                if (_xde == null)
                {
                    _xde = new XmlDocument();
                    _xde.Load(ProtocolPath + "E-PELTARO-XDE.xml");
                }
                return _xde;
            }
        }

        //MitsubishPLC FX协议说明
        private static XmlDocument _mitsubishfx;
        public static XmlDocument MitsubishFX
        {
            get
            {
                if (_mitsubishfx == null)
                {
                    _mitsubishfx = new XmlDocument();
                    _mitsubishfx.Load(ProtocolPath + "S-MITSUBISHI-FX.xml");
                }
                return _mitsubishfx;
            }
        }

        //Siemens-S7_200PLC配置文件
        private static XmlDocument _s200plc;
        public static XmlDocument S200PLC
        {
            get
            {
                if (_s200plc == null)
                {
                    _s200plc = new XmlDocument();
                    _s200plc.Load(ProtocolPath + "S-SIEMENS-S7_200PLC.xml");
                }
                return _s200plc;
            }
        }

        //Modbus Rtu配置文件
        private static XmlDocument _modbusrtu;
        public static XmlDocument ModbusRtu
        {
            get
            {
                if (_modbusrtu == null)
                {
                    _modbusrtu = new XmlDocument();
                    _modbusrtu.Load(ProtocolPath + "S-MODBUS-ModbusRtu.xml");
                }
                return _modbusrtu;
            }
        }

        //Peltaro-XC3Modbus配置文件
        private static XmlDocument _xc3modbus;
        public static XmlDocument XC3Modbus
        {
            get
            {
                if (_xc3modbus == null)
                {
                    _xc3modbus = new XmlDocument();
                    _xc3modbus.Load(ProtocolPath + "S-PELTARO-XC3_Modbus.xml");
                }
                return _xc3modbus;
            }
        }

        //Peltaro-XD3Modbus配置文件
        private static XmlDocument _xd3modbus;
        public static XmlDocument XD3Modbus
        {
            get
            {
                if (_xd3modbus == null)
                {
                    _xd3modbus = new XmlDocument();
                    _xd3modbus.Load(ProtocolPath + "S-PELTARO-XD3_Modbus.xml");
                }
                return _xd3modbus;
            }
        }

        //Peltaro-XD5Modbus配置文件
        private static XmlDocument _xd5modbus;
        public static XmlDocument XD5Modbus
        {
            get
            {
                if (_xd5modbus == null)
                {
                    _xd5modbus = new XmlDocument();
                    _xd5modbus.Load(ProtocolPath + "S-PELTARO-XD5_Modbus.xml");
                }
                return _xd5modbus;
            }
        }

        #endregion

        #region 协议文件相关操作

        /// <summary>
        /// 返回对应协议文件的XML对象
        /// </summary>
        /// <param name="protolfileName"></param>
        /// <returns></returns>
        public static XmlDocument GetProtocolXmlObj(string protolfileName)
        {
            try
            {
                // The name must be given without ".xml" and must match one of these cases exactly,
                // including letter case, to get the shared cached document.
                switch (protolfileName)
                {
                    case "E-MODBUS-ModbusTcp":
                        return ModbusTcpDoc;
                    case "E-OMRON-FinsTCP":
                        return OmronFinsTCP;
                    case "E-SIEMENS-S7_200Smart":
                        return S200smart;
                    case "E-SIEMENS-S7_300PLC":
                        return S300PLC;
                    case "E-SIEMENS-S7_1200PLC":
                        return S1200PLC;
                    case "E-SIEMENS-S7_1500PLC":
                        return S1500PLC;
                    case "E-PELTARO-XDE":
                        return XDE;
                    case "S-MITSUBISHI-FX":
                        return MitsubishFX;
                    case "S-MODBUS-ModbusRtu":
                        return ModbusRtu;
                    case "S-SIEMENS-S7_200PLC":
                        return S200PLC;
                    case "S-PELTARO-XC3_Modbus":
                        return XC3Modbus;
                    case "S-PELTARO-XD3_Modbus":
                        return XD3Modbus;
                    case "S-PELTARO-XD5_Modbus":
                        return XD5Modbus;
                }
                // Any other name loads a new, uncached document on every call, e.g. "S-ABC-X"
                // reads ProtocolPath + "S-ABC-X.xml" each time.
                XmlDocument otherdoc = new XmlDocument();
                otherdoc.Load(ProtocolPath + protolfileName + ".xml");
                return otherdoc;
            }
            catch
            {
                // Any failure, whether a missing file, malformed XML or a failed load inside a
                // static property, surfaces as this one exception with a Chinese and English
                // message pair. The original exception is not attached as InnerException.
                throw new Exception(MLanguage.Switch("加载协议文件失败", "Load protocol file failed"));
            }
        }

        /// <summary>
        /// 分割协议的文件名
        /// </summary>
        /// <param name="ptolnmae"></param>
        /// <param name="selectNo"></param>
        /// <returns></returns>
        public static string SplitProtocolName(string ptolnmae, int selectNo)
        {
            // After every ".xml" is removed, the name must split on '-' into exactly three parts,
            // and selectNo 1, 2 or 3 picks one. "S-SIEMENS-S7_200PLC.xml" with 3 gives
            // "S7_200PLC". A part containing another hyphen makes four parts and an empty result,
            // as does any selectNo outside 1 to 3.
            ptolnmae = ptolnmae.Replace(".xml", "");
            var split = ptolnmae.Split('-');
            if (split.Length == 3)
            {
                switch (selectNo)
                {
                    case 1: return split[0];
                    case 2: return split[1];
                    case 3: return split[2];
                }
            }
            return "";
        }

        /// <summary>
        /// Static cache of GetProtocolInfos. It is built on the first read of ProtocolFiles and
        /// kept until the setter replaces it, so files added to the folder later stay unseen until
        /// then.
        /// </summary>
        private static List<ProtocolInfo> _protocolfiles;
        public static List<ProtocolInfo> ProtocolFiles { get { if (_protocolfiles == null) { _protocolfiles = GetProtocolInfos(); } return _protocolfiles; } set { _protocolfiles = value; } }

        public static ABoxVersion DoneAboxVersion(string aboxvstr)
        {
            try
            {
                // Every "V" is removed and the rest is split on '.', so "V2.0.15" becomes 2, 0 and
                // 15. Fewer than three parts, or a part that is not numeric, throws inside the try
                // and yields 0.
                var aboxv = aboxvstr.Replace("V", "").Split(new char[] { '.' });
                var v1 = Convert.ToInt32(aboxv[0]);
                var v2 = Convert.ToInt32(aboxv[1]);
                var v3 = Convert.ToInt32(aboxv[2]);
                // The checks run in order on the parsed numbers: 2.0.15 maps to MQTT2_0_10 since
                // 15 < 20, 2.0.20 maps to MQTT2_0_20, and any 1.x.y maps to Old23. "V1.2" still
                // returns 0, because the third part is read before the first is tested.
                if (v1 == 1) return ABoxVersion.Old23;
                if (v1 == 2 && v2 == 0 && v3 < 20) return ABoxVersion.MQTT2_0_10;
                if (v1 == 2 && v2 == 0 && v3 >= 20) return ABoxVersion.MQTT2_0_20;
                if (v1 == 2 && v2 == 1) return ABoxVersion.MQTT2_1_0;
                if (v1 == 2 && v2 == 2) return ABoxVersion.MQTT2_2_0;
                if (v1 == 2 && v2 == 3) return ABoxVersion.MQTT2_3_0;
                // A first part above 2000 maps to ABoxFuture; values such as 2.4.0 or 3.0.0 match
                // no rule and fall through.
                if (v1 > 2000) return ABoxVersion.ABoxFuture;
            }
            catch
            {
            }
            // The literal 0 converts implicitly to ABoxVersion and marks an unrecognized string;
            // GetProtocolInfos drops any file whose minimum version comes back as 0.
            return 0;
        }

        /// <summary>
        /// 读取协议文件
        /// </summary>
        /// <returns></returns>
        public static List<ProtocolInfo> GetProtocolInfos()
        {
            // An empty folder gives an empty list, while a missing folder makes Directory.GetFiles
            // throw out of this method.
            List<ProtocolInfo> pis = new List<ProtocolInfo>();
            var files = Directory.GetFiles(ProtocolPath);
            if (files.Length >= 1)
            {
                // One XmlDocument is reused for every file; each Load replaces its previous
                // content, so nothing carries over from one file to the next.
                XmlDocument doc = new XmlDocument();
                foreach (var item in files)
                {
                    ProtocolInfo info = new ProtocolInfo();
                    var fn = item.Substring(item.LastIndexOf("\\") + 1);
                    // Only names that split into exactly three parts and start with "E" or "S" are
                    // read; any other file in the folder is skipped without error.
                    if (DevComProtocol.SplitProtocolName(fn, 1) == "E")
                    {
                        try
                        {
                            doc.Load(item);
                            // /Info/AboxVersion supplies the lowest supported box version and
                            // /Info/AboxMaxVersion the highest. A missing AboxVersion node throws
                            // here, and the outer catch drops the file.
                            var minVersion = doc.SelectSingleNode("/Info/AboxVersion").InnerXml;
                            string maxVersion = "";
                            // A missing AboxMaxVersion node makes InnerXml throw on null. The
                            // inner catch leaves the string empty, which below means no upper
                            // limit (ABoxFuture).
                            try { maxVersion = doc.SelectSingleNode("/Info/AboxMaxVersion").InnerXml; } catch { }
                            info.MinVersion = DoneAboxVersion(minVersion);
                            // An AboxMaxVersion that DoneAboxVersion cannot parse is still stored,
                            // as 0, since only MinVersion is checked before the file is added.
                            if (string.IsNullOrEmpty(maxVersion))
                                info.MaxVersion = ABoxVersion.ABoxFuture;
                            else info.MaxVersion = DoneAboxVersion(maxVersion);
                            // For example, a file with AboxVersion "V2.1.0" and no AboxMaxVersion
                            // is listed with the range MQTT2_1_0 to ABoxFuture; one with "V3.0.0"
                            // is left out.
                            if (info.MinVersion != 0)
                            {
                                info.FileIFType = "E";
                                info.FileName = fn;
                                info.FilePath = item;
                                pis.Add(info);
                            }
                        }
                        catch { }
                    }
                    // Same steps as the "E" branch, differing only in the FileIFType recorded.
                    // Both tests run for each file, but at most one can match.
                    if (DevComProtocol.SplitProtocolName(fn, 1) == "S")
                    {
                        try
                        {
                            doc.Load(item);
                            var minVersion = doc.SelectSingleNode("/Info/AboxVersion").InnerXml;
                            string maxVersion = "";
                            try { maxVersion = doc.SelectSingleNode("/Info/AboxMaxVersion").InnerXml; } catch { }
                            info.MinVersion = DevComProtocol.DoneAboxVersion(minVersion);
                            if (string.IsNullOrEmpty(maxVersion))
                                info.MaxVersion = ABoxVersion.ABoxFuture;
                            else info.MaxVersion = DevComProtocol.DoneAboxVersion(maxVersion);
                            if (info.MinVersion != 0)
                            {
                                info.FileIFType = "S";
                                info.FileName = fn;
                                info.FilePath = item;
                                pis.Add(info);
                            }
                        }
                        catch { }
                    }
                }
            }
            // The list keeps the order returned by Directory.GetFiles, which does not guarantee
            // sorting.
            return pis;
        }

        #endregion
    }

    /// <summary>
    /// 协议文件信息
    /// </summary>
    public class ProtocolInfo
    {
        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// 文件路径
        /// </summary>
        public string FilePath { get; set; }
        /// <summary>
        /// 最小盒子版本
        /// </summary>
        public ABoxVersion MinVersion { get; set; }
        /// <summary>
        /// 最大盒子版本
        /// </summary>
        public ABoxVersion MaxVersion { get; set; }
        /// <summary>
        /// 文件IF类型  E/S
        /// </summary>
        public string FileIFType { get; set; }
    }
}
