/*
 * Holds one gateway configuration in memory: the parameters of serial ports 0 and 1, the device
 * lists of the two serial ports and the network port, the cloud device model as raw JSON with its
 * monitored items, and a counter for new variable IDs. LoadJsonInfo fills every member from a full
 * configuration object. Callers then edit the lists. SaveConfigInfo rebuilds the whole tree
 * through CreatConfigJson and puts it in place of the old one. The query methods always walk the
 * ports in the same order: serial port 0, serial port 1, then the network port. Cloud monitored
 * items are loaded and saved only when the version is MQTT2_5_0 or later.
 */
using BasePublicLib.DevConfig.BoxV2._00;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BasePublicLib.DevConfig.BoxV2._02
{
    /// <summary>
    /// 配置文档包含串口 No.0、No.1 和网口 以及不同的配置列表
    /// 串口配置列表：
    /// 串口参数
    /// 采集设备配置列表
    /// 
    /// 网口配置列表：
    /// 采集设备配置列表
    /// 
    /// 阿里云配置列表：
    /// 阿里云设备模型及监控变量列表
    /// 
    /// </summary>
    public class DevTopic
    {
        /// <summary>
        /// Serial parameters stay as the raw strings read from or written to JSON. Nothing here
        /// parses them or checks their range, so null or malformed values pass straight through to
        /// the saved document.
        /// </summary>
        private string _com0baudrate;
        private string _com0databit;
        private string _com0checkbit;
        private string _com0stopbit;

        private string _com1baudrate;
        private string _com1databit;
        private string _com1checkbit;
        private string _com1stopbit;

        public string Com0BaudRate
        {
            get
            {
                return _com0baudrate;
            }

            set
            {
                _com0baudrate = value;
            }
        }

        public string Com0DataBit
        {
            get
            {
                return _com0databit;
            }

            set
            {
                _com0databit = value;
            }
        }

        public string Com0CheckBit
        {
            get
            {
                return _com0checkbit;
            }

            set
            {
                _com0checkbit = value;
            }
        }

        public string Com0StopBit
        {
            get
            {
                return _com0stopbit;
            }

            set
            {
                _com0stopbit = value;
            }
        }

        /// <summary>
        /// Port 1 mirrors port 0 field for field. LoadCom1Json and CreatCom1Json read and write
        /// these values in the same shape that LoadCom0Json and CreatCom0Json use for port 0.
        /// </summary>
        public string Com1BaudRate
        {
            get
            {
                return _com1baudrate;
            }

            set
            {
                _com1baudrate = value;
            }
        }

        public string Com1DataBit
        {
            get
            {
                return _com1databit;
            }

            set
            {
                _com1databit = value;
            }
        }

        public string Com1CheckBit
        {
            get
            {
                return _com1checkbit;
            }

            set
            {
                _com1checkbit = value;
            }
        }

        public string Com1StopBit
        {
            get
            {
                return _com1stopbit;
            }

            set
            {
                _com1stopbit = value;
            }
        }

        // 串口一 拖拽采集设备列表
        public List<ComDevice> Com0DeviceGroup = new List<ComDevice>();

        // 串口二 拖拽采集设备列表
        public List<ComDevice> Com1DeviceGroup = new List<ComDevice>();

        // 网口 拖拽采集设备列表
        public List<ComDevice> NetDeviceGroup = new List<ComDevice>();

        // 阿里云配置文档
        public JProperty AliIotModle = new JProperty("AliDevModel", new JObject());

        /// <summary>
        /// Cloud monitored items that belong to no device. LoadAliInitMonitTopic fills them from
        /// AliDevModel.MonitorList and SaveALiInitTopic writes them back there. ClearMonitTopic
        /// empties them, and GetAliIotInfoObj merges them after the device variables.
        /// </summary>
        public List<ComTopic> ALiIotTopic = new List<ComTopic>();

        private List<AliTopic> _alitopicList;

        /// <summary>
        /// The list is created on first read, so the getter never returns null even after null is
        /// assigned. This list is neither loaded nor saved by this class.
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

        // 配置文件中 采集变量中的最大变量ID
        public ulong MaxOffset { get; set; }

        /// <summary>
        /// The ID joins the device ID, the result of GetRandString(1) and the current counter, then
        /// advances the counter. For example, with MaxOffset at 7 the ID ends in "7" and MaxOffset
        /// becomes 8. The counter is saved as TopicOffset.MaxOffset, so it keeps counting across a
        /// save and reload.
        /// </summary>
        public string CreateNewTopicCmdId()
        {
            string cmdId = AboxInfo21.Init.DeviceID + StringFormat.GetRandString(1) + MaxOffset.ToString();
            MaxOffset = MaxOffset + 1;
            return cmdId;
        }

        /// <summary>
        /// 加载设备数据
        /// </summary>
        /// <param name="devjb"></param>
        /// <param name="devGroup"></param>
        private void LoadDevJsonInfo(JObject devjb, List<ComDevice> devGroup)
        {
            // 清空设备列表
            devGroup.Clear();
            // Each child of a DeviceList object is one property, such as "Device1", whose value is
            // the device object. The property names are ignored; only their order carries over
            // into the list order.
            foreach (var dev in devjb.Children())
            {
                JObject jsonPr = (dev as JProperty).Value as JObject;
                ComDevice comdev = new ComDevice();

                // Every DeviceParam key must be present. A missing key yields a null token, and
                // calling ToString on it throws before the device is added.
                comdev.ProtocolFileName = jsonPr["DeviceParam"]["ProtocolFileName"].ToString();
                comdev.DeviceName = jsonPr["DeviceParam"]["DeviceName"].ToString();
                comdev.Protocol = jsonPr["DeviceParam"]["Protocol"].ToString();
                comdev.DeviceStation = jsonPr["DeviceParam"]["DeviceStation"].ToString();

                // 网口中配置IP 和 port
                comdev.NetIP = jsonPr["DeviceParam"]["NetIp"].ToString();
                // NetIp and NetPort are read for serial-port devices as well, so every stored
                // device must carry both keys, even if they are empty.
                comdev.NetPort = jsonPr["DeviceParam"]["NetPort"].ToString();

                comdev.SerialNo = jsonPr["DeviceParam"]["SerialNo"].ToString();
                comdev.LinkFlag = jsonPr["DeviceParam"]["LinkFlag"].ToString();
                comdev.HighAndLow = jsonPr["DeviceParam"]["HighAndLow"].ToString();

                // Both variable lists are parsed by ComDevice itself. The write list is read under
                // the key "WirteList", spelled exactly as it stands, so any stored file must use
                // that spelling.
                JArray topicjsArry = jsonPr["MonitorList"]["Topic"] as JArray;
                comdev.LoadTopicJsonInfo(topicjsArry);
                JArray writetopic = jsonPr["WirteList"]["Topic"] as JArray;
                comdev.LoadWriteTopicJson(writetopic);
                // The group was cleared first. If one device throws partway through, the group
                // keeps only the devices loaded before it, not the old contents.
                devGroup.Add(comdev);
            }
        }

        private void LoadAliInitMonitTopic(JArray topicjs)
        {
            // Clearing first makes a reload replace the items instead of appending a second copy.
            ALiIotTopic.Clear();
            foreach (var topic in topicjs)
            {
                JObject jsontopic = topic as JObject;
                ComTopic comdevTopic = new ComTopic();
                // Every key read below must exist, or ToString on the missing token throws.
                comdevTopic.CmdID = jsontopic["CmdID"].ToString();
                comdevTopic.CmdName = jsontopic["CmdName"].ToString();
                comdevTopic.CmdType = jsontopic["CmdType"].ToString();
                comdevTopic.ObjName = jsontopic["ObjName"].ToString();
                comdevTopic.ObjFormat = jsontopic["ObjFormat"].ToString();
                comdevTopic.ObjOffset = jsontopic["ObjOffset"].ToString();
                comdevTopic.ShowObj = jsontopic["ShowObj"].ToString();
                comdevTopic.ABoxObj = jsontopic["ABoxObj"].ToString();
                comdevTopic.ABoxOffset = jsontopic["ABoxOffset"].ToString();
                comdevTopic.MqttType = jsontopic["MqttType"].ToString();
                comdevTopic.MqttNum = jsontopic["MqttNum"].ToString();
                comdevTopic.PublishMode = jsontopic["PublishMode"].ToString();
                comdevTopic.Triggermode = jsontopic["TriggerMode"].ToString();
                comdevTopic.Intervaltime = jsontopic["IntervalTime"].ToString();
                comdevTopic.Minvalue = jsontopic["MinValue"].ToString();
                comdevTopic.Maxvalue = jsontopic["MaxValue"].ToString();
                comdevTopic.SizeRelation = jsontopic["SizeRelation"].ToString();
                comdevTopic.Note = jsontopic["Note"].ToString();
                // Cache must be the text "True" or "False" in either case, which is what
                // SaveALiInitTopic writes through bool.ToString. Any other text makes
                // Convert.ToBoolean throw a FormatException.
                comdevTopic.IsCache = Convert.ToBoolean(jsontopic["Cache"].ToString());


                // The extra fields depend on the version. MQTT2_2_0 reads only ALiID. MQTT2_5_0
                // and later read AliType, AliTypeID and AliItemID. Any other version reads none of
                // them and leaves them at the defaults of ComTopic.
                if (AboxInfo21.Init.VersionInfo == ABoxVersion.MQTT2_2_0)
                {
                    comdevTopic.ALiID = jsontopic["ALiID"].ToString();
                }
                else if (AboxInfo21.Init.VersionInfo >= ABoxVersion.MQTT2_5_0)
                {
                    comdevTopic.AliType = jsontopic["AliType"].ToString();
                    comdevTopic.AliTypeID = jsontopic["AliTypeID"].ToString();
                    comdevTopic.AliItemID = jsontopic["AliItemID"].ToString();
                }

                ALiIotTopic.Add(comdevTopic);
            }
        }

        /// <summary>
        /// 加载所有配置信息
        /// </summary>
        /// <param name="jsobj"></param>
        public void LoadJsonInfo(JObject jsobj)
        {
            // MaxOffset must be non-negative integer text within ulong range. Anything else makes
            // Convert.ToUInt64 throw before any port is loaded.
            MaxOffset = Convert.ToUInt64(jsobj["TopicOffset"]["MaxOffset"].ToString());
            Com0BaudRate = jsobj["SerialPort0"]["SerialParam"]["BaudRate"].ToString();
            Com0DataBit = jsobj["SerialPort0"]["SerialParam"]["DataBit"].ToString();
            Com0CheckBit = jsobj["SerialPort0"]["SerialParam"]["CheckBit"].ToString();
            Com0StopBit = jsobj["SerialPort0"]["SerialParam"]["StopBit"].ToString();

            Com1BaudRate = jsobj["SerialPort1"]["SerialParam"]["BaudRate"].ToString();
            Com1DataBit = jsobj["SerialPort1"]["SerialParam"]["DataBit"].ToString();
            Com1CheckBit = jsobj["SerialPort1"]["SerialParam"]["CheckBit"].ToString();
            Com1StopBit = jsobj["SerialPort1"]["SerialParam"]["StopBit"].ToString();

            // If a DeviceList is missing or is not an object, the as cast gives null, and
            // LoadDevJsonInfo then throws on devjb.Children().
            JObject com0dev = jsobj["SerialPort0"]["DeviceList"] as JObject;
            JObject com1dev = jsobj["SerialPort1"]["DeviceList"] as JObject;
            JObject netdev = jsobj["NetworkPort"]["DeviceList"] as JObject;
            LoadDevJsonInfo(com0dev, Com0DeviceGroup);
            LoadDevJsonInfo(com1dev, Com1DeviceGroup);
            LoadDevJsonInfo(netdev, NetDeviceGroup);
            // The model object is kept as raw JSON. CreatConfigJson later edits it in place,
            // replacing only its MonitorList and keeping every other key unchanged.
            AliIotModle.Value = jsobj["AliDevModel"] as JObject;

            // For versions below MQTT2_5_0, ALiIotTopic is not cleared here, so it keeps whatever
            // it held before this load.
            if (AboxInfo21.Init.VersionInfo >= ABoxVersion.MQTT2_5_0)
            {
                // 加载阿里云监控列表
                JArray aliTopicArry = jsobj["AliDevModel"]["MonitorList"]["Topic"] as JArray;
                LoadAliInitMonitTopic(aliTopicArry);
            }


        }

        /// <summary>
        /// Reads only the SerialPort0 parameters and leaves the device lists untouched. It expects
        /// the shape that CreatCom0Json produces.
        /// </summary>
        public void LoadCom0Json(JObject jsobj)
        {
            Com0BaudRate = jsobj["SerialPort0"]["SerialParam"]["BaudRate"].ToString();
            Com0DataBit = jsobj["SerialPort0"]["SerialParam"]["DataBit"].ToString();
            Com0CheckBit = jsobj["SerialPort0"]["SerialParam"]["CheckBit"].ToString();
            Com0StopBit = jsobj["SerialPort0"]["SerialParam"]["StopBit"].ToString();
        }

        /// <summary>
        /// Same as LoadCom0Json, but for SerialPort1. It expects the shape that CreatCom1Json
        /// produces.
        /// </summary>
        public void LoadCom1Json(JObject jsobj)
        {
            Com1BaudRate = jsobj["SerialPort1"]["SerialParam"]["BaudRate"].ToString();
            Com1DataBit = jsobj["SerialPort1"]["SerialParam"]["DataBit"].ToString();
            Com1CheckBit = jsobj["SerialPort1"]["SerialParam"]["CheckBit"].ToString();
            Com1StopBit = jsobj["SerialPort1"]["SerialParam"]["StopBit"].ToString();
        }

        /// <summary>
        /// 保存配置信息到文档对象中更新
        /// </summary>
        /// <param name="jsobj">旧配置文档</param>
        public void SaveConfigInfo(JObject jsobj)
        {
            // jsobj must be the value of a JProperty, or newConfig is null and the next line
            // throws. The old value is emptied, and the freshly built object is then set under the
            // same property name, so the surrounding document keeps its key.
            JProperty newConfig = jsobj.Parent as JProperty;
            (newConfig.Value as JObject).RemoveAll();

            // 新建一个配置文档对象
            JObject configObj = CreatConfigJson();

            // 覆盖原生配置文档根节点对象
            newConfig.Value = configObj;
        }

        // 创建阿里云配置列表
        private JProperty SaveALiInitTopic()
        {
            // For versions below MQTT2_5_0 this returns null, which tells CreatConfigJson to leave
            // MonitorList out of the model entirely.
            if (AboxInfo21.Init.VersionInfo >= ABoxVersion.MQTT2_5_0)
            {
                JArray topiclist = new JArray();
                foreach (ComTopic tp in ALiIotTopic)
                {
                    JProperty CmdID = new JProperty("CmdID", tp.CmdID);
                    JProperty CmdName = new JProperty("CmdName", tp.CmdName);
                    JProperty CmdType = new JProperty("CmdType", tp.CmdType);
                    JProperty ObjName = new JProperty("ObjName", tp.ObjName);
                    JProperty ObjFormat = new JProperty("ObjFormat", tp.ObjFormat);
                    JProperty ObjOffset = new JProperty("ObjOffset", tp.ObjOffset);
                    JProperty ShowObj = new JProperty("ShowObj", tp.ShowObj);
                    JProperty ABoxObj = new JProperty("ABoxObj", tp.ABoxObj);
                    JProperty ABoxOffset = new JProperty("ABoxOffset", tp.ABoxOffset);
                    JProperty MqttType = new JProperty("MqttType", tp.MqttType);
                    JProperty MqttNum = new JProperty("MqttNum", tp.MqttNum);
                    JProperty PublishMode = new JProperty("PublishMode", tp.PublishMode);
                    JProperty TriggerMode = new JProperty("TriggerMode", tp.Triggermode);
                    JProperty IntervalTime = new JProperty("IntervalTime", tp.Intervaltime);
                    JProperty MinValue = new JProperty("MinValue", tp.Minvalue);
                    JProperty MaxValue = new JProperty("MaxValue", tp.Maxvalue);
                    JProperty SizeRelation = new JProperty("SizeRelation", tp.SizeRelation);
                    JProperty Note = new JProperty("Note", tp.Note);
                    // The bool is stored as text ("True" or "False") so that LoadAliInitMonitTopic
                    // can read it back through Convert.ToBoolean.
                    JProperty Cache = new JProperty("Cache", tp.IsCache.ToString());
                    JProperty ALiID = new JProperty("ALiID", tp.ALiID);
                    JProperty AliType = new JProperty("AliType", tp.AliType);
                    JProperty AliTypeID = new JProperty("AliTypeID", tp.AliTypeID);
                    JProperty AliItemID = new JProperty("AliItemID", tp.AliItemID);

                    // The properties appear in the saved object in the order they are added here.
                    JObject topicObj = new JObject();
                    topicObj.Add(CmdID);
                    topicObj.Add(CmdName);
                    topicObj.Add(CmdType);
                    topicObj.Add(ObjName);
                    topicObj.Add(ObjFormat);
                    topicObj.Add(ObjOffset);
                    topicObj.Add(ShowObj);
                    topicObj.Add(ABoxObj);
                    topicObj.Add(ABoxOffset);
                    topicObj.Add(MqttType);
                    topicObj.Add(MqttNum);
                    topicObj.Add(PublishMode);
                    topicObj.Add(TriggerMode);
                    topicObj.Add(IntervalTime);
                    topicObj.Add(MinValue);
                    topicObj.Add(MaxValue);
                    topicObj.Add(SizeRelation);
                    topicObj.Add(Note);
                    topicObj.Add(Cache);
                    topicObj.Add(AliType);
                    topicObj.Add(AliTypeID);
                    topicObj.Add(AliItemID);
                    topiclist.Add(topicObj);
                }

                // Wraps the items as {"MonitorList":{"Topic":[...]}}, the same path that
                // LoadJsonInfo reads them from under AliDevModel.
                JProperty topic = new JProperty("Topic", topiclist);

                JObject monitlistobj = new JObject(topic);
                return new JProperty("MonitorList", monitlistobj);
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// 创建一个新的配置文档
        /// </summary>
        /// <returns></returns>
        private JObject CreatConfigJson()
        {
            // Builds each port's SerialParam from the current string values. A property that was
            // never set is written as a JSON null.
            JProperty Com0BaudRate = new JProperty("BaudRate", this.Com0BaudRate);
            JProperty Com0DataBit = new JProperty("DataBit", this.Com0DataBit);
            JProperty Com0CheckBit = new JProperty("CheckBit", this.Com0CheckBit);
            JProperty Com0StopBit = new JProperty("StopBit", this.Com0StopBit);

            JProperty Com1BaudRate = new JProperty("BaudRate", this.Com1BaudRate);
            JProperty Com1DataBit = new JProperty("DataBit", this.Com1DataBit);
            JProperty Com1CheckBit = new JProperty("CheckBit", this.Com1CheckBit);
            JProperty Com1StopBit = new JProperty("StopBit", this.Com1StopBit);

            // Both serial ports use the same property name, "SerialParam". They stay apart because
            // each one is added to its own SerialPort object.
            JProperty Com0Param = new JProperty("SerialParam", new JObject());
            JProperty Com1Param = new JProperty("SerialParam", new JObject());

            (Com0Param.Value as JObject).Add(Com0BaudRate);
            (Com0Param.Value as JObject).Add(Com0DataBit);
            (Com0Param.Value as JObject).Add(Com0CheckBit);
            (Com0Param.Value as JObject).Add(Com0StopBit);

            (Com1Param.Value as JObject).Add(Com1BaudRate);
            (Com1Param.Value as JObject).Add(Com1DataBit);
            (Com1Param.Value as JObject).Add(Com1CheckBit);
            (Com1Param.Value as JObject).Add(Com1StopBit);

            JProperty Com0Devlist = new JProperty("DeviceList", new JObject());
            JProperty SerialPort0 = new JProperty("SerialPort0", new JObject());
            (SerialPort0.Value as JObject).Add(Com0Param);
            (SerialPort0.Value as JObject).Add(Com0Devlist);

            // 先添加采集设备
            // 串口一 添加设备
            int devid = 1;
            foreach (ComDevice dev in Com0DeviceGroup)
            {
                // Devices are keyed "Device1", "Device2" and so on, in list order. The counter
                // keeps the keys unique within the object, which JObject.Add requires. The loader
                // ignores these names and keeps the order, so a round trip keeps the device order.
                JProperty devobj = new JProperty("Device" + devid++.ToString(), dev.SaveDevTopicInfo());
                (Com0Devlist.Value as JObject).Add(devobj);
            }





            // The counter restarts at 1 for each port, so "Device1" can appear under every port
            // without clashing.
            JProperty Com1Devlist = new JProperty("DeviceList", new JObject());
            JProperty SerialPort1 = new JProperty("SerialPort1", new JObject());
            (SerialPort1.Value as JObject).Add(Com1Param);
            (SerialPort1.Value as JObject).Add(Com1Devlist);
            // 串口二 添加设备
            devid = 1;
            foreach (ComDevice dev in Com1DeviceGroup)
            {
                JProperty devobj = new JProperty("Device" + devid++.ToString(), dev.SaveDevTopicInfo());
                (Com1Devlist.Value as JObject).Add(devobj);
            }

            // The network port has no SerialParam, only its DeviceList, which matches what
            // LoadJsonInfo reads from NetworkPort.
            JProperty Netdevlist = new JProperty("DeviceList", new JObject());
            JProperty Networkport = new JProperty("NetworkPort", new JObject());
            (Networkport.Value as JObject).Add(Netdevlist);

            devid = 1;
            foreach (ComDevice dev in NetDeviceGroup)
            {
                JProperty devobj = new JProperty("Device" + devid++.ToString(), dev.SaveDevTopicInfo());
                (Netdevlist.Value as JObject).Add(devobj);
            }

            // 保存最大变量ID
            JProperty topicOffset = new JProperty("TopicOffset", new JObject());
            // The counter is stored as a string and parsed back with Convert.ToUInt64 by
            // LoadJsonInfo.
            JProperty maxOffset = new JProperty("MaxOffset", this.MaxOffset.ToString());
            (topicOffset.Value as JObject).Add(maxOffset);

            // 放入阿里云监控数据
            JProperty monit = SaveALiInitTopic();
            // The model object is changed in place. If AliDevModel was missing on load, this value
            // is null and Remove throws. When SaveALiInitTopic returns null, the saved model has
            // no MonitorList at all.
            JObject alimodle = AliIotModle.Value as JObject;
            // 移除旧节点
            alimodle.Remove("MonitorList");
            if (monit != null)
            {
                alimodle.Add(monit);
            }

            // The top-level order is TopicOffset, SerialPort0, SerialPort1, NetworkPort,
            // AliDevModel. These are the five keys that LoadJsonInfo reads.
            JObject configObj = new JObject();
            configObj.Add(topicOffset);
            configObj.Add(SerialPort0);
            configObj.Add(SerialPort1);
            configObj.Add(Networkport);
            configObj.Add(AliIotModle);
            return configObj;
        }

        /// <summary>
        /// Produces {"SerialPort0":{"SerialParam":{...}}} with only the four parameters and no
        /// device list. This is exactly the shape that LoadCom0Json reads.
        /// </summary>
        public JObject CreatCom0Json()
        {
            JProperty Com0BaudRate = new JProperty("BaudRate", this.Com0BaudRate);
            JProperty Com0DataBit = new JProperty("DataBit", this.Com0DataBit);
            JProperty Com0CheckBit = new JProperty("CheckBit", this.Com0CheckBit);
            JProperty Com0StopBit = new JProperty("StopBit", this.Com0StopBit);
            JProperty Com0Param = new JProperty("SerialParam", new JObject());
            (Com0Param.Value as JObject).Add(Com0BaudRate);
            (Com0Param.Value as JObject).Add(Com0DataBit);
            (Com0Param.Value as JObject).Add(Com0CheckBit);
            (Com0Param.Value as JObject).Add(Com0StopBit);
            JProperty SerialPort0 = new JProperty("SerialPort0", new JObject());
            (SerialPort0.Value as JObject).Add(Com0Param);


            JObject configObj = new JObject();

            configObj.Add(SerialPort0);
            return configObj;
        }

        /// <summary>
        /// Same shape as CreatCom0Json, but under "SerialPort1", for use with LoadCom1Json.
        /// </summary>
        public JObject CreatCom1Json()
        {
            JProperty Com1BaudRate = new JProperty("BaudRate", this.Com1BaudRate);
            JProperty Com1DataBit = new JProperty("DataBit", this.Com1DataBit);
            JProperty Com1CheckBit = new JProperty("CheckBit", this.Com1CheckBit);
            JProperty Com1StopBit = new JProperty("StopBit", this.Com1StopBit);
            JProperty Com1Param = new JProperty("SerialParam", new JObject());
            (Com1Param.Value as JObject).Add(Com1BaudRate);
            (Com1Param.Value as JObject).Add(Com1DataBit);
            (Com1Param.Value as JObject).Add(Com1CheckBit);
            (Com1Param.Value as JObject).Add(Com1StopBit);
            JProperty SerialPort1 = new JProperty("SerialPort1", new JObject());
            (SerialPort1.Value as JObject).Add(Com1Param);
            JObject configObj = new JObject();

            configObj.Add(SerialPort1);
            return configObj;
        }


        //--------------------------------------------------

        /// <summary>
        /// 获取采集拖拽上传变量的个数
        /// </summary>
        /// <returns></returns>
        public int GetTopicNum()
        {
            // Counts only the monitor variables of devices on all three ports. Write variables and
            // the cloud-only ALiIotTopic items are not included. With no devices it returns 0.
            int Monittotalnum = 0;
            foreach (ComDevice dev in Com0DeviceGroup)
            {
                Monittotalnum += dev.MonitorTopicGroup.Count;
            }

            foreach (ComDevice dev in Com1DeviceGroup)
            {
                Monittotalnum += dev.MonitorTopicGroup.Count;
            }

            foreach (ComDevice dev in NetDeviceGroup)
            {
                Monittotalnum += dev.MonitorTopicGroup.Count;
            }

            return Monittotalnum;
        }

        /// <summary>
        /// 清空全部上行变量
        /// </summary>
        /// <returns></returns>
        public void ClearMonitTopic()
        {
            // Empties every device's monitor list but keeps the devices and their write lists.
            // MaxOffset is left unchanged, so IDs created afterwards do not reuse old counter
            // values.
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

            // 清空全部已经注册的变量
            ALiIotTopic.Clear();
        }

        public List<ComDevice> GetTotalDevice()
        {
            // The list is new, but it holds the same device objects. RefushDevFlag relies on this,
            // because the flags it sets on these entries change the configuration itself.
            List<ComDevice> totaldevlist = new List<ComDevice>();

            foreach (ComDevice dev in Com0DeviceGroup)
            {
                totaldevlist.Add(dev);
            }

            foreach (ComDevice dev in Com1DeviceGroup)
            {
                totaldevlist.Add(dev);
            }

            foreach (ComDevice dev in NetDeviceGroup)
            {
                totaldevlist.Add(dev);
            }

            return totaldevlist;
        }
        

        private void RefreshDevSDFlag(List<ComDevice> totaldevlist)
        {
            // Overwrites every flag with consecutive numbers starting at 1000, in port order. For
            // example, three devices become 1000, 1001 and 1002, whatever flags they had before.
            int stdflag = 1000;
            foreach (ComDevice comdev in totaldevlist)
            {
                comdev.LinkFlag = stdflag.ToString();
                stdflag++;
            }
        }

        /// <summary>
        /// 刷新设备 绝对地址
        /// 初始：重复设备地址从1000依次叠加
        /// 已刷新：相同地址有效，新设备地址初始化，按照大小，从大排到小，小的往大的叠加
        /// </summary>
        public void RefushDevFlag()
        {
            // With no devices at all, nothing is changed.
            List<ComDevice> totaldevlist = GetTotalDevice();
            if (totaldevlist.Count > 0)
            {
                // applyflag collects the flags already seen as text such as "1000--1003--".
                // maxflag ends as the highest valid flag found, but never less than 1000.
                string applyflag = "";
                bool isrep = false;
                int maxflag = 1000;
                foreach (ComDevice comdev in totaldevlist)
                {
                    // Valid flags lie in the range 1000 to 1999. A repeated valid flag, or any
                    // flag of 2000 or more, stops the scan and forces a full renumbering. Flags
                    // below 1000 are skipped here and assigned in the else branch below.
                    if (comdev.LinkFlagInt >= 1000 && comdev.LinkFlagInt < 2000)
                    {
                        if (!applyflag.Contains(comdev.LinkFlagInt.ToString() + "--"))
                        {
                            applyflag += comdev.LinkFlagInt.ToString() + "--";
                            if (maxflag < comdev.LinkFlagInt)
                            {
                                maxflag = comdev.LinkFlagInt;
                            }
                        }
                        else
                        {
                            isrep = true;
                            break;
                        }
                    }
                    else if (comdev.LinkFlagInt >= 2000)
                    {
                        isrep = true;
                        break;
                    }
                }

                // Example: flags 1000, 1000, 5 contain a repeat, so all three become 1000, 1001
                // and 1002. Flags 1000, 1005, 0 have no repeat, so only the last one changes, to
                // 1006.
                if (isrep)
                {
                    RefreshDevSDFlag(totaldevlist);
                }
                else
                {

                    // Each flag below 1000 gets the next number after the highest one. Because
                    // maxflag never starts below 1000, devices that all have flag 0 become 1001,
                    // 1002 and so on, never 1000.
                    foreach (ComDevice comdev in totaldevlist)
                    {
                        if (comdev.LinkFlagInt < 1000)
                        {
                            maxflag++;
                            comdev.LinkFlag = maxflag.ToString();
                        }
                    }
                }
            }

        }

        /// <summary>
        /// 获取全部采集上行变量表
        /// </summary>
        /// <returns></returns>
        public List<ComTopic> GetTotalMonitorTopic()
        {
            // The result lists variables device by device, in port order, and each device's
            // variables in their stored order. The variable objects are shared with the devices.
            List<ComDevice> totaldevlist = GetTotalDevice();
            List<ComTopic> totaltopic = new List<ComTopic>();
            // 统计所有采集拖拽上传变量
            foreach (ComDevice comdev in totaldevlist)
            {
                foreach (ComTopic topic in comdev.MonitorTopicGroup)
                {
                    totaltopic.Add(topic);
                }
            }
            return totaltopic;
        }

        /// <summary>
        /// 获取下行变量表
        /// </summary>
        /// <returns></returns>
        public List<WriteTopic> GetTotalWriteTopic()
        {
            // Same flattening as GetTotalMonitorTopic, but it collects each device's write
            // variables.
            List<ComDevice> totaldevlist = GetTotalDevice();
            List<WriteTopic> totaltopic = new List<WriteTopic>();
            // 统计所有下行变量
            foreach (ComDevice comdev in totaldevlist)
            {
                foreach (WriteTopic topic in comdev.WriteTopicGroup)
                {
                    totaltopic.Add(topic);
                }
            }
            return totaltopic;
        }
    }
}
