/*
 * Program-wide state of this part: whether the box is reached through the broker (IsRemote),
 * the folders the pages write to, and the host of the SIM-card service. One shared instance is
 * reached through Init.
 */
using System;
using System.IO;

namespace SolvoTec.Business
{
    public class GlbObj
    {
        private static GlbObj _init = null;
        public static GlbObj Init
        {
            get
            {
                if (_init == null) _init = new GlbObj();
                return _init;
            }
            set { _init = value; }
        }

        /// <summary>
        /// 是否远程(Mqtt)操作设备
        /// </summary>
        public bool IsRemote { get; set; }

        /// <summary>
        /// 程序所在目录
        /// </summary>
        public string ApplicationPath { get; set; } = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');

        /// <summary>
        /// 配置工具目录(modules 所在目录)
        /// </summary>
        public string ConfigToolPath { get; set; } = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');

        /// <summary>
        /// 公共文档目录
        /// </summary>
        public string PublicDocPath { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);

        /// <summary>
        /// 是否32位操作系统
        /// </summary>
        public bool Sysx86 { get { return !Environment.Is64BitOperatingSystem; } }

        /// <summary>
        /// 物联卡服务地址，取自 OperationParam.xml 的 IotCardService/Host
        /// </summary>
        public string GetXNetServerAddress()
        {
            return BasePublicLib.Data.ParamLoad.Init.IotCardHost;
        }
    }
}
