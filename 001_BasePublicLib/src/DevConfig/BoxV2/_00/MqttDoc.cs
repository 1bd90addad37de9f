/*
 * Holds the gateway's MQTT settings as one shared instance and moves them between JSON text, these
 * properties and two MTopic lists. ReadJsonFileToObject copies the broker fields, the cloud
 * account fields and each device and topic entry into DeviceList and TopicList, working out each
 * topic's byte length on the way. WriteObjectToJsonFile goes the other way. Before it writes, it
 * calls RefushDevFlag so that every device has a distinct link flag in the 1000–1999 range and
 * each topic carries its device's flag. ObjectCreateJsonByte builds on that output, refreshing
 * XmlMqtt and returning GB2312 bytes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml;

namespace BasePublicLib.DevConfig.BoxV2._00
{
    /// <summary>
    ///  MqttDoc类
    /// </summary> 
    public class MqttDoc
    {
        #region 静态变量属性
        private static MqttDoc _init;
        /// <summary>
        /// Creates one shared instance on the first read. Assigning a value, even null, replaces
        /// it, and after a null the next read builds a fresh, empty instance.
        /// </summary>
        public static MqttDoc Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new MqttDoc();
                }
                return _init;
            }
            set
            {
                _init = value;
            }
        }
        #endregion
        #region 只读属性
        /// <summary>
        /// Set only by ObjectCreateJsonByte, so XmlMqtt is null until that has run. Afterwards it
        /// reflects the last output and not later edits to the properties.
        /// </summary>
        private XmlDocument _xmlMqtt;
        /// <summary>
        /// Mqtt JSON 配置为XML格式值
        /// </summary>
        public XmlDocument XmlMqtt { get { return _xmlMqtt; } }//只读

        /// <summary>
        /// Read afresh from the local clock on every access, so each write stamps the moment it was
        /// made as fourteen digits with no separators, year first.
        /// </summary>
        public string Timestamp
        {
            get
            {
                return DateTime.Now.ToString("yyyyMMddHHmmss");
            }
        }

        #endregion
        #region 读写属性
        private string _hostname;

        /// <summary>
        /// 服务器IP地址
        /// </summary>
        public string HostName
        {
            get { return _hostname; }
            set { _hostname = value; }
        }

        private string _clientld;

        /// <summary>
        /// ID
        /// </summary>
        public string ClientID
        {
            // The getter upper-cases the stored text, so a client id always reads back in
            // capitals, e.g. "ab12" reads as "AB12".
            get
            {
                return _clientld.ToUpper();
            }
            set { _clientld = value; }
        }

        private string _keepalive;

        /// <summary>
        /// 心跳间隔
        /// </summary>
        public string KeepAlive
        {
            get
            {
                return _keepalive;
            }
            set
            {
                // Any text Convert.ToInt32 accepts, such as "60", is stored unchanged, while "abc"
                // or a number too large for an int becomes "0". Null passes the check, because
                // Convert.ToInt32 turns a null string into 0, and is stored as null.
                try
                {
                    Convert.ToInt32(value);
                    _keepalive = value;
                }
                catch
                {
                    _keepalive = "0";
                }
            }
        }
        private string _qos;
        /// <summary>
        /// QOS
        /// </summary>
        public string QOS
        {
            get
            {
                return _qos;
            }
            set
            {
                // Same check as KeepAlive, but the fallback is "2": "1" is kept and "x" becomes
                // "2". The number is not limited to the 0–2 range here.
                try
                {
                    Convert.ToInt32(value);
                    _qos = value;
                }
                catch
                {
                    _qos = "2";
                }
            }
        }

        private string _cloudMode;
        /// <summary>
        /// 功能类型模式
        /// </summary>
        public string CloudMode
        {
            get
            {
                return _cloudMode;
            }
            set
            {
                try
                {
                    _cloudMode = value;
                }
                catch
                {
                    _cloudMode = "1";
                }
            }
        }
        private string _portnumber;
        /// <summary>
        /// 端口
        /// </summary>
        public string PortNumber
        {
            get { return _portnumber; }
            set { _portnumber = value; }
        }

        private string _mqttuser; //公共MQTT账号
        /// <summary>
        /// MQTT账号
        /// </summary>
        public string MqttUser
        {
            // Every '&' in the user name comes back as the full-width '＆', so the JSON carries the
            // full-width form. ObjectCreateJsonByte turns it back into '&' only in the byte
            // output, while XmlMqtt keeps it.
            get { return _mqttuser == null ? null : _mqttuser.Replace("&", "＆"); }
            set { _mqttuser = value; }
        }
        private string _mqttpassword; //公共MQTT密码
        /// <summary>
        /// MQTT密码
        /// </summary>
        public string MqttPassword
        {
            get { return _mqttpassword; }
            set { _mqttpassword = value; }
        }

        private string _mqttenable; //MQTT标签
        /// <summary>
        /// MQTT启用标签
        /// </summary>
        public string MqttEnable
        {
            get { return _mqttenable; }
            set { _mqttenable = value; }
        }

        private string _servicetype;
        /// <summary>
        /// 服务器类型
        /// </summary>
        public string ServiceType
        {
            get {
                // WriteObjectToJsonFile includes the cloud account block only when this reads "1",
                // so any other value, an unset one included, leaves that block out of the output.
                if (_servicetype == null)//默认“0”公共MQTT 
                {
                    return "0";
                }
                else
                    return _servicetype;
               
            }
            set { _servicetype = value; }
        }
        /// <summary>
        /// RegionId, ALiGPS, ProductKey, ALiDeviceName and DeviceSecret travel together in the
        /// cloud account block. That block is read on every load but written only when ServiceType
        /// is "1".
        /// </summary>
        private string _regionid;
        /// <summary>
        /// 区域ID
        /// </summary>
        public string RegionId
        {
            get { return _regionid; }
            set { _regionid = value; }
        }
        private string _aligps;
        /// <summary>
        /// GPS
        /// </summary>
        public string ALiGPS
        {
            get { return _aligps; }
            set { _aligps = value; }
        }
        private string _productkey;
        /// <summary>
        /// 产品Key
        /// </summary>
        public string ProductKey
        {
            get { return _productkey; }
            set { _productkey = value; }
        }
        private string _alidevicename;
        /// <summary>
        /// 设备名称
        /// </summary>
        public string ALiDeviceName
        {
            get { return _alidevicename; }
            set { _alidevicename = value; }
        }

        private string _devicesecret;
        /// <summary>
        /// 设备密钥
        /// </summary>
        public string DeviceSecret
        {
            get { return _devicesecret; }
            set { _devicesecret = value; }
        }

        /// <summary>
        /// Not taken from loaded JSON. WriteObjectToJsonFile resets it to 0 and recounts, adding 2
        /// for each RW topic and 1 for each other topic, so the value is current only after a
        /// write.
        /// </summary>
        private int _objnum;
        /// <summary>
        /// MQTT发布数据总数 
        /// </summary>
        public int ObjNum
        {
            get { return _objnum; }
            set { _objnum = value; }
        }
        /// <summary>
        /// Also recounted by WriteObjectToJsonFile, one per entry in TopicList.
        /// </summary>
        private int _topicnum;
        /// <summary>
        /// MQTT发布主题总数 
        /// </summary>
        public int TopicNum
        {
            get { return _topicnum; }
            set { _topicnum = value; }
        }
        /// <summary>
        /// MQTT发布主题列表
        /// </summary>
        private List<MTopic> _topicList;
        /// <summary>
        /// Created empty on first read, so callers never get null; assigning null only makes the
        /// next read create a new empty list. Entries are data points tied to a device through
        /// DeviceName and LinkFlag.
        /// </summary>
        public List<MTopic> TopicList
        {
            get
            {
                if (_topicList == null)
                {
                    _topicList = new List<MTopic>();
                }
                return _topicList;
            }
            set { _topicList = value; }
        }

        /// <summary>
        ///  编辑MQTT进行通讯设置的主机设备列表
        /// </summary>
        private List<MTopic> _deviceList;
        /// <summary>
        /// Holds devices in the same MTopic type, using only the device fields. The list order
        /// fixes the flags handed out when RefreshDevSDFlag renumbers them.
        /// </summary>
        public List<MTopic> DeviceList
        {
            get
            {
                if (_deviceList == null)
                {
                    _deviceList = new List<MTopic>();
                }
                return _deviceList;
            }
            set { _deviceList = value; }
        }
        private List<AliTopic> _alitopicList;
        public List<AliTopic> ALiTopicList
        {
            get
            {
                if (_alitopicList == null)
                {
                    _alitopicList = new List<AliTopic>();
                }
                return _alitopicList;
            }
            set
            {
                _alitopicList = value;
            }
        }
        #endregion
        #region 构造方法


        #endregion
        #region 方法

        /// <summary>
        /// 计算Topic 数组长度
        /// </summary>
        /// <param name="mTopic"></param>
        /// <returns></returns>
        private string GetMqttLength(MTopic mTopic)
        {
            // Turns the type code and count into a byte length. Type 8 counts Num units, and types
            // 9–16 multiply Num by the DataFormat width: BYTE 1, WORD 2, DWORD 4, where 9–11
            // accept only BYTE and WORD. A format outside those gives 0. E.g. type 12 with DWORD
            // and Num "3" gives "12". An out-of-range or unparsable type reads as 8 through
            // ObjectTypeInt, so Num is returned as is. Num must parse as an integer, or Convert
            // throws.
            int num = Convert.ToInt32(mTopic.Num);
            int Length = 0;
            if (mTopic.ObjectTypeInt < 8)
            {
                // Fixed widths that ignore Num: type 0 is one byte, types 1–2 are two, types 3, 4
                // and 6 are four, and types 5 and 7 are eight. E.g. type 6 gives 4 whatever Num
                // holds.
                if (mTopic.ObjectTypeInt == 0) Length = 1;
                if (mTopic.ObjectTypeInt == 1 || mTopic.ObjectTypeInt == 2) Length = 2;
                if (mTopic.ObjectTypeInt == 3 || mTopic.ObjectTypeInt == 4 || mTopic.ObjectTypeInt == 6) Length = 4;
                if (mTopic.ObjectTypeInt == 5 || mTopic.ObjectTypeInt == 7) Length = 8;
            }
            else//默认浮点型
            {
                if (mTopic.ObjectTypeInt == 8)
                {
                    Length = num;//位型
                }
                // The format is upper-cased first, so "word" counts as WORD. A null DataFormat
                // throws in any of these branches.
                if (mTopic.ObjectTypeInt == 9 || mTopic.ObjectTypeInt == 10 || mTopic.ObjectTypeInt == 11)
                {
                    switch (mTopic.DataFormat.ToUpper())
                    {
                        case "BYTE":
                            Length = num;
                            break;
                        case "WORD":
                            Length = num * 2;
                            break;
                        default:
                            break;
                    }
                }
                if (mTopic.ObjectTypeInt == 12 || mTopic.ObjectTypeInt == 13 || mTopic.ObjectTypeInt == 15)
                {
                    switch (mTopic.DataFormat.ToUpper())
                    {
                        case "BYTE":
                            Length = num;
                            break;
                        case "WORD":
                            Length = num * 2;
                            break;
                        case "DWORD":
                            Length = num * 4;
                            break;
                        default:
                            break;
                    }
                }
                if (mTopic.ObjectTypeInt == 14 || mTopic.ObjectTypeInt == 16)
                {
                    switch (mTopic.DataFormat.ToUpper())
                    {
                        case "BYTE":
                            Length = num;
                            break;
                        case "WORD":
                            Length = num * 2;
                            break;
                        case "DWORD":
                            Length = num * 4;
                            break;
                        default:
                            break;
                    }
                }
            }
            return Length.ToString();
        }
        /// <summary>
        ///  JSON 字符串加载到对象
        /// </summary>
        public void ReadJsonFileToObject(string jsonStr)
        {
            try
            {
                // Any failure, such as malformed JSON or a missing section, ends the load with an
                // exception. Fields already copied by then stay changed, and the lists may already
                // be cleared.
                JsonMqttInfo jsonMqtt = JsonConvert.DeserializeObject<JsonMqttInfo>(jsonStr);
                // The setters below normalize values on the way in, e.g. a non-numeric keepalive
                // becomes "0" and a lower-case ClientID reads back upper-cased.
                ServiceType = jsonMqtt.MQTT.ServiceSet.ServiceType;
                HostName = jsonMqtt.MQTT.ServiceSet.hostname;
                ClientID = jsonMqtt.MQTT.ServiceSet.clientld;
                KeepAlive = jsonMqtt.MQTT.ServiceSet.keepalive;
                QOS = jsonMqtt.MQTT.ServiceSet.QoS;
                CloudMode = jsonMqtt.MQTT.ServiceSet.CloudMode;
                PortNumber = jsonMqtt.MQTT.ServiceSet.portnumber;
                MqttUser = jsonMqtt.MQTT.ServiceSet.user;
                MqttPassword = jsonMqtt.MQTT.ServiceSet.passwd;
                MqttEnable = jsonMqtt.MQTT.ServiceSet.MqttEnable;

                // The cloud account fields are read whatever ServiceType says.
                RegionId = jsonMqtt.MQTT.ServiceSet.ALiMqttServiceInfo.RegionId;
                ProductKey = jsonMqtt.MQTT.ServiceSet.ALiMqttServiceInfo.ProductKey;
                ALiDeviceName = jsonMqtt.MQTT.ServiceSet.ALiMqttServiceInfo.ALiDeviceName;
                DeviceSecret = jsonMqtt.MQTT.ServiceSet.ALiMqttServiceInfo.DeviceSecret;
                ALiGPS = jsonMqtt.MQTT.ServiceSet.ALiMqttServiceInfo.ALiGPS;

                // Both lists are cleared before they are refilled, so a load replaces earlier
                // entries rather than adding to them.
                DeviceList.Clear();
                // Device may arrive as a single JSON object or as an array, and each shape is
                // deserialized separately. A value of any other JSON kind adds no device.
                if (jsonMqtt.MQTT.DataMonit.DeviceList.Device != null)
                {
                    if (jsonMqtt.MQTT.DataMonit.DeviceList.Device is Newtonsoft.Json.Linq.JObject)
                    {
                        // Turning the JObject back into text with ToString and parsing it again
                        // maps its properties onto JCDevice. LinkFlag is copied as read and is
                        // checked for clashes only when the settings are written.
                        JCDevice jcdev = JsonConvert.DeserializeObject<JCDevice>(jsonMqtt.MQTT.DataMonit.DeviceList.Device.ToString());
                        MTopic mdev = new MTopic();
                        mdev.DeviceName = jcdev.DeviceName;
                        mdev.Protocol = jcdev.Protocol;
                        mdev.ProtocolFileName = jcdev.ProtocolFileName;
                        mdev.DeviceStation = jcdev.DeviceStation;
                        mdev.NetIP = jcdev.Net_Ip;
                        mdev.NetPort = jcdev.Net_Port;
                        mdev.SerialNo = jcdev.SerialNo;
                        mdev.LinkFlag = jcdev.LinkFlag;
                        mdev.HighAndLow = jcdev.HighAndLow;
                        DeviceList.Add(mdev);
                    }
                    if (jsonMqtt.MQTT.DataMonit.DeviceList.Device is Newtonsoft.Json.Linq.JArray)
                    {
                        List<JCDevice> jcarrydev = JsonConvert.DeserializeObject<List<JCDevice>>(jsonMqtt.MQTT.DataMonit.DeviceList.Device.ToString());
                        foreach (var jcdev in jcarrydev)
                        {
                            MTopic mdev = new MTopic();
                            mdev.DeviceName = jcdev.DeviceName;
                            mdev.Protocol = jcdev.Protocol;
                            mdev.ProtocolFileName = jcdev.ProtocolFileName;
                            mdev.DeviceStation = jcdev.DeviceStation;
                            mdev.NetIP = jcdev.Net_Ip;
                            mdev.NetPort = jcdev.Net_Port;
                            mdev.SerialNo = jcdev.SerialNo;
                            mdev.LinkFlag = jcdev.LinkFlag;
                            mdev.HighAndLow = jcdev.HighAndLow;
                            DeviceList.Add(mdev);
                        }
                    }
                }
                TopicList.Clear();
                // Topics follow the same object-or-array rule. WriteObjectToJsonFile writes a
                // single topic as an object and several as an array, so both shapes come back from
                // its own output.
                if (jsonMqtt.MQTT.DataMonit.topicList.topic != null)
                {
                    if (jsonMqtt.MQTT.DataMonit.topicList.topic is Newtonsoft.Json.Linq.JObject)
                    {
                        JCtopic jctop = JsonConvert.DeserializeObject<JCtopic>(jsonMqtt.MQTT.DataMonit.topicList.topic.ToString());
                        MTopic mtopic = new MTopic();
                        mtopic.DeviceName = jctop.DeviceName;
                        mtopic.Protocol = jctop.Protocol;
                        mtopic.ProtocolFileName = jctop.ProtocolFileName;
                        mtopic.DeviceStation = jctop.DeviceStation;
                        mtopic.NetIP = jctop.Net_Ip;
                        mtopic.NetPort = jctop.Net_Port;
                        mtopic.SerialNo = jctop.SerialNo;
                        mtopic.LinkFlag = jctop.LinkFlag;
                        mtopic.HighAndLow = jctop.HighAndLow;
                        // ObjectNameID, which the writer emits, is not read back, because MTopic
                        // builds it from DeviceName and ObjectName.
                        mtopic.ObjectID = jctop.ObjectID;
                        mtopic.ObjectName = jctop.ObjectName;
                        mtopic.CmdType = jctop.CmdType;
                        mtopic.ObjName = jctop.ObjName;
                        mtopic.DataFormat = jctop.DataFormat;
                        mtopic.DeviceOffset = jctop.DeviceOffset;
                        mtopic.Num = jctop.Num;
                        mtopic.ShowObjName = jctop.ShowObjName;
                        mtopic.ShowOffset = jctop.ShowOffset;
                        mtopic.ABoxObj = jctop.ABoxObj;
                        mtopic.ABoxOffset = jctop.ABoxOffset;
                        mtopic.ObjectType = jctop.ObjectType;
                        // Computed here rather than copied from the file, so it always matches
                        // ObjectType, DataFormat and Num. Those are set on the lines above and
                        // must stay above this call. E.g. type 13 with WORD and Num "4" stores
                        // "8".
                        mtopic.ObjectLength = this.GetMqttLength(mtopic);
                        mtopic.PublishMode = jctop.PublishMode;
                        mtopic.Triggermode = jctop.Triggermode;
                        mtopic.Intervaltime = jctop.Intervaltime;
                        mtopic.Minvalue = jctop.Minvalue;
                        mtopic.Maxvalue = jctop.Maxvalue;
                        mtopic.Numtag = jctop.Numtag;
                        mtopic.Timestamp = jctop.Timestamp;
                        mtopic.Unit = jctop.Unit;
                        mtopic.Identifier = jctop.Identifier;
                        TopicList.Add(mtopic);
                    }
                    if (jsonMqtt.MQTT.DataMonit.topicList.topic is Newtonsoft.Json.Linq.JArray)
                    {
                        List<JCtopic> jcarrytop = JsonConvert.DeserializeObject<List<JCtopic>>(jsonMqtt.MQTT.DataMonit.topicList.topic.ToString());
                        foreach (var jctop in jcarrytop)
                        {
                            MTopic mtopic = new MTopic();
                            mtopic.DeviceName = jctop.DeviceName;
                            mtopic.Protocol = jctop.Protocol;
                            mtopic.ProtocolFileName = jctop.ProtocolFileName;
                            mtopic.DeviceStation = jctop.DeviceStation;
                            mtopic.NetIP = jctop.Net_Ip;
                            mtopic.NetPort = jctop.Net_Port;
                            mtopic.SerialNo = jctop.SerialNo;
                            mtopic.LinkFlag = jctop.LinkFlag;
                            mtopic.HighAndLow = jctop.HighAndLow;
                            mtopic.ObjectID = jctop.ObjectID;
                            mtopic.ObjectName = jctop.ObjectName;
                            mtopic.CmdType = jctop.CmdType;
                            mtopic.ObjName = jctop.ObjName;
                            mtopic.DataFormat = jctop.DataFormat;
                            mtopic.DeviceOffset = jctop.DeviceOffset;
                            mtopic.Num = jctop.Num;
                            mtopic.ShowObjName = jctop.ShowObjName;
                            mtopic.ShowOffset = jctop.ShowOffset;
                            mtopic.ABoxObj = jctop.ABoxObj;
                            mtopic.ABoxOffset = jctop.ABoxOffset;
                            mtopic.ObjectType = jctop.ObjectType;
                            // Same ordering rule as in the single-topic branch.
                            mtopic.ObjectLength = this.GetMqttLength(mtopic);
                            mtopic.PublishMode = jctop.PublishMode;
                            mtopic.Triggermode = jctop.Triggermode;
                            mtopic.Intervaltime = jctop.Intervaltime;
                            mtopic.Minvalue = jctop.Minvalue;
                            mtopic.Maxvalue = jctop.Maxvalue;
                            mtopic.Numtag = jctop.Numtag;
                            mtopic.Timestamp = jctop.Timestamp;
                            mtopic.Unit = jctop.Unit;
                            mtopic.Identifier = jctop.Identifier;
                            TopicList.Add(mtopic);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// ABox 对象创建JSON字符串
        /// </summary> 
        public string WriteObjectToJsonFile()
        {
            try
            {
                // Builds a fresh JsonMqttInfo from the current properties and lists, then
                // serializes it indented with null members omitted.
                JsonMqttInfo jsonMqtt = new JsonMqttInfo();

                jsonMqtt.MQTT.Timestamp = Timestamp;

                jsonMqtt.MQTT.ServiceSet.ServiceType = ServiceType;
                // Service type "1" writes the configured ClientID, upper-cased; every other
                // type writes the current device ID.
                if (ServiceType == "1")
                    jsonMqtt.MQTT.ServiceSet.clientld = ClientID;
                else
                    jsonMqtt.MQTT.ServiceSet.clientld = GlbObj.Init.DeviceID;
                jsonMqtt.MQTT.ServiceSet.hostname = HostName;
                jsonMqtt.MQTT.ServiceSet.keepalive = KeepAlive;
                jsonMqtt.MQTT.ServiceSet.QoS = QOS;
                jsonMqtt.MQTT.ServiceSet.CloudMode = CloudMode;
                jsonMqtt.MQTT.ServiceSet.portnumber = PortNumber;
                jsonMqtt.MQTT.ServiceSet.user = MqttUser;
                jsonMqtt.MQTT.ServiceSet.passwd = MqttPassword;
                jsonMqtt.MQTT.ServiceSet.MqttEnable = MqttEnable;
                // Any ServiceType other than "1" nulls the cloud account block, and the
                // null-ignoring settings at the end then drop it from the text entirely.
                if (ServiceType != "1")
                {
                    jsonMqtt.MQTT.ServiceSet.ALiMqttServiceInfo = null;
                }
                else
                {
                    jsonMqtt.MQTT.ServiceSet.ALiMqttServiceInfo.RegionId = RegionId;
                    jsonMqtt.MQTT.ServiceSet.ALiMqttServiceInfo.ProductKey = ProductKey;
                    jsonMqtt.MQTT.ServiceSet.ALiMqttServiceInfo.ALiDeviceName = ALiDeviceName;
                    jsonMqtt.MQTT.ServiceSet.ALiMqttServiceInfo.DeviceSecret = DeviceSecret;
                    jsonMqtt.MQTT.ServiceSet.ALiMqttServiceInfo.ALiGPS = ALiGPS;
                }
                // With no devices, nothing is assigned to Device and no flag refresh runs.
                if (DeviceList.Count >= 1)
                {
                    // Runs before the copy so the written devices carry clash-free flags. It also
                    // rewrites LinkFlag on the live DeviceList and TopicList entries, so writing
                    // changes this object's state.
                    RefushDevFlag();
                    List<JCDevice> jcarrydevice = new List<JCDevice>();
                    foreach (MTopic mdevice in DeviceList)
                    {
                        JCDevice jcdevice = new JCDevice();
                        jcdevice.DeviceName = mdevice.DeviceName;
                        jcdevice.Protocol = mdevice.Protocol;
                        jcdevice.ProtocolFileName = mdevice.ProtocolFileName;
                        jcdevice.DeviceStation = mdevice.DeviceStation;
                        jcdevice.Net_Ip = mdevice.NetIP;
                        jcdevice.Net_Port = mdevice.NetPort;
                        jcdevice.SerialNo = mdevice.SerialNo;
                        jcdevice.LinkFlag = mdevice.LinkFlag;
                        jcdevice.HighAndLow = mdevice.HighAndLow;
                        jcarrydevice.Add(jcdevice);
                    }
                    jsonMqtt.MQTT.DataMonit.DeviceList.Device = jcarrydevice;
                }
                // Counts start at zero on every write so that repeated calls don't add up.
                ObjNum = 0;
                TopicNum = 0;
                // A single topic is written as a plain object, and two or more as an array. With
                // no topics, nothing is assigned to topic and both counts are written as "0".
                if (TopicList.Count == 1)
                {
                    MTopic mtopic = TopicList[0];
                    JCtopic jctopic = new JCtopic();
                    jctopic.DeviceName = mtopic.DeviceName;
                    jctopic.Protocol = mtopic.Protocol;
                    jctopic.ProtocolFileName = mtopic.ProtocolFileName;
                    jctopic.DeviceStation = mtopic.DeviceStation;
                    jctopic.Net_Ip = mtopic.NetIP;
                    jctopic.Net_Port = mtopic.NetPort;
                    jctopic.SerialNo = mtopic.SerialNo;
                    jctopic.LinkFlag = mtopic.LinkFlag;
                    jctopic.HighAndLow = mtopic.HighAndLow;
                    jctopic.ObjectID = mtopic.ObjectID;
                    jctopic.ObjectNameID = mtopic.ObjectNameID;
                    jctopic.ObjectName = mtopic.ObjectName;
                    jctopic.CmdType = mtopic.CmdType;
                    jctopic.ObjName = mtopic.ObjName;
                    jctopic.DataFormat = mtopic.DataFormat;
                    jctopic.DeviceOffset = mtopic.DeviceOffset;
                    jctopic.Num = mtopic.Num;
                    jctopic.ShowObjName = mtopic.ShowObjName;
                    jctopic.ShowOffset = mtopic.ShowOffset;
                    jctopic.ABoxObj = mtopic.ABoxObj;
                    jctopic.ABoxOffset = mtopic.ABoxOffset;
                    jctopic.ObjectType = mtopic.ObjectType;
                    // ObjectLength is copied as stored, not recomputed, so entries built in code
                    // need it set before writing.
                    jctopic.ObjectLength = mtopic.ObjectLength;
                    jctopic.PublishMode = mtopic.PublishMode;
                    jctopic.Triggermode = mtopic.Triggermode;
                    jctopic.Intervaltime = mtopic.Intervaltime;
                    jctopic.Minvalue = mtopic.Minvalue;
                    jctopic.Maxvalue = mtopic.Maxvalue;
                    jctopic.Numtag = mtopic.Numtag;
                    jctopic.Timestamp = mtopic.Timestamp;
                    jctopic.Unit = mtopic.Unit;
                    jctopic.Identifier = mtopic.Identifier;
                    // An RW point counts as two published objects and any other point as one.
                    // CmdType is always "RW" or "RO" once set, but a topic whose CmdType was never
                    // set throws here.
                    if (mtopic.CmdType.ToUpper() == "RW")
                        ObjNum = 2;
                    else
                        ObjNum = 1;
                    TopicNum = 1;
                    jsonMqtt.MQTT.DataMonit.topicList.topic = jctopic;
                }
                if (TopicList.Count > 1)
                {
                    List<JCtopic> jcarrytopic = new List<JCtopic>();
                    foreach (MTopic mtopic in TopicList)
                    {
                        JCtopic jctopic = new JCtopic();
                        jctopic.DeviceName = mtopic.DeviceName;
                        jctopic.Protocol = mtopic.Protocol;
                        jctopic.ProtocolFileName = mtopic.ProtocolFileName;
                        jctopic.DeviceStation = mtopic.DeviceStation;
                        jctopic.Net_Ip = mtopic.NetIP;
                        jctopic.Net_Port = mtopic.NetPort;
                        jctopic.SerialNo = mtopic.SerialNo;
                        jctopic.LinkFlag = mtopic.LinkFlag;
                        jctopic.HighAndLow = mtopic.HighAndLow;
                        jctopic.ObjectID = mtopic.ObjectID;
                        jctopic.ObjectNameID = mtopic.ObjectNameID;
                        jctopic.ObjectName = mtopic.ObjectName;
                        jctopic.CmdType = mtopic.CmdType;
                        jctopic.ObjName = mtopic.ObjName;
                        jctopic.DataFormat = mtopic.DataFormat;
                        jctopic.DeviceOffset = mtopic.DeviceOffset;
                        jctopic.Num = mtopic.Num;
                        jctopic.ShowObjName = mtopic.ShowObjName;
                        jctopic.ShowOffset = mtopic.ShowOffset;
                        jctopic.ABoxObj = mtopic.ABoxObj;
                        jctopic.ABoxOffset = mtopic.ABoxOffset;
                        jctopic.ObjectType = mtopic.ObjectType;
                        jctopic.ObjectLength = mtopic.ObjectLength;
                        jctopic.PublishMode = mtopic.PublishMode;
                        jctopic.Triggermode = mtopic.Triggermode;
                        jctopic.Intervaltime = mtopic.Intervaltime;
                        jctopic.Minvalue = mtopic.Minvalue;
                        jctopic.Maxvalue = mtopic.Maxvalue;
                        jctopic.Numtag = mtopic.Numtag;
                        jctopic.Timestamp = mtopic.Timestamp;
                        jctopic.Unit = mtopic.Unit;
                        jctopic.Identifier = mtopic.Identifier;
                        // E.g. topics RW, RO, RO give ObjNum 4 and TopicNum 3.
                        if (mtopic.CmdType.ToUpper() == "RW")
                            ObjNum += 2;
                        else
                            ObjNum++;
                        TopicNum++;
                        jcarrytopic.Add(jctopic);
                    }
                    jsonMqtt.MQTT.DataMonit.topicList.topic = jcarrytopic;
                }
                // Both totals go into the JSON as strings.
                jsonMqtt.MQTT.DataMonit.topicList.objnum = ObjNum.ToString();
                jsonMqtt.MQTT.DataMonit.topicList.topicnum = TopicNum.ToString();

                var settings = new JsonSerializerSettings();
                // Ignoring nulls is what removes the cloud block and any other unset field from
                // the output.
                settings.NullValueHandling = NullValueHandling.Ignore;
                return JsonConvert.SerializeObject(jsonMqtt, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 刷新设备标识
        /// </summary>
        /// <param name="istrue"></param>
        private void RefreshDevSDFlag(bool istrue)
        {
            // Renumbers every device from 1000 upward in list order, discarding the old flags,
            // e.g. three devices become 1000, 1001 and 1002.
            int i = 1000;
            foreach (MTopic mdevice in DeviceList)
            {
                mdevice.LinkFlag = i.ToString();
                i++;
            }
            // Each topic then takes the flag of the first device with the same DeviceName. A topic
            // whose device name matches no device keeps its old flag.
            foreach (MTopic mTopic in TopicList)
            {
                foreach (MTopic mdevice in DeviceList)
                {
                    if (mdevice.DeviceName == mTopic.DeviceName)
                    {
                        mTopic.LinkFlag = mdevice.LinkFlag;
                        break;
                    }
                }
            }
        }

        /// <summary>
        ///  再次输入对象时需要设备ID刷新好后才能联动,同时自动获取新设备标识
        /// </summary>
        public void RefushDevFlag()
        {
            // An empty device list leaves everything unchanged, topics included.
            if (DeviceList.Count > 0)
            {
                // flagstr records each flag seen as "nnnn--". Every flag in range has four digits,
                // so a Contains test on "nnnn--" matches only an exact earlier flag, e.g.
                // "1001--1000--" holds 1000 but not 1010.
                string flagstr = "";
                bool needrefresh = false;
                // Starts at 1000, so when no device has a flag in range the first new flag is
                // 1001.
                int maxflg = 1000;
                foreach (MTopic mdevice in DeviceList)
                {
                    // A flag that doesn't parse reads as 0 through LinkFlagInt, so it counts as
                    // unassigned, like any value under 1000.
                    if (mdevice.LinkFlagInt >= 1000 && mdevice.LinkFlagInt < 2000)
                    {
                        if (!flagstr.Contains(mdevice.LinkFlagInt.ToString() + "--"))
                        {
                            flagstr += mdevice.LinkFlagInt.ToString() + "--";
                            if (maxflg < mdevice.LinkFlagInt) { maxflg = mdevice.LinkFlagInt; }//获取最大值
                        }
                        else
                        {
                            needrefresh = true;//标识重复--需要重新刷新
                            // The scan stops at the first duplicate or out-of-range flag, since a
                            // full renumber follows anyway.
                            break;
                        }
                    }
                    else
                    {
                        if (mdevice.LinkFlagInt >= 2000)
                        {
                            needrefresh = true;//标识超出范围--需要重新刷新
                            break;
                        }
                    }
                }
                // On a clash, all flags are rebuilt from 1000. Otherwise the valid flags stay and
                // only the unassigned ones are filled in.
                if (needrefresh)
                {
                    RefreshDevSDFlag(true);
                }
                else
                {
                    // Devices below 1000 get the numbers after the highest valid flag, in list
                    // order, e.g. flags 1000, empty, 1003, 0 become 1000, 1004, 1003, 1005.
                    foreach (MTopic mdevice in DeviceList)
                    {
                        if (mdevice.LinkFlagInt < 1000)
                        {
                            maxflg++;
                            mdevice.LinkFlag = maxflg.ToString();
                        }
                    }
                    //排除设备表中有的设备ID在数据表中没有列出
                    foreach (MTopic mTopic in TopicList)
                    {
                        foreach (MTopic mdevice in DeviceList)
                        {
                            if (mdevice.DeviceName == mTopic.DeviceName)
                            {
                                mTopic.LinkFlag = mdevice.LinkFlag;
                                break;
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// 生成Mqtt配置的JSON字节(gb2312),同时更新XML格式值
        /// </summary>
        public byte[] ObjectCreateJsonByte()
        {
            // Writing first also runs RefushDevFlag and recounts ObjNum and TopicNum.
            string jsonstr = WriteObjectToJsonFile();
            jsonstr = StringFormat.FormatJsonString(jsonstr);
            // The XML copy is parsed from text with every '&' swapped for '＆', so XmlMqtt holds
            // the full-width form. DeserializeXmlNode needs the JSON to have a single root
            // property.
            this._xmlMqtt = JsonConvert.DeserializeXmlNode(jsonstr.Replace("&", "＆"));
            // The bytes get the opposite swap, so every '＆' becomes '&', including any that were
            // full-width in the data itself. Characters outside GB2312 are replaced by the
            // encoder's fallback, '?' by default.
            return System.Text.Encoding.GetEncoding("gb2312").GetBytes(jsonstr.Replace("＆", "&"));

        }
        #endregion
    }
}
