/*
 * Holds the program-wide state the windows share: the version registers read from the device that
 * is being configured, whether it is reached remotely, whether the user window (not the single
 * mode) is running, the online-check client, the paths of the local XNet configuration, of the
 * data and of the install folder, and the 32-bit flag of the frp client. App fills OnlineCheckObj
 * at start from OperationParam.xml (/NoteInfo/OnlineCheck/{Host,Port}).
 */
using System;
using System.IO;
using System.Xml;

namespace BoxUser.Business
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
        /// 设备类型寄存器
        /// </summary>
        public ushort DevType { get; set; }
        /// <summary>
        /// 硬件版本
        /// </summary>
        public ushort HardVersion { get; set; }
        /// <summary>
        /// 软件版本
        /// </summary>
        public ushort SoftVersion1 { get; set; }
        public ushort SoftVersion2 { get; set; }
        public ushort SoftVersion3 { get; set; }
        /// <summary>
        /// 是否远程连接
        /// </summary>
        public bool IsRemote { get; set; }
        /// <summary>
        /// 是否用户界面窗口
        /// </summary>
        public bool IsClient { get; set; }
        /// <summary>
        /// 当前设备ID与密码
        /// </summary>
        public string DeviceID { get; set; }
        public string DevPassWord { get; set; }
        /// <summary>
        /// 是否32位系统
        /// </summary>
        public bool Sysx86
        {
            get { return !Environment.Is64BitOperatingSystem; }
        }
        /// <summary>
        /// 程序数据目录
        /// </summary>
        public string ApplicationPath
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); }
        }
        /// <summary>
        /// 程序安装目录
        /// </summary>
        public string ConfigToolPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/'); }
        }
        /// <summary>
        /// 设备在线查询
        /// </summary>
        public OnlineCheckClient.OnlineClient OnlineCheckObj { get; set; }

        /// <summary>
        /// 公共文档目录
        /// </summary>
        public string PublicDocPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            }
        }

        /// <summary>
        /// 读取XNet配置文件中的调度服务器地址
        /// </summary>
        public string GetXNetServerAddress()
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(PublicDocPath + @"\PELTARO\XNET\COMCfg.xml");
                return xmlDoc.SelectSingleNode("Config/RemoteCfg/DispatchServerName").InnerText;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 程序生成时间
        /// </summary>
        public DateTime GetAppCreateTime()
        {
            return File.GetLastWriteTime(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }
    }
}
