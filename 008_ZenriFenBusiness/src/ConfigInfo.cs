/*
 * The server's settings, read from modules/OPCServer/OpcConfig.xml under the working folder (the
 * tool starts the program from its own folder and writes this file before each start).
 */
using System;
using System.IO;
using System.Xml;

namespace ZenriFen.Business
{
    public class ConfigInfo
    {
        private static ConfigInfo _init;
        public static ConfigInfo Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new ConfigInfo();
                }
                return _init;
            }
            set
            {
                _init = value;
            }
        }

        public string MqttSysHost { get; set; }

        public string MqttDataHost { get; set; }
        public int MqttDataPort { get; set; }
        public string MqttDataLoginame { get; set; }
        public string MqttDataPassword { get; set; }

        public string FileCloudHost { get; set; }
        public int FileCloudPort { get; set; }
        public string FileCloudToken { get; set; }

        public int TcpComPort { get; set; }
        public int TcpLogPort { get; set; }

        public string UserName { get; set; }
        public string LoginPassword { get; set; }

        private string xmlfilepath = Path.Combine("modules", "OPCServer", "OpcConfig.xml");

        /// <summary>
        /// 读取文档的基本参数
        /// </summary>
        public void ReadConfigParam()
        {
            XmlDocument XmlDoc = new XmlDocument();
            XmlDoc.Load(xmlfilepath);

            MqttSysHost = XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttSysInfo/Host").InnerText;

            MqttDataHost = XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttData/Host").InnerText;
            MqttDataPort = Convert.ToInt32(XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttData/Port").InnerXml);
            MqttDataLoginame = XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttData/UserName").InnerText;
            MqttDataPassword = XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttData/Password").InnerText;

            FileCloudHost = XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/FileCloudServer/Host").InnerText;
            FileCloudPort = Convert.ToInt32(XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/FileCloudServer/Port").InnerXml);
            FileCloudToken = XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/FileCloudServer/SevToken").InnerText;

            TcpComPort = Convert.ToInt32(XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/TcpPort/ComPort").InnerXml);
            TcpLogPort = Convert.ToInt32(XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/TcpPort/LogPort").InnerXml);

            UserName = XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/UserInfo/UserName").InnerText;
            LoginPassword = XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/UserInfo/Password").InnerText;
        }
    }
}
