/*
 * Models one field device's link settings and its monitoring and write command lists, converting
 * them to and from Newtonsoft JSON. Loading clears a list and rebuilds it through the Add methods,
 * so each loaded command gets the same count cap and Parent link as one added by hand. The caps
 * and the version-dependent cloud fields read shared gateway state from AboxInfo21.Init, so that
 * state must be set up before any load or save. SaveDevTopicInfo writes the monitor and write
 * command entries under the same key names the two loaders read back.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using BasePublicLib.Data;

namespace BasePublicLib.DevConfig.BoxV2._02
{
    /// <summary>
    /// Holds one device; the settings are strings that go straight into the JSON, and a few getters
    /// fill in defaults.
    /// </summary>
    public class ComDevice
    {
        /// <summary>
        /// Backing fields; the station, IP, port and byte-order fields stay null until first read,
        /// when their getters store a default.
        /// </summary>
        private string _deviceName;
        private string _protocol;
        private string _ptolfilename;
        private string _deviceStation;
        private string _netIP;
        private string _netPort;
        private string _serialNo;
        private string _linkFlag;
        private string _highandlow;
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                _deviceName = value;
            }
        }

        /// <summary>
        /// 协议名称
        /// </summary>
        public string Protocol
        {
            get { return _protocol; }
            set
            {
                _protocol = value;
            }
        }

        /// <summary>
        /// 协议文件名
        /// </summary>
        public string ProtocolFileName
        {
            get { return _ptolfilename; }
            set
            {
                _ptolfilename = value;
            }
        }

        /// <summary>
        /// 设备站号
        /// </summary>
        public string DeviceStation
        {
            // Reading a null station stores "1", so it is saved as "1" instead of null.
            get
            {
                if(_deviceStation == null)
                {
                    _deviceStation = "1";
                }
                return _deviceStation;
            }
            set
            {
                _deviceStation = value;
            }
        }

        /// <summary>
        /// 网口 ip
        /// </summary>
        public string NetIP
        {
            // The first read of a null IP stores "0", and later reads and saves return that stored
            // value.
            get
            {
                if (_netIP == null)
                {
                    _netIP = "0";
                }
                return _netIP;
            }
            set
            {
                _netIP = value;
            }
        }

        /// <summary>
        /// 网口 端口
        /// </summary>
        public string NetPort
        {
            get
            {
                if(_netPort == null)
                {
                    _netPort = "0";
                }
                return _netPort;
            }
            set
            {
                _netPort = value;
            }
        }

        /// <summary>
        /// 串口
        /// </summary>
        public string SerialNo
        {
            get { return _serialNo; }
            set
            {
                _serialNo = value;
            }
        }

        /// <summary>
        /// 连接方式 0 串口 2 网口
        /// </summary>
        public string LinkFlag
        {
            get { return _linkFlag; }
            set
            {
                _linkFlag = value;
            }
        }

        /// <summary>
        /// Parses LinkFlag for numeric use: "2" gives 2, while null gives 0 through
        /// Convert.ToInt32, and text such as "abc" or an out-of-range number throws, is caught and
        /// also gives 0.
        /// </summary>
        public int LinkFlagInt
        {
            get {
                try
                {
                    return Convert.ToInt32(LinkFlag);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// 字长顺序 1：AB  2:BA  ,3 : ABCD , 4:DCBA 
        /// </summary>
        public string HighAndLow
        {
            // Reads of an unset order give "1", and "1" is what gets saved.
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
                // Anything other than the four codes, null included, is stored as "1", so the
                // field only ever holds "1" to "4".
                if(value !="1" && value != "2" && value != "3" && value != "4")
                {
                    _highandlow = "1";
                }
                else
                {
                    _highandlow = value;
                }
            }
        }

        /// <summary>
        /// 监控通道
        /// </summary>
        public List<ComTopic> MonitorTopicGroup = new List<ComTopic>();

        /// <summary>
        /// The cap is checked against the count reported by AboxInfo21.Init.TopicParam, not against
        /// this device's own list, and the check runs before the add.
        /// </summary>
        public void MonitTopicAdd(ComTopic topic)
        {
            if (AboxInfo21.Init.TopicParam.GetTopicNum() >= ParamLoad.Init.TopcMaxNum)
                throw new Exception("监控指令条数不得大于500条");

            // Links the command back to its owning device before it joins the list.
            topic.Parent = this;
            MonitorTopicGroup.Add(topic);
        }

        /// <summary>
        /// 写数据
        /// </summary>
        public List<WriteTopic> WriteTopicGroup = new List<WriteTopic>();

        public void WriteTopicAdd(WriteTopic topic)
        {
            // Throws once the shared write command total is already 100 or more: with 99 present
            // the 100th is accepted, and with 100 present the next one throws.
            if (AboxInfo21.Init.TopicParam.GetTotalWriteTopic().Count > 99)
                throw new Exception("写数据指令条数不得大于100条");

            topic.Parent = this;

            WriteTopicGroup.Add(topic);
        }
        /// <summary>
        /// 加载Topic 设备json
        /// </summary>
        /// <param name="topicjs"></param>
        public void LoadTopicJsonInfo(JArray topicjs)
        {
            // Existing monitor commands are dropped first, so a reload replaces the list instead
            // of adding to it.
            this.MonitorTopicGroup.Clear();
            foreach (var item in topicjs)
            {
                // Each element must be a JSON object holding every key read below; a missing key
                // gives a null token and ToString on it throws, which leaves the list holding only
                // the commands read so far.
                JObject jo = item as JObject;
                ComTopic topic = new ComTopic();
                topic.CmdID = jo["CmdID"].ToString();
                topic.CmdName = jo["CmdName"].ToString();
                topic.CmdType = jo["CmdType"].ToString();
                topic.ObjName = jo["ObjName"].ToString();
                topic.ObjFormat =jo["ObjFormat"].ToString();
                topic.ObjOffset = jo["ObjOffset"].ToString();
                topic.ShowObj = jo["ShowObj"].ToString();
                topic.ABoxObj = jo["ABoxObj"].ToString();
                topic.ABoxOffset = jo["ABoxOffset"].ToString();
                topic.MqttType = jo["MqttType"].ToString();
                topic.MqttNum = jo["MqttNum"].ToString();
                topic.PublishMode = jo["PublishMode"].ToString();
                topic.Triggermode = jo["TriggerMode"].ToString();
                topic.Intervaltime = jo["IntervalTime"].ToString();
                topic.Minvalue = jo["MinValue"].ToString();
                topic.Maxvalue = jo["MaxValue"].ToString();
                topic.SizeRelation = jo["SizeRelation"].ToString();
                topic.Note = jo["Note"].ToString();
                // Cache is written as bool.ToString() ("True"/"False"), which Convert.ToBoolean
                // reads back.
                topic.IsCache = Convert.ToBoolean(jo["Cache"].ToString());

                // Extra cloud fields depend on the gateway version: MQTT2_2_0 reads ALiID only,
                // MQTT2_4_0 and later read the three Ali type fields, and any other version reads
                // none of them.
                if (AboxInfo21.Init.VersionInfo == ABoxVersion.MQTT2_2_0)
                {
                    topic.ALiID = jo["ALiID"].ToString();
                }
                else if (AboxInfo21.Init.VersionInfo >= ABoxVersion.MQTT2_4_0)
                {
                    topic.AliType = jo["AliType"].ToString();
                    topic.AliTypeID = jo["AliTypeID"].ToString();
                    topic.AliItemID = jo["AliItemID"].ToString();
                }

                // Going through MonitTopicAdd means the count cap can throw partway through a
                // load.
                this.MonitTopicAdd(topic);
            }
        }
        /// <summary>
        /// 加载写数据json
        /// </summary>
        /// <param name="topicjs"></param>
        public void LoadWriteTopicJson(JArray topicjs)
        {
            // Clears the write list first, so a reload replaces it.
            this.WriteTopicGroup.Clear();
            foreach (var item in topicjs)
            {
                JObject jo = item as JObject;

                WriteTopic topic = new WriteTopic();
                topic.OrderID = jo["OrderID"].ToString();
                topic.OrderName = jo["OrderName"].ToString();
                topic.DataFormat = jo["DataFormat"].ToString();
                topic.ObjName = jo["ObjName"].ToString();
                topic.DeviceOffset = jo["DeviceOffset"].ToString();
                topic.DataType = jo["DataType"].ToString();
                topic.ObjNum = jo["ObjNum"].ToString();
                topic.ShowObjName = jo["ShowObjName"].ToString();
                topic.ShowOffset = jo["ShowOffset"].ToString();
                topic.ABoxObj = jo["ABoxObj"].ToString();
                topic.ABoxOffset = jo["ABoxOffset"].ToString();
                topic.TimeCycle = jo["TimeCycle"].ToString();

                // Goes through WriteTopicAdd, so Parent is set and the write-command cap can stop
                // the load with the exception.
                this.WriteTopicAdd(topic);
            }
        }

        /// <summary>
        /// 保存设备 JSON 格式
        /// </summary>
        /// <returns></returns>
        public JObject SaveDevTopicInfo()
        {
            // Values are read through the properties, so unset station, IP, port and byte order
            // are written as their defaults, while unset name, protocol, file name, serial port
            // and link flag become JSON nulls.
            JProperty ProtocolFileName = new JProperty("ProtocolFileName", this.ProtocolFileName);
            JProperty DeviceName = new JProperty("DeviceName", this.DeviceName);
            JProperty Protocol = new JProperty("Protocol", this.Protocol);
            JProperty DeviceStation = new JProperty("DeviceStation", this.DeviceStation);
            JProperty NetIp = new JProperty("NetIp", this.NetIP);
            JProperty NetPort = new JProperty("NetPort", this.NetPort);
            JProperty SerialNo = new JProperty("SerialNo", this.SerialNo);
            JProperty LinkFlag = new JProperty("LinkFlag", this.LinkFlag);
            JProperty HighAndLow = new JProperty("HighAndLow", this.HighAndLow);
            JObject DeviceParamObj = new JObject(
                                ProtocolFileName,
                                DeviceName,
                                Protocol,
                                DeviceStation,
                                NetIp,
                                NetPort,
                                SerialNo,
                                LinkFlag,
                                HighAndLow
                                );
            // Produces the top-level shape { DeviceParam: {...}, MonitorList: { Topic: [...] },
            // WirteList: { Topic: [...] } }.
            JProperty DeviceParam = new JProperty("DeviceParam", DeviceParamObj);
            #region 监控列表

            JArray Monijarray = new JArray();
            // Key names here match those read by LoadTopicJsonInfo, so a saved list loads back
            // field for field.
            foreach (var topic in this.MonitorTopicGroup)
            {
                JProperty CmdID = new JProperty("CmdID", topic.CmdID);
                JProperty CmdName = new JProperty("CmdName", topic.CmdName);
                JProperty CmdType = new JProperty("CmdType", topic.CmdType);
                JProperty ObjName = new JProperty("ObjName", topic.ObjName);
                JProperty ObjFormat = new JProperty("ObjFormat", topic.ObjFormat);
                JProperty ObjOffset = new JProperty("ObjOffset", topic.ObjOffset);
                JProperty ShowObj = new JProperty("ShowObj", topic.ShowObj);
                JProperty ABoxObj = new JProperty("ABoxObj", topic.ABoxObj);
                JProperty ABoxOffset = new JProperty("ABoxOffset", topic.ABoxOffset);
                JProperty MqttType = new JProperty("MqttType", topic.MqttType);
                JProperty MqttNum = new JProperty("MqttNum", topic.MqttNum);
                JProperty PublishMode = new JProperty("PublishMode", topic.PublishMode);
                JProperty Triggermode = new JProperty("TriggerMode", topic.Triggermode);
                JProperty Intervaltime = new JProperty("IntervalTime", topic.Intervaltime);
                JProperty Minvalue = new JProperty("MinValue", topic.Minvalue);
                JProperty Maxvalue = new JProperty("MaxValue", topic.Maxvalue);
                JProperty SizeRelation = new JProperty("SizeRelation", topic.SizeRelation);
                JProperty Note = new JProperty("Note", topic.Note);
                // Written as "True"/"False" text, not as a JSON boolean.
                JProperty Cache = new JProperty("Cache", topic.IsCache.ToString());

                // All four cloud properties are built for every command, but only the ones for the
                // current version are added below.
                JProperty ALID = new JProperty("ALiID", topic.ALiID);
                JProperty AliType = new JProperty("AliType", topic.AliType);
                JProperty AliTypeID = new JProperty("AliTypeID", topic.AliTypeID);
                JProperty AliItemID = new JProperty("AliItemID", topic.AliItemID);
                JObject jo = new JObject(
                    CmdID,
                    CmdName,
                    CmdType,
                    ObjName,
                    ObjFormat,
                    ObjOffset,
                    ShowObj,
                    ABoxObj,
                    ABoxOffset,
                    MqttType,
                    MqttNum,
                    PublishMode ,
                    Triggermode,
                    Intervaltime,
                    Minvalue,
                    Maxvalue,
                    SizeRelation,
                    Note,
                    Cache
                    );
                // Uses the same version test as the loader, so each version only writes keys that
                // it reads back.
                if (AboxInfo21.Init.VersionInfo == ABoxVersion.MQTT2_2_0)
                {
                    jo.Add(ALID);
                }
                else if (AboxInfo21.Init.VersionInfo >= ABoxVersion.MQTT2_4_0)
                {
                    jo.Add(AliType);
                    jo.Add(AliTypeID);
                    jo.Add(AliItemID);
                }
                Monijarray.Add(jo);
            }
            JProperty Topic = new JProperty("Topic", Monijarray);
            JProperty MonitorList = new JProperty("MonitorList",new JObject(Topic));

            #endregion

            #region 写列表
            // Write commands use the same keys that LoadWriteTopicJson reads, each entry in its
            // own object in list order.
            JArray Writejarray = new JArray();
            foreach (var topic in this.WriteTopicGroup)
            {
                JProperty OrderID = new JProperty("OrderID", topic.OrderID);
                JProperty OrderName = new JProperty("OrderName", topic.OrderName);
                JProperty DataFormat = new JProperty("DataFormat", topic.DataFormat);
                JProperty ObjName = new JProperty("ObjName", topic.ObjName);
                JProperty DeviceOffset = new JProperty("DeviceOffset", topic.DeviceOffset);
                JProperty DataType = new JProperty("DataType", topic.DataType);
                JProperty ObjNum = new JProperty("ObjNum", topic.ObjNum);
                JProperty ShowObjName = new JProperty("ShowObjName", topic.ShowObjName);
                JProperty ShowOffset = new JProperty("ShowOffset", topic.ShowOffset);
                JProperty ABoxObj = new JProperty("ABoxObj", topic.ABoxObj);
                JProperty ABoxOffset = new JProperty("ABoxOffset", topic.ABoxOffset);
                JProperty TimeCycle = new JProperty("TimeCycle", topic.TimeCycle);

                JObject jo = new JObject(
                    OrderID,
                    OrderName,
                    DataFormat,
                    ObjName,
                    DeviceOffset,
                    DataType,
                    ObjNum,
                    ShowObjName,
                    ShowOffset,
                    ABoxObj,
                    ABoxOffset,
                    TimeCycle
                    );

                Writejarray.Add(jo);
            }

            // The array again sits under a "Topic" key; the local is named Topic1 because Topic is
            // already declared above.
            JProperty Topic1 = new JProperty("Topic", Writejarray);
            JProperty WirteList = new JProperty("WirteList", new JObject(Topic1));
            #endregion


            // The three properties are combined in a fresh object built on each call, so the
            // caller owns the returned tree.
            return new JObject(DeviceParam, MonitorList,WirteList);
        }
    }
}
