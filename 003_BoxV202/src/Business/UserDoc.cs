/*
 * Keeps the signed-in user's profile and device tree in one shared instance, moving it between an
 * XmlDocument and three observable lists bound by the tree views. GetUserInfoXml pulls the cloud
 * file "UserInfoAes", decodes it with gb2312, decrypts it into UserInfoXml and rebuilds
 * DefaultList via DevListByXml, which then refills the favourites and OPC lists. SaveUserInfoXml
 * reverses this: ObjectSaveXml rewrites the XML from the lists before it is encrypted and pushed.
 * Both store the MD5 of the raw file bytes in UserfileMd5, which CheckUserFileModify compares with
 * a fresh pull to detect edits by another login. XNetComm separately rebuilds the device link from
 * GlbObj settings.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using System.IO.Ports;
using FileCloudClient;
using BoxV2_02.Resource.Style.TreeViewStyle;
using System.Collections.ObjectModel;
using System.Windows.Resources;
using System.ComponentModel;
namespace BoxV2_02.Business
{
    /// <summary>
    /// All callers share the instance from Init. DefaultList's top level holds groups (IsTeam
    /// true), each carrying its devices in DeviceList, and the other two lists reference those same
    /// device objects.
    /// </summary>
    public class UserDoc:INotifyPropertyChanged
    {
        static UserDoc _init;

        FCMClient _filecloudobj;
        string _loginname;
        string _phonenumber;
        string _company;
        string _personname;
        string _userremark;
        string _inforecode;   
        /// <summary>
        /// MD5 of the encrypted file bytes last pulled by GetUserInfoXml or pushed by
        /// SaveUserInfoXml; null before either runs.
        /// </summary>
        string _userfilemd5;
        #region TreeView属性绑定更新事件
        /// <summary>
        /// Only DefaultList is the source of truth. CollectList and OpcDevList are rebuilt from it
        /// by the Refush methods and hold the same device instances, so edits to a device show in
        /// every list.
        /// </summary>
        ObservableCollection<DevListMode> _defaultlist;
        ObservableCollection<DevListMode> _collectlist;
        ObservableCollection<DevListMode> _opcdevlist;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 属性变化更新函数
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// 更新属性函数
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="properValue"></param>
        /// <param name="newValue"></param>
        /// <param name="propertyName"></param>
        private void UpdateProperty<T>(ref T properValue, T newValue, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            // object.Equals copes with null on either side. For the collections it compares
            // references, so assigning the same instance again raises no notification.
            if (object.Equals(properValue, newValue))       //比较当前值和新值是否相同
            {
                return;
            }

            properValue = newValue;              //更改属性当前值
            OnPropertyChanged(propertyName);        //通知属性已发生变化
        }
        #endregion
        #region 属性定义

        /// <summary>
        /// The setter lets callers replace the shared instance; setting null makes the next read
        /// build a new empty one.
        /// </summary>
        public static UserDoc Init
        {
            get 
            {
                if (_init == null)
                {
                    _init=new UserDoc();                   
                }
                return _init; 
            }
            set { _init = value; }
        }

        /// <summary>
        /// 文件传输类
        /// </summary>
        public FCMClient FileCloudObj
        {
            get { return _filecloudobj; }
            set { _filecloudobj = value; }
        }

        /// <summary>
        /// 邮箱整理
        /// </summary>
        public string LoginName
        {
            get { return _loginname; }
            set { _loginname = value; }
        }

        /// <summary>
        /// 用户密码
        /// </summary>
        public string UserPassWord
        {
            // Has no backing field: it reads and writes the UserPassWord node of UserInfoXml
            // directly. Reading it before any load builds the empty template first. If a loaded
            // document lacks that node, SelectSingleNode returns null and this line throws
            // NullReferenceException.
            get { return UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/UserPassWord").InnerText; }
            set { UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/UserPassWord").InnerText = value; }
        }

        /// <summary>
        /// 手机号码
        /// </summary>
        public string PhoneNumber
        {
            get { return _phonenumber; }
            set { _phonenumber = value; }
        }

        /// <summary>
        /// 公司名称
        /// </summary>
        public string Company
        {
            get { return _company; }
            set { _company = value; }
        }

        /// <summary>
        /// 真实姓名
        /// </summary>
        public string PersonName
        {
            get { return _personname; }
            set { _personname = value; }
        }

        /// <summary>
        /// 备注说明
        /// </summary>
        public string UserRemark
        {
            get { return _userremark; }
            set { _userremark = value; }
        }

        /// <summary>
        /// 绑定信息码
        /// </summary>
        public string InfoRecode
        {
            get { return _inforecode; }
            set { _inforecode = value; }
        }

        /// <summary>
        /// 当前选中设备ID
        /// </summary>
        public string SelectID
        {
            get 
            {
                // Requires SelectDev to have been set; with it null this getter throws
                // NullReferenceException.
                return SelectDev.DevID;
            }
        }

        /// <summary>
        /// 当前选中设备对象
        /// </summary>            
        public DevListMode SelectDev { get; set; }

        /// <summary>
        /// 用户文件MD5
        /// </summary>
        public string UserfileMd5
        {
            get { return _userfilemd5; }
            set { _userfilemd5 = value; }
        }
        /// <summary>
        /// 设备列表对象实例
        /// </summary>
        public ObservableCollection<DevListMode> DefaultList
        {
            get
            {
                // Lazy creation means the getter never returns null, even after null is assigned
                // through the setter, because the next read makes a new empty collection.
                if (_defaultlist == null)
                {
                    _defaultlist = new ObservableCollection<DevListMode>();
                }
                return _defaultlist;
            }
            set
            {
                // Notifies only when a different collection instance is assigned; Clear and Add on
                // the existing instance notify through ObservableCollection itself.
                UpdateProperty(ref _defaultlist, value);
            }
        }
        /// <summary>
        /// 收藏夹设备列表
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
                UpdateProperty(ref _collectlist, value);
            }
        }

        /// <summary>
        /// 目标OPC设备列表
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
            // Unlike the other two lists, assigning here raises no PropertyChanged, so bindings
            // only follow changes made inside the current instance.
            set { _opcdevlist = value; }
        }

        /// <summary>
        /// Rebuilds favourites from scratch by walking groups in order and their devices in order,
        /// skipping top-level items that are not groups. Example: groups A [d1 collected, d2] and B
        /// [d3 collected] give [d1, d3].
        /// </summary>
        public void RefushCollectList()
        {
            CollectList.Clear();
            foreach (DevListMode mTeam in DefaultList)
            {
                if (mTeam.IsTeam && mTeam.DeviceList.Count > 0)
                {
                    foreach (DevListMode dev in mTeam.DeviceList)
                    {
                        if (dev.IsCollect)
                        {
                            CollectList.Add(dev);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same walk as RefushCollectList, selecting devices whose IsOpenOpc is true; the result
        /// holds the same objects, not copies.
        /// </summary>
        public void RefushOpcList()
        {
            OpcDevList.Clear();
            foreach (DevListMode mTeam in DefaultList)
            {
                if (mTeam.IsTeam && mTeam.DeviceList.Count > 0)
                {
                    foreach (DevListMode dev in mTeam.DeviceList)
                    {
                        if (dev.IsOpenOpc)
                        {
                            OpcDevList.Add(dev);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first device with a matching DevID, searching groups in list order, so a
        /// duplicate ID in a later group is never returned; null when nothing matches. Groups must
        /// have a non-null DeviceList, as the inner loop does not check it.
        /// </summary>
        public DevListMode LocatedItem(string DevID)
        {
            foreach (DevListMode mTeam in DefaultList)
            {
                if (mTeam.IsTeam)
                {
                    foreach (DevListMode dev in mTeam.DeviceList)
                    {
                        if (dev.DevID == DevID)
                        {
                            return dev;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same search as LocatedItem, but returns the group that contains the first matching
        /// device, or null.
        /// </summary>
        public DevListMode LocatedTeam(string DevID)
        {
            foreach (DevListMode mTeam in DefaultList)
            {
                if (mTeam.IsTeam)
                {
                    foreach (DevListMode dev in mTeam.DeviceList)
                    {
                        if (dev.DevID == DevID)
                        {
                            return mTeam;
                        }
                    }
                }
            }
            return null;
        }
        #endregion
        #region 用户设备列表数据
        XmlDocument _usrinfoxml;
        public XmlDocument UserInfoXml
        {
            get {
                // A fresh instance has no document, so the first read builds the empty template.
                // This makes the fixed paths used by UserPassWord, DevListByXml and ObjectSaveXml
                // resolve until a pulled file replaces it.
                if (_usrinfoxml == null)
                {
                    CreatDefaulUserProjectXml();
                }
                return _usrinfoxml; }
            set { _usrinfoxml = value; }
        }
        /// <summary>
        /// 创建首次启动XML用户文件
        /// </summary>
        public void CreatDefaulUserProjectXml()
        {
            // Builds /UserInfo with a BaseInfo holding the seven empty profile nodes and an empty
            // DevTeamList. The element names here must match the XPath strings used elsewhere, or
            // those lookups return null.
            _usrinfoxml = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = _usrinfoxml.CreateXmlDeclaration("1.0", "utf-8", "yes");
            _usrinfoxml.AppendChild(xmldecl);
            XmlElement UserInfoElement = _usrinfoxml.CreateElement("UserInfo");
            _usrinfoxml.AppendChild(UserInfoElement);
            #region 创建基础信息XML元素
            XmlElement BaseInfoElement = _usrinfoxml.CreateElement("BaseInfo");
            UserInfoElement.AppendChild(BaseInfoElement);
            XmlElement LoginNameElement = _usrinfoxml.CreateElement("LoginName");
            BaseInfoElement.AppendChild(LoginNameElement);
            XmlElement UserPassWordElement = _usrinfoxml.CreateElement("UserPassWord");
            BaseInfoElement.AppendChild(UserPassWordElement);
            XmlElement PhoneNumberElement = _usrinfoxml.CreateElement("PhoneNumber");
            BaseInfoElement.AppendChild(PhoneNumberElement);
            XmlElement CompanyElement = _usrinfoxml.CreateElement("Company");
            BaseInfoElement.AppendChild(CompanyElement);
            XmlElement PersonNameElement = _usrinfoxml.CreateElement("PersonName");
            BaseInfoElement.AppendChild(PersonNameElement);
            XmlElement UserRemarkElement = _usrinfoxml.CreateElement("UserRemark");
            BaseInfoElement.AppendChild(UserRemarkElement);
            XmlElement InfoRecodeElement = _usrinfoxml.CreateElement("InfoRecode");
            BaseInfoElement.AppendChild(InfoRecodeElement);
            #endregion
            XmlElement DevTeamListElement = _usrinfoxml.CreateElement("DevTeamList");
            UserInfoElement.AppendChild(DevTeamListElement);
        }
        /// <summary>
        /// 根据XML文件解析设备列表
        /// </summary>
        public void DevListByXml()
        {
            UserPassWord = UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/UserPassWord").InnerText;
            // Only these four profile fields and the password node are read back. LoginName and
            // PhoneNumber keep whatever values the properties already hold, and ObjectSaveXml
            // later writes those values over the stored nodes.
            Company = UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/Company").InnerText;
            PersonName = UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/PersonName").InnerText;
            UserRemark = UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/UserRemark").InnerText;
            InfoRecode = UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/InfoRecode").InnerText;
            // Clearing first means each load replaces the tree rather than appending to it.
            DefaultList.Clear();
            XmlNode DevTeamList = UserInfoXml.SelectSingleNode("/UserInfo/DevTeamList");
            // A file with no groups yields a single expanded, empty default group, so the tree has
            // somewhere to put devices.
            if (DevTeamList.ChildNodes.Count == 0)
            {
                DevListMode Teams = new DevListMode();
                Teams.TeamName = "我的设备";
                Teams.IsTeam = true;
                Teams.IsExpand = true;
                Teams.DeviceList = new ObservableCollection<DevListMode>();
                DefaultList.Add(Teams);
            }
            if (DevTeamList.ChildNodes.Count >= 1)
            {
                //首先判断是否有默认分组，若无默认分组则自动创建默认分组
                string fstatus = DevTeamList.ChildNodes[0].SelectSingleNode("TeamName").InnerText;
                // Only the first stored group is checked. If its name is neither default spelling,
                // an empty default group goes in at index 0 ahead of the stored groups. Example:
                // stored [Line A, Line B] loads as [我的设备, Line A, Line B].
                if (fstatus != "我的设备" && fstatus != "My Device")
                {
                    DevListMode Teams = new DevListMode();
                    Teams.TeamName = "我的设备";
                    Teams.IsTeam = true;
                    Teams.IsExpand = true;
                    Teams.DeviceList = new ObservableCollection<DevListMode>();
                    DefaultList.Insert(0, Teams);
                }

                //开始按分组添加设备信息
                foreach (XmlNode mTeam in DevTeamList.ChildNodes)
                {
                    // Convert.ToBoolean accepts "True"/"False" in any case, as written by
                    // bool.ToString in ObjectSaveXml. Any other text, or a missing TeamName or
                    // IsExpand node, throws and aborts the whole load.
                    DevListMode Teams = new DevListMode()
                    {
                        IsTeam = true,
                        TeamName = mTeam.SelectSingleNode("TeamName").InnerText,
                        DeviceList = new ObservableCollection<DevListMode>(),
                        IsExpand = Convert.ToBoolean(mTeam.SelectSingleNode("IsExpand").InnerText)
                    };
                    XmlNode DeviceList = mTeam.SelectSingleNode("DeviceList");
                    if (DeviceList.ChildNodes.Count >= 1)
                    {
                        foreach (XmlNode mDevice in DeviceList.ChildNodes)
                        {
                            DevListMode Device = new DevListMode()
                            {
                                IsTeam = false,
                                IsLine = false,
                                IsSelect = false,//默认不选中
                                DevID = mDevice.SelectSingleNode("DevID").InnerText,
                                DevName = mDevice.SelectSingleNode("DevName").InnerText,
                                DevPassWord = mDevice.SelectSingleNode("DevPassWord").InnerText,
                                IsCollect = Convert.ToBoolean(mDevice.SelectSingleNode("IsCollect").InnerText),
                                DevRemark = mDevice.SelectSingleNode("DevRemark").InnerText,
                            };
                            // Device passwords are capped at eight characters on load; for example
                            // a stored "123456789" becomes "12345678".
                            if (Device.DevPassWord.Length > 8) Device.DevPassWord = Device.DevPassWord.Substring(0, 8);
                            //容错处理，修补补丁后的连接程序丢失数据
                            try
                            {
                                // IsOpenOpc is optional: when the node is missing,
                                // SelectSingleNode returns null, the property access throws, and
                                // the catch treats the device as not OPC-enabled.
                                Device.IsOpenOpc =Convert.ToBoolean(mDevice.SelectSingleNode("IsOpenOpc").InnerText);
                            }
                            catch
                            {
                                Device.IsOpenOpc = false;
                            }
                            try
                            {
                                // Version is optional as well. Only when it is missing are the
                                // MQTT fields set, to an empty address, port "1883" and empty
                                // credentials; otherwise they keep the values DevListMode starts
                                // with.
                                Device.Version = mDevice.SelectSingleNode("Version").InnerText;
                            }
                            catch
                            {
                                Device.Version = "";
                                Device.IsOpenMqtt = false;
                                Device.IsPeltaroMqtt = false;
                                Device.MqttAddr = "";
                                Device.MqttPort = "1883";
                                Device.MqttName = "";
                                Device.MqttPassword = "";
                            }

                            Teams.DeviceList.Add(Device);
                        }
                    }
                    DefaultList.Add(Teams);
                }
            }
            if (DefaultList.Count >= 1)
            {
                //默认设备分组的名称根据系统语言进行设置
                DevListMode dtm = DefaultList[0];
                // The default group's name is switched to the current UI language via
                // MLanguage.Switch, whichever spelling was stored; user-named groups are left
                // alone.
                if (dtm.TeamName == "我的设备" || dtm.TeamName == "My Device")
                {
                    dtm.TeamName = MLanguage.Switch("我的设备", "My Device");
                }
            }
            // Both derived lists must be rebuilt because their old entries point at device objects
            // from the previous load.
            RefushCollectList();
            RefushOpcList();
        }
        /// <summary>
        /// 根据XML文件解析设备列表
        /// </summary>
        public void DevlistByImPort(XmlDocument ImportXmlDoc)
        {
            // Parses an imported document with the same group rules as DevListByXml, but reads
            // only the five device fields that ObjectSaveExport writes. IsOpenOpc, Version and
            // MQTT settings stay at DevListMode defaults and the stored password is not truncated.
            // Profile fields and UserInfoXml are not touched.
            DefaultList.Clear();
            XmlNode DevTeamList = ImportXmlDoc.SelectSingleNode("/UserInfo/DevTeamList");
            if (DevTeamList.ChildNodes.Count == 0)
            {
                DevListMode Teams = new DevListMode();
                Teams.TeamName = "我的设备";
                Teams.IsTeam = true;
                Teams.IsExpand = true;
                Teams.DeviceList = new ObservableCollection<DevListMode>();
                DefaultList.Add(Teams);
            }
            if (DevTeamList.ChildNodes.Count >= 1)
            {
                //首先判断是否有默认分组，若无默认分组则自动创建默认分组
                string fstatus = DevTeamList.ChildNodes[0].SelectSingleNode("TeamName").InnerText;
                if (fstatus != "我的设备" && fstatus != "My Device")
                {
                    DevListMode Teams = new DevListMode();
                    Teams.TeamName = "我的设备";
                    Teams.IsTeam = true;
                    Teams.IsExpand = true;
                    Teams.DeviceList = new ObservableCollection<DevListMode>();
                    DefaultList.Insert(0, Teams);
                }

                //开始按分组添加设备信息
                foreach (XmlNode mTeam in DevTeamList.ChildNodes)
                {
                    DevListMode Teams = new DevListMode()
                    {
                        IsTeam = true,
                        TeamName = mTeam.SelectSingleNode("TeamName").InnerText,
                        DeviceList = new ObservableCollection<DevListMode>(),
                        IsExpand = Convert.ToBoolean(mTeam.SelectSingleNode("IsExpand").InnerText)
                    };
                    XmlNode DeviceList = mTeam.SelectSingleNode("DeviceList");
                    if (DeviceList.ChildNodes.Count >= 1)
                    {
                        foreach (XmlNode mDevice in DeviceList.ChildNodes)
                        {
                            DevListMode Device = new DevListMode()
                            {
                                IsTeam = false,
                                IsLine = false,
                                IsSelect = false,//默认不选中
                                DevID = mDevice.SelectSingleNode("DevID").InnerText,
                                DevName = mDevice.SelectSingleNode("DevName").InnerText,
                                DevPassWord = mDevice.SelectSingleNode("DevPassWord").InnerText,
                                IsCollect = Convert.ToBoolean(mDevice.SelectSingleNode("IsCollect").InnerText),
                                DevRemark = mDevice.SelectSingleNode("DevRemark").InnerText
                            };
                            Teams.DeviceList.Add(Device);
                        }
                    }
                    DefaultList.Add(Teams);
                }
            }
            if (DefaultList.Count >= 1)
            {
                //默认设备分组的名称根据系统语言进行设置
                DevListMode dtm = DefaultList[0];
                if (dtm.TeamName == "我的设备" || dtm.TeamName == "My Device")
                {
                    dtm.TeamName = MLanguage.Switch("我的设备", "My Device");
                }
            }
            RefushCollectList();
            RefushOpcList();
        }
        /// <summary>
        /// Copies the profile properties into BaseInfo and rebuilds DevTeamList from DefaultList,
        /// ready for SaveUserInfoXml to encrypt. Every BaseInfo node must already exist, which the
        /// template or a previously loaded file provides.
        /// </summary>
        public void ObjectSaveXml()
        {
            //生成用户信息节点
            UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/LoginName").InnerText = LoginName;//用户账户存储
            UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/UserPassWord").InnerText = UserPassWord;//用户密码
            UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/PhoneNumber").InnerText = PhoneNumber;//手机号码
            UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/Company").InnerText = Company;//公司名称
            UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/PersonName").InnerText = PersonName;//联系人
            UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/UserRemark").InnerText = UserRemark;//备注
            UserInfoXml.SelectSingleNode("/UserInfo/BaseInfo/InfoRecode").InnerText = InfoRecode;//信息码

            //生成设备信息节点
            XmlNode DevTeamList = UserInfoXml.SelectSingleNode("/UserInfo/DevTeamList");
            // RemoveAll drops every existing group node, so devices removed from the lists
            // disappear from the saved file.
            DevTeamList.RemoveAll();//清除所有已存在的节点
            //当设备列表中不存在默认列表时主动创建一个
            if (DefaultList.Count == 0)
            {
                DevListMode Teams = new DevListMode();
                Teams.TeamName = "我的设备";
                Teams.IsTeam = true;
                Teams.IsExpand = true;
                Teams.DeviceList = new ObservableCollection<DevListMode>();
                DefaultList.Add(Teams);
            }
            if (DefaultList.Count > 0)
            {
                // Mirrors the load rule: when the first item is a group with a non-default name, a
                // default group is inserted in memory at index 0. Example: [Line A] saves and
                // displays as [我的设备, Line A].
                if(DefaultList[0].IsTeam)
                {
                    if (DefaultList[0].TeamName != "我的设备" && DefaultList[0].TeamName != "My Device")
                    {
                        DevListMode Teams = new DevListMode();
                        Teams.TeamName = "我的设备";
                        Teams.IsTeam = true;
                        Teams.IsExpand = true;
                        Teams.DeviceList = new ObservableCollection<DevListMode>();
                        DefaultList.Insert(0, Teams);
                    }  
                }
                //开始按分组添加设备信息
                foreach (DevListMode mTeam in DefaultList)
                {
                    // Top-level items that are not groups are not saved.
                    if (mTeam.IsTeam)
                    {
                        XmlElement DevTeam = UserInfoXml.CreateElement("DevTeam");
                        XmlElement TeamName = UserInfoXml.CreateElement("TeamName");
                        XmlElement IsExpand = UserInfoXml.CreateElement("IsExpand");
                        XmlElement DeviceList = UserInfoXml.CreateElement("DeviceList");
                        TeamName.InnerText = mTeam.TeamName;
                        // bool.ToString gives "True" or "False", the text Convert.ToBoolean reads
                        // back on load.
                        IsExpand.InnerXml = mTeam.IsExpand.ToString();
                        DevTeam.AppendChild(TeamName);
                        DevTeam.AppendChild(IsExpand);
                        DevTeam.AppendChild(DeviceList);
                        DevTeamList.AppendChild(DevTeam);
                        if (mTeam.DeviceList.Count > 0)
                        {
                            foreach (DevListMode mDevice in mTeam.DeviceList)
                            {
                                XmlElement Device = UserInfoXml.CreateElement("Device");
                                XmlElement DevID = UserInfoXml.CreateElement("DevID");
                                XmlElement DevName = UserInfoXml.CreateElement("DevName");
                                XmlElement DevPassWord = UserInfoXml.CreateElement("DevPassWord");
                                XmlElement IsCollect = UserInfoXml.CreateElement("IsCollect");
                                XmlElement DevRemark = UserInfoXml.CreateElement("DevRemark");
                                XmlElement DevVersion = UserInfoXml.CreateElement("Version");
                                XmlElement DevOpcOpen = UserInfoXml.CreateElement("IsOpenOpc");
                                DevID.InnerText = mDevice.DevID;
                                DevName.InnerText = mDevice.DevName;
                                DevPassWord.InnerText = mDevice.DevPassWord;
                                IsCollect.InnerXml = mDevice.IsCollect.ToString();
                                DevRemark.InnerText = mDevice.DevRemark;
                                // Version and IsOpenOpc, the two nodes the loader treats as
                                // optional, are always written here, passed through
                                // StringFormat.TryString.
                                DevVersion.InnerText = StringFormat.TryString(mDevice.Version);
                                DevOpcOpen.InnerXml = StringFormat.TryString(mDevice.IsOpenOpc);
                                Device.AppendChild(DevID);
                                Device.AppendChild(DevName);
                                Device.AppendChild(DevPassWord);
                                Device.AppendChild(IsCollect);
                                Device.AppendChild(DevRemark);
                                Device.AppendChild(DevVersion);
                                Device.AppendChild(DevOpcOpen);
                                DeviceList.AppendChild(Device);
                            }
                        }
                    }
                }
                DefaultList[0].TeamName = MLanguage.Switch("我的设备", "My Device");
            }
        }

        /// <summary>
        /// 保存用户列表xml导出文档
        /// </summary>
        /// <returns></returns>
        public XmlDocument ObjectSaveExport()
        {
            #region 初始化XML导出文档
            // Builds a separate document with only DevTeamList, no BaseInfo, and five fields per
            // device. It neither adds a default group nor changes DefaultList or UserInfoXml.
            // DevlistByImPort reads this shape back.
            XmlDocument ExportXmlDoc = new XmlDocument();//用户列表XML导出文档对象
            XmlDeclaration xmldecl;
            xmldecl = ExportXmlDoc.CreateXmlDeclaration("1.0", "utf-8", "yes");
           ExportXmlDoc.AppendChild(xmldecl);
            XmlElement UserInfoElement = ExportXmlDoc.CreateElement("UserInfo");
            ExportXmlDoc.AppendChild(UserInfoElement);

            XmlElement DevTeamListElement = ExportXmlDoc.CreateElement("DevTeamList");
            UserInfoElement.AppendChild(DevTeamListElement);
            #endregion
            // An empty DefaultList yields a DevTeamList with no groups, which DevlistByImPort
            // turns into a single default group.
            if (DefaultList.Count>0)
            {
                //开始按分组添加设备信息
                foreach (DevListMode mTeam in DefaultList)
                {
                    if (mTeam.IsTeam)
                    {
                        XmlElement DevTeam = ExportXmlDoc.CreateElement("DevTeam");
                        XmlElement TeamName = ExportXmlDoc.CreateElement("TeamName");
                        XmlElement IsExpand = ExportXmlDoc.CreateElement("IsExpand");
                        XmlElement DeviceList = ExportXmlDoc.CreateElement("DeviceList");
                        TeamName.InnerText = mTeam.TeamName;
                        IsExpand.InnerXml = mTeam.IsExpand.ToString();
                        DevTeam.AppendChild(TeamName);
                        DevTeam.AppendChild(IsExpand);
                        DevTeam.AppendChild(DeviceList);
                        DevTeamListElement.AppendChild(DevTeam);
                        if (mTeam.DeviceList.Count > 0)
                        {
                            foreach (DevListMode mDevice in mTeam.DeviceList)
                            {
                                XmlElement Device = ExportXmlDoc.CreateElement("Device");
                                XmlElement DevID = ExportXmlDoc.CreateElement("DevID");
                                XmlElement DevName = ExportXmlDoc.CreateElement("DevName");
                                XmlElement DevPassWord = ExportXmlDoc.CreateElement("DevPassWord");
                                XmlElement IsCollect = ExportXmlDoc.CreateElement("IsCollect");
                                XmlElement DevRemark = ExportXmlDoc.CreateElement("DevRemark");
                                DevID.InnerText = mDevice.DevID;
                                DevName.InnerText = mDevice.DevName;
                                DevPassWord.InnerText = mDevice.DevPassWord;
                                IsCollect.InnerXml = mDevice.IsCollect.ToString();
                                DevRemark.InnerText = mDevice.DevRemark;
                                Device.AppendChild(DevID);
                                Device.AppendChild(DevName);
                                Device.AppendChild(DevPassWord);
                                Device.AppendChild(IsCollect);
                                Device.AppendChild(DevRemark);
                                DeviceList.AppendChild(Device);
                            }
                        }
                    }
                }
            }
            return ExportXmlDoc;
        }
        #endregion

        #region 用户账户接口函数
        /// <summary>
        ///  获取用户数据信息
        /// </summary>
        /// <param name="resultinfo"></param>
        /// <returns></returns>
        public bool GetUserInfoXml(out string resultinfo)
        {
            // Never throws: any failure, from the network, decoding, decryption or parsing, is
            // returned as false with the exception message, and success returns true with "OK".
            try
            {
                byte[] bdatautf8;
                string infoTime;
                FileCloudObj.PullFile("UserInfoAes", out bdatautf8, out infoTime);
                // The pulled bytes hold the ciphertext as gb2312 text. SaveUserInfoXml encodes
                // with the same code page, so the two must change together.
                string readinfotag = System.Text.Encoding.GetEncoding("gb2312").GetString(bdatautf8);
                UserInfoXml.LoadXml(AESHelper.Decrypt(readinfotag));  //将用户绑定信息从字节流转换为XML文件

                DevListByXml();//用户设备列表加载
                // The hash is taken from the raw pulled bytes, the same input CheckUserFileModify
                // hashes, so an unchanged cloud file compares equal. It is set only after parsing
                // succeeds.
                UserfileMd5 = StringFormat.GetBytesMd5(bdatautf8);
                resultinfo = "OK";
                return true;
            }
            catch (Exception ex)
            {
                resultinfo=ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 保存用户账户信息
        /// </summary>
        public void SaveUserInfoXml()
        {
            try
            {
                // Order matters: the XML is regenerated from the lists before encryption, so the
                // pushed file reflects current edits.
                ObjectSaveXml();//将设备端节点，转换为XML文件向文件服务器保存文件       
                // Also rebuilds the favourites from the IsCollect flags, which may have changed
                // since the last load.
                RefushCollectList();//刷新对象收藏链表
                byte[] bdatagbk = System.Text.Encoding.GetEncoding("gb2312").GetBytes(AESHelper.AesEncrypt(UserInfoXml));
                string infoTime;
                FileCloudObj.PushFile("UserInfoAes", bdatagbk, out infoTime);
                // Recording the MD5 of the exact pushed bytes stops this client's own save from
                // being reported as an edit by another login.
                UserfileMd5 = StringFormat.GetBytesMd5(bdatagbk);
            }
            catch (Exception ex)
            {
                // Socket failures are rethrown as a localized network message; other exceptions
                // are rethrown.
                if (ex is System.Net.Sockets.SocketException) throw new Exception(MLanguage.Switch("网络状态异常，请检查网络环境", "The network state is abnormal. Please check the network environment"));
                throw ex;
            }
        }

        /// <summary>
        /// 判断用户信息是否异地修改过
        /// </summary>
        /// <returns></returns>
        public bool CheckUserFileModify()
        {
            // Pulls the file again and compares the MD5 of its raw bytes with UserfileMd5. Returns
            // true when they match or the user clicks OK to overwrite, and false on Cancel.
            // UserfileMd5 is not updated here, so after confirming, the warning repeats on later
            // checks until a save records the new hash.
            try
            {
                byte[] bdatautf8;
                string infoTime;
                FileCloudObj.PullFile("UserInfoAes", out bdatautf8, out infoTime);
                string readMd5 = StringFormat.GetBytesMd5(bdatautf8);
                if (readMd5 != UserfileMd5)
                {
                    bool isshow = MsgHint.Show(MLanguage.Switch("警告：当前账户在异地登录并且修改过配置，继续操作会覆盖异地修改的配置。\r\n请确认是否继续操作！", "Warning: The current account is logged in from another place and the configuration has been modified,Continue operation will overwrite the modified configuration \r\n please confirm whether to continue operation!"), "", MessageBoxButton.OKCancel);
                    if (!isshow)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                if (ex is System.Net.Sockets.SocketException) throw new Exception(MLanguage.Switch("网络状态异常，请检查网络环境", "The network state is abnormal. Please check the network environment"));
                throw ex;
            }
        }
        #endregion
    }

    /// <summary>
    /// Shared holder for the current XNet device link; Init creates it on first read, like
    /// UserDoc.Init.
    /// </summary>
    public class XNetComm
    {
        static XNetComm _init;
        int _errornum;
        public static XNetComm Init
        {
            get { 
                if (_init == null)
                {
                    _init = new XNetComm();
                }
                return _init;
            }
            set { _init = value; }
        }
        /// <summary>
        /// 虚拟通讯对象
        /// </summary>
        public XNetClient.XNet MainCom { get; set; }
        /// <summary>
        /// 通讯链路忙计数
        /// </summary>
        public int ErrorNum
        {
            get { return _errornum; }
            // Stored as given, with no limit or notification.
            set
            {
                _errornum = value;
            }
        }
        /// <summary>
        /// 重建通讯连接
        /// </summary>
        public void ReCreatXnet()
        {
            // Waits 100 ms, closes the old link while ignoring any error (including MainCom still
            // being null), then opens a new XNet. Every failure is swallowed by the outer catch,
            // so the method returns normally whether or not a link was built.
            try
            {                
                System.Threading.Thread.Sleep(100);
                try
                {
                    MainCom.CloseXNet();
                }
                catch { }
                try
                {
                    MainCom = new XNetClient.XNet();
                }
                catch { }
                // The remote path first builds a link from the device ID, password and 20000, then
                // sets port byte 0xf0 and looks the device up on it; the local path uses 129
                // instead. The same byte goes to SetComPort and then FindDevice.
                if (GlbObj.Init.IsRemote)
                {//远程通讯
                     MainCom.ButldRemoteLink(GlbObj.Init.DeviceID, GlbObj.Init.DevPassWord, 20000);
                    MainCom.SetComPort((byte)0xf0);
                    MainCom.FindDevice((byte)0xf0, GlbObj.Init.DeviceID);
                }
                else
                {//本地通讯
                    MainCom.SetComPort((byte)129);
                    MainCom.FindDevice((byte)129, GlbObj.Init.DeviceID);
                }
            }
            catch { }
        }
    }

}
