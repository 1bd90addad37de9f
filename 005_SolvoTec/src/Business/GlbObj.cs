/*
 * This part's shared state. BoxUser sets IsRemote before it connects a box (true for a remote box
 * reached over MQTT, false for one on the LAN), and the pages read it to pick the link. The program folder holds the
 * tools under modules/, the public documents folder holds the XNet client configuration, whose relay server address is also the
 * host of the SIM-card service.
 */
using System;
using System.Xml;

namespace SolvoTec.Business
{
    public class GlbObj
    {
        private static GlbObj _init;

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
            set { _init = value; }
        }

        /// <summary>
        /// 是否远程操作
        /// </summary>
        public bool IsRemote { get; set; }

        /// <summary>
        /// 公共文档目录
        /// </summary>
        public string PublicDocPath
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments); }
        }

        /// <summary>
        /// 程序目录（工具生成的配置文件放在这里）
        /// </summary>
        public string ApplicationPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/'); }
        }

        /// <summary>
        /// 配置工具目录（modules 子目录所在处，即程序目录）
        /// </summary>
        public string ConfigToolPath
        {
            get { return ApplicationPath; }
        }

        /// <summary>
        /// 是否32位系统
        /// </summary>
        public bool Sysx86
        {
            get { return !Environment.Is64BitOperatingSystem; }
        }

        /// <summary>
        /// 读取XNet服务器地址
        /// </summary>
        public string GetXNetServerAddress()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(PublicDocPath + @"\PELTARO\XNET\COMCfg.xml");
            return xmlDoc.SelectSingleNode("Config/RemoteCfg/DispatchServerName").InnerXml;
        }
    }
}
