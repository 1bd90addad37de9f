/*
 * The state this library shares between its windows: which device is open (ID, password, remote
 * or LAN), the version registers read from an XNet gateway and the level derived from them, and
 * the folders the program and the installed configuration tool live in. BoxUser sets IsRemote,
 * DeviceID, DevPassWord, DevType, HardVersion and SoftVersion1-3 before it opens a window here.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;

namespace BoxV2_02.Business
{
    public class GlbObj
    {
        private static GlbObj _init;

        /// <summary>
        /// Lazy singleton; assigning null makes the next read start over with a new object.
        /// </summary>
        public static GlbObj Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new GlbObj();
                }
                return _init;
            }
            set
            {
                _init = value;
            }
        }

        /// <summary>
        /// Version thresholds of the 2.0 pages, on the VersionInfo scale.
        /// </summary>
        public enum VersionType
        {
            V213 = ABoxVersion.MQTT2_1_0,
            Hv3_SV140 = ABoxVersion.MQTT2_1_0
        }

        /// <summary>
        /// Firmware from which the 2.0 command window uses the ALi page.
        /// </summary>
        public enum EVersonInfo
        {
            ALiyun = ABoxVersion.MQTT2_0_20
        }

        /// <summary>
        /// Firmware from which the command page reads the maxnum2 limit.
        /// </summary>
        public enum EnumVersionInfo
        {
            V021M = ABoxVersion.MQTT2_1_0
        }

        /// <summary>
        /// True when the device is reached through the server, false on the local network.
        /// </summary>
        public bool IsRemote { get; set; }

        public string DeviceID { get; set; }

        public string DevPassWord { get; set; }

        /// <summary>
        /// Device type register (XNet register 10): 1, 2 or 3 for the models of the 2.0 gateway.
        /// </summary>
        public int DevType { get; set; }

        /// <summary>
        /// The model name of DevType as OperationParam.xml lists it, else "ABox".
        /// </summary>
        public string DevTypeStr
        {
            get
            {
                try
                {
                    if (LoadParam.Init.DeviceTypeMap.ContainsKey(DevType.ToString()))
                        return LoadParam.Init.DeviceTypeMap[DevType.ToString()];
                }
                catch { }
                return "ABox";
            }
        }

        /// <summary>
        /// Hardware version and the three parts of the software version (XNet register 105).
        /// </summary>
        public int HardVersion { get; set; }
        public int SoftVersion1 { get; set; }
        public int SoftVersion2 { get; set; }
        public int SoftVersion3 { get; set; }

        /// <summary>
        /// The firmware level of the open XNet gateway, from the software version parts, in the
        /// order BoxUser classifies them: 1.0.23, 1.0.25, other 1.0.x (0), 2.0.x below and from
        /// 20, 2.1.x, and the special families 1000, 1002, 1003.
        /// </summary>
        public VersionInfo VersionInfo
        {
            get
            {
                if (SoftVersion1 == 1 && SoftVersion2 == 0 && SoftVersion3 == 23) return ABoxVersion.Old23;
                if (SoftVersion1 == 1 && SoftVersion2 == 0 && SoftVersion3 == 25) return ABoxVersion.Old25;
                if (SoftVersion1 == 1 && SoftVersion2 == 0) return 0;
                if (SoftVersion1 == 2 && SoftVersion2 == 0 && SoftVersion3 < 20) return ABoxVersion.MQTT2_0_10;
                if (SoftVersion1 == 2 && SoftVersion2 == 0) return ABoxVersion.MQTT2_0_20;
                if (SoftVersion1 == 2 && SoftVersion2 == 1) return ABoxVersion.MQTT2_1_0;
                if (SoftVersion1 == 1000) return ABoxVersion.NornedorABox;
                if (SoftVersion1 == 1002) return ABoxVersion.CHABox;
                if (SoftVersion1 == 1003) return ABoxVersion.LXABox;
                return ABoxVersion.Other;
            }
        }

        /// <summary>
        /// True on a 32-bit Windows, where the 32-bit helper programs are started.
        /// </summary>
        public bool Sysx86 { get { return !Environment.Is64BitOperatingSystem; } }

        /// <summary>
        /// The folder of the running program.
        /// </summary>
        public string ApplicationPath { get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/'); } }

        /// <summary>
        /// The public documents folder, where the configuration tool keeps PELTARO\XNET and
        /// PELTARO\BoxManager.
        /// </summary>
        public string PublicDocPath { get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments); } }

        /// <summary>
        /// The folder of the configuration tool, which holds modules\ABox\element (frpc, VCom
        /// drivers). The program is installed inside it, so this is the program's folder.
        /// </summary>
        public string ConfigToolPath { get { return ApplicationPath; } }

        /// <summary>
        /// The relay server address the local XNet service uses
        /// (Config/RemoteCfg/DispatchServerName of PELTARO\XNET\COMCfg.xml); empty when the file
        /// cannot be read.
        /// </summary>
        public string GetXNetServerAddress()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(PublicDocPath + "\\PELTARO\\XNET\\COMCfg.xml");
                return doc.SelectSingleNode("Config/RemoteCfg/DispatchServerName").InnerText;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// When this library was built: the last write time of its assembly file.
        /// </summary>
        public DateTime GetAppCreateTime()
        {
            return File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location);
        }
    }
}
