/*
 * Keeps the gateway configuration in memory and converts it to and from the configuration JSON.
 * LoadJsonInfo fills the serial parameters, the three device groups, the Ali model and its topics
 * from a parsed object, and SaveConfigInfo swaps the parent property's value for a fresh object
 * built by CreatConfigJson from the same members. The device groups are the shared state: topic
 * gathering, topic counts, the Ali and TianYi model builders and link-flag renumbering all read
 * them, always in the order port 0, port 1, network. When the user MQTT service type is "11",
 * loading also rebuilds every device so that it keeps only the monitor topics that match entries
 * of the TianYi model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Windows;
using System.Net.Sockets;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Threading;

namespace BoxV2_02_Aiot.Business.ConfigDoc.Config21
{
    /// <summary>
    /// Holds one gateway configuration. Callers load it with LoadJsonInfo (or only the serial parts
    /// with LoadCom0Json and LoadCom1Json), edit the members, then write it back with
    /// SaveConfigInfo or the CreatCom0Json and CreatCom1Json builders.
    /// </summary>
    public class DevTopic
    {
        #region 变量定义
        /// <summary>
        /// The serial parameters are kept as the strings found in SerialParam. They are never
        /// parsed here and are written back unchanged, so whatever text was loaded is saved again.
        /// </summary>
        private string _com0baudrate;
        public string Com0BaudRate
        {
            get { return _com0baudrate; }
            set { _com0baudrate = value; }
        }
        private string _com0databit;
        public string Com0DataBit
        {
            get { return _com0databit; }
            set { _com0databit = value; }
        }
        private string _com0checkbit;
        public string Com0CheckBit
        {
            get { return _com0checkbit; }
            set { _com0checkbit = value; }
        }
        private string _com0stopbit;
        public string Com0StopBit
        {
            get { return _com0stopbit; }
            set { _com0stopbit = value; }
        }
        private string _com1baudrate;
        public string Com1BaudRate
        {
            get { return _com1baudrate; }
            set { _com1baudrate = value; }
        }
        private string _com1databit;
        public string Com1DataBit
        {
            get { return _com1databit; }
            set { _com1databit = value; }
        }
        private string _com1checkbit;
        public string Com1CheckBit
        {
            get { return _com1checkbit; }
            set { _com1checkbit = value; }
        }
        private string _com1stopbit;
        public string Com1StopBit
        {
            get { return _com1stopbit; }
            set { _com1stopbit = value; }
        }
        /// <summary>
        /// The getter creates the list on first read, so reading ALiTopicList never returns null.
        /// Setting null only makes the next get create a fresh empty list.
        /// </summary>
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
            set { _alitopicList = value; }
        }
        /// <summary>
        /// One device list per port. LoadDevJsonInfo clears and refills each list, and
        /// CreatConfigJson writes the devices in list order as Device1, Device2 and so on.
        /// </summary>
        public List<ComDevice> Com0DeviceGroup = new List<ComDevice>();
        public List<ComDevice> Com1DeviceGroup = new List<ComDevice>();
        public List<ComDevice> NetDeviceGroup = new List<ComDevice>();
        /// <summary>
        /// Holds the whole AliDevModel object from the configuration. CreatConfigJson changes it in
        /// place, swapping its MonitorList for one rebuilt from ALiIotTopic.
        /// </summary>
        public JProperty AliIotModle = new JProperty("AliDevModel", new JObject());
        /// <summary>
        /// Written into the saved document as held. LoadJsonInfo stores the loaded TianYiTSL in
        /// AboxInfo.Init.TopicParam and does not assign this field.
        /// </summary>
        public JProperty TianYiTSL = new JProperty("TianYiTSL", new JObject());
        /// <summary>
        /// Monitor topics read from AliDevModel.MonitorList. They belong to the model, not to any
        /// device, and ClearMonitTopic empties this list along with the device topics.
        /// </summary>
        public List<ComTopic> ALiIotTopic = new List<ComTopic>();
        /// <summary>
        /// GetTianYiIotInfoObj adds these topics after the device topics. LoadJsonInfo fills
        /// AboxInfo.Init.TopicParam.TianYiIotTopic and not this field.
        /// </summary>
        public List<ComTopic> TianYiIotTopic = new List<ComTopic>();
        /// <summary>
        /// 最大指令偏移
        /// </summary>
        /// <returns></returns>
        public ulong MaxOffset
        {
            // Loaded from TopicOffset.MaxOffset and saved as a string. It rises by one for every
            // id that CreateNewTopicCmdId hands out, so it must be saved for later ids to keep
            // counting from there.
            get;
            set;
        }
        #endregion
        #region 方法
        /// <summary>
        /// Builds a command id from the device id, the one-character result of
        /// StringFormat.GetRandString(1), and the current offset. For example, with MaxOffset at 42
        /// the id ends in "42" and MaxOffset becomes 43, so each call in a session gets a different
        /// tail.
        /// </summary>
        public string CreateNewTopicCmdId()
        {
            string cmdid = AboxInfo.Init.DeviceID + StringFormat.GetRandString(1) + MaxOffset.ToString();
            // The increment comes after the id is built, so the id carries the value from before
            // the increment.
            MaxOffset++;
            return cmdid;
        }

        /// <summary>
        /// Each child of a DeviceList is a property such as Device1, and its value object holds
        /// DeviceParam, MonitorList and WirteList. The property names are ignored and the order is
        /// kept. A missing key gives a null token, and the next indexer or ToString on it throws,
        /// which leaves the group partly filled.
        /// </summary>
        private void LoadDevJsonInfo(JObject devjb, List<ComDevice> devGroup)
        {
            // Clearing first makes a reload replace the group rather than add to it.
            devGroup.Clear();
            foreach (JToken tk in devjb.Children())
            {
                // Every child is taken as a JProperty with an object value. Only that value is
                // read.
                JObject devjs = (tk as JProperty).Value as JObject;
                ComDevice dev = new ComDevice();
                dev.ProtocolFileName = devjs["DeviceParam"]["ProtocolFileName"].ToString();
                dev.DeviceName = devjs["DeviceParam"]["DeviceName"].ToString();
                dev.Protocol = devjs["DeviceParam"]["Protocol"].ToString();
                dev.DeviceStation = devjs["DeviceParam"]["DeviceStation"].ToString();
                dev.NetIP = devjs["DeviceParam"]["NetIp"].ToString();
                dev.NetPort = devjs["DeviceParam"]["NetPort"].ToString();
                dev.SerialNo = devjs["DeviceParam"]["SerialNo"].ToString();
                dev.LinkFlag = devjs["DeviceParam"]["LinkFlag"].ToString();
                dev.HighAndLow = devjs["DeviceParam"]["HighAndLow"].ToString();
                //加载监控指令json
                JArray topicjs = devjs["MonitorList"]["Topic"] as JArray;
                // The device parses its own monitor-topic array. This class only finds the array
                // at MonitorList.Topic.
                dev.LoadTopicJsonInfo(topicjs);
                //加载写指令
                JArray writetopicjs = devjs["WirteList"]["Topic"] as JArray;
                // Write topics are read from the key spelled WirteList, so a file must use that
                // spelling.
                dev.LoadWriteTopicJson(writetopicjs);
                //添加
                devGroup.Add(dev);
            }
        }

        /// <summary>
        /// 加载阿里云指令信息
        /// </summary>
        /// <param name="topicjs"></param>
        private void LoadAliInitMonitTopic(JArray topicjs)
        {
            // Rebuilds ALiIotTopic from the array, keeping its order. Every listed key must be
            // present or ToString on the null token throws. Cache is parsed with
            // Convert.ToBoolean, which accepts the "True" or "False" that SaveALiInitTopic writes.
            ALiIotTopic.Clear();
            foreach (JToken tk in topicjs)
            {
                JObject topicjs2 = tk as JObject;
                ComTopic topic = new ComTopic();
                topic.CmdID = topicjs2["CmdID"].ToString();
                topic.CmdName = topicjs2["CmdName"].ToString();
                topic.CmdType = topicjs2["CmdType"].ToString();
                topic.ObjName = topicjs2["ObjName"].ToString();
                topic.ObjFormat = topicjs2["ObjFormat"].ToString();
                topic.ObjOffset = topicjs2["ObjOffset"].ToString();
                topic.ShowObj = topicjs2["ShowObj"].ToString();
                topic.ABoxObj = topicjs2["ABoxObj"].ToString();
                topic.ABoxOffset = topicjs2["ABoxOffset"].ToString();
                topic.MqttType = topicjs2["MqttType"].ToString();
                topic.MqttNum = topicjs2["MqttNum"].ToString();
                topic.PublishMode = topicjs2["PublishMode"].ToString();
                topic.Triggermode = topicjs2["TriggerMode"].ToString();
                topic.Intervaltime = topicjs2["IntervalTime"].ToString();
                topic.Minvalue = topicjs2["MinValue"].ToString();
                topic.Maxvalue = topicjs2["MaxValue"].ToString();
                topic.SizeRelation = topicjs2["SizeRelation"].ToString();
                topic.Note = topicjs2["Note"].ToString();
                topic.IsCache = Convert.ToBoolean(topicjs2["Cache"].ToString());
                //在新版才会有阿里和天翼参数
                if (topicjs2["AliType"] != null)
                {
                    // AliType alone decides whether the three Ali fields are read. If AliType is
                    // present, AliTypeID and AliItemID must be present as well. Entries without
                    // AliType leave these fields as a new ComTopic has them.
                    topic.AliType = topicjs2["AliType"].ToString();
                    topic.AliTypeID = topicjs2["AliTypeID"].ToString();
                    topic.AliItemID = topicjs2["AliItemID"].ToString();
                }
                // Topics are appended in array order.
                ALiIotTopic.Add(topic);
            }      
        }
        /// <summary>
        /// 解析配置文件中对应的信息
        /// </summary>
        /// <param name="doc"></param>
        public void LoadJsonInfo(JObject jsobj)
        {
            //读取设备偏移总数
            MaxOffset = Convert.ToUInt64(jsobj["TopicOffset"]["MaxOffset"].ToString());
            //读取串口0信息
            Com0BaudRate = jsobj["SerialPort0"]["SerialParam"]["BaudRate"].ToString();
            // MaxOffset and the serial parameters are read before anything else and outside the
            // try, so a missing key or a MaxOffset that is not an unsigned number throws out of
            // LoadJsonInfo before any device group changes.
            Com0DataBit = jsobj["SerialPort0"]["SerialParam"]["DataBit"].ToString();
            Com0CheckBit = jsobj["SerialPort0"]["SerialParam"]["CheckBit"].ToString();
            Com0StopBit = jsobj["SerialPort0"]["SerialParam"]["StopBit"].ToString();
            //读取串口1信息
            Com1BaudRate = jsobj["SerialPort1"]["SerialParam"]["BaudRate"].ToString();
            Com1DataBit = jsobj["SerialPort1"]["SerialParam"]["DataBit"].ToString();
            Com1CheckBit = jsobj["SerialPort1"]["SerialParam"]["CheckBit"].ToString();
            Com1StopBit = jsobj["SerialPort1"]["SerialParam"]["StopBit"].ToString();
            //读取串口0的设备信息
            JObject com0devjs = jsobj["SerialPort0"]["DeviceList"] as JObject;
            // The 'as' cast yields null when a DeviceList is missing or not an object.
            // LoadDevJsonInfo then throws on Children().
            JObject com1devjs = jsobj["SerialPort1"]["DeviceList"] as JObject;
            JObject netdevjs = jsobj["NetworkPort"]["DeviceList"] as JObject;
            // The groups load in the same order GetTotalDevice later walks them. The TianYi step
            // below depends on that order.
            LoadDevJsonInfo(com0devjs, Com0DeviceGroup);
            LoadDevJsonInfo(com1devjs, Com1DeviceGroup);
            LoadDevJsonInfo(netdevjs, NetDeviceGroup);
            //加载阿里云iot模型
            AliIotModle.Value = jsobj["AliDevModel"] as JObject;
            // The Ali monitor topics come from AliDevModel.MonitorList.Topic. This step is still
            // outside the try, so a missing path throws here.
            LoadAliInitMonitTopic(jsobj["AliDevModel"]["MonitorList"]["Topic"] as JArray);
            //加载天翼物模型参数
            try
            {
                // From here on, any failure, including a missing TianYiTSL that makes ToString
                // throw on null, lands in the catch block below.
                JObject tynetdevjs = jsobj["TianYiTSL"] as JObject;
                AboxInfo.Init.TopicParam.TianYiTSL = new JProperty("TianYiTSL", tynetdevjs);
                string tsl = tynetdevjs.ToString();
                // The list that ParseTianYiModleString returns for the TSL text becomes the global
                // TianYiIotTopic list. The matching below takes entries out of it.
                AboxInfo.Init.TopicParam.TianYiIotTopic = TianYiModeParse.ParseTianYiModleString(tsl);
                // Only service type "11" rebuilds the devices. For any other type the devices keep
                // the topics they were loaded with.
                if (AboxInfo.Init.UserMqtt.ServiceType == "11")
                {
                    // A separate copy is walked, so removing matched entries from the global list
                    // inside the loop does not disturb the iteration.
                    List<ComTopic> tyTempDev = new List<ComTopic>();
                    foreach (ComTopic topic in AboxInfo.Init.TopicParam.TianYiIotTopic)
                    {
                        tyTempDev.Add(topic);
                    }
                    // The current devices are gathered before the groups are cleared, so their
                    // parameters and topics are still there to copy.
                    List<ComDevice> devlis = this.GetTotalDevice();
                    List<ComDevice> devlis2 = new List<ComDevice>();
                    foreach (ComDevice dev in devlis)
                    {
                        // The new device copies the connection and protocol parameters and the
                        // write topics, and monitor topics arrive only through the matching below.
                        ComDevice dev2 = new ComDevice();
                        #region 加载dev属性
                        dev2.DeviceName = dev.DeviceName;
                        dev2.DeviceStation = dev.DeviceStation;
                        dev2.HighAndLow = dev.HighAndLow;
                        dev2.LinkFlag = dev.LinkFlag;
                        dev2.NetIP = dev.NetIP;
                        dev2.NetPort = dev.NetPort;
                        dev2.Protocol = dev.Protocol;
                        dev2.ProtocolFileName = dev.ProtocolFileName;
                        dev2.SerialNo = dev.SerialNo;
                        foreach (WriteTopic wtopic in dev.WriteTopicGroup)
                        {
                            wtopic.Parent = dev2;
                            dev2.WriteTopicGroup.Add(wtopic);
                        }
                        #endregion
                        #region 加载dev相关的各个属性
                        foreach (ComTopic topic in dev.MonitorTopicGroup)
                        {
                            foreach (ComTopic topic2 in tyTempDev)
                            {
                                // A device topic matches a model entry only when TianYiType,
                                // TianYiId and TianYiIdentifier are all equal as strings. For
                                // example, a device topic with type "property", id "1" and
                                // identifier "temp" matches only a model entry with those same
                                // three values. A device topic with no match is not carried over.
                                if ((topic.TianYiType == topic2.TianYiType) && (topic.TianYiId == topic2.TianYiId) && (topic.TianYiIdentifier == topic2.TianYiIdentifier))
                                {
                                    // The matched model entry leaves the global list, so that list
                                    // ends up holding only model entries no device claimed. The
                                    // entry object itself is what dev2 receives. If two device
                                    // topics match the same entry, the same object is added twice
                                    // and the second copy of values overwrites the first.
                                    AboxInfo.Init.TopicParam.TianYiIotTopic.Remove(topic2);
                                    // The device's stored settings are copied onto the model
                                    // entry, while its TianYi fields stay as parsed from the TSL.
                                    topic2.ABoxObj = topic.ABoxObj;
                                    topic2.ABoxOffset = topic.ABoxOffset;
                                    topic2.AliItemID = topic.AliItemID;
                                    topic2.AliType = topic.AliType;
                                    topic2.AliTypeID = topic.AliTypeID;
                                    topic2.CmdID = topic.CmdID;
                                    topic2.CmdName = topic.CmdName;
                                    topic2.CmdType = topic.CmdType;
                                    topic2.Intervaltime = topic.Intervaltime;
                                    topic2.IsCache = topic.IsCache;
                                    topic2.Maxvalue = topic.Maxvalue;
                                    topic2.Minvalue = topic.Minvalue;
                                    topic2.MqttNum = topic.MqttNum;
                                    topic2.MqttType = topic.MqttType;
                                    topic2.Note = topic.Note;
                                    topic2.ObjFormat = topic.ObjFormat;
                                    topic2.ObjName = topic.ObjName;
                                    topic2.ObjOffset = topic.ObjOffset;
                                    topic2.PublishMode = topic.PublishMode;
                                    topic2.ShowObj = topic.ShowObj;
                                    topic2.SizeRelation = topic.SizeRelation;
                                    topic2.Triggermode = topic.Triggermode;
                                    dev2.MonitTopicAdd(topic2);
                                }
                            }
                        }
                        #endregion
                        devlis2.Add(dev2);
                    }
                    // ClearMonitTopic empties the old devices' topics and also ALiIotTopic, so the
                    // Ali topics loaded above are gone after a rebuild.
                    ClearMonitTopic();
                    Com0DeviceGroup.Clear();
                    Com1DeviceGroup.Clear();
                    NetDeviceGroup.Clear();
                    foreach (ComDevice dev3 in devlis2)
                    {
                        // Rebuilt devices go back to a group by SerialNo. A device whose SerialNo
                        // is not "ttyS0", "ttyS1" or "Ethernet" ends up in no group.
                        switch (dev3.SerialNo)
                        {
                            case "ttyS0":
                                Com0DeviceGroup.Add(dev3);
                                break;
                            case "ttyS1":
                                Com1DeviceGroup.Add(dev3);
                                break;
                            case "Ethernet":
                                NetDeviceGroup.Add(dev3);
                                break;
                            default:
                                break;
                        }
                    }
                }

            }
            catch
            {
                // A failure in the TianYi step empties every device group and all monitor
                // topics, Ali topics included, only for service type "11" with a model that has
                // content, since the step rebuilds those devices; other boxes keep the devices
                // loaded above. The warning is shown under the same model condition.
                if (AboxInfo.Init.UserMqtt.ServiceType == "11" && AboxInfo.Init.TopicParam.TianYiTSL.Value.HasValues)
                {
                    ClearMonitTopic();
                    Com0DeviceGroup.Clear();
                    Com1DeviceGroup.Clear();
                    NetDeviceGroup.Clear();
                }
                if (AboxInfo.Init.TopicParam.TianYiTSL.Value.HasValues)
                {
                    MsgHint.Show(MLanguage.Switch("电信物模型解析及指令匹配出错！", "Telecom object model analysis and instruction matching error!"));
                }
            }

        }
        /// <summary>
        /// 读取串口0的配置信息
        /// </summary>
        /// <param name="doc"></param>
        public void LoadCom0Json(JObject jsobj)
        {
            // Reads only the port 0 serial parameters. Devices and topics stay as they are. A
            // missing key throws on ToString.
            Com0BaudRate = jsobj["SerialPort0"]["SerialParam"]["BaudRate"].ToString();
            Com0DataBit = jsobj["SerialPort0"]["SerialParam"]["DataBit"].ToString();
            Com0CheckBit = jsobj["SerialPort0"]["SerialParam"]["CheckBit"].ToString();
            Com0StopBit = jsobj["SerialPort0"]["SerialParam"]["StopBit"].ToString();
        }
        /// <summary>
        /// 读取串口1的配置信息
        /// </summary>
        /// <param name="doc"></param>
        public void LoadCom1Json(JObject jsobj)
        {
            //读取串口1信息
            Com1BaudRate = jsobj["SerialPort1"]["SerialParam"]["BaudRate"].ToString();
            // Same as LoadCom0Json, but for SerialPort1.
            Com1DataBit = jsobj["SerialPort1"]["SerialParam"]["DataBit"].ToString();
            Com1CheckBit = jsobj["SerialPort1"]["SerialParam"]["CheckBit"].ToString();
            Com1StopBit = jsobj["SerialPort1"]["SerialParam"]["StopBit"].ToString();
        }

        /// <summary>
        /// 保存配置信息
        /// </summary>
        /// <param name="doc"></param>
        public void SaveConfigInfo(JObject jsobj)
        {
            // jsobj must be the value of a property, for example the inner object of {"Config":
            // {...}}; otherwise Parent is not a JProperty and the next line throws. The old object
            // is emptied and the property's value is replaced with the newly built document.
            var tokenProperty = jsobj.Parent as JProperty;
            (tokenProperty.Value as JObject).RemoveAll();
            tokenProperty.Value = CreatConfigJson();
        }

        /// <summary>
        /// 保存阿里云相关指令类型信息
        /// </summary>
        private JProperty SaveALiInitTopic()
        {
            // When VersionInfo is below 15, null is returned and CreatConfigJson saves AliDevModel
            // without a MonitorList.
            if (AboxInfo.Init.VersionInfo < ABoxVersion.MQTT2_3_0)
            {
                return null;
            }
            //
            JArray topicjb = new JArray();
            // Each topic is written with the same keys LoadAliInitMonitTopic reads. The Ali fields
            // are always written, and Cache is written as the bool's text, "True" or "False".
            foreach (ComTopic topic in ALiIotTopic)
            {
                JProperty cmdId = new JProperty("CmdID", topic.CmdID);
                JProperty cmdName = new JProperty("CmdName", topic.CmdName);
                JProperty cmdType = new JProperty("CmdType", topic.CmdType);
                JProperty objName = new JProperty("ObjName", topic.ObjName);
                JProperty objFormat = new JProperty("ObjFormat", topic.ObjFormat);
                JProperty offset = new JProperty("ObjOffset", topic.ObjOffset);
                JProperty ShowObj = new JProperty("ShowObj", topic.ShowObj);
                JProperty aboxObj = new JProperty("ABoxObj", topic.ABoxObj);
                JProperty aboxOffset = new JProperty("ABoxOffset", topic.ABoxOffset);
                JProperty mqttype = new JProperty("MqttType", topic.MqttType);
                JProperty mqttnum = new JProperty("MqttNum", topic.MqttNum);
                JProperty publishMode = new JProperty("PublishMode", topic.PublishMode);
                JProperty Triggermode = new JProperty("TriggerMode", topic.Triggermode);
                JProperty Intervaltime = new JProperty("IntervalTime", topic.Intervaltime);
                JProperty Minvalue = new JProperty("MinValue", topic.Minvalue);
                JProperty Maxvalue = new JProperty("MaxValue", topic.Maxvalue);
                JProperty SizeRelation = new JProperty("SizeRelation", topic.SizeRelation);
                JProperty Note = new JProperty("Note", topic.Note);
                JProperty Cache = new JProperty("Cache", topic.IsCache.ToString());
                JProperty AliType = new JProperty("AliType", topic.AliType);
                JProperty AliTypeID = new JProperty("AliTypeID", topic.AliTypeID);
                JProperty AliItemID = new JProperty("AliItemID", topic.AliItemID);
                //
                JObject topicjb2 = new JObject();
                topicjb2.Add(cmdId);
                topicjb2.Add(cmdName);
                topicjb2.Add(cmdType);
                topicjb2.Add(objName);
                topicjb2.Add(objFormat);
                topicjb2.Add(offset);
                topicjb2.Add(ShowObj);
                topicjb2.Add(aboxObj);
                topicjb2.Add(aboxOffset);
                topicjb2.Add(mqttype);
                topicjb2.Add(mqttnum);
                topicjb2.Add(publishMode);
                topicjb2.Add(Triggermode);
                topicjb2.Add(Intervaltime);
                topicjb2.Add(Minvalue);
                topicjb2.Add(Maxvalue);
                topicjb2.Add(SizeRelation);
                topicjb2.Add(Note);
                topicjb2.Add(Cache);
                topicjb2.Add(AliType);
                topicjb2.Add(AliTypeID);
                topicjb2.Add(AliItemID);
                topicjb.Add(topicjb2);
            }
            // The result has the shape MonitorList: {"Topic": [...]}, the same path that
            // LoadJsonInfo reads from AliDevModel.
            JProperty topic2 = new JProperty("Topic", topicjb);
            JProperty Monitor = new JProperty("MonitorList", new JObject(topic2));
            return Monitor;
        }

        /// <summary>
        /// 保存的全部配置信息
        /// </summary>
        private JObject CreatConfigJson()
        {
            // Builds a document with the top-level keys TopicOffset, SerialPort0, SerialPort1,
            // NetworkPort, AliDevModel and TianYiTSL, the layout LoadJsonInfo expects.
            JProperty baudRate = new JProperty("BaudRate", Com0BaudRate);
            JProperty databit = new JProperty("DataBit", Com0DataBit);
            JProperty checkbit = new JProperty("CheckBit", Com0CheckBit);
            JProperty stopbit = new JProperty("StopBit", Com0StopBit);
            JProperty baudRate2 = new JProperty("BaudRate", Com1BaudRate);
            JProperty databit2 = new JProperty("DataBit", Com1DataBit);
            JProperty checkbit2 = new JProperty("CheckBit", Com1CheckBit);
            JProperty stopbit2 = new JProperty("StopBit", Com1StopBit);
            JProperty sparam = new JProperty("SerialParam", new JObject());
            JProperty sparam2 = new JProperty("SerialParam", new JObject());
            (sparam.Value as JObject).Add(baudRate);
            (sparam.Value as JObject).Add(databit);
            (sparam.Value as JObject).Add(checkbit);
            (sparam.Value as JObject).Add(stopbit);
            (sparam2.Value as JObject).Add(baudRate2);
            (sparam2.Value as JObject).Add(databit2);
            (sparam2.Value as JObject).Add(checkbit2);
            (sparam2.Value as JObject).Add(stopbit2);
            // The DeviceList object is attached to SerialPort0 while still empty. The loop below
            // fills it through the same reference.
            JProperty devlist = new JProperty("DeviceList", new JObject());
            JProperty seral = new JProperty("SerialPort0", new JObject());
            (seral.Value as JObject).Add(sparam);
            (seral.Value as JObject).Add(devlist);
            ////
            int offset = 1;
            // Device names start again at 1 for each port; three devices on port 0 become Device1,
            // Device2 and Device3. The loader ignores these names, so renumbering on every save
            // changes nothing when read back.
            foreach (ComDevice dev in Com0DeviceGroup)
            {
                JProperty dv = new JProperty("Device" + (offset++).ToString(), dev.SaveDevTopicInfo());
                (devlist.Value as JObject).Add(dv);
            }
            ////
            JProperty devlist2 = new JProperty("DeviceList", new JObject());
            JProperty seral2 = new JProperty("SerialPort1", new JObject());
            (seral2.Value as JObject).Add(sparam2);
            (seral2.Value as JObject).Add(devlist2);
            // Reset so SerialPort1 devices are numbered from Device1 as well.
            offset = 1;
            foreach (ComDevice dev in Com1DeviceGroup)
            {
                JProperty dv = new JProperty("Device" + (offset++).ToString(), dev.SaveDevTopicInfo());
                (devlist2.Value as JObject).Add(dv);
            }
            ////
            JProperty devlist3 = new JProperty("DeviceList", new JObject());
            // The network port has a DeviceList but no SerialParam.
            JProperty netset = new JProperty("NetworkPort", new JObject());
            (netset.Value as JObject).Add(devlist3);
            offset = 1;
            foreach (ComDevice dev in NetDeviceGroup)
            {
                JProperty dv = new JProperty("Device" + (offset++).ToString(), dev.SaveDevTopicInfo());
                (devlist3.Value as JObject).Add(dv);
            }
            // MaxOffset is saved as a string. LoadJsonInfo parses it back with Convert.ToUInt64.
            JProperty offset2 = new JProperty("MaxOffset", MaxOffset.ToString());
            JProperty topicOffset = new JProperty("TopicOffset", new JObject(offset2));
            // The Ali topic block is built before the old MonitorList is removed.
            JProperty ali = SaveALiInitTopic();
            JObject aliDe = AliIotModle.Value as JObject;
            // The held AliDevModel object is changed in place: its old MonitorList is dropped and
            // a new one is added only when SaveALiInitTopic returned one. Its other keys are kept.
            aliDe.Remove("MonitorList");
            if (ali != null)
            {
                aliDe.Add(ali);
            }
            //存储物模型文件到config
            //
            JObject doc = new JObject();
            doc.Add(topicOffset);
            doc.Add(seral);
            doc.Add(seral2);
            doc.Add(netset);
            // AliDevModel and TianYiTSL are written from the member properties, so their content
            // is whatever those fields hold at save time.
            doc.Add(AliIotModle);
            doc.Add(TianYiTSL);
            return doc;
        }
        /// <summary>
        /// 保存的串口0的配置信息
        /// </summary>
        /// <returns></returns>
        public JObject CreatCom0Json()
        {
            // Gives {"SerialPort0": {"SerialParam": {...}}}, the subtree LoadCom0Json reads. It
            // holds no devices.
            JProperty baudRate = new JProperty("BaudRate", Com0BaudRate);
            JProperty databit = new JProperty("DataBit", Com0DataBit);
            JProperty checkbit = new JProperty("CheckBit", Com0CheckBit);
            JProperty stopbit = new JProperty("StopBit", Com0StopBit);
            JProperty sparam = new JProperty("SerialParam", new JObject());
            (sparam.Value as JObject).Add(baudRate);
            (sparam.Value as JObject).Add(databit);
            (sparam.Value as JObject).Add(checkbit);
            (sparam.Value as JObject).Add(stopbit);
            JProperty seral = new JProperty("SerialPort0", new JObject());
            (seral.Value as JObject).Add(sparam);
            //
            JObject doc = new JObject();
            doc.Add(seral);
            return doc;
        }
        /// <summary>
        /// 保存的串口1的配置信息
        /// </summary>
        /// <returns></returns>
        public JObject CreatCom1Json()
        {
            // Gives {"SerialPort1": {"SerialParam": {...}}} for LoadCom1Json. It holds no devices.
            JProperty baudRate = new JProperty("BaudRate", Com1BaudRate);
            JProperty databit = new JProperty("DataBit", Com1DataBit);
            JProperty checkbit = new JProperty("CheckBit", Com1CheckBit);
            JProperty stopbit = new JProperty("StopBit", Com1StopBit);
            JProperty sparam = new JProperty("SerialParam", new JObject());
            (sparam.Value as JObject).Add(baudRate);
            (sparam.Value as JObject).Add(databit);
            (sparam.Value as JObject).Add(checkbit);
            (sparam.Value as JObject).Add(stopbit);
            JProperty seral = new JProperty("SerialPort1", new JObject());
            (seral.Value as JObject).Add(sparam);
            //
            JObject doc = new JObject();
            doc.Add(seral);
            return doc;
        }

        /// <summary>
        /// 获取AliIot设备信息
        /// </summary>
        /// <returns></returns>
        public AliIotModle GetAliIotInfoObj()
        {
            // Sorts every device monitor topic, then every ALiIotTopic entry, into services,
            // events and properties. Topics with the same AliTypeID share one service or event,
            // even when some come from devices and some from the model.
            AliIotModle iotObj = new AliIotModle();
            List<ComTopic> totaltopic = this.GetTotalMonitorTopic();
            //计算类型
            var serverInMap = new Dictionary<string, List<ComTopic>>();
            var serverOutMap = new Dictionary<string, List<ComTopic>>();
            var eventMap = new Dictionary<string, List<ComTopic>>();
            List<ComTopic> properTys = new List<ComTopic>();
            foreach (var topic in totaltopic)
            {
                // Topics without an AliTypeID are skipped. A topic that has an AliTypeID but a
                // null AliType throws on Contains.
                if (string.IsNullOrEmpty(topic.AliTypeID))
                {
                    continue;
                }
                //
                if (topic.AliType.Contains("Server"))
                {
                    // The substring test sends ServerIn, ServerOut and ServerTrigger topics to one
                    // map keyed by AliTypeID. Server is tested before Event and Property, and an
                    // AliType with none of the three words is ignored.
                    if (!serverInMap.ContainsKey(topic.AliTypeID))
                    {
                        serverInMap.Add(topic.AliTypeID, new List<ComTopic>());
                    }
                    serverInMap[topic.AliTypeID].Add(topic);
                }
                else if (topic.AliType.Contains("Event"))
                {
                    if (!eventMap.ContainsKey(topic.AliTypeID))
                    {
                        eventMap.Add(topic.AliTypeID, new List<ComTopic>());
                    }
                    eventMap[topic.AliTypeID].Add(topic);
                }
                else if (topic.AliType.Contains("Property"))
                {
                    properTys.Add(topic);
                }
            }
            // Model topics go through the same rules and are added after the device topics.
            foreach(var itopic in ALiIotTopic)
            {
                if (string.IsNullOrEmpty(itopic.AliTypeID))
                {
                    continue;
                }
                //
                if (itopic.AliType.Contains("Server"))
                {
                    if (!serverInMap.ContainsKey(itopic.AliTypeID))
                    {
                        serverInMap.Add(itopic.AliTypeID, new List<ComTopic>());
                    }
                    serverInMap[itopic.AliTypeID].Add(itopic);
                }
                else if (itopic.AliType.Contains("Event"))
                {
                    if (!eventMap.ContainsKey(itopic.AliTypeID))
                    {
                        eventMap.Add(itopic.AliTypeID, new List<ComTopic>());
                    }
                    eventMap[itopic.AliTypeID].Add(itopic);
                }
                else if (itopic.AliType.Contains("Property"))
                {
                    properTys.Add(itopic);
                }
            }
            //生成阿里服务结构
            foreach(var serverin in serverInMap)
            {
                // One AliServer is made per AliTypeID, and the exact AliType gives each topic its
                // role. For example, id "s1" with a ServerIn topic A, a ServerOut topic B and a
                // ServerTrigger topic C gives inputs [A], outputs [B] and trigger C. If there are
                // several triggers, the last one wins. Other Server variants are dropped here.
                AliServer ali = new AliServer();
                foreach(var topic in serverin.Value)
                {
                    if(topic.AliType == "ServerIn")
                    {
                        ali.SInputParams.Add(topic);
                    }
                    else if (topic.AliType == "ServerOut")
                    {
                        ali.SOutputParams.Add(topic);
                    }
                    else if(topic.AliType == "ServerTrigger")
                    {
                        ali.TriggerTopic = topic;
                    }
                }
                iotObj.ServerObjs.Add(ali);
            }
            foreach(var eventin in  eventMap)
            {
                // Events follow the same rule: EventOut topics become outputs and the last
                // EventTrigger becomes the trigger.
                AliEvent ali = new AliEvent();
                foreach (var topic in eventin.Value)
                {
                    if(topic.AliType == "EventOut")
                    {
                        ali.EOutputParams.Add(topic);
                    }
                    else if(topic.AliType == "EventTrigger")
                    {
                        ali.TriggerTopic = topic;
                    }
                }
                iotObj.EventObjs.Add(ali);
            }
            // Properties keep their order, device topics first and then model topics.
            iotObj.PropertyTopics = properTys;
            //
            return iotObj;
        }

        /// <summary>
        /// 获取电信iot设备信息
        /// </summary>
        /// <returns></returns>
        public TianYiIotModle GetTianYiIotInfoObj()
        {
            //创建对象然后分类添加
            TianYiIotModle tianYi = new TianYiIotModle();
            //
            List<ComTopic> totaltopic = this.GetTotalMonitorTopic();
            //
            List<ComTopic> ReportObjs = new List<ComTopic>();
            List<ComTopic> EventObjs = new List<ComTopic>();
            List<ComTopic> CmdObjs = new List<ComTopic>();
            List<ComTopic> CmdResponseObjs = new List<ComTopic>();
            //
            foreach (var topic in totaltopic)
            {
                // Only the exact values DataReport, EventReport, Command and CommandResponse are
                // sorted. Empty or other values are ignored.
                if (string.IsNullOrEmpty(topic.TianYiServeType))
                {
                    continue;
                }
                if(topic.TianYiServeType=="DataReport")
                {
                    ReportObjs.Add(topic);
                }
                else if (topic.TianYiServeType == "EventReport")
                {
                    EventObjs.Add(topic);
                }
                else if (topic.TianYiServeType == "Command")
                {
                    CmdObjs.Add(topic);
                }
                else if (topic.TianYiServeType == "CommandResponse")
                {
                    CmdResponseObjs.Add(topic);
                }
            }
            /////
            foreach (var topic in TianYiIotTopic)
            {
                // This instance's TianYiIotTopic entries are sorted the same way and added after
                // the device topics.
                if (string.IsNullOrEmpty(topic.TianYiServeType))
                {
                    continue;
                }
                if (topic.TianYiServeType == "DataReport")
                {
                    ReportObjs.Add(topic);
                }
                else if (topic.TianYiServeType == "EventReport")
                {
                    EventObjs.Add(topic);
                }
                else if (topic.TianYiServeType == "Command")
                {
                    CmdObjs.Add(topic);
                }
                else if (topic.TianYiServeType == "CommandResponse")
                {
                    CmdResponseObjs.Add(topic);
                }
            }
            tianYi.DataReportObjs = ReportObjs;
            tianYi.EventReportObjs = EventObjs;
            tianYi.CmdIssueObjs = CmdObjs;
            tianYi.CmdResponseObjs = CmdResponseObjs;
            //全量应该提供服务的数量
            Dictionary<string, int> dataRepMap = new Dictionary<string, int>();
            // Each map collects the distinct TianYiServiceId values of one category, and only the
            // map's Count is used. For example, report topics with service ids "a", "a" and "b"
            // give DataReportServeNum 2. A null TianYiServiceId throws in ContainsKey.
            foreach (var das in ReportObjs)
            {
                if (!dataRepMap.ContainsKey(das.TianYiServiceId))
                {
                    dataRepMap.Add(das.TianYiServiceId, 1);
                }
                else
                {
                    dataRepMap[das.TianYiServiceId]=dataRepMap[das.TianYiServiceId]++;
                }
            }
            Dictionary<string, int> dataRepMap2 = new Dictionary<string, int>();
            foreach (var das in EventObjs)
            {
                if (!dataRepMap2.ContainsKey(das.TianYiServiceId))
                {
                    dataRepMap2.Add(das.TianYiServiceId, 1);
                }
                else
                {
                    dataRepMap2[das.TianYiServiceId] = dataRepMap2[das.TianYiServiceId]++;
                }
            }
            Dictionary<string, int> dataRepMap3 = new Dictionary<string, int>();
            foreach (var das in CmdObjs)
            {
                if (!dataRepMap3.ContainsKey(das.TianYiServiceId))
                {
                    dataRepMap3.Add(das.TianYiServiceId, 1);
                }
                else
                {
                    dataRepMap3[das.TianYiServiceId] = dataRepMap3[das.TianYiServiceId]++;
                }
            }
            Dictionary<string, int> dataRepMap4 = new Dictionary<string, int>();
            foreach (var das in CmdResponseObjs)
            {
                if (!dataRepMap4.ContainsKey(das.TianYiServiceId))
                {
                    dataRepMap4.Add(das.TianYiServiceId, 1);
                }
                else
                {
                    dataRepMap4[das.TianYiServiceId] = dataRepMap4[das.TianYiServiceId]++;
                }
            }
            // The service counts are the numbers of distinct service ids. The values stored in the
            // maps play no part.
            tianYi.DataReportServeNum = dataRepMap.Count;
            tianYi.EventReportServeNum = dataRepMap2.Count;
            tianYi.CommandServeNum = dataRepMap3.Count;
            tianYi.CommandResponseServeNum = dataRepMap4.Count;
            //
            return tianYi;
        }


        /// <summary>
        /// 重置链路号信息
        /// </summary>
        /// <param name="totupdev"></param>
        private void RefreshDevSDFlag(List<ComDevice> totaldevlist)
        {
            // Gives every device a new link flag counting up from 1000 in GetTotalDevice order.
            // Three devices get 1000, 1001 and 1002.
            int devflag = 1000;
            foreach (ComDevice dev in totaldevlist)
            {
                dev.LinkFlag = devflag.ToString();
                devflag++;
            }
        }
        /// <summary>
        /// 更新链路号信息
        /// </summary>
        public void RefushDevFlag()
        {
            // Flags from 1000 to 1999 are checked for duplicates. If any duplicate is found, or
            // any flag is 2000 or more, every device is renumbered. Otherwise only devices with a
            // flag below 1000 get new numbers after the highest valid one.
            List<ComDevice> totupdev = GetTotalDevice();
            //
            if (totupdev.Count > 0)
            {
                string devcheck = "";
                bool devflage = false;
                int devflag = 1000;
                //
                foreach (ComDevice ud in totupdev)
                {
                    //
                    if ((ud.LinkFlagInt >= 1000) && (ud.LinkFlagInt < 2000))
                    {
                        // The seen flags are kept as one string of "NNNN--" pieces. Since only
                        // four-digit values from 1000 to 1999 are stored, a Contains hit can only
                        // mean an exact repeat.
                        if (!devcheck.Contains(ud.LinkFlagInt.ToString() + "--"))
                        {
                            devcheck = devcheck + ud.LinkFlagInt.ToString() + "--";
                            // devflag ends up as the largest valid flag, or 1000 if none is
                            // larger.
                            if (devflag < ud.LinkFlagInt)
                            {
                                devflag = ud.LinkFlagInt;
                            }
                        }
                        else
                        {
                            // A repeated flag is enough to renumber everything, so the scan stops
                            // here.
                            devflage = true;
                            break;
                        }
                    }
                    else if (ud.LinkFlagInt >= 2000)
                    {
                        // A flag of 2000 or more also forces a full renumbering.
                        devflage = true;
                        break;
                    }
                }
                //
                if (devflage)
                {
                    // A full renumbering drops every existing flag, valid ones included.
                    RefreshDevSDFlag(totupdev);
                }
                else
                {
                    // Devices with a flag below 1000 get the next numbers after the highest valid
                    // flag, in device order. For example, flags 1000, 1003 and 0 become 1000, 1003
                    // and 1004.
                    foreach (ComDevice uds in totupdev)
                    {
                        if (uds.LinkFlagInt < 1000)
                        {
                            devflag++;
                            uds.LinkFlag = devflag.ToString();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 获取所有设备，内存集合
        /// </summary>
        /// <returns></returns>
        public List<ComDevice> GetTotalDevice()
        {
            // Builds a new list each call from the same device objects, in the order port 0, port
            // 1, network. Adding to or removing from the result leaves the groups unchanged, but
            // changes made to the devices themselves are seen everywhere.
            List<ComDevice> totaldev = new List<ComDevice>();
            foreach (ComDevice dev in Com0DeviceGroup)
            {
                totaldev.Add(dev);
            }
            foreach (ComDevice dev in Com1DeviceGroup)
            {
                totaldev.Add(dev);
            }
            foreach (ComDevice dev in NetDeviceGroup)
            {
                totaldev.Add(dev);
            }
            return totaldev;
        }
        /// <summary>
        /// 获取所有监控话题
        /// </summary>
        /// <returns></returns>
        public List<ComTopic> GetTotalMonitorTopic()
        {
            // Flattens the monitor topics in device order. The topic objects are the devices' own,
            // so edits reach the devices, and ALiIotTopic is not included.
            List<ComDevice> totaldev = GetTotalDevice();
            List<ComTopic> topicGroup = new List<ComTopic>();
            foreach (ComDevice dev in totaldev)
            {
                foreach (ComTopic topic in dev.MonitorTopicGroup)
                {
                    topicGroup.Add(topic);
                }
            }
            return topicGroup;
        }
        /// <summary>
        /// 获取所有写话题
        /// </summary>
        /// <returns></returns>
        public List<WriteTopic> GetTotalWriteTopic()
        {
            // Flattens each device's WriteTopicGroup in the same device order.
            List<ComDevice> totaldev = GetTotalDevice();
            List<WriteTopic> topicGroup = new List<WriteTopic>();
            foreach (ComDevice dev in totaldev)
            {
                foreach (WriteTopic topic in dev.WriteTopicGroup)
                {
                    topicGroup.Add(topic);
                }
            }
            return topicGroup;
        }
        /// <summary>
        /// 获取监控话题总数
        /// </summary>
        /// <returns></returns>
        public int GetTopicNum()
        {
            // Gives the same number as GetTotalMonitorTopic().Count without building the list.
            // ALiIotTopic is not counted.
            int num = 0;
            foreach (ComDevice dev in Com0DeviceGroup)
            {
                num += dev.MonitorTopicGroup.Count;
            }
            foreach (ComDevice dev in Com1DeviceGroup)
            {
                num += dev.MonitorTopicGroup.Count;
            }
            foreach (ComDevice dev in NetDeviceGroup)
            {
                num += dev.MonitorTopicGroup.Count;
            }
            return num;
        }
        /// <summary>
        /// 清除监控话题信息
        /// </summary>
        public void ClearMonitTopic()
        {
            // Empties each device's monitor topics and the Ali model topics. The devices
            // themselves and their write topics are kept.
            foreach (ComDevice dev in Com0DeviceGroup)
            {
                dev.MonitorTopicGroup.Clear();
            }
            foreach (ComDevice dev in Com1DeviceGroup)
            {
                dev.MonitorTopicGroup.Clear();
            }
            foreach (ComDevice dev in NetDeviceGroup)
            {
                dev.MonitorTopicGroup.Clear();
            }
            ALiIotTopic.Clear();
        }
        #endregion
    }
}
