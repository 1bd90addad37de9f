/*
 * Holds the view model for a device tree. Each DevListMode is either a team node with a child
 * DeviceList or a device entry. A device entry carries its ID, name, online and read state, MQTT
 * and OPC settings and the raw records it was built from. Setters raise change notifications
 * through the delegate that ModelBase sets up, and several keep paired flags consistent, such as
 * online and offline visibility or the two drop markers. ModelBase's constructor decides whether
 * notifications are raised directly or posted to a SynchronizationContext.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using XNetClient;

namespace BoxUser.Resource.Style.TreeViewStyle
{
    public class DevListMode : ModelBase
    {
        /// <summary>
        /// Raw device record read by DeviceType and PLCTypeInfo; both fall back to the
        /// unknown-device text when reading it fails.
        /// </summary>
        public DeviceInfo DeviceInfo;
        public OnlineCheckClient.DeviceInfo OnLineInfo;
        public Business.ConfigDoc.ABoxBase BaseInfo;

        private string _teamname;
        private ObservableCollection<DevListMode> _devcelist;
        private bool _isexpand;
        private string _deviceid;
        private string _devname;
        private string _devpassword;
        private string _deviceremark;
        private bool _iscollect;
        private bool _isline;
        private bool _isselect;
        private bool _isRead;
        private string _version;
        private ushort[] _versionreg;
        private ushort[] _modelreg;
        private bool _isopenopc;
        private int _errornum;
        private int _errorresult;
        private bool _isdroptop;
        private bool _isdropbottom;


        /// <summary>
        /// The parameterless base constructor is used, so notifications fire synchronously on the
        /// thread that sets a property. Assigning IsCollect sets OnCollect to Hidden. _isline is
        /// set directly, so OnLine and OffLine keep the Visibility default, Visible, until IsLine
        /// is first assigned.
        /// </summary>
        public DevListMode()
        {
            _isline = false;
            IsCollect = false;
        }


        /// <summary>
        /// 是否删除此设备
        /// </summary>
        public bool IsDelete { get; set; }

        /// <summary>
        /// 系统寄存器
        /// </summary>
        public ushort[] versionRegs
        {
            get
            {
                // Creates a four-element array on first read, so callers can index 0 to 3 without
                // a null check. An array assigned through the setter is kept as given.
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

        /// <summary>
        /// 检测寄存器 
        /// </summary>
        public ushort[] ModelReg
        {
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
        /// 设备类型描述
        /// </summary>
        public string DeviceType
        {
            get
            {
                try
                {
                    // Types 1 to 4 all map to PLC, and type 20 is told apart by serial 1, 2 or 3.
                    // Every other combination, and any exception while reading DeviceInfo, gives
                    // the localized unknown-device text.
                    if (DeviceInfo.type >= 1 && DeviceInfo.type <= 4)
                    {
                        return "PLC";
                    }
                    else if (DeviceInfo.type == 20)
                    {
                        switch (DeviceInfo.serial)
                        {
                            case 1:
                                return "4GBox";
                            case 2:
                                return "WBox";
                            case 3:
                                return "ABox";
                        }
                    }
                }
                catch
                {

                }
                return MLanguage.Switch("未知设备", "Unknown Device");
            }
        }

        /// <summary>
        /// PLC型号详细信息
        /// </summary>
        public string PLCTypeInfo
        {
            get
            {
                // Only types 1 to 4 reach the lookup, because they are the ones that produce the
                // literal PLC above. DevTypeInfo is indexed first by serial, then by model, and a
                // missing entry falls back to the unknown text.
                if (DeviceType != "PLC")
                    return MLanguage.Switch("未知设备", "Unknown Device");
                try
                {
                    return Business.PlcTypeParse.Init.DevTypeInfo[(int)DeviceInfo.serial][(int)DeviceInfo.model];
                }
                catch
                {
                    return MLanguage.Switch("未知设备", "Unknown Device");
                }
            }
        }

        /// <summary>
        /// 是否是团队
        /// </summary>
        public bool IsTeam { get; set; }

        /// <summary>
        /// 团队名称
        /// </summary>
        public string TeamName
        {
            get
            {
                return _teamname;
            }
            set
            {
                _teamname = value;
                this.OnPropertyChanged.Invoke("TeamName");
            }
        }

        /// <summary>
        /// 设备列表
        /// </summary>
        public ObservableCollection<DevListMode> DeviceList
        {
            get
            {
                // Created on first read, so a team node can be filled through DeviceList.Add
                // without assigning a collection first.
                if (_devcelist == null)
                {
                    _devcelist = new ObservableCollection<DevListMode>();
                }
                return _devcelist;
            }
            set
            {
                _devcelist = value;
                this.OnPropertyChanged.Invoke("DeviceList");
            }
        }

        /// <summary>
        /// 是否展开列表
        /// </summary>
        public bool IsExpand
        {
            get
            {
                return _isexpand;
            }
            set
            {
                _isexpand = value;
                this.OnPropertyChanged.Invoke("IsExpand");
            }
        }

        /// <summary>
        /// 设备ID
        /// </summary>
        public string DevID
        {
            get
            {
                // The ID is returned upper-cased while the setter stores it as given: abc17 is
                // stored as is and read back as ABC17. A null ID reads back as null.
                if (_deviceid != null)
                {
                    return _deviceid.ToUpper();
                }
                return _deviceid;
            }
            set
            {
                _deviceid = value;
                this.OnPropertyChanged.Invoke("DevID");
            }
        }

        /// <summary>
        /// 设备名
        /// </summary>
        public string DevName
        {
            get
            {
                return _devname;
            }
            set
            {
                _devname = value;
                this.OnPropertyChanged.Invoke("DevName");
            }
        }


        /// <summary>
        /// 设备密码
        /// </summary>
        public string DevPassWord
        {
            get
            {
                return _devpassword;
            }
            set
            {
                // Setting the password raises no change notification. The same holds for Version,
                // ErrorNum and ErrorResult.
                _devpassword = value;
            }
        }


        /// <summary>
        /// 设备备注
        /// </summary>
        public string DevRemark
        {
            get
            {
                return _deviceremark;
            }
            set
            {
                _deviceremark = value;
                this.OnPropertyChanged.Invoke("DevRemark");
            }
        }


        /// <summary>
        /// 收藏可见性
        /// </summary>
        public Visibility OnCollect
        {
            get;
            set;
        }

        /// <summary>
        /// 是否收藏此设备
        /// </summary>
        public bool IsCollect
        {
            get
            {
                return _iscollect;
            }
            set
            {
                // OnCollect follows the flag, Visible when collected and Hidden otherwise, so the
                // layout space is kept either way.
                if (value)
                {
                    this.OnCollect = System.Windows.Visibility.Visible;
                }
                else
                    this.OnCollect = System.Windows.Visibility.Hidden;

                _iscollect = value;
                this.OnPropertyChanged.Invoke("OnCollect");
                this.OnPropertyChanged.Invoke("IsCollect");
                this.OnPropertyChanged.Invoke("StrCollect");
            }
        }



        /// <summary>
        /// 是否在线
        /// </summary>
        public bool IsLine
        {
            get
            {
                return _isline;
            }
            set
            {
                // Going offline also sets IsRead to false and ErrorNum to 0. Both directions leave
                // OnLine and OffLine opposite to each other.
                if (value)
                {
                    this.OnLine = System.Windows.Visibility.Visible;
                    this.OffLine = System.Windows.Visibility.Hidden;
                }
                else
                {
                    this.IsRead = false;
                    this.ErrorNum = 0;
                    this.OnLine = System.Windows.Visibility.Hidden;
                    this.OffLine = System.Windows.Visibility.Visible;
                }

                _isline = value;
                this.OnPropertyChanged.Invoke("OnLine");
                this.OnPropertyChanged.Invoke("OffLine");
                this.OnPropertyChanged.Invoke("IsLine");
            }
        }

        /// <summary>
        /// 在线状态显示
        /// </summary>
        public Visibility OnLine
        {
            get;
            set;
        }

        /// <summary>
        /// 离线状态显示
        /// </summary>
        public Visibility OffLine
        {
            get;
            set;
        }

        /// <summary>
        /// 是否选中
        /// </summary>
        public bool IsSelect
        {
            get
            {
                return _isselect;
            }
            set
            {
                _isselect = value;
                this.OnPropertyChanged.Invoke("IsSelect");
            }
        }


        /// <summary>
        /// 是否已经读取过
        /// </summary>
        public bool IsRead
        {
            get
            {
                return _isRead;
            }
            set
            {
                // IsReadBefore is set on any true assignment and never cleared here. ErrorResult
                // is reset only when the flag changes from false to true, so repeated true
                // assignments keep its value.
                if (value)
                    IsReadBefore = true;//已经连接过

                if (value && !_isRead)
                {
                    ErrorResult = 0;
                }
                _isRead = value;
                this.OnPropertyChanged.Invoke("IsRead");
            }
        }

        /// <summary>
        /// 记录是否连接过
        /// </summary>
        public bool IsReadBefore { get; set; }

        /// <summary>
        /// 版本号
        /// </summary>
        public string Version
        {
            get
            {
                // Never returns null: an unset version reads back as empty text, which is stored
                // from then on.
                if (_version == null)
                    _version = "";
                return _version;
            }
            set
            {
                _version = value;
            }
        }

        /// <summary>
        /// 是否开启OPC服务
        /// 
        /// </summary>
        public bool IsOpenOpc
        {
            get
            {
                return this._isopenopc;
            }
            set
            {
                this._isopenopc = value;

                this.OnPropertyChanged.Invoke("IsOpenOpc");
            }
        }

        /// <summary>
        /// 是否开启OpenMqtt
        /// </summary>
        public bool IsOpenMqtt { get; set; }
        public bool IsPeltaroMqtt { get; set; }
        public string MqttAddr { get; set; }
        public string MqttPort { get; set; }
        public string MqttName { get; set; }
        public string MqttPassword { get; set; }

        /// <summary>
        /// 错误数量
        /// </summary>
        public int ErrorNum
        {
            // IsLine resets this count to 0 when the device goes offline.
            get { return _errornum; }
            set { _errornum = value; }
        }

        /// <summary>
        /// 错误结果
        /// </summary>
        public int ErrorResult
        {
            get { return _errorresult; }
            set { _errorresult = value; }
        }

        /// <summary>
        /// 上方有拖动
        /// </summary>
        public bool IsDropTop
        {
            get
            {
                return _isdroptop;
            }
            set
            {
                // The equal-value guard ends the mutual calls. Setting this true sets IsDropBottom
                // false, whose setter returns at once if it was already false. As a result the two
                // markers are never both true.
                if (value == _isdroptop)
                    return;

                _isdroptop = value;
                if (_isdroptop)
                {
                    IsDropBottom = false;
                }
                this.OnPropertyChanged.Invoke("IsDropTop");
            }
        }

        /// <summary>
        /// 下方有拖动
        /// </summary>
        public bool IsDropBottom
        {
            get
            {
                return _isdropbottom;
            }
            set
            {
                // Mirrors IsDropTop: becoming true clears IsDropTop, so at most one marker is set.
                if (value == _isdropbottom)
                    return;
                _isdropbottom = value;
                if (_isdropbottom)
                {
                    IsDropTop = false;
                }
                this.OnPropertyChanged.Invoke("IsDropBottom");
            }
        }

    }

    /// <summary>
    /// Base for view models that exposes OnPropertyChanged as a delegate chosen by the constructor,
    /// not as a virtual method.
    /// </summary>
    public abstract class ModelBase : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private System.Threading.SynchronizationContext context;
        public ModelBase(System.Threading.SynchronizationContext _context)
        {
            this.context = _context;

            this.OnPropertyChanged = (propertyName) =>
            {
                var handler = this.PropertyChanged;
                if (handler != null)
                {
                    // Post queues the event on the given context and returns at once, so handlers
                    // run later on that context. The handler list used is the one captured when
                    // the property changed.
                    this.context.Post((t) =>
                    {
                        handler(this, new System.ComponentModel.PropertyChangedEventArgs((string)t));
                    }, propertyName);
                }
            };
        }

        public ModelBase()
        {
            this.OnPropertyChanged = (propertyName) =>
            {
                // Raises PropertyChanged immediately on the caller's thread. Copying the handler
                // to a local first keeps the null check and the call on the same delegate.
                var handler = this.PropertyChanged;
                if (handler != null)
                {
                    handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
            };
        }

        protected Action<string> OnPropertyChanged;
    }
}
