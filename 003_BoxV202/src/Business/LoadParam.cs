/*
 * Keeps one lazily created instance that loads two XML files from the working directory,
 * OperationParam.xml for system settings and UserParam.xml for remembered user input, and exposes
 * their contents as typed properties. The two document properties load their file on first read.
 * The other properties then query fixed XPath paths in those documents, so the files must contain
 * those paths or the getters without a try block throw NullReferenceException. Setters only change
 * the in-memory documents; nothing reaches disk until SaveXmlDoc runs or the IsAutoAllot setter
 * saves. The three history lists are kept newest-first and trimmed whenever an entry is added.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace BoxV2_02.Business
{
    class LoadParam
    {
        /// <summary>
        /// Backing field for Init; it is created on the first read of Init and can be replaced
        /// through the setter, after which every caller gets the new instance.
        /// </summary>
        private static LoadParam _init;
        /// <summary>
        /// Cached system document; it stays null until SysXmlDoc is first read or assigned.
        /// </summary>
        private System.Xml.XmlDocument _sysXmlDoc;
        private System.Xml.XmlDocument _userXmlDoc;
        /// <summary>
        /// Cached history nodes, each looked up once in UserXmlDoc and then reused, so they stay
        /// bound to whichever user document was current when they were first read.
        /// </summary>
        private System.Xml.XmlNode _UserHistory;
        private System.Xml.XmlNode _DeviceHistory;
        private System.Xml.XmlNode _lanDevHistory;
        /// <summary>
        /// Cached version parsed from the system document; it stays null while parsing fails, so
        /// each later read tries again.
        /// </summary>
        private int[] _aboxmaxversion;
        /// <summary>
        /// Type-to-display-name map that GetDeviceModleInfo builds once.
        /// </summary>
        private Dictionary<string, string> _devicetypemap;
        /// <summary>
        /// 初始化操作缓存
        /// </summary>
        public static LoadParam Init
        {
            set
            {
                _init = value;
            }
            get
            {
                if (_init == null)
                {
                    _init = new LoadParam();
                }
                return _init;
            }
        }
        /// <summary>
        /// 系统操作配置文件
        /// </summary>
        public System.Xml.XmlDocument SysXmlDoc
        {
            set
            {
                _sysXmlDoc = value;
            }
            get
            {
                if (_sysXmlDoc == null)
                {

                    // Assigned before Load, so a missing or malformed file throws but leaves an
                    // empty document cached; the next read returns that empty document and does
                    // not try the file again.
                    _sysXmlDoc = new System.Xml.XmlDocument();
                    // The path is relative, so it resolves against the process's current
                    // directory.
                    _sysXmlDoc.Load("OperationParam.xml");
                }
                return _sysXmlDoc;
            }
        }
        /// <summary>
        /// 用户操作时记忆信息配置文件
        /// </summary>
        public System.Xml.XmlDocument UserXmlDoc
        {
            set
            {
                _userXmlDoc = value;
            }
            get
            {
                if (_userXmlDoc == null)
                {
                    // Same load-once rule as SysXmlDoc: a failed Load leaves an empty document
                    // cached.
                    _userXmlDoc = new System.Xml.XmlDocument();
                    _userXmlDoc.Load("UserParam.xml");
                }
                return _userXmlDoc;
            }
        }
        /// <summary>
        /// 用户历史表
        /// </summary>
        public System.Xml.XmlNode UserHistory
        {
            set
            {
                _UserHistory = value;
            }
            get
            {
                if (_UserHistory == null)
                {
                    // Null if the path is absent; the refresh and delete methods check for that
                    // and then do nothing.
                    _UserHistory = this.UserXmlDoc.SelectSingleNode("/NoteInfo/Load/ClientMode/UserHistory");
                }
                return _UserHistory;
            }
        }
        /// <summary>
        /// 登录历史表
        /// </summary>
        public System.Xml.XmlNode DeviceHistory
        {
            set
            {
                _DeviceHistory = value;
            }
            get
            {
                if (_DeviceHistory == null)
                {
                    _DeviceHistory = this.UserXmlDoc.SelectSingleNode("/NoteInfo/Load/WAN/DeviceHistory");
                }
                return _DeviceHistory;
            }
        }
        /// <summary>
        /// 上次在外网登录的设备ID
        /// </summary>
        public string WanDeviceID
        {
            set
            {
                // InnerXml parses the value as markup, so text containing XML syntax becomes child
                // nodes or throws, while the password properties use InnerText and store such
                // characters escaped.
                UserXmlDoc.SelectSingleNode("/NoteInfo/Load/WAN/DeviceID").InnerXml = value;
            }
            get
            {
                return UserXmlDoc.SelectSingleNode("/NoteInfo/Load/WAN/DeviceID").InnerXml;
            }
        }
        /// <summary>
        /// 上次在外网登录的设备密码
        /// </summary>
        public string DevPassWord
        {
            set
            {
                UserXmlDoc.SelectSingleNode("/NoteInfo/Load/WAN/DevPassWord").InnerText = value;
            }
            get
            {
                return UserXmlDoc.SelectSingleNode("/NoteInfo/Load/WAN/DevPassWord").InnerText;
            }
        }

        /// <summary>
        /// 局域网登陆历史表
        /// </summary>
        public System.Xml.XmlNode LanDevHistory
        {
            set
            {
                _lanDevHistory = value;
            }
            get
            {
                if (_lanDevHistory == null)
                {
                    _lanDevHistory = this.UserXmlDoc.SelectSingleNode("/NoteInfo/Load/LAN/DeviceHistory");
                }
                return _lanDevHistory;
            }
        }
        /// <summary>
        /// 上次在局域网登陆的设备ID
        /// </summary>
        public string LanDeviceID
        {
            set
            {
                UserXmlDoc.SelectSingleNode("/NoteInfo/Load/LAN/DeviceID").InnerXml = value;
            }
            get
            {
                return UserXmlDoc.SelectSingleNode("/NoteInfo/Load/LAN/DeviceID").InnerXml;
            }
        }
        /// <summary>
        /// 上次在局域网登陆的设备密码
        /// </summary>
        public string LanDevPWd
        {
            set
            {
                UserXmlDoc.SelectSingleNode("/NoteInfo/Load/LAN/DevPassWord").InnerText = value;
            }
            get
            {
                return UserXmlDoc.SelectSingleNode("/NoteInfo/Load/LAN/DevPassWord").InnerText;
            }
        }

        /// <summary>
        /// ABox的最大连接地址数量
        /// </summary>
        public int ABoxMaxAddr
        {
            get
            {
                try
                {
                    // Any failure, such as a missing node, empty or non-numeric text, or a number
                    // outside int range, falls through to the catch, which returns 65000.
                    string addrstr = SysXmlDoc.SelectSingleNode("/NoteInfo/ABoxMaxAddr").InnerXml;
                    return Convert.ToInt32(addrstr);
                }
                catch
                {
                    return 65000;
                }
            }
        }
        /// <summary>
        /// ABox最大支持的版本
        /// </summary>
        public int[] ABoxMaxVersion
        {
            get
            {
                try
                {
                    // Parsed once and cached; for example "2.1.5" yields {2, 1, 5}. Fewer than
                    // three dot-separated parts throws IndexOutOfRangeException, and any parts
                    // after the third are ignored.
                    if (_aboxmaxversion == null)
                    {
                        int[] ver = new int[3];
                        string vs = SysXmlDoc.SelectSingleNode("/NoteInfo/ABoxVersion/MaxVersion").InnerXml;
                        string[] vv = vs.Split(new char[] { '.' });
                        ver[0] = Convert.ToInt32(vv[0]);
                        ver[1] = Convert.ToInt32(vv[1]);
                        ver[2] = Convert.ToInt32(vv[2]);
                        _aboxmaxversion = ver;
                    }
                    return _aboxmaxversion;
                }
                catch
                {
                    // On failure a new {0, 0, 0} is returned and the cache stays null, so the next
                    // read parses again.
                    return new int[3];
                }
            }
        }
        /// <summary>
        /// 是否自动分配寄存器地址
        /// </summary>
        public bool IsAutoAllot
        {
            get
            {
                try
                {
                    // Convert.ToBoolean accepts "True" or "False" in any letter case; any other
                    // text, or a missing node, lands in the catch and yields true.
                    return Convert.ToBoolean(UserXmlDoc.SelectSingleNode("/NoteInfo/IsAutoAllot").InnerXml);
                }
                catch
                {
                    return true;
                }
            }
            set
            {
                // Unlike the other setters, this one writes UserParam.xml at once, which also
                // persists every other unsaved change in the user document.
                UserXmlDoc.SelectSingleNode("/NoteInfo/IsAutoAllot").InnerXml = value.ToString();
                UserXmlDoc.Save("UserParam.xml");
            }
        }
        /// <summary>
        /// 保存文件文档
        /// </summary>
        public void SaveXmlDoc()
        {
            // Each getter loads its file first if it has not been read yet, so calling this before
            // any read just rewrites both files unchanged.
            SysXmlDoc.Save("OperationParam.xml");
            UserXmlDoc.Save("UserParam.xml");
        }
        /// <summary>
        /// 刷新下历史列表
        /// </summary>
        /// <param name="newDevId"></param>
        /// <param name="newDevPwd"></param>
        public void RefrushDevHisList(string newDevId, string newDevPwd)
        {
            if (DeviceHistory != null)
            {
                // Walks backwards so removals do not shift the indexes still to visit. A child is
                // removed if its DevID matches the new one or its 1-based position is above 10.
                // For example, 12 entries with no match leave 10, and the prepend below makes 11.
                // A child without a DevID attribute makes the attribute lookup null and throws.
                for (int i = DeviceHistory.ChildNodes.Count; i > 0; i--)
                {
                    if (newDevId == DeviceHistory.ChildNodes[i - 1].Attributes["DevID"].Value || i > 10)
                    {
                        DeviceHistory.RemoveChild(DeviceHistory.ChildNodes[i - 1]);
                    }
                }
                XmlElement dev = UserXmlDoc.CreateElement("Device");
                dev.SetAttribute("DevID", newDevId);
                dev.SetAttribute("DevPwd", newDevPwd);
                // Prepending keeps the newest entry first; the change stays in memory until
                // SaveXmlDoc.
                DeviceHistory.PrependChild(dev);
            }
        }
        /// <summary>
        /// 刷新下局域网历史列表
        /// </summary>
        /// <param name="newDevId"></param>
        /// <param name="newDevPwd"></param>
        public void RefrushLanDevHisList(string newDevId, string newDevPwd)
        {
            if (LanDevHistory != null)
            {
                for (int i = LanDevHistory.ChildNodes.Count; i > 0; i--)
                {
                    // Same match-or-beyond-tenth removal as the WAN list.
                    if (newDevId == LanDevHistory.ChildNodes[i - 1].Attributes["DevID"].Value || i > 10)
                    {
                        LanDevHistory.RemoveChild(LanDevHistory.ChildNodes[i - 1]);
                    }
                }
                XmlElement dev = UserXmlDoc.CreateElement("Device");
                dev.SetAttribute("DevID", newDevId);
                dev.SetAttribute("DevPwd", newDevPwd);
                LanDevHistory.PrependChild(dev);
            }
        }

        /// <summary>
        /// 刷新下用户历史列表
        /// </summary>
        /// <param name="newUsername"></param>
        /// <param name="newUserPwd"></param>
        public void RefrushUserHisList(string newUsername, string newUserPwd)
        {
            if (UserHistory != null)
            {
                // Removes any entry with this name and trims the list past ten, so adding a user
                // who is already listed moves that user to the front and leaves no duplicate.
                DeleteUser(newUsername);
                XmlElement user = UserXmlDoc.CreateElement("User");
                user.SetAttribute("Name", newUsername);
                user.SetAttribute("Password", newUserPwd);
                UserHistory.PrependChild(user);
            }
        }

        /// <summary>
        /// 删除指定用户
        /// </summary>
        /// <param name="username"></param>
        public void DeleteUser(string username)
        {
            if (UserHistory != null)
            {
                for (int i = UserHistory.ChildNodes.Count; i > 0; i--)
                {
                    // Besides the named user, this removes every entry beyond the tenth, so a
                    // plain delete trims the list as well.
                    if (username == UserHistory.ChildNodes[i - 1].Attributes["Name"].Value || i > 10)
                    {
                        UserHistory.RemoveChild(UserHistory.ChildNodes[i - 1]);
                    }
                }
            }
        }
        /// <summary>
        /// 文件服务IP
        /// </summary>
        public string SevInfo
        {
            set
            {
                SysXmlDoc.SelectSingleNode("/NoteInfo/FileServiceInfo/SevInfo").InnerXml = value;
            }
            get
            {
                return SysXmlDoc.SelectSingleNode("/NoteInfo/FileServiceInfo/SevInfo").InnerXml;
            }
        }
        /// <summary>
        /// 文件服务端口
        /// </summary>
        public int SevPort
        {
            set
            {
                // Stores the port as decimal text; the getter throws if the node's text is not an
                // integer.
                SysXmlDoc.SelectSingleNode("/NoteInfo/FileServiceInfo/SevPort").InnerXml = value.ToString();
            }
            get
            {
                return Convert.ToInt32(SysXmlDoc.SelectSingleNode("/NoteInfo/FileServiceInfo/SevPort").InnerXml);
            }
        }
        /// <summary>
        /// 授权验证码
        /// </summary>
        public string SevToken
        {
            set
            {
                SysXmlDoc.SelectSingleNode("/NoteInfo/FileServiceInfo/SevToken").InnerXml = value;
            }
            get
            {
                return SysXmlDoc.SelectSingleNode("/NoteInfo/FileServiceInfo/SevToken").InnerXml;
            }
        }
        /// <summary>
        /// MQTT服务端口
        /// </summary>
        public string MqttSevPort
        {
            set
            {
                // Kept as raw text, unlike SevPort, so no number check happens on read or write.
                SysXmlDoc.SelectSingleNode("/NoteInfo/MQTT/ServicePort").InnerXml = value;
            }
            get
            {
                return SysXmlDoc.SelectSingleNode("/NoteInfo/MQTT/ServicePort").InnerXml;
            }
        }
        /// <summary>
        /// Builds the map from each child of DeviceModleInfo, using the trimmed Type text as key
        /// and the trimmed TypeShow text as value. The indexer overwrites, so a repeated Type keeps
        /// its last value. A missing DeviceModleInfo node, or a child lacking either element,
        /// throws.
        /// </summary>
        private Dictionary<string, string> GetDeviceModleInfo()
        {
            XmlNode node = SysXmlDoc.SelectSingleNode("/NoteInfo/DeviceModleInfo");
            Dictionary<string, string> output = new Dictionary<string, string>();
            foreach (XmlNode tnode in node.ChildNodes)
            {
                string key = tnode.SelectSingleNode("Type").InnerXml.Trim();
                string value = tnode.SelectSingleNode("TypeShow").InnerXml.Trim();
                output[key] = value;
            }
            return output;
        }
        /// <summary>
        /// A3系列支持的最大点位数量
        /// </summary>
        public int TopcMaxNum
        {
            get
            {
                // No fallback: a missing node or non-numeric text throws to the caller.
                string numstr = SysXmlDoc.SelectSingleNode("/NoteInfo/ABoxConfig/TopcMaxNum").InnerXml;
                return Convert.ToInt32(numstr);
            }
        }
        public Dictionary<string,string> DeviceTypeMap
        {
            get
            {
                // Built on first read and never rebuilt, so later edits to SysXmlDoc do not appear
                // in the map.
                if (_devicetypemap == null)
                {
                    _devicetypemap = GetDeviceModleInfo();
                }
                return _devicetypemap;
            }
        }
    }
}
