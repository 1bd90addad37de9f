/*
 * Holds one gateway's settings in memory and moves them to and from the device's JSON.
 * LoadJsonInfo routes each received section, tagged by a ConfigType, either to a sub-object's own
 * LoadJsonInfo or to a small private loader here. SaveConfigInfo does the reverse: it builds a
 * "DeviceParam" property with one child object per requested ConfigType and has the matching saver
 * fill it. Device identity and the firmware version come from the ABoxBase in Basinfo, which must
 * be set before DeviceID, DevPassWord or VersionInfo are read. One shared instance is reached
 * through Init.
 */
using BoxV2_02_Aiot.Business.ConfigDoc.Config21;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows;

namespace BoxV2_02_Aiot.Business.ConfigDoc
{
    public class AboxInfo
    {
        private static AboxInfo _init = null;
        /// <summary>
        /// Each sub-object owns the JSON of one section and is filled and written through its own
        /// LoadJsonInfo and SaveConfigInfo.
        /// </summary>
        public NetWork Network = new NetWork();
        public LoginInfo Logininfo = new LoginInfo();
        public SerialTrans SerialParam = new SerialTrans();
        public VpnInfo VpnParam = new VpnInfo();
        public MqttUser UserMqtt = new MqttUser();
        public DevTopic TopicParam = new DevTopic();
        public EdgeData EdgeInfo = new EdgeData();
        public string LocalName { get; set; }
        public string DeviceID { get { return Basinfo.DeviceID; } }
        public string DevPassWord { get { return Basinfo.Password; } }
        /// <summary>
        /// Maps the three-part firmware version onto a protocol generation. Major 2 with minor 0
        /// splits at patch 19, so "V2.0.19" gives MQTT2_0_10 and "V2.0.20" gives MQTT2_0_20. Minors
        /// 1 to 3 each have their own value, and any other major or minor gives Other.
        /// </summary>
        public ABoxVersion VersionInfo
        {
            get
            {
                if (Basinfo.SoftVerArry[0] == 2)
                {
                    if (Basinfo.SoftVerArry[1] == 0)
                    {
                        if (Basinfo.SoftVerArry[2] <= 19)
                            return ABoxVersion.MQTT2_0_10;
                        else
                            return ABoxVersion.MQTT2_0_20;
                    }
                    else if (Basinfo.SoftVerArry[1] == 1)
                        return ABoxVersion.MQTT2_1_0;
                    else if (Basinfo.SoftVerArry[1] == 2)
                    {
                        // The Aiot firmware is a 2.2 build whose third version part is 10000.
                        if (Basinfo.SoftVerArry[2] == 10000)
                            return ABoxVersion.MQTT2_2_Aiot;
                        return ABoxVersion.MQTT2_2_0;
                    }
                    else if (Basinfo.SoftVerArry[1] == 3)
                        return ABoxVersion.MQTT2_3_0;
                }
                return ABoxVersion.Other;
            }
        }
        public ABoxBase Basinfo { get; set; }
        public bool IsEdgeComputer { get; set; } = false;
        public string LogLevel { get; set; }

        /// <summary>
        /// Sections with no case here, such as RTC, are ignored. The WifiScan reply is not parsed;
        /// the raw object is kept in JObjWifiScan.
        /// </summary>
        public void LoadJsonInfo(JObject jsobj, ConfigType config)
        {
            switch (config)
            {
                case ConfigType.InternetParam:
                    Network.LoadJsonInfo(jsobj);
                    break;
                case ConfigType.LoginService:
                    Logininfo.LoadJsonInfo(jsobj);
                    break;
                case ConfigType.SerialTransmit:
                    SerialParam.LoadJsonInfo(jsobj);
                    break;
                case ConfigType.VPNParam:
                    VpnParam.LoadJsonInfo(jsobj);
                    break;
                case ConfigType.MqttUserService:
                    UserMqtt.LoadJsonInfo(jsobj);
                    break;
                case ConfigType.DeviceTopic:
                    TopicParam.LoadJsonInfo(jsobj);
                    break;
                case ConfigType.LocalName:
                    LoadLanNameJson(jsobj);
                    break;
                case ConfigType.WifiScan:
                    JObjWifiScan = jsobj;
                    break;
                case ConfigType.MonitorCom0:
                    TopicParam.LoadCom0Json(jsobj);
                    break;
                case ConfigType.MonitorCom1:
                    TopicParam.LoadCom1Json(jsobj);
                    break;
                case ConfigType.EdgeComputer:
                    LoadEdgeEnableJson(jsobj);
                    break;
                case ConfigType.Log:
                    LoadLodJson(jsobj);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Expects a "DeviceName" key; if it is absent the indexer yields null and ToString throws.
        /// </summary>
        private void LoadLanNameJson(JObject jsobj)
        {
            LocalName = jsobj["DeviceName"].ToString();
        }
        /// <summary>
        /// jsobj must already sit under a JProperty, as the empty objects added by SaveConfigInfo
        /// do. The property's value is emptied and then swapped for a new object holding only
        /// "DeviceName", so the object passed in is no longer in the tree afterwards.
        /// SaveEdgeEnableConfig, SaveLogConfig and SaveRtcTimeConfig follow the same pattern.
        /// </summary>
        public void SaveLanNameConfig(JObject jsobj)
        {
            var newProJsonobj = jsobj.Parent as JProperty;
            (newProJsonobj.Value as JObject).RemoveAll();
            var netJProperty = new JProperty("DeviceName", LocalName);
            var netjsonobj = new JObject(netJProperty);
            newProJsonobj.Value = netjsonobj;
        }
        /// <summary>
        /// Builds a standalone "DeviceParam" whose "DeviceTopic" child holds only the COM0
        /// monitoring JSON; SaveCom1Config does the same for COM1.
        /// </summary>
        public JProperty SaveCom0Config()
        {
            var devJsonobj = new JObject(new JProperty(ConfigType.DeviceTopic.ToString(), TopicParam.CreatCom0Json()));
            return new JProperty("DeviceParam", devJsonobj);
        }
        public JProperty SaveCom1Config()
        {
            var devJsonobj = new JObject(new JProperty(ConfigType.DeviceTopic.ToString(), TopicParam.CreatCom1Json()));
            return new JProperty("DeviceParam", devJsonobj);
        }
        private void LoadEdgeEnableJson(JObject jsobj)
        {
            // The flag is stored as the text of a bool, "True" or "False", matching what
            // SaveEdgeEnableConfig writes; Convert.ToBoolean accepts either letter case.
            IsEdgeComputer = Convert.ToBoolean(jsobj["Enable"].ToString());
        }
        public void SaveEdgeEnableConfig(JObject jsobj)
        {
            var newProJsonobj = jsobj.Parent as JProperty;
            (newProJsonobj.Value as JObject).RemoveAll();
            var netJProperty = new JProperty("Enable", IsEdgeComputer.ToString());
            var netjsonobj = new JObject(netJProperty);
            newProJsonobj.Value = netjsonobj;
        }
        private void LoadLodJson(JObject jsobj)
        {
            LogLevel = jsobj["RecordLevel"].ToString();
        }
        public void SaveLogConfig(JObject jsobj)
        {
            var newProJsonobj = jsobj.Parent as JProperty;
            (newProJsonobj.Value as JObject).RemoveAll();
            var netJProperty = new JProperty("RecordLevel", LogLevel);
            var netjsonobj = new JObject(netJProperty);
            newProJsonobj.Value = netjsonobj;
        }
        /// <summary>
        /// The clock section takes the PC's local time at the moment the JSON is built, written as
        /// year-month-day and 24-hour hours:minutes:seconds.
        /// </summary>
        public void SaveRtcTimeConfig(JObject jsobj)
        {
            var newProJsonobj = jsobj.Parent as JProperty;
            (newProJsonobj.Value as JObject).RemoveAll();
            var netJProperty = new JProperty("Time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            var netjsonobj = new JObject(netJProperty);
            newProJsonobj.Value = netjsonobj;
        }
        /// <summary>
        /// Created on first read. Assigning replaces the shared instance, and assigning null makes
        /// the next read build a fresh one.
        /// </summary>
        public static AboxInfo Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new AboxInfo();
                }
                return _init;
            }
            set
            {
                _init = value;
            }
        }
        /// <summary>
        /// Raw wifi scan reply stored by LoadJsonInfo for callers to read.
        /// </summary>
        public JObject JObjWifiScan = null;

        /// <summary>
        /// Each requested type first gets an empty child object named after the enum, which the
        /// matching saver fills or replaces; types without a case keep that empty object.
        /// MonitorCom0 and MonitorCom1 return at once with their own separate property, leaving out
        /// everything built for earlier items and all later items. For example, [LocalName,
        /// MonitorCom0] yields only the COM0 topic JSON.
        /// </summary>
        public JProperty SaveConfigInfo(List<ConfigType> configs)
        {
            var devJsonobj = new JObject();
            var devJProperty = new JProperty("DeviceParam", devJsonobj);
            foreach (var item in configs)
            {
                // JObject.Add throws when the key already exists, so the list must not repeat a
                // ConfigType.
                devJsonobj.Add(new JProperty(item.ToString(), new JObject()));
                switch (item)
                {
                    case ConfigType.InternetParam:
                        Network.SaveConfigInfo(devJsonobj[item.ToString()] as JObject);
                        break;
                    case ConfigType.LoginService:
                        Logininfo.SaveConfigInfo(devJsonobj[item.ToString()] as JObject);
                        break;
                    case ConfigType.SerialTransmit:
                        SerialParam.SaveConfigInfo(devJsonobj[item.ToString()] as JObject);
                        break;
                    case ConfigType.VPNParam:
                        VpnParam.SaveConfigInfo(devJsonobj[item.ToString()] as JObject);
                        break;
                    case ConfigType.MqttUserService:
                        UserMqtt.SaveConfigInfo(devJsonobj[item.ToString()] as JObject);
                        break;
                    case ConfigType.DeviceTopic:
                        TopicParam.SaveConfigInfo(devJsonobj[item.ToString()] as JObject);
                        break;
                    case ConfigType.LocalName:
                        SaveLanNameConfig(devJsonobj[item.ToString()] as JObject);
                        break;
                    case ConfigType.MonitorCom0:
                        return SaveCom0Config();
                    case ConfigType.MonitorCom1:
                        return SaveCom1Config();
                    case ConfigType.EdgeComputer:
                        SaveEdgeEnableConfig(devJsonobj[item.ToString()] as JObject);
                        break;
                    case ConfigType.Log:
                        SaveLogConfig(devJsonobj[item.ToString()] as JObject);
                        break;
                    case ConfigType.RTC:
                        SaveRtcTimeConfig(devJsonobj[item.ToString()] as JObject);
                        break;
                    default:
                        break;
                }
            }
            return devJProperty;
        }
    }
}
