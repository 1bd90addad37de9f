using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace BoxUser.Business
{
    public class MqttBaseInfo
    {
        private static MqttBaseInfo _init;
        public static MqttBaseInfo Init
        {
            set
            {
                _init = value;
            }
            get
            {
                if (_init == null)
                {
                    _init = new MqttBaseInfo();
                }
                return _init;
            }
        }

        static bool IsInit = false;
        private object tasklock = new object();
        public Dictionary<string, Resource.Style.TreeViewStyle.DevListMode> TaskGroup = new Dictionary<string, Resource.Style.TreeViewStyle.DevListMode>();
        public List<string> subtopiclist = new List<string>();
        private MqttComObj mqttComObj;
        public MqttBaseInfo()
        {
            if (!IsInit)
            {
                Thread th = new Thread(MqttRefreshDeviceBaseInfo);
                th.IsBackground = true;
                th.Start();
                IsInit = true;
            }
        }
        /// <summary>
        /// Mqtt刷新管理线程
        /// </summary>
        private void MqttRefreshDeviceBaseInfo()
        {
            while (true)
            {
                try
                {
                    if (TaskGroup.Count > 0)
                    {
                        if (mqttComObj == null)
                        {
                            mqttComObj = new MqttComObj();
                            mqttComObj.Client = new MqttClient(BasePublicLib.Data.ParamLoad.Init.MqttHost, BasePublicLib.Data.ParamLoad.Init.MqttPort, false, null, null, MqttSslProtocols.None);
                        }
                        if (mqttComObj.Client.IsConnected)
                        {
                            byte[] qosLevels = new byte[] { MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE };
                            lock (this.tasklock)
                            {
                                foreach (var item in TaskGroup)
                                {
                                    string subtopic = item.Key + item.Value.DevPassWord + "/Deviceinfo";
                                    if (!subtopiclist.Contains(subtopic))
                                    {
                                        string[] subscribeTopics = new string[] { subtopic };
                                        mqttComObj.Client.Subscribe(subscribeTopics, qosLevels);
                                        subtopiclist.Add(subtopic);
                                    }
                                }
                            }
                        }
                        else
                        {
                            mqttComObj.Client.Connect("", "mqttuser", "YOUR_MQTT_PASSWORD");
                            mqttComObj.Client.MqttMsgPublishReceived -= this.MqttReciveMsg;
                            mqttComObj.Client.MqttMsgPublishReceived += this.MqttReciveMsg;
                            subtopiclist.Clear();
                        }
                        Thread.Sleep(100);
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }
                }
                catch (Exception ex)
                {
                    Thread.Sleep(2000);
                }
            }
        }
        /// <summary>
        /// Mqtt信息回调函数
        /// </summary>
        private void MqttReciveMsg(object sender, MqttMsgPublishEventArgs e)
        {
            try
            {
                string id = e.Topic.Substring(0, 17);
                string resstr = System.Text.Encoding.UTF8.GetString(e.Message);
                JObject item = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(resstr);
                lock (this.tasklock)
                if (e.Topic.Contains("Deviceinfo") && TaskGroup.ContainsKey(id))
                {
                    ConfigDoc.ABoxBase boxbase = new ConfigDoc.ABoxBase();
                    boxbase.LocalName = item["ABoxInfo"]["LocalName"].ToString();
                    boxbase.Iccid = item["ABoxInfo"]["ICCID"].ToString();
                    boxbase.DeviceType = item["ABoxInfo"]["DeviceType"].ToString();
                    boxbase.WorkMode = item["ABoxInfo"]["Workmode"].ToString();
                    boxbase.Priority = item["ABoxInfo"]["Priority"].ToString();
                    boxbase.DeviceID = item["ABoxInfo"]["DeviceID"].ToString();
                    boxbase.DeviceIP = "";
                    boxbase.HardVersion = item["ABoxInfo"]["HardVersion"].ToString();
                    boxbase.SoftVersion = item["ABoxInfo"]["SoftVersion"].ToString();
                    boxbase.CustomerID = item["ABoxInfo"]["CustomerID"].ToString();
                    boxbase.CustomerVersion = item["ABoxInfo"]["CustomerVersion"].ToString();
                    boxbase.RefreshShowInfo();
                    TaskGroup[id].BaseInfo = boxbase;
                    TaskGroup[id].Version = boxbase.SoftVersion;
                    TaskGroup[id].IsRead = true;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// 释放掉Mqtt的控件
        /// </summary>
        public void Dispose()
        {
            try
            {
                lock (this.tasklock)
                {
                    TaskGroup.Clear();
                }
                mqttComObj.Dispose();
                mqttComObj = null;
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// 获取设备信息
        /// </summary>
        /// <param name="device"></param>
        public void ReadBaseInfoByMqtt(Resource.Style.TreeViewStyle.DevListMode device)
        {
            try
            {
                if (device.OnLineInfo.Type == 1)
                {
                    lock (this.tasklock)
                    {
                        if (!TaskGroup.ContainsKey(device.DevID))
                            TaskGroup.Add(device.DevID, device);
                    }
                }
                else
                {
                    //HMIV1设备通过HMI协议读取基本信息
                    if (device.OnLineInfo.Type == 10)
                    {
                        HmiCommunication.HmiInfo hmidevinfo = HmiCommV1.Init.GetDeviceInfo(device.DevID, device.DevPassWord);
                        ConfigDoc.ABoxBase boxbase = new ConfigDoc.ABoxBase();
                        boxbase.DeviceID = hmidevinfo.DeviceID;
                        boxbase.LocalName = hmidevinfo.DevName;
                        boxbase.DeviceType = hmidevinfo.DevType;
                        boxbase.HmiWorkModeNum = hmidevinfo.NetWork;
                        boxbase.Iccid = hmidevinfo.Iccid;
                        boxbase.HardVersion = hmidevinfo.HardVersion;
                        boxbase.SoftVersion = hmidevinfo.SoftVersion;
                        boxbase.VersionInfo= hmidevinfo.HardVersion+"/"+hmidevinfo.SoftVersion;
                        device.BaseInfo = boxbase;
                        device.IsRead = true;
                    }
                }
            }
            catch(Exception ex)
            {
            }
        }
    }
}
