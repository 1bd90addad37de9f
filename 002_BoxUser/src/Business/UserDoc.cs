/*
 * Holds one process-wide user profile, reached through Init, both as live objects and as an
 * XmlDocument, and copies data between the two. DevListByXml and DevlistByImPort turn the
 * DevTeamList XML into DefaultList, a list of team entries that each own a DeviceList of devices.
 * They then rebuild the flattened CollectList and OpcDevList from it, and ObjectSaveXml writes the
 * properties and DefaultList back into the XML. GetUserInfoXml pulls the AES-encrypted profile
 * from file cloud storage and SaveUserInfoXml uploads it, and both record an MD5 of the stored
 * bytes in UserfileMd5. Calling CheckUserFileModify before SaveUserInfoXml compares that MD5 with
 * a fresh pull, so the user can cancel before overwriting changes made from another login.
 */
using FileCloudClient;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;

namespace BoxUser.Business
{
    using Resource.Style.TreeViewStyle;

    /// <summary>
    /// 当前用户对象
    /// </summary>
    public class UserDoc : System.ComponentModel.INotifyPropertyChanged
    {
        #region 字段
        /// <summary>
        /// Lazily created single instance behind Init. Assigning a new object through the setter
        /// swaps out the whole profile state at once.
        /// </summary>
        private static UserDoc _init;
        private FileCloudClient.FCMClient _filecloudobj;
        private string _loginname;
        private string _contract;
        private string _company;
        private string _personname;
        private string _userremark;
        private string _userfilemd5;
        /// <summary>
        /// Top-level tree: every entry loaded from XML is a team (IsTeam true) whose DeviceList
        /// holds the devices. CollectList and OpcDevList only hold references to devices found
        /// inside these teams.
        /// </summary>
        private ObservableCollection<DevListMode> _defaultlist;
        private ObservableCollection<DevListMode> _collectlist;////采集列表
        private ObservableCollection<DevListMode> _opcdevlist;//OPC列表
        
        #endregion

        #region 事件
        /// <summary>
        /// 属性更改
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters raise PropertyChanged
        /// without passing a string.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The delegate is copied to a local before the null check, so a handler removed
            // between the check and the call cannot leave a null invocation.
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        private void UpdateProperty<T>(ref T properValue, T newValue, [CallerMemberName] string propertyName = "")
        {
            // object.Equals handles null on either side, so assigning null over null raises
            // nothing. For the collection properties this is reference equality: only assigning a
            // different collection instance notifies.
            if (object.Equals(properValue, newValue))
            {
            }
            else
            {
                properValue = newValue;
                OnPropertyChanged(propertyName);
            }
        }
        #endregion

        #region 属性
        /// <summary>
        /// 初始化
        /// </summary>
        public static UserDoc Init
        {
            get
            {
                // The first read creates an empty profile. Later reads return that same object
                // until the setter replaces it.
                if (_init == null)
                {
                    _init = new UserDoc();
                }
                return _init;
            }
            set
            {
                _init = value;
            }
        }
        /// <summary>
        /// 通讯FC对象
        /// </summary>
        public FileCloudClient.FCMClient FileCloudObj
        {
            get
            {
                return _filecloudobj;
            }
            set
            {
                _filecloudobj = value;
            }
        }
        /// <summary>
        /// 用户名称
        /// </summary>
        public string LoginName
        {
            get
            {
                return _loginname;
            }
            set
            {
                _loginname = value;
            }
        }
        /// <summary>
        /// 用户密码
        /// </summary>
        public string UserPassWord
        {
            get
            {
                // This property has no backing field; it reads and writes the
                // BaseInfo/UserPassWord node directly. Going through UserInfoXml builds the
                // default template if nothing is loaded yet. A loaded document without that node
                // makes SelectSingleNode return null, and then InnerXml throws.
                return UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/UserPassWord").InnerXml;
            }
            set
            {
                UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/UserPassWord").InnerXml = value;
            }
        }
        /// <summary>
        /// 联系方式
        /// </summary>
        public string Contract
        {
            get
            {
                return _contract;
            }
            set
            {
                _contract = value;
            }
        }
        /// <summary>
        /// 公司名称
        /// </summary>
        public string Company
        {
            get
            {
                return _company;
            }
            set
            {
                _company = value;
            }
        }
        /// <summary>
        /// 联系人
        /// </summary>
        public string PersonName
        {
            get
            {
                return _personname;
            }
            set
            {
                _personname = value;
            }
        }
        /// <summary>
        /// 备注
        /// </summary>
        public string UserRemark
        {
            get
            {
                return _userremark;
            }
            set
            {
                _userremark = value;
            }
        }
        /// <summary>
        /// 消息通知
        /// </summary>
        public string InfoRecode { get; set; }
        /// <summary>
        /// Boolean view over the InfoRecode string. Only "true" in any letter case, with
        /// surrounding spaces allowed (e.g. " True "), reads as true; null, blank or any other text
        /// reads as false.
        /// </summary>
        public bool IsCancelAlarm
        {
            get
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(InfoRecode)) return false;
                    if (InfoRecode.ToLower().Trim() == "true") return true;
                    return false;
                }
                catch { }
                return false;
            }
            set
            {
                // bool.ToString stores "True" or "False". The getter's lower-cased compare accepts
                // both, and ObjectSaveXml writes the value into the InfoRecode node.
                InfoRecode = value.ToString();
            }
        }
        /// <summary>
        /// 当前选中ID
        /// </summary>
        public string SelectID
        {
            get
            {
                // Requires SelectDev to be set; with SelectDev null, reading SelectID throws
                // NullReferenceException.
                return SelectDev.DevID;
            }
        }
        /// <summary>
        /// 选择设备
        /// </summary>
        public DevListMode SelectDev { get; set; }
        /// <summary>
        /// 用户文件MD5
        /// </summary>
        public string UserfileMd5
        {
            get
            {
                return _userfilemd5;
            }
            set
            {
                _userfilemd5 = value;
            }
        }

        /// <summary>
        /// 默认列表
        /// </summary>
        public ObservableCollection<DevListMode> DefaultList
        {
            get
            {
                // Lazy creation means readers never get null, so the loops in this class enumerate
                // DefaultList without checks.
                if (_defaultlist == null)
                {
                    _defaultlist = new ObservableCollection<DevListMode>();
                }
                return _defaultlist;
            }
            set
            {
                // Assigning a different collection raises PropertyChanged so bindings switch to
                // it. Adds and removes inside the same instance are reported by
                // ObservableCollection itself.
                this.UpdateProperty(ref _defaultlist, value);
            }
        }
        /// <summary>
        /// 采集列表
        /// </summary>
        public ObservableCollection<DevListMode> CollectList
        {
            get
            {
                if (_collectlist == null)
                {
                    _collectlist = new ObservableCollection<DevListMode>();
                }
                return _collectlist;
            }
            set
            {
                this.UpdateProperty(ref _collectlist, value);
            }
        }
        /// <summary>
        /// OPC列表
        /// </summary>
        public ObservableCollection<DevListMode> OpcDevList
        {
            get
            {
                if (_opcdevlist == null)
                {
                    _opcdevlist = new ObservableCollection<DevListMode>();
                }
                return _opcdevlist;
            }
            set
            {
                // A plain assignment: replacing this collection raises no PropertyChanged, unlike
                // DefaultList and CollectList.
                _opcdevlist = value;
            }
        }
        /// <summary>
        /// 重新获取采集列表
        /// </summary>
        public void RefushCollectList()
        {
            // Clears and refills the existing instance instead of replacing it, so bound views
            // receive Reset and Add notifications. Example: a team holding d1 (IsCollect true) and
            // d2 (false) contributes only d1.
            CollectList.Clear();
            //采集列表
            foreach (DevListMode item in DefaultList)
            {
                // Non-team entries and empty teams are skipped, and only one level of nesting is
                // scanned. The added items are the same objects as in DefaultList, so edits made
                // through CollectList also show in the tree.
                if (item.IsTeam && item.DeviceList.Count > 0)
                {
                    foreach (DevListMode item1 in item.DeviceList)
                    {
                        if (item1.IsCollect)
                        {
                            CollectList.Add(item1);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 刷新OPC列表
        /// </summary>
        public void RefushOpcList()
        {
            // Same walk as RefushCollectList, but it picks devices whose IsOpenOpc is set.
            OpcDevList.Clear();
            //采集列表
            foreach (DevListMode item in DefaultList)
            {
                if (item.IsTeam && item.DeviceList.Count > 0)//所有分组
                {
                    foreach (DevListMode item1 in item.DeviceList)//所有设备
                    {
                        if (item1.IsOpenOpc)//打开Opc服务
                        {
                            OpcDevList.Add(item1);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 定位到设备
        /// </summary>
        /// <param name="DevID"></param>
        /// <returns></returns>
        public DevListMode LocatedItem(string DevID)
        {
            // Linear search through every team's devices that returns the first DevID match. If
            // the same ID sits in two teams, the earlier team wins; with no match it returns null.
            foreach (DevListMode item in DefaultList)
            {
                if (item.IsTeam)
                {
                    foreach (DevListMode item1 in item.DeviceList)
                    {
                        if (item1.DevID == DevID)
                        {
                            return item1;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// 定位分组
        /// </summary>
        /// <param name="DevID"></param>
        /// <returns></returns>
        public DevListMode LocatedTeam(string DevID)
        {
            // Same search as LocatedItem, but it returns the team entry that contains the matching
            // device, or null if no team holds that ID.
            foreach (DevListMode item in DefaultList)
            {
                if (item.IsTeam)
                {
                    foreach (DevListMode item1 in item.DeviceList)
                    {
                        if (item1.DevID == DevID)
                        {
                            return item;
                        }
                    }
                }
            }
            return null;
        }
        #endregion

        #region XML 文件操作
        /// <summary>
        /// 用户工程XML
        /// </summary>
        public XmlDocument UserInfoXml
        {
            get
            {
                // CreatDefaulUserProjectXml assigns the backing field directly, so this getter
                // never returns null.
                if (_usrinfoxml == null)
                {
                    //如果工程信息为空，那么使用默认的XML工程框架
                    CreatDefaulUserProjectXml();
                }
                return _usrinfoxml;
            }
            set
            {
                _usrinfoxml = value;
            }
        }
        private XmlDocument _usrinfoxml;
        /// <summary>
        /// 使用默认的Xml工程模板
        /// </summary>
        public void CreatDefaulUserProjectXml()
        {
            //创建一个新Xml文件
            _usrinfoxml = new XmlDocument();
            //带XML版本描述的第一行
            XmlDeclaration xdl = _usrinfoxml.CreateXmlDeclaration("1.0", "utf-8", "yes");
            // The declaration is appended before the root element because an XML declaration may
            // only appear as the document's first node.
            _usrinfoxml.AppendChild(xdl);
            //根节点
            XmlElement usrinode = _usrinfoxml.CreateElement("UserInfo");
            // This skeleton is the shape every XPath in the class expects: /UserInfo/BaseInfo with
            // seven empty elements, and an empty /UserInfo/DevTeamList. Calling the method
            // discards any loaded profile.
            _usrinfoxml.AppendChild(usrinode);
            ////基本信息
            XmlElement infoelm = _usrinfoxml.CreateElement("BaseInfo");
            usrinode.AppendChild(infoelm);
            //用户名称
            XmlElement usernameelem = _usrinfoxml.CreateElement("LoginName");
            infoelm.AppendChild(usernameelem);
            //用户密码
            XmlElement userpwdelem = _usrinfoxml.CreateElement("UserPassWord");
            infoelm.AppendChild(userpwdelem);
            //联系方式
            XmlElement userphoneelem = _usrinfoxml.CreateElement("PhoneNumber");
            infoelm.AppendChild(userphoneelem);
            //公司名称
            XmlElement companyelem = _usrinfoxml.CreateElement("Company");
            infoelm.AppendChild(companyelem);
            //联系人
            XmlElement personelem = _usrinfoxml.CreateElement("PersonName");
            infoelm.AppendChild(personelem);
            //备注
            XmlElement markelem = _usrinfoxml.CreateElement("UserRemark");
            infoelm.AppendChild(markelem);
            //消息通知
            XmlElement recodeinfoelem = _usrinfoxml.CreateElement("InfoRecode");
            infoelm.AppendChild(recodeinfoelem);
            //设备分组
            XmlElement devlistelem = _usrinfoxml.CreateElement("DevTeamList");
            usrinode.AppendChild(devlistelem);

        }
        /// <summary>
        /// 从用户XML加载设备列表
        /// </summary>
        public void DevListByXml()
        {
            UserPassWord = UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/UserPassWord").InnerXml;
            // Each of these BaseInfo nodes must exist. For a missing node SelectSingleNode returns
            // null, InnerXml throws, and the load stops before the device tree is touched.
            Company = UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/Company").InnerText;
            PersonName = UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/PersonName").InnerText;
            UserRemark = UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/UserRemark").InnerText;
            InfoRecode = UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/InfoRecode").InnerXml;
            // DefaultList is cleared in place so that the bound tree empties and then refills as
            // the teams are added.
            DefaultList.Clear();
            XmlNode teamlistnode = UserInfoXml.SelectSingleNode("/UserInfo/DevTeamList");
            // With no saved teams, a single expanded default team named "我的设备" is created, so the
            // tree always has a first group to hold devices.
            if (teamlistnode.ChildNodes.Count == 0)
            {
                DevListMode allmode = new DevListMode();
                allmode.TeamName = "我的设备";
                allmode.IsTeam = true;
                allmode.IsExpand = true;
                allmode.DeviceList = new ObservableCollection<DevListMode>();
                DefaultList.Add(allmode);
            }
            if (teamlistnode.ChildNodes.Count > 0)
            {
                string firstteamname = teamlistnode.ChildNodes[0].SelectSingleNode("TeamName").InnerXml;
                // The first group must be the default team under either language name. Otherwise
                // an empty default team goes in front: saved teams [Line1, Line2] load as [我的设备,
                // Line1, Line2].
                if (firstteamname != "我的设备" && firstteamname != "My Device")
                {
                    DevListMode allmode = new DevListMode();
                    allmode.TeamName = "我的设备";
                    allmode.IsTeam = true;
                    allmode.IsExpand = true;
                    allmode.DeviceList = new ObservableCollection<DevListMode>();
                    DefaultList.Insert(0, allmode);
                }
                foreach (XmlNode teamnode in teamlistnode.ChildNodes)
                {
                    DevListMode team = new DevListMode()
                    {
                        IsTeam = true,
                        TeamName = teamnode.SelectSingleNode("TeamName").InnerXml,
                        DeviceList = new ObservableCollection<DevListMode>(),
                        IsExpand = bool.Parse(teamnode.SelectSingleNode("IsExpand").InnerXml)
                    };
                    XmlNode listnode = teamnode.SelectSingleNode("DeviceList");
                    if (listnode.ChildNodes.Count > 0)
                    {
                        foreach (XmlNode devnode in listnode.ChildNodes)
                        {
                            // New device entries start offline and unselected. IsCollect also goes
                            // through bool.Parse, so it must hold a valid boolean.
                            DevListMode dev = new DevListMode()
                            {
                                IsTeam = false,
                                IsLine = false,
                                IsSelect = false,
                                DevID = devnode.SelectSingleNode("DevID").InnerText,
                                DevName = devnode.SelectSingleNode("DevName").InnerText,
                                DevPassWord = devnode.SelectSingleNode("DevPassWord").InnerText,
                                IsCollect = bool.Parse(devnode.SelectSingleNode("IsCollect").InnerXml),
                                DevRemark = devnode.SelectSingleNode("DevRemark").InnerText
                            };
                            //设备密码最长8位
                            if (dev.DevPassWord.Length > 8) dev.DevPassWord = dev.DevPassWord.Substring(0, 8);
                            // A device node without IsOpenOpc makes SelectSingleNode return null.
                            // The resulting exception, like a non-boolean text, is caught and
                            // turned into false.
                            try
                            {
                                dev.IsOpenOpc = Convert.ToBoolean(devnode.SelectSingleNode("IsOpenOpc").InnerXml);
                            }
                            catch
                            {
                                dev.IsOpenOpc = false;
                            }
                            // A missing Version node lands in the catch, which also resets the
                            // MQTT fields, with the port set to "1883", the standard MQTT port.
                            // When Version is present, these MQTT fields are not set here.
                            try
                            {
                                dev.Version = devnode.SelectSingleNode("Version").InnerXml;
                            }
                            catch
                            {
                                dev.Version = "";
                                dev.IsOpenMqtt = false;
                                dev.IsPeltaroMqtt = false;
                                dev.MqttAddr = "";
                                dev.MqttPort = "1883";
                                dev.MqttName = "";
                                dev.MqttPassword = "";
                            }
                            team.DeviceList.Add(dev);
                        }
                    }
                    // The team is added after its devices. A team whose DeviceList element has no
                    // children still appears, as an empty group.
                    DefaultList.Add(team);
                }
            }
            if (DefaultList.Count > 0)
            {
                // Only the first entry is renamed, and only if it carries the default name in
                // either language. MLanguage.Switch picks between the two given names, so the tree
                // shows the name for the current language.
                DevListMode firstteam = DefaultList[0];
                if (firstteam.TeamName == "我的设备" || firstteam.TeamName == "My Device")
                {
                    firstteam.TeamName = MLanguage.Switch("我的设备", "My Device");
                }
            }
            // The derived lists are rebuilt last, after DefaultList is complete; rebuilding
            // earlier would leave them holding the previous profile's devices.
            RefushCollectList();
            RefushOpcList();
        }
        /// <summary>
        /// 导入设备列表
        /// </summary>
        /// <param name="ImportXmlDoc"></param>
        public void DevlistByImPort(XmlDocument ImportXmlDoc)
        {
            // Parses teams the same way as DevListByXml, but from a separate document, and
            // replaces only the device tree: BaseInfo and UserInfoXml stay as they are. Each
            // device gets only its ID, name, password, collect flag and remark, which matches the
            // shape ObjectSaveExport writes. Afterwards CollectList and OpcDevList are rebuilt.
            DefaultList.Clear();
            // The document must contain /UserInfo/DevTeamList. If it doesn't, teamlistnode is null
            // and the next line throws with DefaultList already cleared.
            XmlNode teamlistnode = ImportXmlDoc.SelectSingleNode("/UserInfo/DevTeamList");
            if (teamlistnode.ChildNodes.Count == 0)
            {
                DevListMode allmode = new DevListMode();
                allmode.TeamName = "我的设备";
                allmode.IsTeam = true;
                allmode.IsExpand = true;
                allmode.DeviceList = new ObservableCollection<DevListMode>();
                DefaultList.Add(allmode);
            }
            if (teamlistnode.ChildNodes.Count > 0)
            {
                string firstteamname = teamlistnode.ChildNodes[0].SelectSingleNode("TeamName").InnerXml;
                if (firstteamname != "我的设备" && firstteamname != "My Device")
                {
                    DevListMode allmode = new DevListMode();
                    allmode.TeamName = "我的设备";
                    allmode.IsTeam = true;
                    allmode.IsExpand = true;
                    allmode.DeviceList = new ObservableCollection<DevListMode>();
                    DefaultList.Insert(0, allmode);
                }
                foreach (XmlNode teamnode in teamlistnode.ChildNodes)
                {
                    DevListMode team = new DevListMode()
                    {
                        IsTeam = true,
                        TeamName = teamnode.SelectSingleNode("TeamName").InnerXml,
                        DeviceList = new ObservableCollection<DevListMode>(),
                        IsExpand = bool.Parse(teamnode.SelectSingleNode("IsExpand").InnerXml)
                    };
                    XmlNode listnode = teamnode.SelectSingleNode("DeviceList");
                    if (listnode.ChildNodes.Count > 0)
                    {
                        foreach (XmlNode devnode in listnode.ChildNodes)
                        {
                            DevListMode dev = new DevListMode()
                            {
                                IsTeam = false,
                                IsLine = false,
                                IsSelect = false,
                                DevID = devnode.SelectSingleNode("DevID").InnerText,
                                DevName = devnode.SelectSingleNode("DevName").InnerText,
                                DevPassWord = devnode.SelectSingleNode("DevPassWord").InnerText,
                                IsCollect = bool.Parse(devnode.SelectSingleNode("IsCollect").InnerXml),
                                DevRemark = devnode.SelectSingleNode("DevRemark").InnerText
                            };
                            team.DeviceList.Add(dev);
                        }
                    }
                    DefaultList.Add(team);
                }
            }
            if (DefaultList.Count > 0)
            {
                DevListMode firstteam = DefaultList[0];
                if (firstteam.TeamName == "我的设备" || firstteam.TeamName == "My Device")
                {
                    firstteam.TeamName = MLanguage.Switch("我的设备", "My Device");
                }
            }
            RefushCollectList();
            RefushOpcList();
        }
        /// <summary>
        /// 用户对象保存
        /// </summary>
        public void ObjectSaveXml()
        {
            // Copies the properties into BaseInfo and rebuilds DevTeamList from DefaultList. Only
            // the in-memory XML changes; SaveUserInfoXml does the upload. Names and remarks are
            // written as text; a value assigned to InnerXml is parsed as markup, so it must be a
            // well-formed XML fragment or the assignment throws.
            UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/LoginName").InnerXml = LoginName;
            UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/UserPassWord").InnerXml = UserPassWord;
            UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/PhoneNumber").InnerXml = Contract;
            UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/Company").InnerText = Company;
            UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/PersonName").InnerText = PersonName;
            UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/UserRemark").InnerText = UserRemark;
            UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/InfoRecode").InnerXml = InfoRecode;
            XmlNode mynode = UserInfoXml.SelectSingleNode("/UserInfo/DevTeamList");
            // RemoveAll drops every existing team node, so the teams are written from scratch on
            // each save instead of being appended.
            mynode.RemoveAll();
            // Applies the loader's default-team rule to the live list. An empty tree, or one whose
            // first team is not the default, gets a default team at index 0, so the saved XML
            // always starts with it.
            if (DefaultList.Count == 0)
            {
                DevListMode allmode = new DevListMode();
                allmode.TeamName = "我的设备";
                allmode.IsTeam = true;
                allmode.IsExpand = true;
                allmode.DeviceList = new ObservableCollection<DevListMode>();
                DefaultList.Add(allmode);
            }
            if (DefaultList.Count > 0)
            {
                if (DefaultList[0].IsTeam)
                {
                    if (DefaultList[0].TeamName != "我的设备" && DefaultList[0].TeamName != "My Device")
                    {
                        DevListMode allmode = new DevListMode();
                        allmode.TeamName = "我的设备";
                        allmode.IsTeam = true;
                        allmode.IsExpand = true;
                        allmode.DeviceList = new ObservableCollection<DevListMode>();
                        DefaultList.Insert(0, allmode);
                    }
                }

                foreach (DevListMode item in DefaultList)
                {
                    // Only team entries are written; each team becomes DevTeam with TeamName,
                    // IsExpand and a DeviceList of Device elements.
                    if (item.IsTeam)
                    {
                        XmlElement teamnode = UserInfoXml.CreateElement("DevTeam");
                        XmlElement teamnamenode = UserInfoXml.CreateElement("TeamName");
                        XmlElement expandnode = UserInfoXml.CreateElement("IsExpand");
                        XmlElement listnode = UserInfoXml.CreateElement("DeviceList");
                        teamnamenode.InnerXml = item.TeamName;
                        // bool.ToString writes "True" or "False", which bool.Parse reads back on
                        // load.
                        expandnode.InnerXml = item.IsExpand.ToString();
                        teamnode.AppendChild(teamnamenode);
                        teamnode.AppendChild(expandnode);
                        teamnode.AppendChild(listnode);
                        mynode.AppendChild(teamnode);
                        if (item.DeviceList.Count > 0)
                        {
                            foreach (DevListMode item1 in item.DeviceList)
                            {
                                XmlElement devnode = UserInfoXml.CreateElement("Device");
                                XmlElement devidnode = UserInfoXml.CreateElement("DevID");
                                XmlElement devnamenode = UserInfoXml.CreateElement("DevName");
                                XmlElement devpwdnode = UserInfoXml.CreateElement("DevPassWord");
                                XmlElement collectnode = UserInfoXml.CreateElement("IsCollect");
                                XmlElement remarknode = UserInfoXml.CreateElement("DevRemark");
                                // Version and IsOpenOpc are written here, so a later DevListByXml
                                // finds these nodes and does not fall into its catch branches.
                                XmlElement versionnode = UserInfoXml.CreateElement("Version");
                                XmlElement opcnode = UserInfoXml.CreateElement("IsOpenOpc");
                                devidnode.InnerText = item1.DevID;
                                devnamenode.InnerText = item1.DevName;
                                devpwdnode.InnerText = item1.DevPassWord;
                                collectnode.InnerXml = item1.IsCollect.ToString();
                                remarknode.InnerText = item1.DevRemark;
                                versionnode.InnerXml = StringFormat.TryString(item1.Version);
                                opcnode.InnerXml = StringFormat.TryString(item1.IsOpenOpc);
                                devnode.AppendChild(devidnode);
                                devnode.AppendChild(devnamenode);
                                devnode.AppendChild(devpwdnode);
                                devnode.AppendChild(collectnode);
                                devnode.AppendChild(remarknode);
                                devnode.AppendChild(versionnode);
                                devnode.AppendChild(opcnode);
                                listnode.AppendChild(devnode);
                            }
                        }
                    }
                }

                // After writing, the first entry's name is set in the live list to the default
                // name for the current language, whichever name was saved. Both names are accepted
                // on load, and the next load applies MLanguage.Switch again.
                DefaultList[0].TeamName = MLanguage.Switch("我的设备", "My Device");
            }

        }
        /// <summary>
        /// 导出
        /// </summary>
        /// <returns></returns>
        public XmlDocument ObjectSaveExport()
        {
            // Builds a standalone document that holds only /UserInfo/DevTeamList, without
            // BaseInfo, in the shape DevlistByImPort reads. Unlike ObjectSaveXml it adds no
            // default team, so an empty DefaultList exports an empty DevTeamList; import turns
            // that back into a single default team.
            XmlDocument ExportXmlDoc = new XmlDocument();
            XmlDeclaration xdl = ExportXmlDoc.CreateXmlDeclaration("1.0", "utf-8", "yes");
            ExportXmlDoc.AppendChild(xdl);
            //根节点
            XmlElement ExportRoot = ExportXmlDoc.CreateElement("UserInfo");
            ExportXmlDoc.AppendChild(ExportRoot);
            //设备分组
            XmlElement devlistelem = ExportXmlDoc.CreateElement("DevTeamList");
            ExportRoot.AppendChild(devlistelem);
            if (DefaultList.Count > 0)
            {
                foreach (DevListMode item in DefaultList)
                {
                    if (item.IsTeam)
                    {
                        XmlElement teamnode = ExportXmlDoc.CreateElement("DevTeam");
                        XmlElement teamnamenode = ExportXmlDoc.CreateElement("TeamName");
                        XmlElement expandnode = ExportXmlDoc.CreateElement("IsExpand");
                        XmlElement listnode = ExportXmlDoc.CreateElement("DeviceList");
                        teamnamenode.InnerXml = item.TeamName;
                        expandnode.InnerXml = item.IsExpand.ToString();
                        teamnode.AppendChild(teamnamenode);
                        teamnode.AppendChild(expandnode);
                        teamnode.AppendChild(listnode);
                        devlistelem.AppendChild(teamnode);
                        if (item.DeviceList.Count > 0)
                        {
                            foreach (DevListMode item1 in item.DeviceList)
                            {
                                // Each device carries only ID, name, password, collect flag and
                                // remark: no Version or IsOpenOpc nodes.
                                XmlElement devnode = ExportXmlDoc.CreateElement("Device");
                                XmlElement devidnode = ExportXmlDoc.CreateElement("DevID");
                                XmlElement devnamenode = ExportXmlDoc.CreateElement("DevName");
                                XmlElement devpwdnode = ExportXmlDoc.CreateElement("DevPassWord");
                                XmlElement collectnode = ExportXmlDoc.CreateElement("IsCollect");
                                XmlElement remarknode = ExportXmlDoc.CreateElement("DevRemark");
                                devidnode.InnerText = item1.DevID;
                                devnamenode.InnerText = item1.DevName;
                                devpwdnode.InnerText = item1.DevPassWord;
                                collectnode.InnerXml = item1.IsCollect.ToString();
                                remarknode.InnerText = item1.DevRemark;
                                devnode.AppendChild(devidnode);
                                devnode.AppendChild(devnamenode);
                                devnode.AppendChild(devpwdnode);
                                devnode.AppendChild(collectnode);
                                devnode.AppendChild(remarknode);
                                listnode.AppendChild(devnode);
                            }
                        }
                    }
                }
            }
            return ExportXmlDoc;
        }

        /// <summary>
        /// 获取用户信息文件
        /// </summary>
        /// <param name="resultinfo"></param>
        /// <returns></returns>
        public bool GetUserInfoXml(out string resultinfo)
        {
            // Pulls the file named "UserInfoAes", turns its bytes into cipher text, decrypts that
            // to XML, loads it and rebuilds the object tree. On success resultinfo is "OK" and the
            // method returns true; any exception gives false with its message in resultinfo.
            try
            {
                byte[] userarr;
                string userstrarr;
                FileCloudObj.PullFile("UserInfoAes", out userarr, out userstrarr);
                // The GB2312 decoding must match the encoding SaveUserInfoXml uses to turn cipher
                // text into bytes; otherwise decryption fails.
                string userxml = Encoding.GetEncoding("gb2312").GetString(userarr);
                // Reading UserInfoXml may first build the default template, which LoadXml then
                // replaces with the downloaded content.
                UserInfoXml.LoadXml(AESHelper.Decrypt(userxml));
                //采集列表加载
                DevListByXml();
                // The MD5 is taken of the raw encrypted bytes as stored, so CheckUserFileModify
                // can compare it with a later pull. It is recorded only after DevListByXml has
                // succeeded.
                UserfileMd5 = StringFormat.GetBytesMd5(userarr);
                resultinfo = "OK";
                return true;
            }
            catch (System.Exception ex)
            {
                resultinfo = ex.Message;
            }
            return false;
        }
        /// <summary>
        /// 用户档案校验
        /// </summary>
        /// <param name="filebytes"></param>
        /// <returns></returns>
        private string UserFileCheck(byte[] filebytes)
        {
            // Round-trip check on the bytes about to be uploaded: decodes, decrypts and parses
            // them into a throwaway document, exactly as GetUserInfoXml would. An empty string
            // means they load; otherwise the text carries the exception.
            try
            {
                string xml = Encoding.GetEncoding("gb2312").GetString(filebytes);
                XmlDocument tmpdoc = new XmlDocument();
                tmpdoc.LoadXml(AESHelper.Decrypt(xml));
                return "";
            }
            catch (System.Exception ex)
            {
                return "校验用户文件失败：" + ex.ToString();
            }
        }
        /// <summary>
        /// 保存用户信息文件
        /// </summary>
        public void SaveUserInfoXml()
        {
            // keystr receives the stored file's timestamp from PushFile; it is not used
            // afterwards.
            byte[] buffer; string msgstr, keystr = null;
            try
            {
                // The order matters: the properties are copied into the XML first, then
                // CollectList is refreshed, then that XML is encrypted. The upload happens only
                // after UserFileCheck proves the bytes read back, so unreadable bytes never reach
                // PushFile from here.
                ObjectSaveXml();
                RefushCollectList();
                buffer = Encoding.GetEncoding("gb2312").GetBytes(AESHelper.AesEncrypt(UserInfoXml));
                msgstr = UserFileCheck(buffer);
                if (!string.IsNullOrWhiteSpace(msgstr))
                {
                    throw new System.Exception(msgstr);
                }
                FileCloudObj.PushFile("UserInfoAes", buffer, out keystr);
                // The MD5 changes only after PushFile returns. After a failed upload, the recorded
                // hash still matches the earlier version.
                this.UserfileMd5 = StringFormat.GetBytesMd5(buffer);
            }
            catch (System.Exception ex)
            {
                // A SocketException is replaced by a localized network message; any other
                // exception is rethrown to the caller.
                if (ex is SocketException) throw new System.Exception(MLanguage.Switch("网络状态异常，请检查网络环境", "The network state is abnormal. Please check the network environment"));
                throw ex;
            }
        }

        /// <summary>
        /// 检查用户档案是否被修改过
        /// </summary>
        /// <returns></returns>
        public bool CheckUserFileModify()
        {
            // Downloads the stored profile and hashes it against the MD5 recorded at the last load
            // or save. Equal hashes return true without asking. If another login saved in between,
            // the stored bytes and hash differ and the user is warned. Network failures surface as
            // exceptions, not as false.
            try
            {
                byte[] userarr;
                string userstrarr;
                FileCloudObj.PullFile("UserInfoAes", out userarr, out userstrarr);
                string newUserfileMd5 = StringFormat.GetBytesMd5(userarr);
                if (newUserfileMd5 != UserfileMd5)
                {
                    // OK returns true and Cancel returns false. Continuing does not reload the
                    // profile, so a following SaveUserInfoXml overwrites the other login's
                    // version.
                    bool result = MsgHint.Show(MLanguage.Switch("警告：当前账户在异地登录并且修改过配置，继续操作会覆盖异地修改的配置。\r\n请确认是否继续操作！", "Warning: The current account is logged in from another place and the configuration has been modified,Continue operation will overwrite the modified configuration \r\n please confirm whether to continue operation!"), "", System.Windows.MessageBoxButton.OKCancel);
                    if (!result)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (System.Exception ex)
            {
                if (ex is SocketException) throw new System.Exception(MLanguage.Switch("网络状态异常，请检查网络环境", "The network state is abnormal. Please check the network environment"));
                throw ex;
            }
        }

        #endregion
    }

}
