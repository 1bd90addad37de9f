/*
 * Bridges data boxes reached through an MQTT broker to the OPC tag layer. StartTask connects once
 * and then starts a background thread that reconnects when needed and, roughly every three
 * minutes, asks each box in GlobalBase.BoxInfoList for a full data dump. Incoming messages are
 * routed by topic suffix. A box's order list first builds its tags and sets IsGetTopic, and only
 * after that are published values and write replies for that box accepted. MqttWriteValue converts
 * a value to the tag's declared type and publishes it to the box's write topic.
 */
using System;
using System.Collections.Generic;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Text;
using System.Threading;

namespace ZenriFen.Business
{
    public class MqttComTask
    {
        private static MqttComTask _init;
        /// <summary>
        /// Created lazily on the first read of Init; the setter lets another instance replace it.
        /// </summary>
        public static MqttComTask Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new MqttComTask();
                }
                return _init;
            }
            set => _init = value;
        }
        /// <summary>
        /// Holds the broker credentials and the client object that every publish and subscribe goes
        /// through; ClientObj is assigned only in StartTask.
        /// </summary>
        public MqttClientInfo MqttDataClient= new MqttClientInfo() ;

        /// <summary>
        /// Held while HandTopicList creates a box's tags, so the tags from one configlist message
        /// are created together.
        /// </summary>
        private object DataLock= new object();

        /// <summary>
        /// Incremented before each write, so the first write id ends in 2; it is appended to
        /// MachineCode to form the message's Unix id.
        /// </summary>
        private long WriteId = 1;


        /// <summary>
        /// Request body asking a box for all its data; it is published to each box's access_data
        /// topic after the box's tags are built and on every periodic refresh.
        /// </summary>
        public byte[] GetAllByte;

        /// <summary>
        /// Prefix for write ids, filled by StartTask from GetNetworkAdpaterID.
        /// </summary>
        private string MachineCode;

        private object Tasklock = new object();
        /// <summary>
        /// Pending writes keyed by their Unix id string; HandWriteReply looks up a reply's Unix
        /// value here under Tasklock.
        /// </summary>
        private Dictionary<string, MqttWriteTask> WriteTaskList = new Dictionary<string, MqttWriteTask>();

        /// <summary>
        /// Order matters here. GetAllByte and MachineCode are set first because the receive handler
        /// and writes use them, and ClientObj must exist before ConnectMqttServer runs. The
        /// one-second pause gives the first connection time before the refresh thread starts
        /// calling ConnectMqttServer again.
        /// </summary>
        public void StartTask()
        {
            string jstr = "{\"Unix\":\"1614576888000\",\"Version\":\"V1.0\",\"Content\":\"alldata\"}";
            GetAllByte = Encoding.UTF8.GetBytes(jstr);
            MachineCode = GetNetworkAdpaterID();

            MqttDataClient.UserName = ConfigInfo.Init.MqttDataLoginame;
            MqttDataClient.Password = ConfigInfo.Init.MqttDataPassword;
            MqttDataClient.ServerAddr = ConfigInfo.Init.MqttDataHost;
            MqttDataClient.Port = ConfigInfo.Init.MqttDataPort;

            // Plain TCP connection with no TLS and no certificates.
            MqttDataClient.ClientObj = new MqttClient(MqttDataClient.ServerAddr, MqttDataClient.Port, false, null, null, MqttSslProtocols.None);
            ConnectMqttServer();

            Thread.Sleep(1000);

            Thread th= new Thread(RefreshConnect);
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Runs forever on a background thread. dt marks the last full-data request, so the first
        /// refresh goes out on the first ten-second tick after 180 seconds have passed, about three
        /// minutes after start. After an exception, the two sleeps make the loop wait twenty
        /// seconds before it retries.
        /// </summary>
        private void RefreshConnect()
        {
            DateTime dt = DateTime.Now;
            while (true)
            {
                try
                {
                    ConnectMqttServer();
                    

                    if((DateTime.Now-dt).TotalSeconds>180)
                    {


                        // Same request that HandTopicList sends, repeated for every box so each
                        // one resends its full data set.
                        foreach (KeyValuePair<string, BoxInfo> abx in GlobalBase.BoxInfoList)
                        {
                            string pubtop = abx.Value.BoxID + abx.Value.Password + "/access_data";
                            MqttDataClient.ClientObj.Publish(pubtop, GetAllByte, MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);

                        }
                        dt = DateTime.Now;
                    }

                }
                catch (Exception)
                {
                    Thread.Sleep(10000);
                }
                Thread.Sleep(10000);

            }
        }
        

        /// <summary>
        /// Does nothing while connected, so RefreshConnect can call it on every tick. Any failure,
        /// including a refused connect, is swallowed and left for the next tick to retry. The
        /// success log only runs once every subscription has gone through.
        /// </summary>
        public void ConnectMqttServer()
        {
            if (MqttDataClient.ClientObj.IsConnected == false)
            {
                try
                {
                    byte code = MqttDataClient.ClientObj.Connect("", MqttDataClient.UserName, MqttDataClient.Password);
                    // Removing the handler before adding it keeps exactly one handler attached
                    // when the same client reconnects, so each message is handled once.
                    MqttDataClient.ClientObj.MqttMsgPublishReceived -= ReciveMqttDataMsg;
                    MqttDataClient.ClientObj.MqttMsgPublishReceived += ReciveMqttDataMsg;
                    byte[] qosLevels = new byte[] { MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE };

                    // Every box gets three topics under the prefix BoxID + Password: its order
                    // list, its published values and its write replies.
                    foreach (KeyValuePair<string, BoxInfo> abx in GlobalBase.BoxInfoList)
                    {

                        string prefixtop = abx.Value.BoxID + abx.Value.Password;

                        string[] subtop = new string[] { prefixtop + "/pub_configlist" };

                        MqttDataClient.ClientObj.Subscribe(subtop, qosLevels);

                        string[] pubtop = new string[] { prefixtop + "/pub_data" };
                        MqttDataClient.ClientObj.Subscribe(pubtop, qosLevels);

                        string[] rpltop = new string[] { prefixtop + "/write_reply" };
                        MqttDataClient.ClientObj.Subscribe(rpltop, qosLevels);


                        // Short pause between boxes while a long list is subscribed.
                        Thread.Sleep(20);
                    }
                    

                    LogRunInfo.CreateNotifyMsg(new MsgLog("数据服务器连接成功！"));
                }
                catch (Exception)
                {

                }
            }

        }

        /// <summary>
        /// Runs on the MQTT client's receive thread. The first 17 characters of the topic are taken
        /// as the box key, and messages for unknown boxes are dropped. Any parse or handling error,
        /// including a topic shorter than 17 characters, is logged at debug level rather than
        /// raised.
        /// </summary>
        private void ReciveMqttDataMsg(object sender, uPLibrary.Networking.M2Mqtt.Messages.MqttMsgPublishEventArgs e)
        {
            try
            {
                string boxid = e.Topic.Substring(0, 17);
                if (!GlobalBase.BoxInfoList.ContainsKey(boxid))
                    return;
                BoxInfo boxinfo = GlobalBase.BoxInfoList[boxid];
                string msgjsonstr = Encoding.UTF8.GetString(e.Message);
                JObject jbmsg = JObject.Parse(msgjsonstr);
                // Checked in this order; a topic matching none of the three suffixes is ignored.
                if (e.Topic.Contains("/pub_configlist"))
                {
                    HandTopicList(boxinfo, jbmsg);
                }
                else if (e.Topic.Contains("/pub_data"))
                {
                    HandOrderData(boxinfo, jbmsg);
                }
                else if(e.Topic.Contains("/write_reply"))
                {
                    HandWriteReply(boxinfo, jbmsg);
                }
            }
            catch (Exception ex)
            {
                LogRecord.WriteLog("Mqtt数据订阅主题消息处理失败，"+ex.Message, ex, LogType.DEBUG);
            }
        }
        /// <summary>
        /// Handles a box's Configlist only once: after success IsGetTopic is true and later order
        /// lists are ignored. If parsing throws before the flag is set, the next configlist message
        /// retries. The expected shape is an object with one property per device name, each holding
        /// an array of objects that carry Order_name and Order_type.
        /// </summary>
        private void HandTopicList(BoxInfo abox, JObject jbmsg)
        {
            if(!abox.IsGetTopic)
            {
                JObject jconfig = jbmsg["Configlist"] as JObject;
                List<SubOrder> temporderlist = new List<SubOrder>();
                foreach (JToken jtk in jconfig.Children())
                {
                    JProperty jproper = (JProperty)jtk;
                    // This device name is skipped, so its orders never become tags.
                    if (jproper.Name == "<Localhost>")
                        continue;
                    JArray jarray= jproper.Value as JArray;
                    foreach(JObject ajb in jarray)
                    {
                        SubOrder torder = new SubOrder();
                        torder.DevName = jproper.Name;
                        torder.BoxObj = abox;
                        torder.OrderName = ajb["Order_name"].ToString();
                        torder.OrderType= ajb["Order_type"].ToString();
                        // Orders whose type contains Char get no tag, so HandOrderData has nothing
                        // to match their values against.
                        if (torder.OrderType.Contains("Char"))
                            continue;
                        temporderlist.Add(torder);
                    }
                }
                // All orders are parsed before the lock is taken, so a malformed message creates
                // no tags at all.
                lock(DataLock)
                {
                    abox.CreateSysInfoTag();
                    foreach (SubOrder tmporder in temporderlist)
                    {
                        abox.CreateTopicTag(tmporder);
                    }

                }
                // With the tags in place, the box is asked for its full data so that the new tags
                // receive their first values.
                string pubtop = abox.BoxID + abox.Password + "/access_data";
                
                MqttDataClient.ClientObj.Publish(pubtop, GetAllByte, MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);

                abox.IsGetTopic = true;
                LogRunInfo.CreateNotifyMsg(new MsgLog("盒子："+ abox.BoxID+ "完成指令数据初始化。"),false);
            }

        }

        /// <summary>
        /// Values are ignored until the box's tags exist. In the expected shape, Variant is an
        /// array whose items hold Pub_Data, an object of device names that each map order names to
        /// values. Only the first matching order or tag receives a value.
        /// </summary>
        private void HandOrderData(BoxInfo abox, JObject jbmsg)
        {
            if(abox.IsGetTopic)
            {
                JArray jarray = jbmsg["Variant"] as JArray;
                foreach(JObject jb in jarray)
                {
                    JObject jpuball = jb["Pub_Data"] as JObject;
                    foreach(JProperty jbb in jpuball.Properties())
                    {
                        string devname = jbb.Name;
                        JObject jpubdev = jbb.Value as JObject;
                        foreach (JProperty jpub in jpubdev.Properties())
                        {
                            string ordname = jpub.Name;

                            // A name ending in ']' marks an array order. The matching SubOrder's
                            // tags receive the array elements by position, with element ir going
                            // to OpcTagList[ir]; a three-element array, for example, sets tags 0,
                            // 1 and 2.
                            if(ordname[ordname.Length-1]==']')
                            {
                                foreach(SubOrder abso in abox.OrterList)
                                {
                                    if(abso.DevName==devname&&abso.OrderName==ordname)
                                    {
                                        JArray jpnarr = jpub.Value as JArray;
                                        for (int ir=0;ir< jpnarr.Count;ir++)
                                        {
                                            OpcTag arotg = abso.OpcTagList[ir];
                                            OpcManager.Init.RefreshOpcTagValue(arotg, jpnarr[ir], OpcQos.Good);
                                        }
                                        break;
                                    }
                                }

                            }
                            else
                            {
                                // Scalar values are matched by tag name and by the device name
                                // stored on the tag's order.
                                foreach (OpcTag acot in abox.OpcTagList)
                                {
                                    if (acot.TagName == ordname && acot.MsgOrder.DevName == devname)
                                    {
                                        OpcManager.Init.RefreshOpcTagValue(acot, jpub.Value, OpcQos.Good);
                                        break;
                                    }
                                }
                            }

                        }
                    }


                }


            }
        }

        /// <summary>
        /// Matches a reply to a pending write through the Unix id that CreateWriteValueMsg put into
        /// the request. It then reads the result at Write_Reply, device name, order name and marks
        /// the task as returned. Replies with an unknown id are ignored.
        /// </summary>
        private void HandWriteReply(BoxInfo abox, JObject jbmsg)
        {
            if (abox.IsGetTopic)
            {
                string rplid = jbmsg["Unix"].ToString();
                lock (Tasklock)
                {
                    if (WriteTaskList.ContainsKey(rplid))
                    {
                        MqttWriteTask tmptask = WriteTaskList[rplid];
                        tmptask.MsgContent = jbmsg["Write_Reply"][tmptask.ComDevName][tmptask.OrderNmae].ToString();
                        tmptask.IsReturn = true;
                    }
                }
            }
        }


        /// <summary>
        /// Returns the physical address of the first network interface followed by a random number
        /// from 1000 to 9998. The random suffix makes ids from different runs differ unless the
        /// same number is drawn.
        /// </summary>
        public static string GetNetworkAdpaterID()
        {
            Random rd = new Random();
            int randv = rd.Next(1000, 9999);

            System.Net.NetworkInformation.NetworkInterface[] NicInfo = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            return NicInfo[0].GetPhysicalAddress().ToString()+ randv.ToString();
        }

        /// <summary>
        /// Builds {"Unix": id, "Version": "V1.0", "Write_Data": {device: {tag name: value}}}, the
        /// same nesting that HandWriteReply reads back under Write_Reply.
        /// </summary>
        private byte[] CreateWriteValueMsg(OpcTag tag,string comdev,object value,string unixid)
        {
            JObject jall = new JObject();

            JProperty p1 = new JProperty("Unix", unixid);
            JProperty p2 = new JProperty("Version", "V1.0");
            jall.Add(p1);
            jall.Add(p2);

            // Booleans are sent as 1 or 0 rather than true or false.
            if(value is bool)
            {
                bool bl = (bool)value;
                if (bl)
                    value = 1;
                else
                    value = 0;
            }
            JProperty p3 = new JProperty(tag.TagName, value);
            JObject j3 = new JObject(p3);
            JProperty p4 = new JProperty(comdev, j3);
            JObject j4 = new JObject(p4);
            JProperty p5 = new JProperty("Write_Data", j4);
            jall.Add(p5);

            return Encoding.UTF8.GetBytes(jall.ToString());

        }

        /// <summary>
        /// Maps the tag's DataType text to a .NET conversion. Out-of-range input throws, for
        /// example 300 for INT8U, and an unknown type throws as well; MqttWriteValue turns both
        /// cases into false.
        /// </summary>
        private object GetWriteValue(OpcTag tag, object value)
        {
            switch(tag.DataType)
            {
                case "Bool":
                    return Convert.ToBoolean(value);
                case "INT8U":
                    return Convert.ToByte( value);
                case "INT8S":
                    return Convert.ToSByte(value);
                case "INT16U":
                    return Convert.ToUInt16(value);
                case "INT16S":
                    return Convert.ToInt16(value);
                case "INT32U":
                    return Convert.ToUInt32(value);
                case "INT32S":
                    return Convert.ToInt32(value);
                case "INT64S":
                    return Convert.ToInt64(value);
                case "Float":
                    return Convert.ToSingle(value);
                case "Double":
                    return Convert.ToDouble(value);
                default:
                    throw new Exception("指令数据类型错误！");
            }
        }

        /// <summary>
        /// Returns true once the publish call returns, not when the box replies. For a tag of type
        /// INT16S and the value "12", GetWriteValue gives 12 and WriteId moves on. The message then
        /// goes to BoxID + Password + "/write_data", with MachineCode followed by the new WriteId
        /// as its Unix id. Any conversion or publish error yields false.
        /// </summary>
        public bool MqttWriteValue(OpcTag tag, ref object value)
        {
            try
            {
                object wtv= GetWriteValue(tag, value);
                WriteId++;
                BoxInfo abox = tag.MsgOrder.BoxObj;
                string devname = tag.MsgOrder.DevName;
                byte[] bys = CreateWriteValueMsg(tag, devname, wtv, MachineCode + WriteId.ToString());
                string pubtop = abox.BoxID + abox.Password + "/write_data";
                MqttDataClient.ClientObj.Publish(pubtop, bys, MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                return true;
            }
            catch(Exception)
            {

            }
            return false;

        }

    }
}
