/*
 * Holds one box's network, Wi‑Fi, serial, remote-access, virtual-serial, VPN, DNS and priority
 * settings as a single shared instance, together with the XmlDocument they were last loaded from.
 * Loading runs ReciveByteToABoxObj → JsonByteLoadAboxObj → XmlLoadAboxObj, which reads each XPath
 * into a property whose setter normalizes the value. Saving runs the other way:
 * ObjectCreateJsonByte or ObjectCreateXmlByte patch that same document from the properties, and
 * SendJsonObject sends the bytes. The version fields in GlbObj.Init choose between the older
 * /Config XML layout and the /XNetCfg_Linux layout carried as JSON, so they must be set before any
 * load or save. OldXmlUpdateNewObj turns an older file's command list into MQTT topics and
 * devices, and the file methods join or split the box document and the MQTT document around a
 * separator line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using System.Xml;
using BoxV2_02.UI.DevConfig.DevSet;


namespace BoxV2_02.Business.ConfigDoc.DevConfig
{
    /// <summary>
    /// Every caller reaches the shared object through Init, and the write methods read values back
    /// through Init rather than through this. Replacing Init therefore discards whatever was
    /// loaded, and a newly built instance holds only the getter defaults.
    /// </summary>
    public class Configdoc
    {
        #region Singleton
        /// <summary>
        /// Stays null until the first read of Init. The setter lets a caller swap in an instance or
        /// clear it, and after clearing, the next read builds a new one with every field unset.
        /// </summary>
        private static Configdoc _init;//单列实例
        public static Configdoc Init
        {
            get
            {
                // The getter creates the instance lazily on its first read. It takes no lock, so
                // it builds a single instance only when it is reached from one thread.
                if (_init == null)
                {
                    _init = new Configdoc();
                }
                return _init;
            }
            set
            {
                _init = value;
            }
        }
        #endregion

        #region VariableDefine
        /// <summary>
        /// The loaded document is kept here and patched in place by the create methods. Nodes that
        /// no property maps, and any DNSInfo or Priority nodes added during loading, therefore
        /// survive a read, edit and write round trip.
        /// </summary>
        private XmlDocument _xmlConfig;                                                     //配置文档，用于存储作为蓝本
        //ABox本地控制参数
        private bool _isremote;
        /// <summary>
        /// _com_no and _isremote are only ever assigned together, by IsRemote, COM_No and the
        /// COM_No getter's default. Once any of these has run, the pair holds either true with
        /// "136" or false with "8".
        /// </summary>
        private string _com_no;
        private string _password;
        private string _dispatchServerIP;                                                   //调度服务器IP
        private string _dispatchServerName;                                                 //调度服务器设备名字
        private string _workMode;                                                           //工作模式
        /// <summary>
        /// Kept as text. The Priority setter stores only whole numbers from 0 to 12 and replaces
        /// everything else with "0", and NetModeDone reads this text to pick a work mode.
        /// </summary>
        private string _priority;
        private string _wanDHCP;                                                            //广域接口IP分配方式
        private string _wanIP;
        private string _wanMASK;
        private string _wanGate;
        private string _lanDHCP;                                                            //局域接口IP分配方式
        private string _lanIP;
        private string _lanMASK;
        /// <summary>
        /// Filled only by the newer load path when VersionInfo is 13 or more. It has no getter
        /// default, so it stays null on older boxes.
        /// </summary>
        private string _dnsauto;//DNS获取方式
        private string _masterdns;
        private string _slavedns;
        private string _wirelessable;                                                       //是否启用WIFI
        private string _wirelessmode;
        private string _apSSID;
        private string _apPassword;
        private string _staChannel;
        private string _staEncryption;
        private string _staSSID;
        private string _staPassword;
        //ABox串口参数信息
        private string _com0BaudRate;
        private string _com0DataBit;
        private string _com0CheckBit;
        private string _com0StopBit;
        //
        private string _com1BaudRate;
        private string _com1DataBit;
        private string _com1CheckBit;
        private string _com1StopBit;
        //ABox远程信息
        private string _frpAble;
        private string _frpServerName;
        private string _frpToken;
        //ABox虚拟串口信息
        private string _vComAble;
        private string _vComS0;
        private string _vComS1;

        //ABox VPN信息
        private string _vpnAble;
        private string _vpnGate;
        private string _vpnMask;
        private string _startIp;
        private string _vpnendIp;

        #endregion

        #region DataViewer
        /// <summary>
        /// The value is recomputed from the local clock on every read, so each ObjectCreateJsonByte
        /// call stamps the time of that call. The HH part is the 24-hour hour, so 15:05:09 appears
        /// as 150509 at the end of the string.
        /// </summary>
        public string Timestamp
        {
            get
            {
                return DateTime.Now.ToString("yyyyMMddHHmmss");
            }
        }

        /// <summary>
        /// 当前ABox配置文档
        /// </summary>
        public XmlDocument XmlConfig
        {
            // The same document object is returned, not a copy. Edits made through it change what
            // ObjectCreateJsonByte and ObjectCreateXmlByte later write out.
            get { return _xmlConfig; }
            set { _xmlConfig = value; }
        }

        //远程接口参数配置
        /// <summary>
        /// 获取或设置，本地配置或远程配置指示
        /// 为True时COM服务用远程服务，目标服务器地址136
        /// 为False时COM服务用本地命令服务，目标服务器地址8
        /// </summary>
        public bool IsRemote
        {
            get
            {
                return _isremote;
            }
            // Any true value pins COM_No to "136" and false pins it to "8", so the two properties
            // can never disagree after a set.
            set
            {
                if (value)
                {
                    _isremote = true;
                    _com_no = "136";
                }
                else
                {
                    _isremote = false;
                    _com_no = "8";
                }
            }
        }

        public string COM_No
        {
            get
            {
                // On a fresh instance, reading COM_No returns "136" and also sets _isremote to
                // true. IsRemote read first on a fresh instance still returns false, because only
                // this getter applies the default.
                if (_com_no == null)
                {
                    _isremote = true;
                    _com_no = "136";
                }
                return _com_no;
            }
            set
            {
                // Only the exact text "136" counts as remote. Any other value, such as "137", an
                // empty string or null, is stored as "8" and switches IsRemote off.
                if (value == "136")
                {
                    _isremote = true;
                    _com_no = "136";
                }
                else
                {
                    _isremote = false;
                    _com_no = "8";
                }
            }
        }

        /// <summary>
        /// 设备密码
        /// XML
        /// /Config/RemoteCfg/Password
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
            }
        }

        /// <summary>
        /// 调度服务器IP
        /// XML
        /// /Config/RemoteCfg/DispatchServerIP
        /// </summary>
        public string DispatchServerIP
        {
            get
            {
                // An unset server IP reads as "0", the same placeholder the setter stores for
                // empty text.
                if (_dispatchServerIP == null)
                {
                    _dispatchServerIP = "0";
                }
                return _dispatchServerIP;
            }
            set
            {
                // The setter reads value.Length, so callers must pass a non-null string. An empty
                // string is stored as "0", which the summary on DispatchServerName treats as "not
                // set".
                if (value.Length >= 1)
                {
                    _dispatchServerIP = value;
                }
                else
                {
                    _dispatchServerIP = "0";
                }
            }
        }

        /// <summary>
        /// 服务器的设备名称，为"0"时使用IP
        /// XML
        /// /Config/RemoteCfg/DispatchServerName
        /// </summary>
        public string DispatchServerName
        {
            get
            {
                // Follows the same rule as DispatchServerIP: an unset value reads as "0" and an
                // empty assignment stores "0". A null assignment needs a non-null string for the
                // Length check.
                if (_dispatchServerName == null)
                {
                    _dispatchServerName = "0";
                }
                return _dispatchServerName;
            }
            set
            {
                if (value.Length >= 1)
                {
                    _dispatchServerName = value;
                }
                else
                {
                    _dispatchServerName = "0";
                }
            }
        }

        //ABox本地控制参数
        /// <summary>
        /// 工作模式
        /// XML
        /// /Config/ABoxInfo/WorkMode
        /// </summary>
        public string WorkMode
        {
            get
            {
                // A fresh instance reads "LLLAP4G", which is also the setter's fallback. A read
                // never returns null.
                if (_workMode == null)
                {
                    _workMode = "LLLAP4G";
                }
                return _workMode;
            }
            set
            {
                // Both the box's own mode names and the words "4G", "WIFI" and "Cable" are
                // accepted. For example, "WIFI" is stored as "LLLSta" and "Cable" as "LLWAP".
                // Unknown text, an empty string or null falls to the default branch, so the field
                // only ever holds one of three values.
                switch (value)
                {
                    case "LLLAP4G":
                        {
                            _workMode = "LLLAP4G";
                        }
                        break;
                    case "4G":
                        {
                            _workMode = "LLLAP4G";
                        }
                        break;
                    case "LLLSta":
                        {
                            _workMode = "LLLSta";
                        }
                        break;
                    case "WIFI":
                        {
                            _workMode = "LLLSta";
                        }
                        break;
                    case "LLWAP":
                        {
                            _workMode = "LLWAP";
                        }
                        break;
                    case "Cable":
                        {
                            _workMode = "LLWAP";
                        }
                        break;
                    default:
                        {
                            _workMode = "LLLAP4G";
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Read by NetModeDone when writing to boxes with VersionInfo 14 or more. The getter has no
        /// default, so it returns null until a value is loaded or set.
        /// </summary>
        public string Priority
        {
            get
            {
                return _priority;
            }
            set
            {
                try
                {
                    // Convert.ToInt32 throws on text that is not a number, and the catch below
                    // swallows that. Both "abc" and out-of-range values such as "13" or "-1"
                    // therefore end at the "0" assignment.
                    int Pv = Convert.ToInt32(value);
                    if (Pv >= 0 && Pv <= 12)
                    {
                        // A valid value is stored as the caller's original text, not as the parsed
                        // number, and the early return skips the fallback.
                        _priority = value;
                        return;
                    }
                }
                catch { }
                _priority = "0";
            }
        }

        /// <summary>
        /// 广域接口获取IP地址方式
        /// XML
        /// /Config/ABoxInfo/InterfaceInfo/WAN/IfDHCP
        /// </summary>
        public string WanDHCP
        {
            get
            {
                if (_wanDHCP == null)
                {
                    // An unset WAN mode reads as "DHCP". The load methods compare the normalized
                    // value with "Static" to decide whether to read the address nodes.
                    _wanDHCP = "DHCP";
                }
                return _wanDHCP;
            }
            set
            {
                // The match is case-sensitive: only "Static" keeps static addressing, and
                // "static", "DHCP" or anything else becomes "DHCP".
                if (value == "Static")
                {
                    _wanDHCP = "Static";
                }
                else
                {
                    _wanDHCP = "DHCP";
                }
            }
        }

        /// <summary>
        /// 广域静态IP地址
        /// XML
        /// /Config/ABoxInfo/InterfaceInfo/WAN/IP
        /// </summary>
        public string WanIP
        {
            get
            {
                if (_wanIP == null)
                {
                    // Unread static WAN fields read as "0". This is the same placeholder the load
                    // methods assign when the WAN uses DHCP, so "0" means "not in use" rather than
                    // an address.
                    _wanIP = "0";
                }
                return _wanIP;
            }
            set
            {
                _wanIP = value;
            }
        }

        /// <summary>
        /// 广域静态IP地址掩码
        /// XML
        /// /Config/ABoxInfo/InterfaceInfo/WAN/Mask
        /// </summary>
        public string WanMASK
        {
            get
            {
                if (_wanMASK == null)
                {
                    _wanMASK = "0";
                }
                return _wanMASK;
            }
            set
            {
                _wanMASK = value;
            }
        }

        /// <summary>
        /// 广域静态IP网关
        /// </summary>
        public string WanGate
        {
            get
            {
                if (_wanGate == null)
                {
                    _wanGate = "0";
                }
                return _wanGate;
            }
            set
            {
                _wanGate = value;
            }
        }

        /// <summary>
        /// 局域接口IP分配方式
        /// XML
        /// /Config/ABoxInfo/InterfaceInfo/LAN/IfDHCP
        /// </summary>
        public string LanDHCP
        {
            get
            {
                if (_lanDHCP == null)
                {
                    // LAN uses "TRUE" and "FALSE", not the "Static" and "DHCP" words that WAN
                    // uses. An unset value reads as "TRUE".
                    _lanDHCP = "TRUE";
                }
                return _lanDHCP;
            }
            set
            {
                // Case-sensitive like the other flags: "true" or an empty string is stored as
                // "FALSE".
                if (value == "TRUE")
                {
                    _lanDHCP = "TRUE";
                }
                else
                {
                    _lanDHCP = "FALSE";
                }
            }
        }

        /// <summary>
        /// 局域静态IP地址
        /// XML
        /// /Config/ABoxInfo/InterfaceInfo/LAN/IP
        /// </summary>
        public string LanIP
        {
            get
            {
                if (_lanIP == null)
                {
                    _lanIP = "0";
                }
                return _lanIP;
            }
            set
            {
                _lanIP = value;
            }
        }

        /// <summary>
        /// 局域静态IP地址掩码
        /// XML
        /// /Config/ABoxInfo/InterfaceInfo/LAN/Mask
        /// </summary>
        public string LanMASK
        {
            get
            {
                if (_lanMASK == null)
                {
                    _lanMASK = "0";
                }
                return _lanMASK;
            }
            set
            {
                _lanMASK = value;
            }
        }
        //V0013
        public string DNSAuto
        {
            // There is no default or normalization here. XmlLoadAboxObj upper-cases the loaded
            // value, but a value set from elsewhere is written to the box exactly as given.
            get
            {
                return _dnsauto;
            }
            set
            {
                _dnsauto = value;
            }
        }
        /// <summary>
        /// Stays null until loaded. XmlLoadAboxObj fills it with a fixed server when the DNSInfo
        /// node is missing.
        /// </summary>
        public string MasterDNS
        {
            get
            {
                return _masterdns;
            }
            set
            {
                _masterdns = value;
            }
        }
        public string SlaveDNS
        {
            get
            {
                return _slavedns;
            }
            set
            {
                _slavedns = value;
            }
        }
        /// <summary>
        /// 是否启用WIFI
        /// XML
        /// /Config/ABoxInfo/Wireless/Enable
        /// </summary>
        public string WirelessAble
        {
            get
            {
                if (_wirelessable == null)
                {
                    // An unset value reads as "TRUE", and the setter collapses every input other
                    // than exactly "TRUE" to "FALSE".
                    _wirelessable = "TRUE";
                }
                return _wirelessable;
            }
            set
            {
                if (value == "TRUE")
                {
                    _wirelessable = "TRUE";
                }
                else
                {
                    _wirelessable = "FALSE";
                }
            }
        }

        /// <summary>
        /// 无线工作方式(AP、STA)
        /// [5] /Config/ABoxInfo/Wireless/Mode
        /// </summary>
        public string WirelessMode
        {
            get
            {
                if (_wirelessmode == null)
                {
                    // Loaded values are immediately overridden on write, because both create
                    // methods set WirelessMode from WorkMode before writing.
                    _wirelessmode = "STA";
                }
                return _wirelessmode;
            }
            set
            {
                // Only "AP" is kept. Every other value, including "ap" or null, becomes "STA".
                if (value == "AP")
                {
                    _wirelessmode = "AP";
                }
                else
                {
                    _wirelessmode = "STA";
                }
            }
        }

        /// <summary>
        /// 热点的WIFI名称
        /// 
        /// /Config/ABoxInfo/Wireless/APInfo/ESSID
        /// </summary>
        public string ApSSID
        {
            get
            {
                if (_apSSID == null)
                {
                    // An unset SSID reads as "0", and that text is written to the box as the SSID
                    // if nothing else was loaded.
                    _apSSID = "0";
                }
                return _apSSID;
            }
            set
            {
                _apSSID = value;
            }
        }

        /// <summary>
        /// 热点的WIFI密码
        /// /Config/ABoxInfo/Wireless/APInfo/Password
        /// </summary>
        public string ApPassword
        {
            get
            {
                if (_apPassword == null)
                {
                    _apPassword = "0";
                }
                return _apPassword;
            }
            set
            {
                _apPassword = value;
            }
        }

        /// <summary>
        /// 热点的WIFI信道
        /// /Config/ABoxInfo/Wireless/STAInfo/Channel
        /// </summary>
        public string StaChannel
        {
            get
            {
                if (_staChannel == null)
                {
                    // An unset channel reads as "11".
                    _staChannel = "11";
                }
                return _staChannel;
            }
            set
            {
                _staChannel = value;
            }
        }

        /// <summary>
        /// 热点的WIFI加密方式
        /// /Config/ABoxInfo/Wireless/STAInfo/Encryption
        /// </summary>
        public string StaEncryption
        {
            get
            {
                if (_staEncryption == null)
                {
                    // An unset code reads as "psk2", so StaEncryptShow then shows "WPA2-PSK".
                    _staEncryption = "psk2";
                }
                return _staEncryption;
            }
            set
            {
                _staEncryption = value;
            }
        }

        /// <summary>
        /// 热点的WIFI加密方式,界面显示内容
        /// /Config/ABoxInfo/Wireless/STAInfo/Encryption
        /// </summary>
        public string StaEncryptShow
        {
            get
            {
                // Maps the box's stored code to the label shown in the UI. Unknown codes display
                // as "WPA2-PSK", so a loaded value such as "wep" shows as WPA2-PSK but stays "wep"
                // unless this label is set again.
                switch (StaEncryption)
                {
                    case "psk2":
                        return "WPA2-PSK";
                    case "psk":
                        return "WPA-PSK";
                    case "psk-mixed":
                        return "WPA/WPA2 Mixed";
                    case "none":
                        return "None";
                    default:
                        return "WPA2-PSK";
                }
            }
            set
            {
                // The reverse mapping goes through the StaEncryption setter. An unknown label
                // stores "psk2", so setting the display value always leaves one of the four known
                // codes.
                switch (value)
                {
                    case "WPA2-PSK":
                        StaEncryption = "psk2";
                        break;

                    case "WPA-PSK":
                        StaEncryption = "psk";
                        break;

                    case "WPA/WPA2 Mixed":
                        StaEncryption = "psk-mixed";
                        break;

                    case "None":
                        StaEncryption = "none";
                        break;

                    default:
                        StaEncryption = "psk2";
                        break;
                }
            }
        }
        /// <summary>
        /// 热点的WIFI名称
        /// 
        /// /Config/ABoxInfo/Wireless/STAInfo/ESSID
        /// </summary>
        public string StaSSID
        {
            get
            {
                if (_staSSID == null)
                {
                    _staSSID = "0";
                }
                return _staSSID;
            }
            set
            {
                _staSSID = value;
            }
        }

        /// <summary>
        /// 热点的WIFI密码
        /// /Config/ABoxInfo/Wireless/STAInfo/Password
        /// </summary>
        public string StaPassword
        {
            get
            {
                if (_staPassword == null)
                {
                    _staPassword = "0";
                }
                return _staPassword;
            }
            set
            {
                _staPassword = value;
            }
        }

        //串口参数
        /// <summary>
        /// 串口1波特率
        /// /Config/ABoxInfo/Serial/Com0/BaudRate
        /// </summary>
        public string Com0BaudRate
        {
            get
            {
                if (_com0BaudRate == null)
                {
                    // Com0 is the only serial field with a default, "19200". The other Com0 and
                    // Com1 fields stay null until loaded.
                    _com0BaudRate = "19200";
                }
                return _com0BaudRate;
            }
            set
            {
                _com0BaudRate = value;
            }
        }

        /// <summary>
        /// 串口1数据位
        /// /Config/ABoxInfo/Serial/Com0/DataBit
        /// </summary>
        public string Com0DataBit
        {
            // There is no default or check: whatever text was loaded or set is written back as it
            // is.
            get
            {
                return _com0DataBit;
            }
            set
            {
                _com0DataBit = value;
            }
        }

        /// <summary>
        /// 串口1校验位
        /// /Config/ABoxInfo/Serial/Com0/CheckBit
        /// </summary>
        public string Com0CheckBit
        {
            get
            {
                return _com0CheckBit;
            }
            set
            {
                _com0CheckBit = value;
            }
        }

        /// <summary>
        /// 串口1停止位
        /// /Config/ABoxInfo/Serial/Com0/StopBit
        /// </summary>
        public string Com0StopBit
        {
            get
            {
                return _com0StopBit;
            }
            set
            {
                _com0StopBit = value;
            }
        }

        /// <summary>
        /// 串口2波特率
        /// /Config/ABoxInfo/Serial/Com1/BaudRate
        /// </summary>
        public string Com1BaudRate
        {
            // Unlike Com0BaudRate, this getter has no default and returns null until loaded.
            get
            {
                return _com1BaudRate;
            }
            set
            {
                _com1BaudRate = value;
            }
        }

        /// <summary>
        /// 串口2数据位
        /// /Config/ABoxInfo/Serial/Com1/DataBit
        /// </summary>
        public string Com1DataBit
        {
            get
            {
                return _com1DataBit;
            }
            set
            {
                _com1DataBit = value;
            }
        }

        /// <summary>
        /// 串口2校验方式
        /// /Config/ABoxInfo/Serial/Com1/CheckBit
        /// </summary>
        public string Com1CheckBit
        {
            get
            {
                return _com1CheckBit;
            }
            set
            {
                _com1CheckBit = value;
            }
        }

        /// <summary>
        /// 串口2停止位
        /// /Config/ABoxInfo/Serial/Com1/StopBit
        /// </summary>
        public string Com1StopBit
        {
            get
            {
                return _com1StopBit;
            }
            set
            {
                _com1StopBit = value;
            }
        }

        //Abox远程参数
        /// <summary>
        /// FRP激活状态
        /// /Config/ABoxInfo/FRP/Enable
        /// </summary>
        public string FrpAble
        {
            // The getter returns null until a value is loaded or set. The setter collapses every
            // input to "TRUE" or "FALSE", so "true" becomes "FALSE".
            get
            {
                return _frpAble;
            }
            set
            {
                if (value == "TRUE")
                {
                    _frpAble = "TRUE";
                }
                else
                {
                    _frpAble = "FALSE";
                }
            }
        }

        /// <summary>
        /// Frp服务器地址,域名或IP
        /// /Config/ABoxInfo/FRP/ServerAddr
        /// </summary>
        public string FrpServerName
        {
            // Loaded from ServerAddr in the /Config layout and from ServerName in the
            // /XNetCfg_Linux layout, and written back to the same node name.
            get
            {
                return _frpServerName;
            }
            set
            {
                _frpServerName = value;
            }
        }

        /// <summary>
        /// Frp服务Token
        /// /Config/ABoxInfo/FRP/Token
        /// </summary>
        public string FrpToken
        {
            get
            {
                return _frpToken;
            }
            set
            {
                _frpToken = value;
            }
        }

        /// <summary>
        /// 虚拟串口是否激活
        /// /Config/ABoxInfo/VirtualSerial/Enable
        /// </summary>
        public string VComAble
        {
            // Follows the same TRUE/FALSE collapse as FrpAble. It is null until loaded.
            get
            {
                return _vComAble;
            }
            set
            {
                if (value == "TRUE")
                {
                    _vComAble = "TRUE";
                }
                else
                {
                    _vComAble = "FALSE";
                }
            }
        }

        /// <summary>
        /// 虚拟串口1是否激活
        /// /Config/ABoxInfo/VirtualSerial/ttyS0
        /// </summary>
        public string VComS0
        {
            // The per-port flags use "YES" and "NO" rather than TRUE and FALSE. Only the exact
            // "YES" is kept, and anything else, including null, stores "NO".
            get
            {
                return _vComS0;
            }
            set
            {
                if (value == "YES")
                {
                    _vComS0 = "YES";
                }
                else
                {
                    _vComS0 = "NO";
                }
            }
        }

        /// <summary>
        /// 虚拟串口2是否激活
        /// /Config/ABoxInfo/VirtualSerial/ttyS1
        /// </summary>
        public string VComS1
        {
            get
            {
                return _vComS1;
            }
            set
            {
                if (value == "YES")
                {
                    _vComS1 = "YES";
                }
                else
                {
                    _vComS1 = "NO";
                }
            }
        }

        //VPN参数
        /// <summary>
        /// VPN功能是否激活
        /// /Config/ABoxInfo/VPN/Enable
        /// </summary>
        public string VpnAble
        {
            // The getter returns null until loaded. The setter stores "TRUE" only for the exact
            // text "TRUE" and "FALSE" for anything else.
            get
            {
                return _vpnAble;
            }
            set
            {
                if (value == "TRUE")
                {
                    _vpnAble = "TRUE";
                }
                else
                {
                    _vpnAble = "FALSE";
                }
            }
        }

        /// <summary>
        /// VPN网关
        /// /Config/ABoxInfo/VPN/VPNGate
        /// </summary>
        public string VPNGate
        {
            // The VPN address fields are plain text holders with no defaults or format checks.
            get
            {
                return _vpnGate;
            }
            set
            {
                _vpnGate = value;
            }
        }

        /// <summary>
        /// VPN网关子网掩码
        /// /Config/ABoxInfo/VPN/VPNMask
        /// </summary>
        public string VPNMask
        {
            get
            {
                return _vpnMask;
            }
            set
            {
                _vpnMask = value;
            }
        }

        /// <summary>
        /// VPN网关分配给虚拟终端机IP地址段起始地址
        /// /Config/ABoxInfo/VPN/StartIp
        /// </summary>
        public string VpnStartIp
        {
            get
            {
                return _startIp;
            }
            set
            {
                _startIp = value;
            }
        }

        /// <summary>
        /// VPN网关分配给虚拟终端机IP地址段结束地址
        /// /Config/ABoxInfo/VPN/EndIp
        /// </summary>
        public string VpnEndIp
        {
            get
            {
                return _vpnendIp;
            }
            set
            {
                _vpnendIp = value;
            }
        }
        #endregion

        #region CustomMethod

        /// <summary>
        /// 从Abox读取配置文件并转换为XmlDocument，用于Abox远程连接
        /// </summary>
        /// <param name="DeviceId"></param>
        public void ReciveByteToABoxObj(string DeviceId)
        {
            byte[] totalBytes;
            // The stream read fills this 32-byte buffer through ref. Its contents are not examined
            // after the read.
            byte[] MD5 = new byte[32];
            // A 1.0 box with patch 23 uses the older config read, and one with patch 25 or higher
            // uses the stream read. Any other patch matches neither branch, so nothing is read and
            // the current values stay.
            if (GlbObj.Init.SoftVersion1 == 1 && GlbObj.Init.SoftVersion2 == 0)
            {
                if (GlbObj.Init.SoftVersion3 == 23)
                {
                    {
                        // Remote reads address the box by DeviceId. The returned bytes go through
                        // the same parser as local reads.
                        totalBytes = XNetComm.Init.MainCom.ReadConfig_Remote(DeviceId, 6, 0);
                        JsonByteLoadAboxObj(totalBytes);
                    }
                }
                if (GlbObj.Init.SoftVersion3 >= 25)
                {
                    {
                        totalBytes = XNetComm.Init.MainCom.ReadStreamObject_Remote(DeviceId, 1, 1, ref MD5);
                        JsonByteLoadAboxObj(totalBytes);
                    }
                }
            }
            // Any major version from 2 upward uses the stream read. The local overload below
            // accepts a narrower set of versions.
            if (GlbObj.Init.SoftVersion1 >= 2)
            {
                totalBytes = XNetComm.Init.MainCom.ReadStreamObject_Remote(DeviceId, 1, 1, ref MD5);
                JsonByteLoadAboxObj(totalBytes);
            }
        }

        /// <summary>
        /// 从Abox读取配置文件并转换为XmlDocument，用于Abox本地连接
        /// </summary>
        public void ReciveByteToABoxObj()
        {
            byte[] totalBytes;
            byte[] MD5 = new byte[32];
            // Uses the same patch-level choice as the remote overload, but over the local
            // connection, which needs no device ID.
            if (GlbObj.Init.SoftVersion1 == 1 && GlbObj.Init.SoftVersion2 == 0)
            {
                if (GlbObj.Init.SoftVersion3 == 23)
                {
                    {
                        totalBytes = XNetComm.Init.MainCom.ReadConfig(6, 0);
                        JsonByteLoadAboxObj(totalBytes);
                    }
                }
                if (GlbObj.Init.SoftVersion3 >= 25)
                {
                    {
                        totalBytes = XNetComm.Init.MainCom.ReadStreamObject(1, 1, ref MD5);
                        JsonByteLoadAboxObj(totalBytes);
                    }
                }
            }
            // Unlike the remote overload, which takes any major version of 2 or more, this accepts
            // exactly 2 or anything above 1000. For example, a major version of 3 reads nothing
            // here.
            if (GlbObj.Init.SoftVersion1 == 2 || GlbObj.Init.SoftVersion1 > 1000)
            {
                totalBytes = XNetComm.Init.MainCom.ReadStreamObject(1, 1, ref MD5);
                JsonByteLoadAboxObj(totalBytes);
            }
        }

        /// <summary>
        /// 从JSON字节内容转换为XmlDocument
        /// </summary>
        /// <param name="jsonbyte"></param>
        public void JsonByteLoadAboxObj(byte[] jsonbyte)
        {
            //初始化XML数据
            XmlDocument xmldoc = new XmlDocument();
            //旧版协议
            if (GlbObj.Init.SoftVersion1 == 1)
            {
                // Major version 1 boxes send XML as UTF-8. Trailing NUL characters are removed
                // because an XML parser does not accept them after the root element.
                string xmlStr = Encoding.UTF8.GetString(jsonbyte).TrimEnd('\0');
                // Device type 2 names its root element Config_4g. Replacing "Config_4g>" renames
                // both the opening and the closing tag to Config, so the /Config XPaths below
                // match. ObjectCreateXmlByte makes the reverse change when writing.
                if (GlbObj.Init.DevType == 2)
                {
                    xmlStr = xmlStr.Replace("Config_4g>", "Config>");
                }
                xmldoc.LoadXml(xmlStr);
            }
            else
            {
                //新版本采用GBK编解码，解决中文字符串在中文WINDOWS下的兼容性问题
                string jsonStr = Encoding.GetEncoding("gb2312").GetString(jsonbyte).TrimEnd('\0');
                // Newer boxes send JSON, decoded here as GB2312. Json.NET turns the single
                // top-level property into the document's root element, which the newer load path
                // expects to be XNetCfg_Linux.
                xmldoc = JsonConvert.DeserializeXmlNode(jsonStr);
            }

            // The load step again picks its layout from SoftVersion1, the same test used here to
            // choose between XML and JSON.
            XmlLoadAboxObj(xmldoc);
        }

        /// <summary>
        /// 从配置文档读取配置信息
        /// </summary>
        public void oldXmlLoadAboxObj(XmlDocument docut)
        {
            // The document is stored, and shared with OldTopicDoc, before any node is read. A
            // missing node further down makes SelectSingleNode return null and the InnerXml read
            // throw, which leaves the properties before it already changed. XmlLoadAboxObj, the
            // caller, turns that into its parse-failed message.
            _xmlConfig = docut;
            OldTopicDoc.Init.XmlDoc = docut;
            /*远程连接参数*/
            COM_No = docut.SelectSingleNode("/Config/RemoteCfg/COM_No").InnerXml;
            Password = docut.SelectSingleNode("/Config/RemoteCfg/Password").InnerXml;
            DispatchServerIP = docut.SelectSingleNode("/Config/RemoteCfg/DispatchServerIP").InnerXml;
            DispatchServerName = docut.SelectSingleNode("/Config/RemoteCfg/DispatchServerName").InnerXml;
            /*ABOX基础参数*/
            WorkMode = docut.SelectSingleNode("/Config/ABoxInfo/WorkMode").InnerXml;
            /*WAN静态IP*/
            WanDHCP = docut.SelectSingleNode("/Config/ABoxInfo/InterfaceInfo/WAN/IfDHCP").InnerXml;
            // This tests the normalized value the setter stored. In DHCP mode the IP, Mask and
            // Gate nodes are not read at all, so the file may omit them.
            if (WanDHCP == "Static")
            {
                WanIP = docut.SelectSingleNode("/Config/ABoxInfo/InterfaceInfo/WAN/IP").InnerXml;
                WanMASK = docut.SelectSingleNode("/Config/ABoxInfo/InterfaceInfo/WAN/Mask").InnerXml;
                WanGate = docut.SelectSingleNode("/Config/ABoxInfo/InterfaceInfo/WAN/Gate").InnerXml;
            }
            else
            {
                WanIP = "0";
                WanMASK = "0";
                WanGate = "0";
            }
            /*LAN静态IP*/
            LanDHCP = docut.SelectSingleNode("/Config/ABoxInfo/InterfaceInfo/LAN/IfDHCP").InnerXml;
            // LAN addresses are read whether or not LAN DHCP is on, so these nodes must exist in
            // every /Config file.
            LanIP = docut.SelectSingleNode("/Config/ABoxInfo/InterfaceInfo/LAN/IP").InnerXml;
            LanMASK = docut.SelectSingleNode("/Config/ABoxInfo/InterfaceInfo/LAN/Mask").InnerXml;
            /*WiFi参数*/
            WirelessAble = docut.SelectSingleNode("/Config/ABoxInfo/Wireless/Enable").InnerXml;
            WirelessMode = docut.SelectSingleNode("/Config/ABoxInfo/Wireless/Mode").InnerXml;
            ApSSID = docut.SelectSingleNode("/Config/ABoxInfo/Wireless/APInfo/ESSID").InnerXml;
            ApPassword = docut.SelectSingleNode("/Config/ABoxInfo/Wireless/APInfo/Password").InnerXml;
            StaChannel = docut.SelectSingleNode("/Config/ABoxInfo/Wireless/STAInfo/Channel").InnerXml;
            StaEncryption = docut.SelectSingleNode("/Config/ABoxInfo/Wireless/STAInfo/Encryption").InnerXml;
            StaSSID = docut.SelectSingleNode("/Config/ABoxInfo/Wireless/STAInfo/ESSID").InnerXml;
            StaPassword = docut.SelectSingleNode("/Config/ABoxInfo/Wireless/STAInfo/Password").InnerXml;

            /*Com0参数*/
            Com0BaudRate = docut.SelectSingleNode("/Config/ABoxInfo/Serial/Com0/BaudRate").InnerXml;
            Com0DataBit = docut.SelectSingleNode("/Config/ABoxInfo/Serial/Com0/DataBit").InnerXml;
            Com0CheckBit = docut.SelectSingleNode("/Config/ABoxInfo/Serial/Com0/CheckBit").InnerXml;
            Com0StopBit = docut.SelectSingleNode("/Config/ABoxInfo/Serial/Com0/StopBit").InnerXml;
            /*Com1参数*/
            Com1BaudRate = docut.SelectSingleNode("/Config/ABoxInfo/Serial/Com1/BaudRate").InnerXml;
            Com1DataBit = docut.SelectSingleNode("/Config/ABoxInfo/Serial/Com1/DataBit").InnerXml;
            Com1CheckBit = docut.SelectSingleNode("/Config/ABoxInfo/Serial/Com1/CheckBit").InnerXml;
            Com1StopBit = docut.SelectSingleNode("/Config/ABoxInfo/Serial/Com1/StopBit").InnerXml;
            /*FRP参数*/
            FrpAble = docut.SelectSingleNode("/Config/ABoxInfo/FRP/Enable").InnerXml;
            FrpServerName = docut.SelectSingleNode("/Config/ABoxInfo/FRP/ServerAddr").InnerXml;
            FrpToken = docut.SelectSingleNode("/Config/ABoxInfo/FRP/Token").InnerXml;
            /*虚拟串口参数*/
            VComAble = docut.SelectSingleNode("/Config/ABoxInfo/VirtualSerial/Enable").InnerXml;
            VComS0 = docut.SelectSingleNode("/Config/ABoxInfo/VirtualSerial/ttyS0").InnerXml;
            VComS1 = docut.SelectSingleNode("/Config/ABoxInfo/VirtualSerial/ttyS1").InnerXml;

            /*VPN参数*/
            VpnAble = docut.SelectSingleNode("/Config/ABoxInfo/VPN/Enable").InnerXml;
            VPNGate = docut.SelectSingleNode("/Config/ABoxInfo/VPN/VPNGate").InnerXml;
            VPNMask = docut.SelectSingleNode("/Config/ABoxInfo/VPN/VPNMask").InnerXml;
            VpnStartIp = docut.SelectSingleNode("/Config/ABoxInfo/VPN/StartIp").InnerXml;
            VpnEndIp = docut.SelectSingleNode("/Config/ABoxInfo/VPN/EndIp").InnerXml;

            // Called last, once OldTopicDoc holds the new document, so the data-collection
            // commands come from the same file as the settings above.
            OldTopicDoc.Init.RefreshMonitInfo();
        }

        /// <summary>
        /// 读取Xml配置文件到Abox
        /// </summary>
        /// <param name="docut"></param>
        public void XmlLoadAboxObj(XmlDocument docut)
        {
            // Every read below can throw when a node is missing. The catch rethrows with a
            // bilingual parse-failed prefix and keeps only the original message text.
            try
            {
                // The layout is chosen by major version: 1 uses the /Config XML layout, and
                // everything else uses the /XNetCfg_Linux layout produced from JSON.
                if (GlbObj.Init.SoftVersion1 == 1)
                {
                    //1901-V0013       VersionInfo = 13
                    oldXmlLoadAboxObj(docut);
                }
                else
                {
                    // Unlike the older branch, OldTopicDoc is not given this document, and no
                    // command list is rebuilt from it.
                    _xmlConfig = docut;
                    /*远程连接参数*/
                    COM_No = docut.SelectSingleNode("/XNetCfg_Linux/XNet/RemoteCfg/COM_No").InnerXml;
                    Password = docut.SelectSingleNode("/XNetCfg_Linux/XNet/RemoteCfg/Password").InnerXml;
                    DispatchServerIP = docut.SelectSingleNode("/XNetCfg_Linux/XNet/RemoteCfg/DispatchServerIP").InnerXml;
                    DispatchServerName = docut.SelectSingleNode("/XNetCfg_Linux/XNet/RemoteCfg/DispatchServerName").InnerXml;
                    /*ABOX基础参数*/
                    WorkMode = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/WorkMode").InnerXml;
                    /*********************************************WAN静态IP begin*/
                    WanDHCP = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo/WAN/IfDHCP").InnerXml;
                    // Same rule as the older layout: in DHCP mode the three static WAN properties
                    // become "0" and their nodes are not read.
                    if (WanDHCP == "Static")
                    {
                        WanIP = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo/WAN/IP").InnerXml;
                        WanMASK = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo/WAN/Mask").InnerXml;
                        WanGate = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo/WAN/Gate").InnerXml;
                    }
                    else
                    {
                        WanIP = "0";
                        WanMASK = "0";
                        WanGate = "0";
                    }
                    /*************************************************LAN静态IP*/
                    LanDHCP = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo/LAN/IfDHCP").InnerXml;
                    LanIP = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo/LAN/IP").InnerXml;
                    LanMASK = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo/LAN/Mask").InnerXml;
                    /*******************************************WiFi参数*/
                    WirelessAble = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Wireless/Enable").InnerXml;
                    WirelessMode = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Wireless/Mode").InnerXml;
                    ApSSID = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Wireless/APInfo/ESSID").InnerText;
                    ApPassword = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Wireless/APInfo/Password").InnerText;
                    StaChannel = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Wireless/STAInfo/Channel").InnerXml;
                    StaEncryption = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Wireless/STAInfo/Encryption").InnerXml;
                    StaSSID = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Wireless/STAInfo/ESSID").InnerText;
                    StaPassword = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Wireless/STAInfo/Password").InnerText;
                    /*************************************************Com0参数*/
                    Com0BaudRate = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Serial/Com0/BaudRate").InnerXml;
                    Com0DataBit = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Serial/Com0/DataBit").InnerXml;
                    Com0CheckBit = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Serial/Com0/CheckBit").InnerXml;
                    Com0StopBit = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Serial/Com0/StopBit").InnerXml;
                    /*************************************************Com1参数*/
                    Com1BaudRate = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Serial/Com1/BaudRate").InnerXml;
                    Com1DataBit = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Serial/Com1/DataBit").InnerXml;
                    Com1CheckBit = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Serial/Com1/CheckBit").InnerXml;
                    Com1StopBit = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Serial/Com1/StopBit").InnerXml;
                    /******************************************************FRP参数*/
                    FrpAble = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/FRP/Enable").InnerXml;
                    // The newer layout names the FRP server node ServerName, while the /Config
                    // layout calls it ServerAddr.
                    FrpServerName = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/FRP/ServerName").InnerXml;
                    FrpToken = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/FRP/Token").InnerXml;
                    /***********************************************虚拟串口参数*/
                    VComAble = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/VirtualSerial/Enable").InnerXml;
                    VComS0 = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/VirtualSerial/ttyS0").InnerXml;
                    VComS1 = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/VirtualSerial/ttyS1").InnerXml;
                    /*********************************************************VPN参数*/
                    VpnAble = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/VPN/Enable").InnerXml;
                    VPNGate = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/VPN/VPNGate").InnerXml;
                    VPNMask = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/VPN/VPNMask").InnerXml;
                    VpnStartIp = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/VPN/StartIp").InnerXml;
                    VpnEndIp = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/VPN/EndIp").InnerXml;

                    /*************************************************1904\1905\1906\1908\1910版本以上兼容DNS手动写入配置*/
                    if (GlbObj.Init.VersionInfo >= ABoxVersion.MQTT2_1_0)
                    {
                        // If any DNS node is missing, the catch assigns defaults (automatic DNS
                        // plus two fixed servers). It then appends a DNSInfo element with those
                        // three children, so ObjectCreateJsonByte finds the nodes it writes to.
                        try
                        {
                            // ToUpper makes a loaded "true" or "True" match the "TRUE" text used
                            // elsewhere.
                            DNSAuto = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo/DNSInfo/DNSAuto").InnerXml.ToUpper();
                            MasterDNS = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo/DNSInfo/MasterDNS").InnerXml;
                            SlaveDNS = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo/DNSInfo/SlaveDNS").InnerXml;
                        }
                        catch
                        {
                            DNSAuto = "TRUE";
                            MasterDNS = "114.114.114.114";
                            SlaveDNS = "223.5.5.5";
                            //创建XML节点
                            XmlElement DNSInfo = docut.CreateElement("DNSInfo");
                            //加入节点
                            docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo").AppendChild(DNSInfo);

                            // Each child is created and then attached by looking up DNSInfo again
                            // by path. The lookup finds the element appended just above only if it
                            // is the first DNSInfo under InterfaceInfo.
                            XmlElement DNSAuto1 = docut.CreateElement("DNSAuto");
                            //内容
                            DNSAuto1.InnerXml = DNSAuto;
                            //加入节点
                            docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo/DNSInfo").AppendChild(DNSAuto1);
                            //创建XML节点
                            XmlElement MasterDNS1 = docut.CreateElement("MasterDNS");
                            //内容
                            MasterDNS1.InnerXml = MasterDNS;
                            //加入节点
                            docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo/DNSInfo").AppendChild(MasterDNS1);
                            //创建XML节点
                            XmlElement SlaveDNS1 = docut.CreateElement("SlaveDNS");
                            //内容
                            SlaveDNS1.InnerXml = SlaveDNS;
                            //加入节点
                            docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo/DNSInfo").AppendChild(SlaveDNS1);
                        }
                    }

                    /*************************************************1908\1910版本以上 Priority兼容*/
                    if (GlbObj.Init.VersionInfo >= ABoxVersion.MQTT2_2_0)
                    {
                        // A missing Priority node makes the read throw. The catch then stores "0"
                        // and prepends a Priority element as ABoxInfo's first child, so the later
                        // write to /XNetCfg_Linux/ABoxInfo/Priority succeeds.
                        try
                        {
                            Priority = docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Priority").InnerXml;
                        }
                        catch
                        {
                            Priority = "0";
                            XmlElement Priority1 = docut.CreateElement("Priority");
                            Priority1.InnerXml = "0";
                            docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo").PrependChild(Priority1);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // The new exception carries only err.Message, so callers see the bilingual prefix
                // followed by the original text.
                throw new Exception(MLanguage.Switch("解析配置文件失败:\r\n", "Parse configuration file failed :\r\n") + err.Message);
            }

        }

        /// <summary>
        /// 将旧版XML配置转换成新数据
        /// </summary>
        public void OldXmlUpdateNewObj(XmlDocument docut)
        {
            // Reads an older /Config file into the properties and rebuilds MqttDoc's topic and
            // device lists from its command list. Errors are shown in a message box instead of
            // being thrown, so a failed conversion returns normally and may leave the properties
            // and the lists partly rebuilt.
            try
            {
                /*远程连接参数*/
                COM_No = docut.SelectSingleNode("/Config/RemoteCfg/COM_No").InnerXml;
                Password = docut.SelectSingleNode("/Config/RemoteCfg/Password").InnerXml;
                DispatchServerIP = docut.SelectSingleNode("/Config/RemoteCfg/DispatchServerIP").InnerXml;
                DispatchServerName = docut.SelectSingleNode("/Config/RemoteCfg/DispatchServerName").InnerXml;
                /*ABOX基础参数*/
                WorkMode = docut.SelectSingleNode("/Config/ABoxInfo/WorkMode").InnerXml;
                /*WAN静态IP*/
                WanDHCP = docut.SelectSingleNode("/Config/ABoxInfo/InterfaceInfo/WAN/IfDHCP").InnerXml;
                // As in the load methods, static WAN nodes are read only when the normalized mode
                // is "Static"; otherwise the three fields become "0".
                if (WanDHCP == "Static")
                {
                    WanIP = docut.SelectSingleNode("/Config/ABoxInfo/InterfaceInfo/WAN/IP").InnerXml;
                    WanMASK = docut.SelectSingleNode("/Config/ABoxInfo/InterfaceInfo/WAN/Mask").InnerXml;
                    WanGate = docut.SelectSingleNode("/Config/ABoxInfo/InterfaceInfo/WAN/Gate").InnerXml;
                }
                else
                {
                    WanIP = "0";
                    WanMASK = "0";
                    WanGate = "0";
                }
                /*LAN静态IP*/
                LanDHCP = docut.SelectSingleNode("/Config/ABoxInfo/InterfaceInfo/LAN/IfDHCP").InnerXml;
                LanIP = docut.SelectSingleNode("/Config/ABoxInfo/InterfaceInfo/LAN/IP").InnerXml;
                LanMASK = docut.SelectSingleNode("/Config/ABoxInfo/InterfaceInfo/LAN/Mask").InnerXml;
                /*WiFi参数*/
                WirelessAble = docut.SelectSingleNode("/Config/ABoxInfo/Wireless/Enable").InnerXml;
                WirelessMode = docut.SelectSingleNode("/Config/ABoxInfo/Wireless/Mode").InnerXml;
                ApSSID = docut.SelectSingleNode("/Config/ABoxInfo/Wireless/APInfo/ESSID").InnerXml;
                ApPassword = docut.SelectSingleNode("/Config/ABoxInfo/Wireless/APInfo/Password").InnerXml;
                StaChannel = docut.SelectSingleNode("/Config/ABoxInfo/Wireless/STAInfo/Channel").InnerXml;
                StaEncryption = docut.SelectSingleNode("/Config/ABoxInfo/Wireless/STAInfo/Encryption").InnerXml;
                StaSSID = docut.SelectSingleNode("/Config/ABoxInfo/Wireless/STAInfo/ESSID").InnerXml;
                StaPassword = docut.SelectSingleNode("/Config/ABoxInfo/Wireless/STAInfo/Password").InnerXml;
                /*Com0参数*/
                Com0BaudRate = docut.SelectSingleNode("/Config/ABoxInfo/Serial/Com0/BaudRate").InnerXml;
                Com0DataBit = docut.SelectSingleNode("/Config/ABoxInfo/Serial/Com0/DataBit").InnerXml;
                Com0CheckBit = docut.SelectSingleNode("/Config/ABoxInfo/Serial/Com0/CheckBit").InnerXml;
                Com0StopBit = docut.SelectSingleNode("/Config/ABoxInfo/Serial/Com0/StopBit").InnerXml;
                /*Com1参数*/
                Com1BaudRate = docut.SelectSingleNode("/Config/ABoxInfo/Serial/Com1/BaudRate").InnerXml;
                Com1DataBit = docut.SelectSingleNode("/Config/ABoxInfo/Serial/Com1/DataBit").InnerXml;
                Com1CheckBit = docut.SelectSingleNode("/Config/ABoxInfo/Serial/Com1/CheckBit").InnerXml;
                Com1StopBit = docut.SelectSingleNode("/Config/ABoxInfo/Serial/Com1/StopBit").InnerXml;
                /*FRP参数*/
                FrpAble = docut.SelectSingleNode("/Config/ABoxInfo/FRP/Enable").InnerXml;
                FrpServerName = docut.SelectSingleNode("/Config/ABoxInfo/FRP/ServerAddr").InnerXml;
                FrpToken = docut.SelectSingleNode("/Config/ABoxInfo/FRP/Token").InnerXml;
                /*虚拟串口参数*/
                VComAble = docut.SelectSingleNode("/Config/ABoxInfo/VirtualSerial/Enable").InnerXml;
                VComS0 = docut.SelectSingleNode("/Config/ABoxInfo/VirtualSerial/ttyS0").InnerXml;
                VComS1 = docut.SelectSingleNode("/Config/ABoxInfo/VirtualSerial/ttyS1").InnerXml;
                /*VPN参数*/
                VpnAble = docut.SelectSingleNode("/Config/ABoxInfo/VPN/Enable").InnerXml;
                VPNGate = docut.SelectSingleNode("/Config/ABoxInfo/VPN/VPNGate").InnerXml;
                VPNMask = docut.SelectSingleNode("/Config/ABoxInfo/VPN/VPNMask").InnerXml;
                VpnStartIp = docut.SelectSingleNode("/Config/ABoxInfo/VPN/StartIp").InnerXml;
                VpnEndIp = docut.SelectSingleNode("/Config/ABoxInfo/VPN/EndIp").InnerXml;

                /*下面是对MQTT参数和配置赋初值*/
                MqttDoc.Init.HostName = "mqtt.box.example";
                // MQTT connection settings are reset to fixed values, with the client ID taken
                // from the current device ID. The second block assigns the same values again and
                // adds the port, the disabled flag and the ALi fields, so the values in effect are
                // those from the second block.
                MqttDoc.Init.ClientID = GlbObj.Init.DeviceID;
                MqttDoc.Init.KeepAlive = "60";
                MqttDoc.Init.QOS = "2";
                MqttDoc.Init.CloudMode = "1";
                MqttDoc.Init.MqttUser = "<mqtt-user>";
                MqttDoc.Init.MqttPassword = "<mqtt-password>";
                MqttDoc.Init.ServiceType = "0";//公有云

                /*下面是对MQTT参数和配置赋初值*/
                MqttDoc.Init.HostName = "mqtt.box.example";
                MqttDoc.Init.ClientID = GlbObj.Init.DeviceID;
                MqttDoc.Init.KeepAlive = "60";
                MqttDoc.Init.QOS = "2";
                MqttDoc.Init.CloudMode = "1";
                // 1883 is the standard unencrypted MQTT port.
                MqttDoc.Init.PortNumber = "1883";
                MqttDoc.Init.MqttUser = "<mqtt-user>";
                MqttDoc.Init.MqttPassword = "<mqtt-password>";
                MqttDoc.Init.MqttEnable = "FALSE";
                //新增阿里云
                MqttDoc.Init.RegionId = "cn-shanghai";
                MqttDoc.Init.ALiGPS = "TRUE";
                // The ALi credentials are emptied, so a converted file never carries ALi device
                // credentials over.
                MqttDoc.Init.ProductKey = "";
                MqttDoc.Init.ALiDeviceName = "";
                MqttDoc.Init.DeviceSecret = "";

                //清空MQTT数据采集设备的topic信息
                MqttDoc.Init.TopicList.Clear();
                // Both lists start empty so that topics and devices come only from this file. The
                // device lookup below relies on this to find only entries added during this
                // conversion.
                MqttDoc.Init.DeviceList.Clear();

                /*下面是从旧版本的XML Topic List中将数据转移到新版本的MQTT中来，清空配置不变。*/
                /*区分是读还是RW，读的话每台设备要新建两个TOPIC；
                 * 设备名称相同且设备为同一台的只需要一个设备连接信息。*/
                OldTopicDoc.Init.XmlDoc = docut;
                // OldTopicDoc takes this document and rebuilds TopicList from it. The three steps
                // below all walk that list.
                OldTopicDoc.Init.RefreshMonitInfo();

                //第一步，重定义重名的指令名称
                List<string> orderNameList = new List<string>();
                // commandRenameNo only ever grows, so no generated name is used twice in one run.
                // For the names "A", "A" and "", the second "A" gets the rename prefix plus 1 and
                // the empty name gets the prefix plus 2.
                int commandRenameNo = 1;
                foreach (OldTopic item in OldTopicDoc.Init.TopicList)
                {
                    //首先刷新Topic参数
                    item.RefreshShowInfo();
                    //检测是否重名
                    if (orderNameList.Contains(item.OrderName) || item.OrderName == "")
                    {
                        //检测是否有重复的采集名换且未使用的，如果存在则跳过；不存在则循环到不重复为止。
                        while (true)
                        {
                            // The candidate is checked against the names seen so far. An original
                            // name met later that equals a generated one is then treated as a
                            // duplicate and renamed as well.
                            string newName = "重命名指令" + commandRenameNo.ToString();
                            if (!orderNameList.Contains(newName))
                            {
                                item.OrderName = newName;
                                orderNameList.Add(newName);
                                commandRenameNo++;
                                break;
                            }
                            // Skips a number already taken and tries the next one.
                            commandRenameNo++;
                        }
                    }
                    else
                    {
                        // The first occurrence of a non-empty name keeps it, so for duplicates
                        // only the later entries are renamed.
                        orderNameList.Add(item.OrderName);
                    }
                }

                //第二步，转换旧的指令到新MQTT参数的指令配置中
                foreach (OldTopic item in OldTopicDoc.Init.TopicList)
                {
                    //转换所有TOPIC列表
                    MTopic TopicUp = new MTopic
                    {
                        CmdName = item.CmdName,                       //指令名称
                        Protocol = item.Protocol,                     //协议
                        ProtocolFileName = OldTopic.PrtcolFileNameOldToNew(item.ProtocolName),     //协议文件名
                        DeviceStation = item.DeviceStation,           //连接设备站号
                        NetIP = item.NetIP,                           //IP地址
                        NetPort = item.NetPort,                       //端口
                        SerialNo = item.SerialNo,                     //串口号
                        LinkFlag = item.LinkFlagSDOffset,             //链路标记/SD卡声明
                        HighAndLow = "1",                       //高低位转换
                        DataFormat = item.DataFormat,                 //数据格式
                        ObjName = item.ObjName,                       //对象名
                        DeviceOffset = item.DeviceOffset,             //数据偏移
                        Num = item.Num,                               //对象个数
                        ShowObjName = item.ShowObjName,               //显示名
                        ShowOffset = item.ShowOffset,                 //显示偏移
                        ABoxObj = item.ABoxObj,
                        ABoxOffset = item.ABoxOffset
                    };
                    //设备类型转换
                    if (item.ReadOnly)
                    {
                        // Read-only commands become "RO" and all others "RW", in place of the
                        // older format's read/write command pairs.
                        TopicUp.CmdType = "RO";
                    }
                    else
                    {
                        TopicUp.CmdType = "RW";
                    }
                    //数据对象类型、数据长度转换
                    switch (TopicUp.DataFormat.ToUpper())
                    {
                        // DataFormat is upper-cased, so "word" also matches. ObjectLength counts
                        // bytes: BIT and BYTE keep Num, WORD doubles it and DWORD quadruples it.
                        // Any other format leaves ObjectType and ObjectLength unset.
                        case "BIT":
                            {
                                TopicUp.ObjectType = "8";
                                TopicUp.ObjectLength = TopicUp.Num;
                            }
                            break;
                        case "BYTE":
                            {
                                TopicUp.ObjectType = "8";
                                TopicUp.ObjectLength = TopicUp.Num;
                            }
                            break;
                        case "WORD":
                            {
                                TopicUp.ObjectType = "10";
                                // With Num "5", WORD gives ObjectLength "10". A Num that is not a
                                // number makes Convert.ToInt32 throw, which ends the whole
                                // conversion in the catch below.
                                TopicUp.ObjectLength = (Convert.ToInt32(TopicUp.Num) * 2).ToString();
                            }
                            break;
                        case "DWORD":
                            {
                                TopicUp.ObjectType = "13";
                                // With Num "5", DWORD gives ObjectLength "20".
                                TopicUp.ObjectLength = (Convert.ToInt32(TopicUp.Num) * 4).ToString();
                            }
                            break;
                    }
                    //以下是旧版本XMLTOPIC配置不支持的项目，给默认值
                    TopicUp.PublishMode = "2";
                    // Fields the older format has no place for get the same fixed defaults on
                    // every topic.
                    TopicUp.Triggermode = "1";
                    TopicUp.Intervaltime = "10";
                    TopicUp.Maxvalue = "0";
                    TopicUp.Minvalue = "999999";
                    TopicUp.Numtag = "0";
                    TopicUp.Timestamp = "TRUE";
                    TopicUp.Unit = "PCS";
                    //增加TOPIC项目
                    MqttDoc.Init.TopicList.Add(TopicUp);

                    //设备名称相同且设备为同一台的只需要一个设备连接信息。
                    //遍历设备列表，如果没有找到，则增加一个新的设备
                    bool flag = true;
                    // An existing device is reused only when name, protocol, serial number and IP
                    // all match. Port and station are not compared, so two topics that differ only
                    // in port share the first one's device entry.
                    foreach (MTopic it in MqttDoc.Init.DeviceList)
                    {
                        if (it.DeviceName == TopicUp.DeviceName)
                        {
                            if (it.Protocol == TopicUp.Protocol)
                            {
                                if (it.SerialNo == TopicUp.SerialNo)
                                {
                                    if (it.NetIP == TopicUp.NetIP)
                                    {
                                        // One full match is enough, so the loop stops and no new
                                        // device entry is added.
                                        flag = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    if (flag)
                    {
                        // A new device entry copies the connection fields of the topic that first
                        // introduced it. Later topics that match it add no device.
                        MTopic DeviceUp = new MTopic
                        {
                            ProtocolFileName = TopicUp.ProtocolFileName,
                            DeviceName = TopicUp.DeviceName,
                            Protocol = TopicUp.Protocol,
                            DeviceStation = TopicUp.DeviceStation,
                            NetIP = TopicUp.NetIP,
                            NetPort = TopicUp.NetPort,
                            SerialNo = TopicUp.SerialNo,
                            LinkFlag = TopicUp.LinkFlag,
                            HighAndLow = "1"
                        };
                        MqttDoc.Init.DeviceList.Add(DeviceUp);
                    }
                }
                //第三步，判断一下设备是否重名，重名的重新定义一个设备名，并使用该名称。
                List<string> deviceNameList = new List<string>();
                // Uses the same renaming scheme as the commands, with its own counter and the
                // device prefix.
                int deviceRenameNo = 1;
                foreach (MTopic item in MqttDoc.Init.DeviceList)
                {
                    // Unlike the command step, empty device names are not renamed; only repeated
                    // names are.
                    if (deviceNameList.Contains(item.DeviceName))
                    {
                        while (true)
                        {
                            string newName = "重命名设备" + deviceRenameNo.ToString();
                            if (!deviceNameList.Contains(newName))
                            {
                                item.DeviceName = newName;
                                deviceNameList.Add(newName);
                                deviceRenameNo++;
                                break;
                            }
                            deviceRenameNo++;
                        }
                    }
                    else
                    {
                        // Renaming changes only the entries in DeviceList. Topics added earlier
                        // keep whatever device name they were built with.
                        deviceNameList.Add(item.DeviceName);
                    }
                }
                //清空阿里云
                MqttDoc.Init.ALiTopicList.Clear();
                /*最后一步：生成XML，转换成JSON Byte数据*/
                MqttDoc.Init.ObjectCreateJsonByte();
            }
            catch (Exception err)
            {
                // The user sees the bilingual parse-failed prefix followed by the error message,
                // and the method returns normally.
                MsgHint.Show(MLanguage.Switch("解析配置文件失败:\r\n", "Parse configuration file failed :\r\n") + err.Message);
            }
        }

        /// <summary>
        /// Derives the work mode from Priority when writing to boxes with VersionInfo 14 or more.
        /// Each value from 1 to 12 picks one of the three modes, for example "3" gives "LLWAP" and
        /// "8" gives "LLLSta". "0" or any other text keeps the current WorkMode.
        /// </summary>
        private string NetModeDone()
        {
            switch (Priority)
            {
                case "1":
                    return "LLLAP4G";
                case "2":
                    return "LLLAP4G";
                case "3":
                    return "LLWAP";
                case "4":
                    return "LLWAP";
                case "5":
                    return "LLLSta";
                case "6":
                    return "LLLSta";
                case "7":
                    return "LLLAP4G";
                case "8":
                    return "LLLSta";
                case "9":
                    return "LLLAP4G";
                case "10":
                    return "LLWAP";
                case "11":
                    return "LLLSta";
                case "12":
                    return "LLWAP";
                default:
                    return WorkMode;
            }
        }

        /// <summary>
        /// 生成Json格式的数据字节,V0012具有MQTT
        /// </summary>
        public byte[] ObjectCreateJsonByte()
        {
            // Any failure below, including a missing node or an unloaded document, ends in the
            // catch, which shows the message and returns null.
            try
            {
                // WirelessMode is derived from WorkMode before writing: "STA" only for "LLLSta",
                // and "AP" for both other modes. Whatever was loaded or set for WirelessMode is
                // overwritten here.
                if (Init.WorkMode == "LLLSta")
                {
                    Init.WirelessMode = "STA";
                }
                else
                {
                    Init.WirelessMode = "AP";
                }

                // docut is the loaded document itself, so the writes below change XmlConfig in
                // place. If nothing has been loaded, it is null and the first write throws into
                // the catch.
                XmlDocument docut = XmlConfig;
                /*时间戳*/
                docut.SelectSingleNode("/XNetCfg_Linux/Timestamp").InnerXml = Timestamp;
                /*远程连接参数*/
                docut.SelectSingleNode("/XNetCfg_Linux/XNet/RemoteCfg/COM_No").InnerXml = COM_No;
                docut.SelectSingleNode("/XNetCfg_Linux/XNet/RemoteCfg/Password").InnerXml = Password;
                docut.SelectSingleNode("/XNetCfg_Linux/XNet/RemoteCfg/DispatchServerIP").InnerXml = DispatchServerIP;
                docut.SelectSingleNode("/XNetCfg_Linux/XNet/RemoteCfg/DispatchServerName").InnerXml = DispatchServerName;
                /*ABOX基础参数*/
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/WorkMode").InnerXml = WorkMode;
                /*WAN静态IP*/
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo/WAN/IfDHCP").InnerXml = WanDHCP;
                // In static mode, a document loaded while the WAN used DHCP may lack the IP, Mask
                // and Gate nodes. The first missing node throws, and the catch appends all three
                // under WAN with the current values.
                if (WanDHCP == "Static")
                {
                    try
                    {
                        docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo/WAN/IP").InnerXml = WanIP;
                        docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo/WAN/Mask").InnerXml = WanMASK;
                        docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo/WAN/Gate").InnerXml = WanGate;
                    }
                    catch
                    {
                        XmlElement wanIP = docut.CreateElement("IP");
                        wanIP.InnerXml = WanIP;
                        docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo/WAN").AppendChild(wanIP);

                        XmlElement wanMask = docut.CreateElement("Mask");
                        wanMask.InnerXml = WanMASK;
                        docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo/WAN").AppendChild(wanMask);

                        XmlElement wanGate = docut.CreateElement("Gate");
                        wanGate.InnerXml = WanGate;
                        docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo/WAN").AppendChild(wanGate);
                    }
                }
                /*LAN静态IP*/
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo/LAN/IfDHCP").InnerXml = LanDHCP;
                // The LAN IP and Mask are written even when LanDHCP is "TRUE", matching the load
                // side, which always reads them.
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo/LAN/IP").InnerXml = LanIP;
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo/LAN/Mask").InnerXml = LanMASK;
                /*WiFi参数*/
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Wireless/Enable").InnerXml = WirelessAble;
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Wireless/Mode").InnerXml = WirelessMode;
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Wireless/APInfo/ESSID").InnerText = ApSSID;
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Wireless/APInfo/Password").InnerText = ApPassword;
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Wireless/STAInfo/Channel").InnerXml = StaChannel;
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Wireless/STAInfo/Encryption").InnerXml = StaEncryption;
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Wireless/STAInfo/ESSID").InnerText = StaSSID;
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Wireless/STAInfo/Password").InnerText = StaPassword;
                /*Com0参数*/
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Serial/Com0/BaudRate").InnerXml = Com0BaudRate;
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Serial/Com0/DataBit").InnerXml = Com0DataBit;
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Serial/Com0/CheckBit").InnerXml = Com0CheckBit;
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Serial/Com0/StopBit").InnerXml = Com0StopBit;
                /*Com1参数*/
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Serial/Com1/BaudRate").InnerXml = Com1BaudRate;
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Serial/Com1/DataBit").InnerXml = Com1DataBit;
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Serial/Com1/CheckBit").InnerXml = Com1CheckBit;
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Serial/Com1/StopBit").InnerXml = Com1StopBit;
                /*FRP参数*/
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/FRP/Enable").InnerXml = FrpAble;
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/FRP/ServerName").InnerXml = FrpServerName;
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/FRP/Token").InnerXml = FrpToken;
                // The FRP DevicePassword node always mirrors the remote Password, so the two
                // cannot be set separately.
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/FRP/DevicePassword").InnerXml = Password;
                /*虚拟串口参数*/
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/VirtualSerial/Enable").InnerXml = VComAble;
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/VirtualSerial/ttyS0").InnerXml = VComS0;
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/VirtualSerial/ttyS1").InnerXml = VComS1;
                /*VPN参数*/
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/VPN/Enable").InnerXml = VpnAble;
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/VPN/VPNGate").InnerXml = VPNGate;
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/VPN/VPNMask").InnerXml = VPNMask;
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/VPN/StartIp").InnerXml = VpnStartIp;
                docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/VPN/EndIp").InnerXml = VpnEndIp;
                /*DNS参数*/
                if (GlbObj.Init.VersionInfo >= ABoxVersion.MQTT2_1_0)
                {
                    // These nodes exist only because XmlLoadAboxObj found or created them under
                    // the same version test.
                    docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo/DNSInfo/DNSAuto").InnerXml = DNSAuto;
                    docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo/DNSInfo/MasterDNS").InnerXml = MasterDNS;
                    docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/InterfaceInfo/DNSInfo/SlaveDNS").InnerXml = SlaveDNS;
                }
                if (GlbObj.Init.VersionInfo >= ABoxVersion.MQTT2_2_0)
                {
                    //Priority兼容
                    docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Priority").InnerXml = Priority;
                    // For VersionInfo 14 or more, WorkMode is written twice. NetModeDone's result
                    // overwrites the plain value, so a Priority from 1 to 12 decides the mode the
                    // box receives.
                    docut.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/WorkMode").InnerXml = NetModeDone();
                }
                //内存写入XML样板
                string info = JsonConvert.SerializeXmlNode(docut);
                //新版本采用GBK编解码，解决中文字符串在中文WINDOWS下的兼容性问题
                byte[] wbyte = Encoding.GetEncoding("gb2312").GetBytes(info);

                // The bytes are the document serialized to JSON by Json.NET and encoded as GB2312,
                // matching how JsonByteLoadAboxObj decodes them.
                return wbyte;
            }
            catch (Exception err)
            {
                // Callers receive null instead of an exception after the message has been shown.
                MsgHint.Show(err.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds one command entry in the older /Config layout: sixteen child elements in a fixed
        /// order, filled from the topic. CmdType is left empty for the caller to set to Read or
        /// Write, and HDATime is always "0".
        /// </summary>
        private void AppendTopicXmlNode(XmlDocument docut,XmlElement CommandNode,OldTopic oldTopic)
        {
            //创建新V4830的TOPIC的XML节点
            XmlElement CmdName = docut.CreateElement("CmdName");
            XmlElement Protocol = docut.CreateElement("Protocol");
            XmlElement ProtocolName = docut.CreateElement("ProtocolName");
            XmlElement SerialNo = docut.CreateElement("SerialNo");
            XmlElement DeviceStation = docut.CreateElement("DeviceStation");
            XmlElement Net_Ip = docut.CreateElement("Net_Ip");
            XmlElement Net_Port = docut.CreateElement("Net_Port");
            XmlElement LinkFlagSDOffset = docut.CreateElement("LinkFlagSDOffset");
            XmlElement CmdType = docut.CreateElement("CmdType");
            XmlElement DataFormat = docut.CreateElement("DataFormat");
            XmlElement ObjName = docut.CreateElement("ObjName");
            XmlElement DeviceOffset = docut.CreateElement("DeviceOffset");
            XmlElement Num = docut.CreateElement("Num");
            //入内存条目数
            XmlElement ABoxObj = docut.CreateElement("ABoxObj");
            //入内存偏移
            XmlElement ABoxOffset = docut.CreateElement("ABoxOffset");
            //HDA集合时间
            XmlElement HDATime = docut.CreateElement("HDATime");
            //数据填充及指令类型赋值
            CmdName.InnerXml = oldTopic.CmdName;
            // Each value is assigned to InnerXml, so the topic's text is parsed as markup rather
            // than stored as plain text.
            Protocol.InnerXml = oldTopic.Protocol;
            ProtocolName.InnerXml = oldTopic.ProtocolName;
            SerialNo.InnerXml = oldTopic.SerialNo;
            DeviceStation.InnerXml = oldTopic.DeviceStation;
            Net_Ip.InnerXml = oldTopic.NetIP;
            Net_Port.InnerXml = oldTopic.NetPort;
            LinkFlagSDOffset.InnerXml = oldTopic.LinkFlagSDOffset;
            DataFormat.InnerXml = oldTopic.DataFormat;
            ObjName.InnerXml = oldTopic.ObjName;
            DeviceOffset.InnerXml = oldTopic.DeviceOffset;
            Num.InnerXml = oldTopic.Num;
            ABoxObj.InnerXml = oldTopic.ABoxObj;
            ABoxOffset.InnerXml = oldTopic.ABoxOffset;
            HDATime.InnerXml = "0";

            // Children are appended in this order, with CmdType in ninth place, so every command
            // lists its fields the same way in the file.
            CommandNode.AppendChild(CmdName);
            CommandNode.AppendChild(Protocol);
            CommandNode.AppendChild(ProtocolName);
            CommandNode.AppendChild(SerialNo);
            CommandNode.AppendChild(DeviceStation);
            CommandNode.AppendChild(Net_Ip);
            CommandNode.AppendChild(Net_Port);
            CommandNode.AppendChild(LinkFlagSDOffset);
            CommandNode.AppendChild(CmdType);
            CommandNode.AppendChild(DataFormat);
            CommandNode.AppendChild(ObjName);
            CommandNode.AppendChild(DeviceOffset);
            CommandNode.AppendChild(Num);
            CommandNode.AppendChild(ABoxObj);
            CommandNode.AppendChild(ABoxOffset);
            CommandNode.AppendChild(HDATime);
        }

        /// <summary>
        /// 生成原TOPIC XML格式的数据字节
        /// </summary>
        public byte[] ObjectCreateXmlByte()
        {
            // Produces the /Config XML layout for major-version-1 boxes. Like the JSON path, it
            // reports failures by showing the message and returning null.
            try
            {
                // Uses the same WorkMode-to-WirelessMode rule as ObjectCreateJsonByte, so the
                // loaded wireless mode is overwritten here too.
                if (Init.WorkMode == "LLLSta")
                {
                    Init.WirelessMode = "STA";
                }
                else
                {
                    Init.WirelessMode = "AP";
                }

                // The document is patched in place, and it must be in the /Config layout for these
                // XPaths to match.
                XmlDocument docut = XmlConfig;
                /*远程连接参数*/
                docut.SelectSingleNode("/Config/RemoteCfg/COM_No").InnerXml = COM_No;
                docut.SelectSingleNode("/Config/RemoteCfg/Password").InnerXml = Password;
                docut.SelectSingleNode("/Config/RemoteCfg/DispatchServerIP").InnerXml = DispatchServerIP;
                docut.SelectSingleNode("/Config/RemoteCfg/DispatchServerName").InnerXml = DispatchServerName;
                /*ABOX基础参数*/
                docut.SelectSingleNode("/Config/ABoxInfo/WorkMode").InnerXml = WorkMode;
                /*WAN静态IP*/
                docut.SelectSingleNode("/Config/ABoxInfo/InterfaceInfo/WAN/IfDHCP").InnerXml = WanDHCP;
                // Same recovery as the JSON path: if a static WAN node is missing, IP, Mask and
                // Gate are appended under WAN.
                if (WanDHCP == "Static")
                {
                    try
                    {
                        docut.SelectSingleNode("/Config/ABoxInfo/InterfaceInfo/WAN/IP").InnerXml = WanIP;
                        docut.SelectSingleNode("/Config/ABoxInfo/InterfaceInfo/WAN/Mask").InnerXml = WanMASK;
                        docut.SelectSingleNode("/Config/ABoxInfo/InterfaceInfo/WAN/Gate").InnerXml = WanGate;
                    }
                    catch
                    {
                        XmlElement wanIP = docut.CreateElement("IP");
                        wanIP.InnerXml = WanIP;
                        docut.SelectSingleNode("/Config/ABoxInfo/InterfaceInfo/WAN").AppendChild(wanIP);

                        XmlElement wanMask = docut.CreateElement("Mask");
                        wanMask.InnerXml = WanMASK;
                        docut.SelectSingleNode("/Config/ABoxInfo/InterfaceInfo/WAN").AppendChild(wanMask);

                        XmlElement wanGate = docut.CreateElement("Gate");
                        wanGate.InnerXml = WanGate;
                        docut.SelectSingleNode("/Config/ABoxInfo/InterfaceInfo/WAN").AppendChild(wanGate);
                    }
                }
                /*LAN静态IP*/
                docut.SelectSingleNode("/Config/ABoxInfo/InterfaceInfo/LAN/IfDHCP").InnerXml = LanDHCP;
                docut.SelectSingleNode("/Config/ABoxInfo/InterfaceInfo/LAN/IP").InnerXml = LanIP;
                docut.SelectSingleNode("/Config/ABoxInfo/InterfaceInfo/LAN/Mask").InnerXml = LanMASK;
                /*WiFi参数*/
                docut.SelectSingleNode("/Config/ABoxInfo/Wireless/Enable").InnerXml = WirelessAble;
                docut.SelectSingleNode("/Config/ABoxInfo/Wireless/Mode").InnerXml = WirelessMode;
                docut.SelectSingleNode("/Config/ABoxInfo/Wireless/APInfo/ESSID").InnerXml = ApSSID;
                docut.SelectSingleNode("/Config/ABoxInfo/Wireless/APInfo/Password").InnerXml = ApPassword;
                docut.SelectSingleNode("/Config/ABoxInfo/Wireless/STAInfo/Channel").InnerXml = StaChannel;
                docut.SelectSingleNode("/Config/ABoxInfo/Wireless/STAInfo/Encryption").InnerXml = StaEncryption;
                docut.SelectSingleNode("/Config/ABoxInfo/Wireless/STAInfo/ESSID").InnerXml = StaSSID;
                docut.SelectSingleNode("/Config/ABoxInfo/Wireless/STAInfo/Password").InnerXml = StaPassword;
                /*Com0参数*/
                docut.SelectSingleNode("/Config/ABoxInfo/Serial/Com0/BaudRate").InnerXml = Com0BaudRate;
                docut.SelectSingleNode("/Config/ABoxInfo/Serial/Com0/DataBit").InnerXml = Com0DataBit;
                docut.SelectSingleNode("/Config/ABoxInfo/Serial/Com0/CheckBit").InnerXml = Com0CheckBit;
                docut.SelectSingleNode("/Config/ABoxInfo/Serial/Com0/StopBit").InnerXml = Com0StopBit;
                /*Com1参数*/
                docut.SelectSingleNode("/Config/ABoxInfo/Serial/Com1/BaudRate").InnerXml = Com1BaudRate;
                docut.SelectSingleNode("/Config/ABoxInfo/Serial/Com1/DataBit").InnerXml = Com1DataBit;
                docut.SelectSingleNode("/Config/ABoxInfo/Serial/Com1/CheckBit").InnerXml = Com1CheckBit;
                docut.SelectSingleNode("/Config/ABoxInfo/Serial/Com1/StopBit").InnerXml = Com1StopBit;
                /*FRP参数*/
                docut.SelectSingleNode("/Config/ABoxInfo/FRP/Enable").InnerXml = FrpAble;
                // The older layout's FRP server node is ServerAddr, matching where
                // oldXmlLoadAboxObj reads it from.
                docut.SelectSingleNode("/Config/ABoxInfo/FRP/ServerAddr").InnerXml = FrpServerName;
                docut.SelectSingleNode("/Config/ABoxInfo/FRP/Token").InnerXml = FrpToken;
                // As in the JSON layout, the FRP device password is always a copy of the remote
                // Password.
                docut.SelectSingleNode("/Config/ABoxInfo/FRP/DevicePassword").InnerXml = Password;
                /*虚拟串口参数*/
                docut.SelectSingleNode("/Config/ABoxInfo/VirtualSerial/Enable").InnerXml = VComAble;
                docut.SelectSingleNode("/Config/ABoxInfo/VirtualSerial/ttyS0").InnerXml = VComS0;
                docut.SelectSingleNode("/Config/ABoxInfo/VirtualSerial/ttyS1").InnerXml = VComS1;
                /*VPN参数*/
                docut.SelectSingleNode("/Config/ABoxInfo/VPN/Enable").InnerXml = VpnAble;
                docut.SelectSingleNode("/Config/ABoxInfo/VPN/VPNGate").InnerXml = VPNGate;
                docut.SelectSingleNode("/Config/ABoxInfo/VPN/VPNMask").InnerXml = VPNMask;
                docut.SelectSingleNode("/Config/ABoxInfo/VPN/StartIp").InnerXml = VpnStartIp;
                docut.SelectSingleNode("/Config/ABoxInfo/VPN/EndIp").InnerXml = VpnEndIp;

                //数据采集参数
                docut.SelectSingleNode("/Config/ABoxInfo/DataMonitor/Enable").InnerXml = "TRUE";
                //指令序号从1开始
                int orderNum = 1;

                //Topic刷新SDOffset信息,主界面上传操作一定升级对象
                //调用方法中判断升级状态
                OldTopicDoc.Init.RefreshDevSDFlag();

                // RemoveAll clears the command list's children and attributes before the rebuild,
                // so no Command element from the loaded file remains.
                docut.SelectSingleNode("/Config/ABoxInfo/DataMonitor/CommandList").RemoveAll();
                //读写遍历生成数据
                foreach (OldTopic topic in OldTopicDoc.Init.TopicList)
                {
                    //只读对象赋值处理
                    if (topic.ReadOnly)
                    {
                        //创建新命令标识符
                        XmlElement CommandNode = docut.CreateElement("Command" + orderNum.ToString());
                        //根据当前topic创建XML节点
                        AppendTopicXmlNode(docut, CommandNode, topic);
                        //改变类型
                        CommandNode.SelectSingleNode("CmdType").InnerXml = "Read";
                        //写入采集节点
                        docut.SelectSingleNode("/Config/ABoxInfo/DataMonitor/CommandList").AppendChild(CommandNode);
                        //准备下一个序号
                        orderNum++;
                    }
                    //读写对象赋值处理
                    else
                    {
                        //创建新命令标识符
                        XmlElement CommandNode1 = docut.CreateElement("Command" + orderNum.ToString());
                        //根据当前topic创建XML节点
                        AppendTopicXmlNode(docut, CommandNode1, topic);
                        //改变类型
                        CommandNode1.SelectSingleNode("CmdType").InnerXml = "Write";
                        //写入采集节点
                        docut.SelectSingleNode("/Config/ABoxInfo/DataMonitor/CommandList").AppendChild(CommandNode1);
                        //准备下一个序号
                        orderNum++;

                        //创建新命令标识符
                        XmlElement CommandNode2 = docut.CreateElement("Command" + orderNum.ToString());
                        //根据当前topic创建XML节点
                        AppendTopicXmlNode(docut, CommandNode2, topic);
                        //改变类型
                        CommandNode2.SelectSingleNode("CmdType").InnerXml = "Read";
                        //写入采集节点
                        docut.SelectSingleNode("/Config/ABoxInfo/DataMonitor/CommandList").AppendChild(CommandNode2);
                        //准备下一个序号
                        orderNum++;
                    }
                }
                // orderNum is one past the last number used, so the count is orderNum - 1. One
                // read-only topic followed by one read-write topic gives Command1 (Read), Command2
                // (Write), Command3 (Read) and a count of 3; an empty list gives 0.
                docut.SelectSingleNode("/Config/ABoxInfo/DataMonitor/CommandNum").InnerXml = (orderNum - 1).ToString();
                //内存写入XML样板
                string info = docut.InnerXml;
                //确认是发送什么类型的设备
                if(GlbObj.Init.DevType == 2)
                {
                    // Reverses the rename in JsonByteLoadAboxObj: for device type 2, both root
                    // tags become Config_4g again before the text is encoded.
                    info = info.Replace("Config>", "Config_4g>");
                }

                //V3.005及以上版本使用UTF-8编码
                byte[] wbyte = Encoding.UTF8.GetBytes(info);
                // The result is UTF-8 text, which JsonByteLoadAboxObj also uses to decode
                // major-version-1 replies.
                return wbyte;
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
                return null;
            }
        }

        /// <summary>
        /// 将当前的生成XML内容，并根据Abox的版本生成字节并发送，上位机的数据格式恒定为JSON
        /// </summary>
        public void SendJsonObject()
        {
            //协议为了防止软件发送XML出现无限次，换错误协议结构，必须确认是否升级后发送JSON
            byte[] MD5 = new byte[32];
            // Passed to the stream write together with the 32-byte MD5 buffer. Neither buffer is
            // filled in here.
            byte[] MD5enable = new byte[1];

            // The format follows the major version: 1 gets the /Config XML layout and anything
            // else gets the JSON bytes.
            byte[] wbyte;
            //不支持Json格式
            if (GlbObj.Init.SoftVersion1 == 1)
            {
                //v3.023版本以前没有Json格式支持
                if (GlbObj.Init.SoftVersion3 < 23)
                {
                    // A 1.x box with a patch level below 23 receives nothing, and the method
                    // returns silently.
                    return;
                }
                else
                {
                    wbyte = ObjectCreateXmlByte();
                }
            }
            //支持Json格式
            else
            {
                wbyte = ObjectCreateJsonByte();
            }
            if (wbyte == null)
            {
                throw new Exception(MLanguage.Switch("配置文件格式错误", "Configuration file format error"));
            }

            // 1.x boxes at exactly patch 23 use the older config write. The remote or local choice
            // follows GlbObj.Init.IsRemote, not this class's IsRemote.
            if (GlbObj.Init.SoftVersion1 == 1 && GlbObj.Init.SoftVersion3 == 23)
            {
                if (GlbObj.Init.IsRemote)
                {
                    // The remote write sends to GlbObj.Init.DeviceID, the same ID the MQTT
                    // conversion uses as the client ID.
                    XNetComm.Init.MainCom.WriteConfig_Remote(GlbObj.Init.DeviceID, 0x06, 0x00, wbyte, wbyte.Length);
                }
                else
                {
                    XNetComm.Init.MainCom.WriteConfig(0x06, 0x00, wbyte, wbyte.Length);
                }
            }
            //其他版本MD5检验
            else
            {
                //v12以后版本，增加时间戳检验
                if(GlbObj.Init.VersionInfo >= ABoxVersion.MQTT2_1_0)
                    wbyte = ByteFormat.AddMd5Header(wbyte);
                // Every other sending version, including 1.x above patch 23, uses the stream
                // write. For VersionInfo 13 or more, the payload has first passed through
                // ByteFormat.AddMd5Header.
                if (GlbObj.Init.IsRemote)
                {
                    XNetComm.Init.MainCom.WriteStreamObject_Remote(GlbObj.Init.DeviceID, 1, 1, MD5, MD5enable, wbyte);
                }
                else
                {
                    XNetComm.Init.MainCom.WriteStreamObject(1, 1, MD5, MD5enable, wbyte);
                }
            }

        }

        /// <summary>
        /// 将当前配置存储成XML文件
        /// </summary>
        public void SaveAboxConfigInfo(string filePath)
        {
            //1901-V0013       VersionInfo = 13
            if (GlbObj.Init.SoftVersion1 == 1)
            {
                // For major version 1, the stored document is saved to a file named Xnetcfgfile in
                // the working directory, read back as text, deleted and written to filePath. The
                // output therefore keeps the formatting of XmlDocument.Save.
                XmlConfig.Save("Xnetcfgfile");
                string readmeStr = File.ReadAllText("Xnetcfgfile");
                File.Delete("Xnetcfgfile");
                File.WriteAllText(filePath, readmeStr);
            }
            //V3017A20190812之后支持JSON 格式的配置文件下载到Abox
            else
            {
                //刷新配置文件参数
                Init.ObjectCreateJsonByte();
                //创建MQTT和MQTTTOPIC配置
                MqttDoc.Init.ObjectCreateJsonByte();
                //配置刷新
                XmlConfig.Save("Xnetcfgfile");
                // Init.ObjectCreateJsonByte above is called to patch XmlConfig from the
                // properties; its returned bytes are discarded. Only the refreshed document is
                // saved through the temporary Xnetcfgfile.
                string Cfgstr = File.ReadAllText("Xnetcfgfile");
                File.Delete("Xnetcfgfile");
                //MQTT配置刷新
                MqttDoc.Init.XmlMqtt.Save("MqttXmlfile");
                // The MQTT document goes through the same save, read and delete cycle with its own
                // temporary file, after MqttDoc.Init.ObjectCreateJsonByte has refreshed it.
                string Mqttstr = File.ReadAllText("MqttXmlfile");
                File.Delete("MqttXmlfile");

                //两个文件拼接
                string splitstr = "\r\n--Split---\r\n";

                //对MQTT密码加密
                string pass1 = "<passwd>" + MqttDoc.Init.MqttPassword + "</passwd>";
                // The password element is found by an exact text match on the plain password. If
                // no match is found, the method throws and no file is written.
                if (Mqttstr.Contains(pass1))
                {
                    // Replace swaps every matching element for the AesEncrypt result.
                    // ImportFileToAbox reverses this with AESHelper.Decrypt.
                    string pass2 = "<passwd>" + AESHelper.AesEncrypt(MqttDoc.Init.MqttPassword) + "</passwd>";
                    Mqttstr = Mqttstr.Replace(pass1, pass2);

                    // The saved file holds the box document, a line reading --Split---, then the
                    // MQTT document. ImportFileToAbox splits on that marker.
                    string newinfo = Cfgstr + splitstr + Mqttstr;
                    File.WriteAllText(filePath, newinfo);
                }
                else
                {
                    // The bilingual message is thrown to the caller, and filePath is left
                    // untouched.
                    throw new Exception(MLanguage.Switch("配置文件格式错误", "Configuration file format error"));
                }
            }
        }

        /// <summary>
        /// 将传入的配置文件工程参数写入Abox
        /// </summary>
        /// <param name="filePath">文件地址</param>
        public void ImportFileToAbox(string filePath)
        {
            //读取配置文件到C2C对象中
            if (GlbObj.Init.SoftVersion1 == 1)
            {
                // For major version 1, a file is a single /Config document, loaded straight into
                // the properties through XmlLoadAboxObj.
                string xmlstr = File.ReadAllText(filePath);
                XmlDocument docut = new XmlDocument();
                docut.LoadXml(xmlstr);
                XmlLoadAboxObj(docut);

                //设置采集附属参数第一次加载状态，恢复默认参数
                S03DataMonit.IsFirstLoad = true;
            }
            else
            {
                // Newer files hold two XML documents joined by the marker that SaveAboxConfigInfo
                // writes.
                string newstr = File.ReadAllText(filePath);
                //JSON字符串和XML字符串拼接标识符
                string splitstr = "--Split---";
                // The part before the marker is the box document and the part after it is the MQTT
                // document. Without the marker, IndexOf returns -1 and Substring throws, so
                // nothing is loaded.
                string jsonstr = newstr.Substring(0, newstr.IndexOf(splitstr));
                string xmlstr = newstr.Substring(newstr.IndexOf(splitstr) + splitstr.Length);
                //读取后转换成XmlDocument
                XmlDocument jsondoc = new XmlDocument();
                // The box part is parsed as XML even though its variable is named jsonstr, because
                // it was saved from XmlConfig with XmlDocument.Save.
                jsondoc.LoadXml(jsonstr);
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(xmlstr);

                //还原加密MQTT密码后进行载入
                string pass1 = xmldoc.SelectSingleNode("/MQTT/ServiceSet/passwd").InnerXml;
                // If AESHelper.Decrypt throws, the passwd text stays as it was in the file, and
                // loading continues.
                try
                {
                    string pass2 = AESHelper.Decrypt(pass1);
                    xmldoc.SelectSingleNode("/MQTT/ServiceSet/passwd").InnerXml = pass2;
                }
                catch { }
                // The box document goes through XmlLoadAboxObj, which picks its layout by
                // SoftVersion1. The MQTT document is then handed to MqttDoc as JSON text produced
                // by Json.NET.
                XmlLoadAboxObj(jsondoc);
                string xmlstrmqtt = JsonConvert.SerializeXmlNode(xmldoc);
                MqttDoc.Init.ReadJsonFileToObject(xmlstrmqtt);
            }
        }

        /// <summary>
        /// 主界面导入配置文件
        /// </summary>
        /// <param name="filePath"></param>
        public void ImportFileToAboxUpDate(string filePath)
        {
            // Expects the older /Config layout whatever the box's version, and converts it through
            // OldXmlUpdateNewObj, which reports its own errors. A file that is not well-formed XML
            // makes LoadXml throw out of this method instead.
            string xmlstr = File.ReadAllText(filePath);
            XmlDocument docut = new XmlDocument();
            docut.LoadXml(xmlstr);
            OldXmlUpdateNewObj(docut);
        }
        #endregion
    }
}
