/*
 * Describes one field device or one of its published data points. The same type fills both the
 * device list and the topic list in MqttDoc, where device entries use only the connection fields.
 * Most values are strings, and several setters and getters normalize them, such as HighAndLow,
 * CmdType, Timestamp, Intervaltime and Unit. Integer views like LinkFlagInt, ObjectTypeInt,
 * NumABox and the ABox start and end addresses parse those strings on each read. Some fall back to
 * a default and some throw with a localized message. Sorting orders points by ABox start offset.
 */
using System;

namespace BasePublicLib.DevConfig.BoxV2._00
{
    /// <summary>
    /// Mqtt 主题
    /// </summary>
    public class MTopic : IComparable<MTopic>
    {
        #region 比较接口
        /// <summary>
        /// 比较排序
        /// </summary>  
        public int CompareTo(MTopic other)
        {
            // A null other sorts before this entry. Otherwise the order follows ABoxStartAdder,
            // which throws when ABoxOffset is not an integer, so sorting fails if any entry has
            // such an offset.
            if (other == null)
            {
                return 1;
            }
            else
                return this.ABoxStartAdder.CompareTo(other.ABoxStartAdder);//按起始地址升序

        }
        #endregion
        #region 设备读写属性
        /// <summary>
        /// 命令名称(设备名称_对象名称)
        /// </summary>
        public string CmdName
        {
            set
            {
                // Write-only; it splits at the first underscore, e.g. "PLC1_Temp_A" gives
                // DeviceName "PLC1" and ObjectName "Temp_A". A value with no underscore changes
                // nothing, and null throws.
                if (value.Contains("_"))
                {
                    DeviceName = value.Substring(0, value.IndexOf("_"));
                    ObjectName = value.Substring(value.IndexOf("_") + 1);
                }
            }
        }

        private string _deviceName;
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName
        {
            get { return _deviceName; }
            set { _deviceName = value; }
        }
        /// <summary>
        ///  设备通讯协议 key
        /// </summary>
        private string _protocol;
        public string Protocol
        {
            get { return _protocol; }
            set { _protocol = value; }
        }

        private string _ptolfilename;
        /// <summary>
        /// 协议文件名称
        /// </summary>
        public string ProtocolFileName
        {
            get { return _ptolfilename; }
            set { _ptolfilename = value; }
        }
        private string _deviceStation;
        /// <summary>
        ///  设备站号
        /// </summary>
        public string DeviceStation
        {
            get
            {
                // DeviceStation, NetIP and NetPort store a default on the first read while null
                // ("1", "0" and "0"), so setting null is undone on the next read.
                if (_deviceStation == null)
                {
                    _deviceStation = "1";
                }
                return _deviceStation;
            }
            set { _deviceStation = value; }
        }
        private string _netIP;
        /// <summary>
        /// 网络设备IP
        /// </summary>
        public string NetIP
        {
            get
            {
                if (_netIP == null)
                {
                    _netIP = "0";
                }
                return _netIP;
            }
            set { _netIP = value; }
        }
        private string _netPort;
        /// <summary>
        /// 网络设备端口
        /// </summary>
        public string NetPort
        {
            get
            {
                if (_netPort == null)
                {
                    _netPort = "0";
                }
                return _netPort;
            }
            set { _netPort = value; }
        }
        private string _serialNo;
        /// <summary>
        /// 串口号"
        /// </summary>
        public string SerialNo
        {
            get { return _serialNo; }
            set { _serialNo = value; }
        }
        private string _linkFlag;
        /// <summary>
        /// 连接标识
        /// </summary>
        public string LinkFlag
        {
            get { return _linkFlag; }
            set { _linkFlag = value; }
        }

        public int LinkFlagInt
        {
            get
            {
                try
                {
                    // Convert.ToInt32 turns null into 0, and anything unparsable also ends as 0,
                    // which RefushDevFlag treats as a device that has no flag yet.
                    return Convert.ToInt32(LinkFlag);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }
        private string _highandlow;
        /// <summary>
        /// 高低字节顺序"
        /// </summary>
        public string HighAndLow
        {
            get
            {
                if (_highandlow == null)
                {
                    _highandlow = "1";
                }
                return _highandlow;
            }
            set
            {
                // Only "1" to "4" are kept; any other value, such as null or "5", is stored as
                // "1".
                if (value != "1" && value != "2" && value != "3" && value != "4")
                {

                    _highandlow = "1";
                }
                else
                {
                    _highandlow = value;
                }
            }
        }
        #endregion
        #region 对象读写属性
        private string _objectid;
        /// <summary>
        /// 对象key
        /// </summary>
        public string ObjectID
        {
            get { return _objectid; }
            set { _objectid = value; }
        }
        private string _objectName;
        /// <summary>
        /// 对象名称
        /// </summary>
        public string ObjectName
        {
            get { return _objectName; }
            set { _objectName = value; }
        }

        public string ObjectNameID
        {
            // Derived on each read, e.g. "PLC1" and "Temp" give "PLC1-Temp". A null part adds
            // nothing, so a missing ObjectName gives "PLC1-".
            get { return DeviceName + "-" + ObjectName; }
        }
        /// <summary>
        /// 对象读写模式
        /// </summary>
        private string _cmdType;
        /// <summary>
        ///  读写模式
        /// </summary>
        public string CmdType
        {
            get
            {
                return _cmdType;
            }
            set
            {
                // Only the exact string "RW" is kept; "rw", null or anything else becomes "RO", so
                // once set the value is always one of the two.
                if (value == "RW")
                {
                    _cmdType = "RW";
                }
                else
                    _cmdType = "RO";
            }
        }

        private string _dataFormat;
        /// <summary>
        ///  数据格式(BYTE, WORD, DWORD)
        /// </summary>
        public string DataFormat
        {
            get { return _dataFormat; }
            set { _dataFormat = value; }
        }
        private string _objName;
        /// <summary>
        /// 对象(DI,DO,AI,AO,AF or 0000,00000,30000,400000)
        /// </summary>
        public string ObjName
        {
            get { return _objName; }
            set { _objName = value; }
        }
        private string _deviceOffset;
        /// <summary>
        /// 设备偏移量
        /// </summary>
        public string DeviceOffset
        {
            get { return _deviceOffset; }
            set { _deviceOffset = value; }
        }
        private string _num;
        /// <summary>
        /// 个数
        /// </summary>
        public string Num
        {
            get
            {

                return _num;
            }
            set { _num = value; }
        }

        public int NumABox
        {
            get
            {
                try
                {
                    // Counts ABox registers: BIT, BYTE and WORD give Num, and DWORD doubles it,
                    // e.g. Num "5" as DWORD gives 10. Every failure, including an unknown or null
                    // format or an unparsable Num, reaches the caller as the general
                    // calculation-failed exception, because the catch below replaces the one
                    // thrown inside.
                    int num = Convert.ToInt32(Num);
                    switch (DataFormat.ToUpper())
                    {
                        case "BIT": return num;
                        case "BYTE": return num;
                        case "WORD": return num;
                        case "DWORD": return num * 2;
                        default:
                            throw new Exception(MLanguage.Switch("计算ABox对象数量没有满足条件的PLC对象类型", "Calculating the number of ABox objects does not satisfy the criteria for PLC object types."));
                    }
                }
                catch
                {
                    throw new Exception(MLanguage.Switch("计算ABox对象数量失败", "Failed to calculate the number of ABox objects"));
                }
            }
        }
        private string _ShowObjName;
        /// <summary>
        /// 客户端显示 对象类型名称
        /// </summary>
        public string ShowObjName
        {
            get { return _ShowObjName; }
            set { _ShowObjName = value; }
        }

        private string _ShowOffset;
        /// <summary>
        /// 客户端显示 偏移量
        /// </summary>
        public string ShowOffset
        {
            get { return _ShowOffset; }
            set { _ShowOffset = value; }
        }

        public string ShowOffsetNum
        {
            get
            {
                // Returns the text after the first dash, e.g. "DB1-20" gives "20" and "3-4-5"
                // gives "4-5". Text without a dash is returned whole, and a null ShowOffset
                // throws.
                if (ShowOffset.Contains("-"))
                {
                    return ShowOffset.Substring(ShowOffset.IndexOf("-") + 1);
                }
                else
                    return ShowOffset;
            }
        }

        private string _aBoxObj;
        /// <summary>
        /// ABox 对象类型--二进制(BI,BO or DI,DO)or文本(AI,AO,AF or 03000,04000,30000,40000,40000) 
        /// </summary>
        public string ABoxObj
        {
            get { return _aBoxObj; }
            set { _aBoxObj = value; }
        }

        private string _aBoxOffset;
        /// <summary>
        /// ABox 偏移量
        /// </summary>
        public string ABoxOffset
        {
            get { return _aBoxOffset; }
            set { _aBoxOffset = value; }
        }

        /// <summary>
        /// 计算ABox 起始地址偏移量
        /// </summary>
        public int ABoxStartAdder
        {
            get
            {
                try
                {
                    // A null offset reads as 0. Any other text that is not an integer becomes the
                    // localized start-address exception.
                    return Convert.ToInt32(ABoxOffset);
                }
                catch
                {
                    throw new Exception(MLanguage.Switch("计算ABox对象起始偏移地址失败", "Failed to compute the start offset address of ABox object"));
                }
            }
        }

        /// <summary>
        /// 计算ABox 结束地址偏移量
        /// </summary>
        public int ABoxEndAdder
        {
            get
            {
                try
                {
                    // The last register covered is the start plus NumABox minus one, e.g. offset
                    // "100" with Num "5" as DWORD gives 100 + 10 − 1 = 109.
                    int endindex = Convert.ToInt32(ABoxOffset);
                    endindex += NumABox - 1;
                    return endindex;
                }
                catch
                {
                    throw new Exception(MLanguage.Switch("计算ABox对象结束偏移地址失败", "Failed to compute the end offset address of ABox object"));
                }
            }
        }

        private string _objectType;
        /// <summary>
        /// 对象类型
        /// </summary>
        public string ObjectType
        {
            get { return _objectType; }
            set { _objectType = value; }
        }

        public int ObjectTypeInt
        {
            get
            {
                try
                {
                    // Codes 0 to 16 are kept, and anything out of range or unparsable reads as 8,
                    // which GetMqttLength treats as a count of Num units. A null ObjectType
                    // converts to 0.
                    int num = Convert.ToInt32(ObjectType);
                    if (num >= 0 && num <= 16)
                    {
                        return num;
                    }
                    else
                    {
                        return 8;
                    }
                }
                catch
                {
                    return 8;
                }
            }
            set
            {
                // Writes the number back as text, so ObjectType and ObjectTypeInt stay in step.
                ObjectType = value.ToString();
            }
        }

        private string _objectLength;
        /// <summary>
        /// 对象长度
        /// </summary>
        public string ObjectLength
        {
            get { return _objectLength; }
            set { _objectLength = value; }
        }

        private string _publishmode;
        /// <summary>
        /// 服务端发布方式
        /// </summary>
        public string PublishMode
        {
            get { return _publishmode; }
            set { _publishmode = value; }
        }

        private string _triggermode;
        /// <summary>
        /// 触发模式
        /// </summary>
        public string Triggermode
        {
            get { return _triggermode; }
            set { _triggermode = value; }
        }

        private string _Intervaltime;
        /// <summary>
        /// 时间间隔
        /// </summary>
        public string Intervaltime
        {
            get { return _Intervaltime; }
            set
            {
                try
                {
                    // Kept only when it parses to 1–65535; "0", "70000", "abc" and null all become
                    // "1".
                    int time = Convert.ToInt32(value);
                    if (time >= 1 && time <= 65535)
                    {
                        _Intervaltime = value;
                    }
                    else
                    {
                        _Intervaltime = "1";
                    }
                }
                catch
                {
                    _Intervaltime = "1";
                }
            }
        }

        private string _minvalue;
        /// <summary>
        /// 最小变化值
        /// </summary>
        public string Minvalue
        {
            get
            {
                try
                {
                    // Checked on read rather than on write: text that isn't a number under the
                    // current culture is replaced by "0" and stays replaced. Null converts to 0
                    // without error and is returned as null.
                    Convert.ToDouble(_minvalue);
                }
                catch
                {
                    _minvalue = "0";
                }

                return _minvalue;
            }
            set
            {
                _minvalue = value;
            }
        }

        private string _maxvalue;
        /// <summary>
        /// 最大变化值
        /// </summary>
        public string Maxvalue
        {
            get
            {
                try
                {
                    // Same check on read as Minvalue.
                    Convert.ToDouble(_maxvalue);
                }
                catch
                {
                    _maxvalue = "0";
                }
                return _maxvalue;
            }
            set
            {
                _maxvalue = value;
            }
        }

        private string _numtag;
        /// <summary>
        /// 对象标识符
        /// </summary>
        public string Numtag
        {
            get { return _numtag; }
            set {
                   _numtag = value;
                 }
        }

        private string _timestamp;
        /// <summary>
        /// 推送时间戳
        /// </summary>
        public string Timestamp
        {
            get { return _timestamp; }
            set
            {
                // Case-sensitive: only "TRUE" is kept, and "true" or null is stored as "FALSE".
                if (value == "TRUE")
                {
                    _timestamp = "TRUE";
                }
                else
                {
                    _timestamp = "FALSE";
                }
            }
        }

        private string _unit;
        /// <summary>
        /// 单位
        /// </summary>
        public string Unit
        {
            get { return _unit; }
            set
            {
                // Empty or whitespace-only text is stored as "-", and a null value throws from
                // Trim.
                if (value.Trim().Length <1)
                {
                    _unit = "-";
                }
                else
                {
                    _unit = value;
                 }
            }
        }

        private string _identifier;
        /// <summary>
        /// 对象工程ID信息
        /// </summary>
        public string Identifier
        {
            get { return _identifier; }
            set { _identifier = value; }
        }
        #endregion
    }
}
