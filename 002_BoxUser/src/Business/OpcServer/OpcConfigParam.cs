/*
 * Loads the local server's settings from an XML file into properties and writes them back.
 * ReadConfigParam must run first because it keeps the loaded XmlDocument. WriteConfigParam edits
 * that same document in place and saves it to the same path, so nodes it does not touch are kept.
 * One instance is shared through Init; OpcTask reads the TCP ports from it and stores the
 * signed-in account in it before starting the server.
 */
using System;
using System.Xml;
using System.IO;

namespace BoxUser.Business.OpcServer
{
    public class OpcConfigParam
    {
        private static OpcConfigParam _init;
        /// <summary>
        /// The instance is created on the first read of Init; assigning Init replaces the shared
        /// instance for all callers.
        /// </summary>
        public static OpcConfigParam Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new OpcConfigParam();
                }
                return _init;
            }
            set
            {
                _init = value;
            }
        }

        public string MqttSysHost { get; set; }
        public int MqttSysPort { get; set; }

        public string MqttDataHost { get; set; }
        public int MqttDataPort { get; set; }
        public string MqttDataLoginame { get; set; }
        public string MqttDataPassword { get; set; }

        public string FileCloudHost { get; set; }
        public int FileCloudPort { get; set; }
        public string FileCloudToken { get; set; }

        public bool IsPowerBoot { get; set; }

        public int TcpComPort { get; set; }
        public int TcpLogPort { get; set; }

        public DateTime ConfigTime { get; set; }

        public string UserName { get; set; }
        public string LoginPassword { get; set; }

        /// <summary>
        /// A relative path, so the file is looked up against the process's working directory.
        /// </summary>
        private string xmlfilepath = Path.Combine("modules", "OPCServer", "OpcConfig.xml");


        public XmlDocument XmlDoc { get; set; }
        /// <summary>
        /// 读取文档的基本参数
        /// </summary>
        public void ReadConfigParam()
        {
            // XmlDoc is replaced before loading, so a failed load leaves an empty document behind,
            // and a later WriteConfigParam then fails on the missing nodes.
            XmlDoc = new XmlDocument();
            XmlDoc.Load(xmlfilepath);

            // Each path must exist. SelectSingleNode returns null for a missing node, and reading
            // InnerXml on it then throws, which ends the load at that field.
            MqttSysHost = XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttSysInfo/Host").InnerText;
            // Ports and flags throw FormatException when the node text is not a number or
            // True/False.
            MqttSysPort = Convert.ToInt32(XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttSysInfo/Port").InnerXml);

            MqttDataHost = XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttData/Host").InnerText;
            MqttDataPort = Convert.ToInt32(XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttData/Port").InnerXml);
            MqttDataLoginame= XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttData/UserName").InnerText;
            MqttDataPassword = XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttData/Password").InnerText;

            FileCloudHost = XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/FileCloudServer/Host").InnerText;
            FileCloudPort = Convert.ToInt32(XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/FileCloudServer/Port").InnerXml);
            FileCloudToken = XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/FileCloudServer/SevToken").InnerText;

            IsPowerBoot = Convert.ToBoolean(XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/IsPowerBoot").InnerXml);
            TcpComPort = Convert.ToInt32(XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/TcpPort/ComPort").InnerXml);
            TcpLogPort = Convert.ToInt32(XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/TcpPort/LogPort").InnerXml);

            string cttstr = XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/ConfigTime").InnerXml;
            // The stamp must be exactly yyyy-MM-dd HH:mm:ss, the same format WriteConfigParam
            // writes.
            ConfigTime = DateTime.ParseExact(cttstr, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture);

            UserName = XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/UserInfo/UserName").InnerText;
            LoginPassword = XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/UserInfo/Password").InnerText;
        }

        public void WriteConfigParam()
        {
            // Text values are set through InnerText, so & and < are escaped when the document is
            // saved.
            XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttSysInfo/Host").InnerText=MqttSysHost;
            XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttSysInfo/Port").InnerXml = MqttSysPort.ToString();

            XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttData/Host").InnerText = MqttDataHost;
            XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttData/Port").InnerXml= MqttDataPort.ToString();
            XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttData/UserName").InnerText = MqttDataLoginame;
            XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttData/Password").InnerText =MqttDataPassword;

            XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/FileCloudServer/Host").InnerText = FileCloudHost;
            XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/FileCloudServer/Port").InnerXml = FileCloudPort.ToString();
            XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/FileCloudServer/SevToken").InnerText = FileCloudToken;

            // bool.ToString writes True or False, which Convert.ToBoolean reads back on the next
            // load.
            XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/IsPowerBoot").InnerXml = IsPowerBoot.ToString();
            XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/TcpPort/ComPort").InnerXml = TcpComPort.ToString();
            XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/TcpPort/LogPort").InnerXml=TcpLogPort.ToString();

            // Stamps the time of saving instead of the ConfigTime property; the property is
            // refreshed only by the next ReadConfigParam.
            XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/ConfigTime").InnerXml = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/UserInfo/UserName").InnerText = UserName;
            XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/UserInfo/Password").InnerText = LoginPassword;

            
            // Saves to the same relative path the load used.
            XmlDoc.Save(xmlfilepath);
        }
    }
}
