/*
 * Holds one node of a device tree: either a group, marked by IsTeam, with TeamName and a child
 * DeviceList, or a single device with its identity, connection settings and runtime status. Most
 * setters store the value and then raise PropertyChanged through the ModelBase delegate, so bound
 * templates refresh. Several setters also update companion values, such as the Visibility pair
 * driven by IsLine, or the two drop flags, which exclude each other. DeviceType and PLCTypeInfo
 * are computed on each read from the DeviceInfo field.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using System.Collections.ObjectModel;

namespace BoxV2_02.Resource.Style.TreeViewStyle
{
    public class DevListMode : ModelBase
    {
        private ushort[] _versionreg;

        /// <summary>
        /// 设备版本
        /// </summary>
        public ushort[] versionRegs
        {
            // Creates a four-element array on first read, so callers can index 0 to 3 without a
            // null check; assigning null makes the next read create a new zeroed array, while an
            // array of another length is returned as assigned.
            get
            {
                if (_versionreg == null)
                {
                    _versionreg = new ushort[4];
                }

                return _versionreg;
            }
            set
            {
                _versionreg = value;
            }
        }

        private ushort[] _modelreg;

        /// <summary>
        /// 设备型号
        /// </summary>
        public ushort[] ModelReg
        {
            // Follows the same lazy four-element rule as versionRegs.
            get
            {
                if (_modelreg == null)
                {
                    _modelreg = new ushort[4];
                }

                return _modelreg;
            }
            set
            {
                _modelreg = value;
            }
        }

        /// <summary>
        /// 设备信息
        /// </summary>
        public XNetClient.DeviceInfo DeviceInfo;
        /// <summary>
        /// 设备在线的相关信息
        /// </summary>
        public OnLineDevice OnLineInfo;

        public ABoxBase BaseInfo;//盒子所有配置的集合

        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType
        {
            // Computed on each read from DeviceInfo, with no backing field and no change
            // notification.
            get
            {
                try
                {
                    // Types 1 to 4 all map to "PLC"; for example, type 3 gives "PLC" whatever the
                    // serial is.
                    if (DeviceInfo.type >= 1 && DeviceInfo.type <= 4)
                    {
                        return "PLC";
                    }
                    else if (DeviceInfo.type == 20)
                    {
                        // Type 20 is split by serial; a serial outside 1 to 3 leaves the switch
                        // and falls through to the unknown text below.
                        switch (DeviceInfo.serial)  // （1.4G  2.WIFI  3.如意云）
                        {
                            case 1: return "4GBox";
                            case 2: return "WBox";
                            case 3: return "ABox";
                        }
                    }
                }
                catch
                {

                }
                // Reached for any other type, for an unmatched serial, or after any exception
                // while reading DeviceInfo, which the empty catch swallows.
                return MLanguage.Switch("未知设备", "Unknown Device");
            }
        }

        /// <summary>
        /// 具体PLC型号
        /// </summary>
        public string PLCTypeInfo
        {
            get
            {
                string strTemp;
                // Compares against the literal that DeviceType returns, so a box or an unknown
                // device never gets a model lookup.
                if (DeviceType == "PLC")
                {
                    try
                    {
                        // A two-level lookup keyed first by serial, then by model; a missing key
                        // throws and is caught, so the result drops to the unknown text.
                        strTemp = PlcTypeParse.Init.DevTypeInfo[DeviceInfo.serial][DeviceInfo.model];
                        return strTemp;
                    }
                    catch
                    {
                    }
                }
                return MLanguage.Switch("未知设备", "Unknown Device");//如果不是PLC类型，都是未知
            }
        }
        private string _teamname;//组名称
        /// <summary>
        /// 分组名称
        /// </summary>
        public string TeamName
        {
            get { return _teamname; }
            set
            {
                _teamname = value;
                OnPropertyChanged("TeamName");
            }
        }
        /// <summary>
        /// 判断是否时分组
        /// </summary>
        public bool IsTeam { get; set; }
        /// <summary>
        /// 判断删除时 是不是删除设备
        /// </summary>
        public bool IsDelete { get; set; }

        private ObservableCollection<DevListMode> _devcelist;//设备对象
        /// <summary>
        /// 设备
        /// </summary>
        public ObservableCollection<DevListMode> DeviceList
        {
            get
            {

                // Created on first read without raising DeviceList, so a template bound to it
                // always gets a live collection; replacing the whole collection through the setter
                // does raise the notification.
                if (_devcelist == null)
                {
                    _devcelist = new ObservableCollection<DevListMode>();
                }

                return _devcelist;
            }
            set
            {
                _devcelist = value;
                OnPropertyChanged("DeviceList");
            }
        }

        private bool _isexpand;//是否展开
        /// <summary>
        /// 是否扩展
        /// </summary>
        public bool IsExpand
        {
            get { return _isexpand; }
            set
            {
                _isexpand = value;
                OnPropertyChanged("IsExpand");
            }
        }

        private string _deviceid;//盒子ID
        /// <summary>
        /// 设备编号
        /// </summary>
        public string DevID
        {
            // Uppercases on every read but stores the value as assigned, so "ab12" is kept and
            // returned as "AB12"; null passes through unchanged.
            get { if (_deviceid != null) { return _deviceid.ToUpper(); } else return _deviceid; }
            set
            {
                _deviceid = value;
                OnPropertyChanged("DevID");
            }
        }

        private string _devname;//设备名
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DevName
        {
            get { return _devname; }
            set
            {
                _devname = value;
                OnPropertyChanged("DevName");
            }
        }


        private string _devpassword;//设备密码
        /// <summary>
        /// 设备密码
        /// </summary>
        public string DevPassWord
        {
            // This setter raises no PropertyChanged, and neither do Version and the Mqtt
            // properties.
            get { return _devpassword; }
            set
            {
                _devpassword = value;
            }
        }


        private string _deviceremark;//未知设备备注
        /// <summary>
        /// 设备备注
        /// </summary>
        public string DevRemark
        {
            get { return _deviceremark; }
            set
            {
                _deviceremark = value;
                OnPropertyChanged("DevRemark");
            }
        }

        /// <summary>
        /// 专门对应是否点击收藏
        /// </summary>
        public System.Windows.Visibility OnCollect { get; set; }

        private bool _iscollect;//判断是否被收藏
        /// <summary>
        /// 是否被收藏到小车
        /// </summary>
        public bool IsCollect
        {
            get { return _iscollect; }
            set
            {
                // OnCollect is set before the flag, and both are announced afterwards; false gives
                // Hidden, so the collect marker keeps its layout space.
                if (value)
                {
                    OnCollect = System.Windows.Visibility.Visible;
                }
                else
                    OnCollect = System.Windows.Visibility.Hidden;
                _iscollect = value;
                OnPropertyChanged("OnCollect");
                OnPropertyChanged("IsCollect");
                OnPropertyChanged("StrCollect");
            }
        }


        private bool _isline;//判断在线
        /// <summary>
        /// 在线和离线状态
        /// </summary>

        public bool IsLine
        {
            get { return _isline; }
            set
            {

                // Going online shows OnLine and hides OffLine; going offline also stops reading
                // and clears the error count.
                if (value)
                {
                    OnLine = System.Windows.Visibility.Visible;
                    OffLine = System.Windows.Visibility.Hidden;
                }
                else
                {
                    // Goes through the IsRead setter, so IsRead listeners are notified; assigning
                    // false there leaves IsReadBefore and ErrorResult unchanged.
                    IsRead = false;
                    ErrorNum = 0;
                    OnLine = System.Windows.Visibility.Hidden;
                    OffLine = System.Windows.Visibility.Visible;
                }
                _isline = value;
                // OnLine and OffLine are assigned only in this setter, so they hold the default
                // Visibility value until IsLine is first set.
                OnPropertyChanged("OnLine");
                OnPropertyChanged("OffLine");
                OnPropertyChanged("IsLine");
            }
        }

        /// <summary>
        /// 专门对应在线状态绑定
        /// </summary>
        public System.Windows.Visibility OnLine { get; set; }
        /// <summary>
        /// 专门对应离线状态绑定
        /// </summary>
        public System.Windows.Visibility OffLine { get; set; }

        private bool _isselect;//判断选择
        /// <summary>
        /// 设备是否被选择
        /// </summary>
        public bool IsSelect
        {
            get { return _isselect; }
            set
            {
                _isselect = value;
                OnPropertyChanged("IsSelect");
            }
        }

        private bool _isRead;//是否正在读取
        /// <summary>
        /// 判断设备是否正在读取 与上面的判断不同 在线设备不一定正在读取
        /// </summary>
        public bool IsRead
        {
            get { return _isRead; }
            set
            {
                // IsReadBefore latches on the first true, and nothing in this class sets it back
                // to false.
                if (value)
                    IsReadBefore = true;
                // ErrorResult is zeroed only on a change from false to true: with ErrorResult at
                // 7, setting IsRead from false to true gives 0, while setting true again when it
                // is already true keeps 7.
                if (value && !_isRead)
                {
                    this.ErrorResult = 0;
                }
                _isRead = value;
                OnPropertyChanged("IsRead");
            }
        }
        /// <summary>
        /// 判断设备 是否读取过
        /// </summary>
        public bool IsReadBefore { get; set; }


        private string _version;//设备版本号
        /// <summary>
        /// 设备版本号
        /// </summary>
        public string Version
        {
            // Null is replaced by an empty string and stored, so readers never get null from this
            // property.
            get { if (_version == null) _version = ""; return _version; }
            set
            {
                _version = value;
            }
        }

        private bool _isopenopc;//是否启用OPC
        /// <summary>
        /// 该盒子是否开启OPC
        /// </summary>
        public bool IsOpenOpc
        {
            get { return _isopenopc; }
            set
            {
                _isopenopc = value;
                OnPropertyChanged("IsOpenOpc");
            }
        }
        /// <summary>
        /// 助手是否连接OpenMqtt
        /// </summary>
        public bool IsOpenMqtt { get; set; }
        /// <summary>
        /// 是否是新象限的Mqtt
        /// </summary>
        public bool IsPeltaroMqtt { get; set; }

        /// <summary>
        /// Mqtt 连接服务器地址
        /// </summary>
        public string MqttAddr { get; set; }
        /// <summary>
        /// Mqtt 连接服务器端口
        /// </summary>
        public string MqttPort { get; set; }
        /// <summary>
        /// Mqtt 连接用户名
        /// </summary>
        public string MqttName { get; set; }
        /// <summary>
        /// Mqtt 连接密码
        /// </summary>
        public string MqttPassword { get; set; }

        private int _errornum;//盒子与变量读取时出错的次数
        /// <summary>
        /// 盒子与变量读取时出错的次数
        /// </summary>
        public int ErrorNum
        {
            // ErrorNum and ErrorResult are plain counters without notification; ErrorNum is
            // cleared when the device goes offline, and ErrorResult when reading starts.
            get { return _errornum; }
            set { _errornum = value; }
        }
        private int _errorresult;//取读取完的次数
        /// <summary>
        /// 取读取完的次数
        /// </summary>
        public int ErrorResult
        {
            get { return _errorresult; }
            set { _errorresult = value; }
        }

        /// <summary>
        /// Sets the online field directly, skipping the IsLine setter and its notifications, but
        /// routes IsCollect through its setter so OnCollect starts as Hidden. The implicit base
        /// call uses the parameterless ModelBase constructor, so notifications are raised
        /// synchronously.
        /// </summary>
        public DevListMode()
        {
            _isline = false;
            IsCollect = false;
        }

        private bool _isdroptop;//判断设备 移动的时候是否在上面
        /// <summary>
        /// 判断设备 移动的时候是否在上面
        /// </summary>
        public bool IsDropTop
        {
            get { return _isdroptop; }
            set
            {
                // After any assignment at most one of IsDropTop and IsDropBottom is true, because
                // setting one to true clears the other; assigning the current value raises no
                // notification.
                if (_isdroptop != value)
                {
                    _isdroptop = value;
                    if (_isdroptop)
                    {
                        IsDropBottom = false;
                    }
                    OnPropertyChanged("IsDropTop");
                }

            }
        }

        private bool _isdropbottom;//判断设备 移动的时候是否在下面
        /// <summary>
        /// 判断设备 移动的时候是否在下面
        /// </summary>
        public bool IsDropBottom
        {
            get { return _isdropbottom; }
            set
            {
                // Mirrors IsDropTop: setting IsDropBottom to true while IsDropTop is true leaves
                // bottom true and top false, with one notification for each.
                if (_isdropbottom != value)
                {
                    _isdropbottom = value;
                    if (_isdropbottom)
                    {
                        IsDropTop = false;
                    }
                    OnPropertyChanged("IsDropBottom");
                }
            }
        }


    }
}
