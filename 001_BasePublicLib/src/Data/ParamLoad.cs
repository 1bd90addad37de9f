/*
 * Loads two XML files from the working directory and exposes their values through one lazily
 * created shared instance. LoadConfigParam must run first. It parses OperationParam.xml into
 * SysXmlDoc, copies the service hosts, ports, limits and timeouts into properties, builds the
 * device type map, and then loads UserParam.xml into UserXmlDoc. The remaining members read and
 * edit UserXmlDoc in place to remember recent users, WAN devices and LAN devices, each list newest
 * first. Those edits stay in memory until SaveUserConfigXmlDoc writes the file, except
 * IsAutoAllot, whose setter saves at once.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace BasePublicLib.Data
{
    public class ParamLoad
    {
        /// <summary>
        /// 初始化单例
        /// </summary>
        private static ParamLoad _init;
        /// <summary>
        /// Created on first read and then reused. The setter can replace the instance; assigning
        /// null makes the next read build a fresh instance whose documents are not loaded.
        /// </summary>
        public static ParamLoad Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new ParamLoad();
                }
                return _init;
            }
            set { _init = value; }
        }
        /// <summary>
        /// 加载系统参数
        /// </summary>
        /// <returns></returns>
        public HandResult LoadConfigParam()
        {
            // IsSuccess becomes true only after every read below succeeds. Any failure makes the
            // catch throw instead of returning, so a returned result is always successful.
            HandResult _result = new HandResult();
            try
            {
                // Both documents are replaced before anything is read. If the system file then
                // fails, UserXmlDoc is a new empty document, not the previously loaded one.
                SysXmlDoc = new XmlDocument();
                UserXmlDoc = new XmlDocument();

                // This is a relative name, resolved against the process's current directory. Every
                // SelectSingleNode below must find its node, because InnerXml on null throws.
                // Convert.ToInt32 also throws on text that is not an integer, and either failure
                // ends in the wrapped exception.
                SysXmlDoc.Load("OperationParam.xml");
                ABoxMaxAddr = Convert.ToInt32(SysXmlDoc.SelectSingleNode("/NoteInfo/ABoxMaxAddr").InnerXml);

                //文件云服务信息
                FileCloudHost = SysXmlDoc.SelectSingleNode("/NoteInfo/FileServiceInfo/SevInfo").InnerXml;
                FileCloudPort = Convert.ToInt32(SysXmlDoc.SelectSingleNode("/NoteInfo/FileServiceInfo/SevPort").InnerXml);
                FileCloudToken = SysXmlDoc.SelectSingleNode("/NoteInfo/FileServiceInfo/SevToken").InnerXml;
                IotCardHost = SysXmlDoc.SelectSingleNode("/NoteInfo/IotCardService/Host").InnerXml;
                IotCardPort = Convert.ToInt32(SysXmlDoc.SelectSingleNode("/NoteInfo/IotCardService/Port").InnerXml);

                //MQTT服务信息
                MqttHost = SysXmlDoc.SelectSingleNode("/NoteInfo/MQTT/Host").InnerXml;
                MqttPort = Convert.ToInt32(SysXmlDoc.SelectSingleNode("/NoteInfo/MQTT/ServicePort").InnerXml);

                //下发最大Topic数量
                TopcMaxNum = Convert.ToInt32(SysXmlDoc.SelectSingleNode("/NoteInfo/ABoxConfig/TopcMaxNum").InnerXml);

                //MQTT通讯超时时间
                MqttReadConfigRcvTimout = Convert.ToInt32(SysXmlDoc.SelectSingleNode("/NoteInfo/ABoxConfig/Communication/MqttCom/MqttReadConfigReciveTimout").InnerXml);
                MqttWriteConfigRcvTimout = Convert.ToInt32(SysXmlDoc.SelectSingleNode("/NoteInfo/ABoxConfig/Communication/MqttCom/MqttWriteConfigReciveTimout").InnerXml);
                MqttOrderRcvTimout = Convert.ToInt32(SysXmlDoc.SelectSingleNode("/NoteInfo/ABoxConfig/Communication/MqttCom/MqttOrderReciveTimout").InnerXml);
                //设备类型映射信息
                DeviceTypeMap = GetDeviceModleInfo();
                UserXmlDoc.Load("UserParam.xml");
                _result.IsSuccess = true;
            }
            catch (Exception ex)
            {
                // The localized text becomes both the result message and the thrown message. The
                // original error is kept as InnerException.
                _result.Message = MLanguage.Switch("加载配置文件参数失败!", "Failed to load configuration file parameters!");
                throw new Exception(_result.Message, ex);
            }
            return _result;
        }
        /// <summary>
        /// 获取XML参数文档
        /// </summary>
        public XmlDocument SysXmlDoc { get; set; }

        /// <summary>
        /// 文件云服务器IP地址
        /// </summary>
        public string FileCloudHost { get; set; }
        /// <summary>
        /// 文件云服务器端口
        /// </summary>
        public int FileCloudPort { get; set; }
        /// <summary>
        /// 文件云服务器的token信息
        /// </summary>
        public string FileCloudToken { get; set; }

        /// <summary>
        /// Iot卡服务器的IP地址
        /// </summary>
        public string IotCardHost { get; set; }
        /// <summary>
        /// Iot卡服务器的服务端口
        /// </summary>
        public int IotCardPort { get; set; }

        /// <summary>
        /// 意见反馈服务器的IP地址与服务端口（提交反馈时读取）
        /// </summary>
        public string FeedbackHost
        {
            // Read from SysXmlDoc on every access rather than copied at load time. It therefore
            // needs LoadConfigParam to have run, and it reflects later edits to SysXmlDoc.
            get { return SysXmlDoc.SelectSingleNode("/NoteInfo/FeedbackService/Host").InnerXml; }
        }
        public int FeedbackPort
        {
            get { return Convert.ToInt32(SysXmlDoc.SelectSingleNode("/NoteInfo/FeedbackService/Port").InnerXml); }
        }

        /// <summary>
        /// MQTT服务器IP地址
        /// </summary>
        public string MqttHost { get; set; }
        /// <summary>
        /// MQTT服务端口
        /// </summary>
        public int MqttPort { get; set; }

        /// <summary>
        /// ABox最大地址
        /// </summary>
        public int ABoxMaxAddr { get; set; }

        /// <summary>
        /// 下发Topic的最大数量
        /// </summary>
        public int TopcMaxNum { get; set; }

        /// <summary>
        /// MQTT通讯超时时间
        /// </summary>
        public int MqttReadConfigRcvTimout { get; set; }
        public int MqttWriteConfigRcvTimout { get; set; }
        public int MqttOrderRcvTimout { get; set; }
        /// <summary>
        /// 设备类型映射信息
        /// </summary>
        public Dictionary<string, string> DeviceTypeMap { get; set; }
        /// <summary>
        /// Builds Type-to-TypeShow pairs from each child of DeviceModleInfo, trimming both values.
        /// The indexer lets a repeated Type overwrite the earlier entry: children (A, X) then (A,
        /// Y) leave A mapped to Y. A missing parent node or a child without Type or TypeShow throws
        /// NullReferenceException, which is caught and wrapped in LoadConfigParam.
        /// </summary>
        private Dictionary<string, string> GetDeviceModleInfo()
        {
            XmlNode ParentNode = SysXmlDoc.SelectSingleNode("/NoteInfo/DeviceModleInfo");
            Dictionary<string, string> DictionaryResult = new Dictionary<string, string>();
            foreach (XmlNode tempNode in ParentNode.ChildNodes)
            {
                string Type = tempNode.SelectSingleNode("Type").InnerXml.Trim();
                string TypeShow = tempNode.SelectSingleNode("TypeShow").InnerXml.Trim();
                DictionaryResult[Type] = TypeShow;
            }
            return DictionaryResult;
        }
        #region 用户操作记忆
        /// <summary>
        /// 获取XML参数文档
        /// </summary>
        public XmlDocument UserXmlDoc { get; set; }
        /// <summary>
        /// 本地存储用户参数配置文件
        /// </summary>
        public void SaveUserConfigXmlDoc()
        {
            // Persists every in-memory change made by the history methods and the Wan/Lan
            // properties; without this call those changes are lost.
            UserXmlDoc.Save("UserParam.xml");
        }
        /// <summary>
        /// get 获取客户端的UserHistory节点
        /// set 设置客户端的UserHistory节点
        /// </summary>
        private XmlNode _UserHistory;
        /// <summary>
        /// The node is looked up once and cached. The cache is not cleared when UserXmlDoc is
        /// replaced, so after a second LoadConfigParam it still points at the earlier document's
        /// node unless the setter resets it to null. If the path is missing the value stays null,
        /// and the lookup is retried on the next read.
        /// </summary>
        public XmlNode UserHistory
        {
            get
            {
                if (_UserHistory == null)
                {
                    _UserHistory = UserXmlDoc.SelectSingleNode("/NoteInfo/Load/ClientMode/UserHistory");
                }
                return _UserHistory;
            }
            set { _UserHistory = value; }
        }
        /// <summary>
        /// ==刷新客户端节点的UserHistory节点
        /// </summary>
        public void RefrushUserHisList(string newUsername, string newUserPwd)
        {
            if (UserHistory != null)
            {
                // Removing any existing entry for this name first means re-adding a user moves
                // that user to the front instead of creating a duplicate.
                DeleteUser(newUsername);
                //添加新记录
                XmlElement tempE = UserXmlDoc.CreateElement("User");
                tempE.SetAttribute("Name", newUsername);
                tempE.SetAttribute("Password", newUserPwd);
                UserHistory.PrependChild(tempE);
            }
        }
        /// <summary>
        /// 删除相关用户
        /// </summary>
        /// <param name="username"></param>
        public void DeleteUser(string username)
        {
            if (UserHistory != null)
            {
                // Walks backwards so that removals do not shift the indexes still to be visited.
                // Besides the named user, every entry at a 1-based position above 10 is dropped.
                // With 12 entries and no match, positions 12 and 11 go and 10 remain, so after
                // RefrushUserHisList prepends there are at most ten older entries plus the new
                // one. Each child needs a Name attribute.
                for (int i = UserHistory.ChildNodes.Count; i > 0; i--)
                {
                    if (username == UserHistory.ChildNodes[i - 1].Attributes["Name"].Value || i > 10)
                    {
                        UserHistory.RemoveChild(UserHistory.ChildNodes[i - 1]);
                        continue;
                    }
                }
            }
        }
        #endregion

        #region 上次登陆的设备ID
        /// <summary>
        /// get 获取广域网节点的DeviceHistory节点
        /// set 设置广域网节点的DeviceHistory节点
        /// </summary>
        private XmlNode _DeviceHistory;
        /// <summary>
        /// Cached the same way as UserHistory: found once under WAN and not refreshed when
        /// UserXmlDoc is replaced.
        /// </summary>
        public XmlNode DeviceHistory
        {
            get
            {
                if (_DeviceHistory == null)
                {
                    _DeviceHistory = UserXmlDoc.SelectSingleNode("/NoteInfo/Load/WAN/DeviceHistory");
                }
                return _DeviceHistory;
            }
            set { _DeviceHistory = value; }
        }
        /// <summary>
        /// Reads and writes the text of the WAN DeviceID node directly. Unlike LanDeviceIP, neither
        /// accessor creates the node, so a file without it throws NullReferenceException.
        /// </summary>
        public string WanDeviceID
        {
            get
            {
                return UserXmlDoc.SelectSingleNode("/NoteInfo/Load/WAN/DeviceID").InnerText;
            }
            set
            {
                UserXmlDoc.SelectSingleNode("/NoteInfo/Load/WAN/DeviceID").InnerText = value;
            }
        }
        public string DevPassWord
        {
            get
            {
                return UserXmlDoc.SelectSingleNode("/NoteInfo/Load/WAN/DevPassWord").InnerText;
            }
            set
            {
                UserXmlDoc.SelectSingleNode("/NoteInfo/Load/WAN/DevPassWord").InnerText = value;
            }
        }
        /// <summary>
        /// ==刷新广域网节点的DeviceHistory节点
        /// </summary>
        public void RefrushDevHisList(string newDevId, string newDevPwd)
        {
            // Same trim-and-prepend rule as RefrushUserHisList, keyed on the DevID attribute. The
            // matching entry and every entry past position 10 are removed, then the new Device
            // element goes to the front.
            if (DeviceHistory != null)
            {
                //删除已经存在的记录，因为需要重置到位置0
                for (int i = DeviceHistory.ChildNodes.Count; i > 0; i--)
                {
                    // Each existing child must be an element carrying a DevID attribute. For other
                    // nodes Attributes is null, and a missing attribute gives null from the
                    // indexer; both throw here.
                    if (newDevId == DeviceHistory.ChildNodes[i - 1].Attributes["DevID"].Value || i > 10)
                    {
                        DeviceHistory.RemoveChild(DeviceHistory.ChildNodes[i - 1]);
                    }
                }

                //添加新记录
                XmlElement tempE = UserXmlDoc.CreateElement("Device");
                tempE.SetAttribute("DevID", newDevId);
                tempE.SetAttribute("DevPwd", newDevPwd);
                DeviceHistory.PrependChild(tempE);
            }
        }
        #endregion

        #region 局域网登陆记忆
        /// <summary>
        /// get 获取局域网节点的DeviceHistory节点
        /// set 设置局域网节点的DeviceHistory节点
        /// </summary>
        private XmlNode _lanDevHistory;
        public XmlNode LanDevHistory
        {
            get
            {
                if (_lanDevHistory == null)
                {
                    // Unlike LanDevIpHistory, this getter does not create a missing node. The
                    // value stays null, and RefrushLanDevHisList then does nothing.
                    _lanDevHistory = UserXmlDoc.SelectSingleNode("/NoteInfo/Load/LAN/DeviceHistory");
                }
                return _lanDevHistory;
            }
            set { _lanDevHistory = value; }
        }

        /// <summary>
        /// get 获取局域网节点的DeviceIpHistory节点
        /// set 设置局域网节点的DeviceIpHistory节点
        /// </summary>
        private XmlNode _lanDevIPHistory;
        public XmlNode LanDevIpHistory
        {
            get
            {
                if (_lanDevIPHistory == null)
                {
                    // If the DeviceIpHistory node is missing, it is built with one placeholder
                    // IpDevice whose DevIP and DevPwd are empty, so a new list starts with one
                    // entry. This needs the LAN node to exist, and the new node reaches the file
                    // only when it is saved.
                    if (UserXmlDoc.SelectSingleNode("/NoteInfo/Load/LAN/DeviceIpHistory") == null)
                    {
                        XmlElement tempXE = UserXmlDoc.CreateElement("DeviceIpHistory");
                        XmlElement tempE = UserXmlDoc.CreateElement("IpDevice");
                        tempE.SetAttribute("DevIP", "");
                        tempE.SetAttribute("DevPwd", "");
                        tempXE.AppendChild(tempE);
                        UserXmlDoc.SelectSingleNode("/NoteInfo/Load/LAN").AppendChild(tempXE);
                    }
                    _lanDevIPHistory = UserXmlDoc.SelectSingleNode("/NoteInfo/Load/LAN/DeviceIpHistory");
                }
                return _lanDevIPHistory;
            }
            set { _lanDevIPHistory = value; }
        }
        public string LanDeviceID
        {
            get
            {
                return UserXmlDoc.SelectSingleNode("/NoteInfo/Load/LAN/DeviceID").InnerText;
            }
            set
            {
                UserXmlDoc.SelectSingleNode("/NoteInfo/Load/LAN/DeviceID").InnerText = value;
            }
        }
        public string LanDeviceIP
        {
            get
            {
                // Creates an empty DeviceIP element under LAN when it is absent, so the getter
                // returns an empty string instead of throwing. The setter has no such check, so
                // setting before any read on a file without the node throws.
                if (UserXmlDoc.SelectSingleNode("/NoteInfo/Load/LAN/DeviceIP") == null)
                {
                    XmlElement tempE = UserXmlDoc.CreateElement("DeviceIP");
                    tempE.InnerXml = "";
                    UserXmlDoc.SelectSingleNode("/NoteInfo/Load/LAN").AppendChild(tempE);
                }
                return UserXmlDoc.SelectSingleNode("/NoteInfo/Load/LAN/DeviceIP").InnerXml;
            }
            set
            {
                // The value is assigned as InnerXml, so it is parsed as markup rather than stored
                // as literal text like the other string properties.
                UserXmlDoc.SelectSingleNode("/NoteInfo/Load/LAN/DeviceIP").InnerXml = value;
            }
        }
        public string LanDevPWd
        {
            get
            {
                return UserXmlDoc.SelectSingleNode("/NoteInfo/Load/LAN/DevPassWord").InnerText;
            }
            set
            {
                UserXmlDoc.SelectSingleNode("/NoteInfo/Load/LAN/DevPassWord").InnerText = value;
            }
        }
        /// <summary>
        /// ==刷新局域网节点的DeviceHistory节点
        /// </summary>
        public void RefrushLanDevHisList(string newDevId, string newDevPwd)
        {
            if (LanDevHistory != null)
            {
                //删除已经存在的记录，因为需要重置到位置0
                for (int i = LanDevHistory.ChildNodes.Count; i > 0; i--)
                {
                    if (newDevId == LanDevHistory.ChildNodes[i - 1].Attributes["DevID"].Value || i > 10)
                    {
                        LanDevHistory.RemoveChild(LanDevHistory.ChildNodes[i - 1]);
                        continue;
                    }
                }

                //添加新记录
                XmlElement tempE = UserXmlDoc.CreateElement("Device");
                tempE.SetAttribute("DevID", newDevId);
                tempE.SetAttribute("DevPwd", newDevPwd);
                LanDevHistory.PrependChild(tempE);
            }
        }
        /// <summary>
        /// ==刷新局域网节点的DeviceIpHistory节点
        /// </summary>
        public void RefrushLanDevIPHisList(string newDevIp, string newDevPwd)
        {
            // Reading LanDevIpHistory here can create the node with its placeholder entry, so this
            // branch runs whenever the LAN node exists.
            if (LanDevIpHistory != null)
            {
                //删除已经存在的记录，因为需要重置到位置0
                for (int i = LanDevIpHistory.ChildNodes.Count; i > 0; i--)
                {
                    // Matches on DevIP. The placeholder entry takes part like any other entry and
                    // is trimmed once it falls past position 10.
                    if (newDevIp == LanDevIpHistory.ChildNodes[i - 1].Attributes["DevIP"].Value || i > 10)
                    {
                        LanDevIpHistory.RemoveChild(LanDevIpHistory.ChildNodes[i - 1]);
                        continue;
                    }
                }

                //添加新记录
                XmlElement tempE = UserXmlDoc.CreateElement("IpDevice");
                tempE.SetAttribute("DevIP", newDevIp);
                tempE.SetAttribute("DevPwd", newDevPwd);
                LanDevIpHistory.PrependChild(tempE);
            }
        }

        public bool IsAutoAllot
        {
            get
            {
                // A missing node, or text that boolean parsing rejects, falls back to true.
                try
                {
                    return Convert.ToBoolean(UserXmlDoc.SelectSingleNode("/NoteInfo/IsAutoAllot").InnerXml);
                }
                catch
                {
                    return true;
                }
            }
            set
            {
                // Writes True or False and saves UserParam.xml immediately, which also persists
                // any other pending edits in UserXmlDoc. A missing node throws here instead of
                // falling back.
                UserXmlDoc.SelectSingleNode("/NoteInfo/IsAutoAllot").InnerXml = value.ToString();
                UserXmlDoc.Save("UserParam.xml");
            }
        }
        #endregion
    }
}
