/*
 * Holds the gateway's MQTT configuration as one shared object: the service settings, a list of
 * connected devices, a list of published topics and a list of ALi property definitions.
 * ReadJsonFileToObject fills these from JSON text, and JsonByteLoadAboxObj can fetch that text
 * from the gateway first. WriteObjectToJsonFile turns the same state back into indented JSON.
 * Before writing, RefushDevFlag gives every device a unique link ID in the 1000–1999 range and
 * copies it onto the topics of that device. ObjectCreateJsonByte wraps the JSON as gb2312 bytes
 * plus an XML copy, and SendJsonObject pushes those bytes to the gateway, locally or remotely,
 * once the gateway reports it is not already writing a configuration.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace BoxV2_02.Business.ConfigDoc.DevConfig
{
    /// <summary>
    /// Every caller shares the instance from Init. Loading JSON therefore replaces the lists that
    /// other code reads, and saving rewrites link IDs and counters on those same objects.
    /// </summary>
    public class MqttDoc
    {
        // 单例模式,每次对象采集完成后，都对此对象初始化，作用于生成Json文件及构建MQTT字符
        private static MqttDoc _init;
        /// <summary>
        /// Stays null until ObjectCreateJsonByte has run; after that it holds the XML form of the
        /// last JSON built for sending.
        /// </summary>
        private XmlDocument _xmlMqtt;
        private string _hostname;
        /// <summary>
        /// Stored exactly as given; the ClientID getter upper-cases it on the way out.
        /// </summary>
        private string _clientld;
        private string _keepalive;
        private string _qos;
        private string _cloudMode;
        private string _portnumber;
        private string _mqttuser;
        private string _mqttpassword;
        private string _mqttenable;
        private string _servicetype;
        private string _regionid;
        private string _aligps;
        private string _productkey;
        private string _alidevicename;
        private string _devicesecret;
        /// <summary>
        /// Both counters are reset and recounted by every WriteObjectToJsonFile call, so values set
        /// from outside last only until the next save.
        /// </summary>
        private int _objnum;
        private int _topicnum;
        /// <summary>
        /// The three lists are created on first access by their properties. Assigning null to a
        /// list property makes the next read start a fresh empty list.
        /// </summary>
        private List<MTopic> _topicList;
        private List<MTopic> _deviceList;
        private List<AliTopic> _alitopicList;

        public static MqttDoc Init
        {
            get
            {
                // The first read builds an empty instance and later reads return that same one.
                // Setting Init to null makes the next read start over with a new, empty
                // configuration.
                if (_init == null)
                {
                    _init = new MqttDoc();
                }
                return _init;
            }
            set { _init = value; }
        }

        /// <summary>
        /// Read-only view of the XML copy made by ObjectCreateJsonByte; null before that method has
        /// been called.
        /// </summary>
        public XmlDocument XmlMqtt
        {
            get { return _xmlMqtt; }
        }

        /// <summary>
        /// json保存时间
        /// </summary>
        public string Timestamp
        {
            get
            {
                // Formatted from the local clock on every read. Each saved JSON is therefore
                // stamped with the moment WriteObjectToJsonFile ran, not with any stored value.
                return DateTime.Now.ToString("yyyyMMddHHmmss");
            }
        }

        #region 公共参数
        /// <summary>
        /// 主机名
        /// </summary>
        public string HostName
        {
            get { return _hostname; }
            set { _hostname = value; }
        }

        /// <summary>
        /// 客户端ID
        /// </summary>
        public string ClientID
        {
            get
            {
                // Upper-cased on read, so a client ID loaded as "abc1" is returned and saved as
                // "ABC1". It only reaches the JSON when ServiceType is "1".
                return _clientld.ToUpper();
            }
            set { _clientld = value; }
        }

        /// <summary>
        /// 心跳参数
        /// </summary>
        public string KeepAlive
        {
            get { return _keepalive; }
            set
            {
                try
                {
                    // The conversion serves only as a numeric check; an accepted value keeps its
                    // original text. Text that Convert.ToInt32 cannot parse, such as "30s", stores
                    // "0" instead. A null value converts to 0 without throwing, so null is stored
                    // as null.
                    Convert.ToInt32(value);
                    _keepalive = value;
                }
                catch
                {
                    _keepalive = "0";
                }
            }
        }

        /// <summary>
        /// 服务质量等级
        /// </summary>
        public string QOS
        {
            get { return _qos; }
            set
            {
                try
                {
                    Convert.ToInt32(value);
                    _qos = value;
                }
                catch
                {
                    // Unparsable QoS text falls back to "2" rather than "0": "high" becomes "2",
                    // while "1" is kept unchanged.
                    _qos = "2";
                }
            }
        }

        /// <summary>
        /// 云端模式
        /// </summary>
        public string CloudMode
        {
            get { return _cloudMode; }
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

        /// <summary>
        /// 端口号
        /// </summary>
        public string PortNumber
        {
            get { return _portnumber; }
            set { _portnumber = value; }
        }

        /// <summary>
        /// mqtt用户名
        /// </summary>
        public string MqttUser
        {
            // Returns the user name with every ASCII ampersand turned into the full-width ＆, the
            // same substitution ObjectCreateJsonByte makes before building its XML copy. The bytes
            // that method sends turn ＆ back into &, so the gateway receives the name as typed.
            get { return _mqttuser == null ? null : _mqttuser.Replace("&", "＆"); }
            set { _mqttuser = value; }
        }

        /// <summary>
        /// mqtt密码
        /// </summary>
        public string MqttPassword
        {
            get { return _mqttpassword; }
            set { _mqttpassword = value; }
        }

        /// <summary>
        /// MQTT服务使能
        /// </summary>
        public string MqttEnable
        {
            get { return _mqttenable; }
            set { _mqttenable = value; }
        }

        /// <summary>
        /// MQTT服务类型
        /// </summary>
        public string ServiceType
        {
            get
            {
                // An unset service type reads as "0". WriteObjectToJsonFile then takes its non-"1"
                // path: the client ID comes from GlbObj.Init.DeviceID and no ALi service block is
                // written.
                if (_servicetype == null)
                    return "0";
                else
                    return _servicetype;
            }
            set { _servicetype = value; }
        }

        /// <summary>
        /// 地域ID,阿里MQTT专有云服务
        /// </summary>
        public string RegionId
        {
            get { return _regionid; }
            set { _regionid = value; }
        }

        /// <summary>
        /// 是否开启ARTP服务
        /// </summary>
        public string ALiGPS
        {
            get { return _aligps; }
            set { _aligps = value; }
        }

        /// <summary>
        /// 产品密钥
        /// </summary>
        public string ProductKey
        {
            get { return _productkey; }
            set { _productkey = value; }
        }

        /// <summary>
        /// 设备名称
        /// </summary>
        public string ALiDeviceName
        {
            get { return _alidevicename; }
            set { _alidevicename = value; }
        }

        /// <summary>
        /// 设备密钥
        /// </summary>
        public string DeviceSecret
        {
            get { return _devicesecret; }
            set { _devicesecret = value; }
        }

        /// <summary>
        /// 订阅设备属性个数
        /// </summary>
        public int ObjNum
        {
            get { return _objnum; }
            set { _objnum = value; }
        }

        /// <summary>
        /// MQTT主题个数
        /// </summary> 
        public int TopicNum
        {
            get { return _topicnum; }
            set { _topicnum = value; }
        }

        #endregion

        /// <summary>
        /// MQTT主题特有参数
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
            set
            {
                _topicList = value;
            }
        }

        /// <summary>
        /// MQTT设备特有参数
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
            set
            {
                _deviceList = value;
            }
        }

        /// <summary>
        /// ALiMQTT物属性相关
        /// </summary>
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

        /// <summary>
        /// 返回数据帧对象的字节数
        /// </summary>
        /// <param name="mTopic"></param>
        /// <returns></returns>
        private string GetMqttLength(MTopic mTopic)
        {
            // Computes the byte length of one topic's data and returns it as text. Num is the
            // element count. Type codes 0–7 have a fixed size and ignore Num; codes 8–16 multiply
            // Num by the element width named in DataFormat.
            int num = Convert.ToInt32(mTopic.Num);
            int length = 0;
            // Fixed-size codes: 0 is 1 byte, 1 and 2 are 2 bytes, 3, 4 and 6 are 4 bytes, and 5
            // and 7 are 8 bytes.
            if (mTopic.ObjectTypeInt < 8)
            {
                if (mTopic.ObjectTypeInt == 0)
                    length = 1;
                if (mTopic.ObjectTypeInt == 1 || mTopic.ObjectTypeInt == 2)
                    length = 2;
                if (mTopic.ObjectTypeInt == 3 || mTopic.ObjectTypeInt == 4 || mTopic.ObjectTypeInt == 6)
                    length = 4;
                if (mTopic.ObjectTypeInt == 5 || mTopic.ObjectTypeInt == 7)
                    length = 8;
            }
            else
            {
                if (mTopic.ObjectTypeInt == 8)
                {
                    // Code 8 takes Num as the byte count directly, so Num "16" gives "16" whatever
                    // DataFormat holds.
                    length = num;
                }
                if (mTopic.ObjectTypeInt == 9 || mTopic.ObjectTypeInt == 10
                    || mTopic.ObjectTypeInt == 11)
                {
                    // Codes 9–11 accept only the BYTE and WORD widths; DWORD or any other format
                    // leaves the length at 0. ToUpper makes the format match case-insensitive.
                    switch (mTopic.DataFormat.ToUpper())
                    {
                        case "BYTE":
                            length = num;
                            break;
                        case "WORD":
                            length = num * 2;
                            break;
                        default:
                            break;
                    }
                }

                // Codes 12, 13 and 15 also allow DWORD, so Num "3" with DataFormat "dword" gives 3
                // × 4 = 12.
                if (mTopic.ObjectTypeInt == 12 || mTopic.ObjectTypeInt == 13 || mTopic.ObjectTypeInt == 15)
                {
                    switch (mTopic.DataFormat.ToUpper())
                    {
                        case "BYTE":
                            length = num;
                            break;
                        case "WORD":
                            length = num * 2;
                            break;
                        case "DWORD":
                            length = num * 4;
                            break;
                        default:
                            break;
                    }

                }
                // Codes 14 and 16 use the same three widths as the block above.
                if (mTopic.ObjectTypeInt == 14 || mTopic.ObjectTypeInt == 16)
                {
                    switch (mTopic.DataFormat.ToUpper())
                    {
                        case "BYTE":
                            length = num;
                            break;
                        case "WORD":
                            length = num * 2;
                            break;
                        case "DWORD":
                            length = num * 4;
                            break;
                        default:
                            break;
                    }
                }
            }
            // Any code outside 0–16, or a width not listed for its code, returns "0".
            return length.ToString();
        }

        /// <summary>
        /// 获取JSON配置文件
        /// </summary>
        public void ReadJsonFileToObject(string jsonStr)
        {
            try
            {
                #region json序列化
                // The text goes through StringFormat.FormatJsonString before parsing, the same
                // step ObjectCreateJsonByte applies to the JSON it produces.
                jsonStr = StringFormat.FormatJsonString(jsonStr);
                var json = JsonConvert.DeserializeObject<JsonMqttInfo>(jsonStr);
                // Scalar settings go through the property setters, so KeepAlive and QOS apply
                // their numeric fallbacks here. An exception anywhere below is rethrown by the
                // outer catch, and whatever settings and lists were already filled stay as they
                // are.
                ServiceType = json.MQTT.ServiceSet.ServiceType;
                HostName = json.MQTT.ServiceSet.hostname;
                ClientID = json.MQTT.ServiceSet.clientld;
                KeepAlive = json.MQTT.ServiceSet.keepalive;
                QOS = json.MQTT.ServiceSet.QoS;
                CloudMode = json.MQTT.ServiceSet.CloudMode;
                PortNumber = json.MQTT.ServiceSet.portnumber;
                MqttUser = json.MQTT.ServiceSet.user;
                MqttPassword = json.MQTT.ServiceSet.passwd;
                MqttEnable = json.MQTT.ServiceSet.MqttEnable;
                RegionId = json.MQTT.ServiceSet.ALiMqttServiceInfo.RegionId;
                ProductKey = json.MQTT.ServiceSet.ALiMqttServiceInfo.ProductKey;
                ALiDeviceName = json.MQTT.ServiceSet.ALiMqttServiceInfo.ALiDeviceName;
                DeviceSecret = json.MQTT.ServiceSet.ALiMqttServiceInfo.DeviceSecret;
                ALiGPS = json.MQTT.ServiceSet.ALiMqttServiceInfo.ALiGPS;

                // Each list is cleared before it is refilled, so a load replaces the previous
                // configuration instead of appending to it.
                DeviceList.Clear();
                // 设备对象
                if (json.MQTT.DataMonit.DeviceList.Device != null)
                {
                    // Device may arrive as a single JSON object or as an array, so both shapes are
                    // checked. A single object is turned back into text with ToString and parsed
                    // as one JCDevice; an array is parsed as a list.
                    if (json.MQTT.DataMonit.DeviceList.Device is Newtonsoft.Json.Linq.JObject)
                    {
                        var jcDevice = JsonConvert.DeserializeObject<JCDevice>(json.MQTT.DataMonit.DeviceList.Device.ToString());
                        MTopic mTopic = new MTopic();
                        mTopic.DeviceName = jcDevice.DeviceName;
                        mTopic.Protocol = jcDevice.Protocol;
                        mTopic.ProtocolFileName = jcDevice.ProtocolFileName;
                        mTopic.DeviceStation = jcDevice.DeviceStation;
                        mTopic.NetIP = jcDevice.Net_Ip;
                        mTopic.NetPort = jcDevice.Net_Port;
                        mTopic.SerialNo = jcDevice.SerialNo;
                        mTopic.LinkFlag = jcDevice.LinkFlag;
                        mTopic.HighAndLow = jcDevice.HighAndLow;
                        // Entries on serial port "ttyS0" are dropped when GlbObj.Init.DevType is
                        // above 1. They then vanish from the lists and are absent from the next
                        // save.
                        if (!(mTopic.SerialNo == "ttyS0" && GlbObj.Init.DevType > 1))
                            DeviceList.Add(mTopic);
                    }
                    if (json.MQTT.DataMonit.DeviceList.Device is Newtonsoft.Json.Linq.JArray)
                    {
                        var jcDevice = JsonConvert.DeserializeObject<List<JCDevice>>(json.MQTT.DataMonit.DeviceList.Device.ToString());
                        foreach (var item in jcDevice)
                        {
                            MTopic mTopic = new MTopic();
                            mTopic.DeviceName = item.DeviceName;
                            mTopic.Protocol = item.Protocol;
                            mTopic.ProtocolFileName = item.ProtocolFileName;
                            mTopic.DeviceStation = item.DeviceStation;
                            mTopic.NetIP = item.Net_Ip;
                            mTopic.NetPort = item.Net_Port;
                            mTopic.SerialNo = item.SerialNo;
                            mTopic.LinkFlag = item.LinkFlag;
                            mTopic.HighAndLow = item.HighAndLow;
                            if (!(mTopic.SerialNo == "ttyS0" && GlbObj.Init.DevType > 1))
                                DeviceList.Add(mTopic);
                        }
                    }
                }

                //对象主题
                TopicList.Clear();
                if (json.MQTT.DataMonit.topicList.topic != null)
                {
                    // WriteObjectToJsonFile writes topic as a single object when there is exactly
                    // one topic and as an array when there are several, so both shapes must be
                    // read back.
                    if (json.MQTT.DataMonit.topicList.topic is Newtonsoft.Json.Linq.JObject)
                    {
                        var jctopic = JsonConvert.DeserializeObject<JCtopic>(json.MQTT.DataMonit.topicList.topic.ToString());
                        MTopic mTopic = new MTopic();
                        mTopic.DeviceName = jctopic.DeviceName;
                        mTopic.Protocol = jctopic.Protocol;
                        mTopic.ProtocolFileName = jctopic.ProtocolFileName;
                        mTopic.DeviceStation = jctopic.DeviceStation;
                        mTopic.NetIP = jctopic.Net_Ip;
                        mTopic.NetPort = jctopic.Net_Port;
                        mTopic.SerialNo = jctopic.SerialNo;
                        mTopic.LinkFlag = jctopic.LinkFlag;
                        mTopic.HighAndLow = jctopic.HighAndLow;
                        mTopic.ObjectID = jctopic.ObjectID;
                        mTopic.ObjectName = jctopic.ObjectName;
                        mTopic.CmdType = jctopic.CmdType;
                        mTopic.ObjName = jctopic.ObjName;
                        mTopic.DataFormat = jctopic.DataFormat;
                        mTopic.DeviceOffset = jctopic.DeviceOffset;
                        mTopic.Num = jctopic.Num;
                        mTopic.ShowObjName = jctopic.ShowObjName;
                        mTopic.ShowOffset = jctopic.ShowOffset;
                        mTopic.ABoxObj = jctopic.ABoxObj;
                        mTopic.ABoxOffset = jctopic.ABoxOffset;
                        mTopic.ObjectType = jctopic.ObjectType;
                        // Computed from ObjectType, DataFormat and Num, which are all assigned
                        // above this line. Any ObjectLength stored in the JSON is not read, so
                        // lengths are always recalculated on load.
                        mTopic.ObjectLength = GetMqttLength(mTopic);
                        mTopic.PublishMode = jctopic.PublishMode;
                        mTopic.Triggermode = jctopic.Triggermode;
                        mTopic.Intervaltime = jctopic.Intervaltime;
                        mTopic.Minvalue = jctopic.Minvalue;
                        mTopic.Maxvalue = jctopic.Maxvalue;
                        mTopic.Numtag = jctopic.Numtag;
                        mTopic.Timestamp = jctopic.Timestamp;
                        mTopic.Unit = jctopic.Unit;
                        mTopic.Identifier = jctopic.Identifier;
                        if (!(mTopic.SerialNo == "ttyS0" && GlbObj.Init.DevType > 1))
                            TopicList.Add(mTopic);
                    }
                    if (json.MQTT.DataMonit.topicList.topic is Newtonsoft.Json.Linq.JArray)
                    {
                        var jctopic = JsonConvert.DeserializeObject<List<JCtopic>>(json.MQTT.DataMonit.topicList.topic.ToString());
                        foreach (var item in jctopic)
                        {
                            MTopic mTopic = new MTopic();
                            mTopic.DeviceName = item.DeviceName;
                            mTopic.Protocol = item.Protocol;
                            mTopic.ProtocolFileName = item.ProtocolFileName;
                            mTopic.DeviceStation = item.DeviceStation;
                            mTopic.NetIP = item.Net_Ip;
                            mTopic.NetPort = item.Net_Port;
                            mTopic.SerialNo = item.SerialNo;
                            mTopic.LinkFlag = item.LinkFlag;
                            mTopic.HighAndLow = item.HighAndLow;
                            mTopic.ObjectID = item.ObjectID;
                            mTopic.ObjectName = item.ObjectName;
                            mTopic.CmdType = item.CmdType;
                            mTopic.ObjName = item.ObjName;
                            mTopic.DataFormat = item.DataFormat;
                            mTopic.DeviceOffset = item.DeviceOffset;
                            mTopic.Num = item.Num;
                            mTopic.ShowObjName = item.ShowObjName;
                            mTopic.ShowOffset = item.ShowOffset;
                            mTopic.ABoxObj = item.ABoxObj;
                            mTopic.ABoxOffset = item.ABoxOffset;
                            mTopic.ObjectType = item.ObjectType;
                            // Same recalculation as in the single-object branch, done per entry
                            // after its type, format and count are set.
                            mTopic.ObjectLength = GetMqttLength(mTopic);
                            mTopic.PublishMode = item.PublishMode;
                            mTopic.Triggermode = item.Triggermode;
                            mTopic.Intervaltime = item.Intervaltime;
                            mTopic.Minvalue = item.Minvalue;
                            mTopic.Maxvalue = item.Maxvalue;
                            mTopic.Numtag = item.Numtag;
                            mTopic.Timestamp = item.Timestamp;
                            mTopic.Unit = item.Unit;
                            mTopic.Identifier = item.Identifier;
                            if (!(mTopic.SerialNo == "ttyS0" && GlbObj.Init.DevType > 1))
                                TopicList.Add(mTopic);
                        }
                    }
                }

                // ALi properties are read only for gateway versions from V20190830 on; for older
                // versions the list stays empty after the Clear.
                ALiTopicList.Clear();
                // 用户物模型信息
                if (GlbObj.Init.VersionInfo >= VersionInfo.V20190830)
                {
                    if (json.MQTT.AliDevModel.propertyList.properties != null)
                    {
                        foreach (var item in json.MQTT.AliDevModel.propertyList.properties)
                        {
                            // Each property has its own try block, so an entry whose fields cannot
                            // be read is skipped and the remaining properties still load.
                            try
                            {
                                AliTopic mTopic = new AliTopic();
                                mTopic.Identifier = item.identifier;
                                mTopic.ObjType = item.dataType.type;
                                mTopic.ObjName = item.name;
                                mTopic.AccessMode = item.accessMode;
                                ALiTopicList.Add(mTopic);
                            }
                            catch
                            {
                            }
                        }
                    }
                }



                #endregion

            }
            catch (Exception er)
            {
                throw er;
            }
        }

        /// <summary>
        /// 对象保存成JSON文件
        /// </summary>
        public string WriteObjectToJsonFile()
        {
            try
            {
                #region json序列化

                // Builds a fresh JsonMqttInfo from the current state. Side effects: RefushDevFlag
                // may rewrite device and topic link IDs, and ObjNum and TopicNum are recounted.
                var json = new JsonMqttInfo();
                json.MQTT.Timestamp = Timestamp;
                json.MQTT.ServiceSet.ServiceType = ServiceType;
                // Service type "1" uses the configured ClientID, upper-cased. Every other value,
                // including an unset type read as "0", uses GlbObj.Init.DeviceID.
                if (ServiceType == "1")
                    json.MQTT.ServiceSet.clientld = ClientID;
                else
                    json.MQTT.ServiceSet.clientld = GlbObj.Init.DeviceID;
                json.MQTT.ServiceSet.hostname = HostName;
                json.MQTT.ServiceSet.keepalive = KeepAlive;
                json.MQTT.ServiceSet.QoS = QOS;
                json.MQTT.ServiceSet.CloudMode = CloudMode;
                json.MQTT.ServiceSet.portnumber = PortNumber;
                json.MQTT.ServiceSet.user = MqttUser;
                json.MQTT.ServiceSet.passwd = MqttPassword;
                json.MQTT.ServiceSet.MqttEnable = MqttEnable;
                if (ServiceType != "1")
                {
                    // Setting the block to null removes it from the output, because the serializer
                    // settings at the end ignore null values.
                    json.MQTT.ServiceSet.ALiMqttServiceInfo = null;
                }
                else
                {
                    json.MQTT.ServiceSet.ALiMqttServiceInfo.RegionId = RegionId;
                    json.MQTT.ServiceSet.ALiMqttServiceInfo.ProductKey = ProductKey;
                    json.MQTT.ServiceSet.ALiMqttServiceInfo.ALiDeviceName = ALiDeviceName;
                    json.MQTT.ServiceSet.ALiMqttServiceInfo.DeviceSecret = DeviceSecret;
                    json.MQTT.ServiceSet.ALiMqttServiceInfo.ALiGPS = ALiGPS;
                }
                if (DeviceList.Count >= 1)
                {
                    // Link IDs are repaired before the devices are copied. Every device written
                    // then has a unique ID, and each topic carries its device's ID.
                    RefushDevFlag();
                    var jcDeviceList = new List<JCDevice>();
                    foreach (var item in DeviceList)
                    {
                        JCDevice jcDevice = new JCDevice();
                        jcDevice.DeviceName = item.DeviceName;
                        jcDevice.Protocol = item.Protocol;
                        jcDevice.ProtocolFileName = item.ProtocolFileName;
                        jcDevice.DeviceStation = item.DeviceStation;
                        jcDevice.Net_Ip = item.NetIP;
                        jcDevice.Net_Port = item.NetPort;
                        jcDevice.SerialNo = item.SerialNo;
                        jcDevice.LinkFlag = item.LinkFlag;
                        jcDevice.HighAndLow = item.HighAndLow;
                        jcDeviceList.Add(jcDevice);
                    }
                    // Devices are always written as an array, even when there is only one; topics
                    // below switch between a single object and an array.
                    json.MQTT.DataMonit.DeviceList.Device = jcDeviceList;
                }
                // Both counters restart at zero on each save. With no topics they stay 0 and
                // nothing is assigned to topic.
                ObjNum = 0;
                TopicNum = 0;
                if (TopicList.Count == 1)
                {
                    var item = TopicList[0];
                    JCtopic jCtopic = new JCtopic();
                    jCtopic.DeviceName = item.DeviceName;
                    jCtopic.Protocol = item.Protocol;
                    jCtopic.ProtocolFileName = item.ProtocolFileName;
                    jCtopic.DeviceStation = item.DeviceStation;
                    jCtopic.Net_Ip = item.NetIP;
                    jCtopic.Net_Port = item.NetPort;
                    jCtopic.SerialNo = item.SerialNo;
                    jCtopic.LinkFlag = item.LinkFlag;
                    jCtopic.HighAndLow = item.HighAndLow;
                    jCtopic.ObjectID = item.ObjectID;
                    jCtopic.ObjectNameID = item.ObjectNameID;
                    jCtopic.ObjectName = item.ObjectName;
                    jCtopic.CmdType = item.CmdType;
                    jCtopic.ObjName = item.ObjName;
                    jCtopic.DataFormat = item.DataFormat;
                    jCtopic.DeviceOffset = item.DeviceOffset;
                    jCtopic.Num = item.Num;
                    jCtopic.ShowObjName = item.ShowObjName;
                    jCtopic.ShowOffset = item.ShowOffset;
                    jCtopic.ABoxObj = item.ABoxObj;
                    jCtopic.ABoxOffset = item.ABoxOffset;
                    jCtopic.ObjectType = item.ObjectType;
                    jCtopic.ObjectLength = item.ObjectLength;
                    jCtopic.PublishMode = item.PublishMode;
                    jCtopic.Triggermode = item.Triggermode;
                    jCtopic.Intervaltime = item.Intervaltime;
                    jCtopic.Minvalue = item.Minvalue;
                    jCtopic.Maxvalue = item.Maxvalue;
                    jCtopic.Numtag = item.Numtag;
                    jCtopic.Timestamp = item.Timestamp;
                    jCtopic.Unit = item.Unit;
                    jCtopic.Identifier = item.Identifier;
                    // A topic whose CmdType is "RW", in any case, counts as two objects; anything
                    // else counts as one.
                    if (item.CmdType.ToUpper() == "RW")
                        ObjNum = 2;
                    else
                        ObjNum = 1;
                    TopicNum = 1;
                    json.MQTT.DataMonit.topicList.topic = jCtopic;
                }
                // With three topics whose CmdType is "RW", "R" and "rw", ObjNum is 2 + 1 + 2 = 5
                // and TopicNum is 3.
                if (TopicList.Count > 1)
                {
                    List<JCtopic> jCtopicList = new List<JCtopic>();
                    foreach (var item in TopicList)
                    {
                        JCtopic jCtopic = new JCtopic();
                        jCtopic.DeviceName = item.DeviceName;
                        jCtopic.Protocol = item.Protocol;
                        jCtopic.ProtocolFileName = item.ProtocolFileName;
                        jCtopic.DeviceStation = item.DeviceStation;
                        jCtopic.Net_Ip = item.NetIP;
                        jCtopic.Net_Port = item.NetPort;
                        jCtopic.SerialNo = item.SerialNo;
                        jCtopic.LinkFlag = item.LinkFlag;
                        jCtopic.HighAndLow = item.HighAndLow;
                        jCtopic.ObjectID = item.ObjectID;
                        jCtopic.ObjectNameID = item.ObjectNameID;
                        jCtopic.ObjectName = item.ObjectName;
                        jCtopic.CmdType = item.CmdType;
                        jCtopic.ObjName = item.ObjName;
                        jCtopic.DataFormat = item.DataFormat;
                        jCtopic.DeviceOffset = item.DeviceOffset;
                        jCtopic.Num = item.Num;
                        jCtopic.ShowObjName = item.ShowObjName;
                        jCtopic.ShowOffset = item.ShowOffset;
                        jCtopic.ABoxObj = item.ABoxObj;
                        jCtopic.ABoxOffset = item.ABoxOffset;
                        jCtopic.ObjectType = item.ObjectType;
                        jCtopic.ObjectLength = item.ObjectLength;
                        jCtopic.PublishMode = item.PublishMode;
                        jCtopic.Triggermode = item.Triggermode;
                        jCtopic.Intervaltime = item.Intervaltime;
                        jCtopic.Minvalue = item.Minvalue;
                        jCtopic.Maxvalue = item.Maxvalue;
                        jCtopic.Numtag = item.Numtag;
                        jCtopic.Timestamp = item.Timestamp;
                        jCtopic.Unit = item.Unit;
                        jCtopic.Identifier = item.Identifier;
                        if (item.CmdType.ToUpper() == "RW")
                            ObjNum += 2;
                        else
                            ObjNum += 1;
                        TopicNum += 1;
                        jCtopicList.Add(jCtopic);
                    }
                    json.MQTT.DataMonit.topicList.topic = jCtopicList;
                }
                // Both counts are written as strings next to the topic entries.
                json.MQTT.DataMonit.topicList.objnum = ObjNum.ToString();
                json.MQTT.DataMonit.topicList.topicnum = TopicNum.ToString();


                #endregion

                #region 填充云端物模型，当Mqtt.powerlink.JSON对象需要上传给ABox的时候，物模型不能发送
                // Properties are filled only when the service type is "1" and the list has at
                // least one entry; otherwise nothing is assigned to properties here.
                if (ALiTopicList.Count > 0 && ServiceType == "1")
                {
                    json.MQTT.AliDevModel.propertyList.properties =
                        new List<JsonMqttInfo.JCMQTT.JCAliDevModel.JCpropertyList.JCproperties>();
                    foreach (var item in ALiTopicList)
                    {
                        JsonMqttInfo.JCMQTT.JCAliDevModel.JCpropertyList.JCproperties mProperties =
                            new JsonMqttInfo.JCMQTT.JCAliDevModel.JCpropertyList.JCproperties();
                        mProperties.identifier = item.Identifier;
                        mProperties.dataType.type = item.ObjType;
                        mProperties.name = item.ObjName;
                        mProperties.accessMode = item.AccessMode;
                        json.MQTT.AliDevModel.propertyList.properties.Add(mProperties);
                    }
                }
                #endregion

                JsonSerializerSettings settings = new JsonSerializerSettings();
                // Null members are omitted from the text. This is what drops the ALi service block
                // when it was set to null above.
                settings.NullValueHandling = NullValueHandling.Ignore;
                return JsonConvert.SerializeObject(json, Newtonsoft.Json.Formatting.Indented, settings);
            }
            catch (Exception er)
            {
                throw er;
            }
        }

        /// <summary>
        /// 2020-10-09 将ABox上JSON写成字节，并赋值给Topic
        /// </summary>
        public void JsonByteLoadAboxObj(string deviceID)
        {
            // Runs only when GlbObj.Init.SoftVersion1 is 2 or above 1000. For any other version
            // the call does nothing and the current lists are kept.
            if (GlbObj.Init.SoftVersion1 == 2 || GlbObj.Init.SoftVersion1 > 1000)
            {
                byte[] bSrc;
                byte[] publicInfo = new byte[32];
                if (GlbObj.Init.IsRemote)
                {
                    // A remote read addresses the gateway by deviceID; a local read does not use
                    // that parameter. Both read the stream object (1, 2u) that SendJsonObject
                    // writes.
                    bSrc = XNetComm.Init.MainCom.ReadStreamObject_Remote(deviceID, 1, 2u, ref publicInfo);
                }
                else
                {
                    bSrc = XNetComm.Init.MainCom.ReadStreamObject(1, 2u, ref publicInfo);
                }
                // Decoded as gb2312, the same encoding ObjectCreateJsonByte uses, with trailing
                // NUL characters trimmed before parsing. Parse errors propagate out of
                // ReadJsonFileToObject.
                string jsonStr = System.Text.Encoding.GetEncoding("gb2312").GetString(bSrc).TrimEnd('\0');
                ReadJsonFileToObject(jsonStr);
            }
        }

        /// <summary>
        /// 刷新设备标识
        /// </summary>
        private void RefreshDevSDFlag(bool istrue)
        {
            // Full renumbering: devices get 1000, 1001, 1002 and so on in list order, and their
            // old IDs are discarded.
            int i = 1000;
            foreach (var item in DeviceList)
            {
                item.LinkFlag = i.ToString();
                i++;
            }
            // Each topic then takes the ID of the first device with the same DeviceName. A topic
            // with no matching device keeps its old ID.
            foreach (var item in TopicList)
            {
                foreach (var device in DeviceList)
                {
                    if (device.DeviceName == item.DeviceName)
                    {
                        item.LinkFlag = device.LinkFlag;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 2020-10-30 重新填充设备连接ID
        /// </summary>
        public void RefushDevFlag()
        {
            // With no devices nothing changes, including the topic IDs.
            if (DeviceList.Count > 0)
            {
                string num = "";
                bool isRepeat = false;
                // tempInt ends as the highest valid ID seen, or 1000 when none is valid, and new
                // IDs are handed out above it.
                int tempInt = 1000;
                //检验是否有重复或超出范围
                foreach (var item in DeviceList)
                {
                    //通讯ID正常数值范围内
                    if (1000 <= item.LinkFlagInt && item.LinkFlagInt < 2000)
                    {
                        // Every accepted ID has four digits, so the "--" after each one makes the
                        // Contains check an exact match: "1005--" can only be found as that same
                        // entry.
                        if (!num.Contains(item.LinkFlagInt.ToString() + "--"))
                        {
                            num += item.LinkFlagInt.ToString() + "--";
                            if (tempInt < item.LinkFlagInt)
                            {
                                tempInt = item.LinkFlagInt;
                            }
                        }
                        else
                        {
                            isRepeat = true;
                            break;
                        }
                    }
                    else
                    {
                        // IDs below 1000 count as unassigned and are filled in later. An ID of
                        // 2000 or more is out of range and, like a duplicate, triggers a full
                        // renumbering.
                        if (item.LinkFlagInt >= 2000)
                        {
                            isRepeat = true;
                            break;
                        }
                    }
                }
                //有重复，全部刷新
                if (isRepeat)
                {
                    // Devices with IDs 1000, 1000 and 0 become 1000, 1001 and 1002.
                    RefreshDevSDFlag(true);
                }
                else
                {

                    #region 对未赋值ID赋值
                    // Devices with IDs 1000, 1005, 0 and -1 keep 1000 and 1005, and the others get
                    // 1006 and 1007. When every ID is unset, numbering starts at 1001, not 1000.
                    // IDs handed out here are not capped at 1999; a later call treats 2000 or more
                    // as out of range and renumbers everything.
                    foreach (var item in DeviceList)
                    {
                        if (item.LinkFlagInt < 1000)
                        {
                            tempInt++;
                            item.LinkFlag = tempInt.ToString();
                        }
                    }
                    // Topics are relinked in both branches, so each one ends up with its device's
                    // final ID.
                    foreach (var item in TopicList)
                    {
                        foreach (var device in DeviceList)
                        {
                            if (device.DeviceName == item.DeviceName)
                            {
                                item.LinkFlag = device.LinkFlag;
                                break;
                            }
                        }
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// 把json对象构建成XML及字节
        /// </summary>
        public byte[] ObjectCreateJsonByte()
        {
            // Calls WriteObjectToJsonFile, so building the bytes also repairs link IDs and
            // recounts ObjNum and TopicNum.
            string json;
            json = StringFormat.FormatJsonString(WriteObjectToJsonFile());
            // The XML copy kept in XmlMqtt has every ASCII & replaced by the full-width ＆.
            _xmlMqtt = JsonConvert.DeserializeXmlNode(json.Replace("&", "＆"));
            // The bytes sent are gb2312 text with every full-width ＆ changed back to &, including
            // the one the MqttUser getter put into the user name.
            return System.Text.Encoding.GetEncoding("gb2312").GetBytes(json.Replace("＆", "&"));
        }

        /// <summary>
        /// 将JSON配置写入ABox
        /// </summary>
        public void SendJsonObject()
        {
            // Same version gate as JsonByteLoadAboxObj; for other versions nothing is sent.
            if (GlbObj.Init.SoftVersion1 == 2 || GlbObj.Init.SoftVersion1 > 1000)
            {
                byte[] publicInfo = new byte[32];
                byte[] privateInfo = new byte[1];
                // The payload is built before the busy check, so link IDs and counters are updated
                // even if the send is refused.
                byte[] byteData = ObjectCreateJsonByte();
                if (GlbObj.Init.VersionInfo >= VersionInfo.V20201214)
                {
                    // From V20201214 on, the payload is prefixed by ByteFormat.AddMd5Header.
                    byteData = ByteFormat.AddMd5Header(byteData);
                }
                ushort[] mData = new ushort[1];
                if (GlbObj.Init.IsRemote)
                {
                    // Register BA, read with 30u, returns 1 while the gateway is writing a
                    // configuration file. In that case an exception is thrown and nothing is
                    // written.
                    XNetComm.Init.MainCom.ReadRegs_Remote(GlbObj.Init.DeviceID, XNetClient.XNetRegs.BA, 30u, mData);
                    if (mData[0] == 1)
                        throw new Exception("ABox正在写配置文件，请稍后操作！");
                    // Writes the same stream object (1, 2u) that JsonByteLoadAboxObj reads, so a
                    // later load returns this payload.
                    XNetComm.Init.MainCom.WriteStreamObject_Remote(GlbObj.Init.DeviceID, 1, 2u, publicInfo, privateInfo, byteData, null);
                }
                else
                {
                    XNetComm.Init.MainCom.ReadRegs(XNetClient.XNetRegs.BA, 30u, mData);
                    if (mData[0] == 1)
                        throw new Exception("ABox正在写配置文件，请稍后操作！");
                    XNetComm.Init.MainCom.WriteStreamObject(1, 2u, publicInfo, privateInfo, byteData, null);
                }
                // When GlbObj.Init.SoftVersion2 is 1, WriteDataDoc.Init.ABoxObjSendDoc runs after
                // the configuration has been written, in both the local and the remote case.
                if (GlbObj.Init.SoftVersion2 == 1)
                {
                    WriteDataDoc.Init.ABoxObjSendDoc();
                }
            }
        }
    }
}
