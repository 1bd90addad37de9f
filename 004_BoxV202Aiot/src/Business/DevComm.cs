/*
 * The device link of this part: the same link as the other box parts, with this part's types.
 * Remote boxes are reached over MQTT through the broker at ParamLoad.MqttHost; every topic starts
 * with the device ID and password. A request goes to "<ID+pwd>/ConfigRequest" as JSON tagged with a
 * unique "Unix" value, and the box answers on "<ID+pwd>/Display" (or "<ID+pwd>/ErrorMessage" when
 * it refuses) with the same Unix value, which pairs the answer with its waiting MqttReturnTask.
 * "<ID+pwd>/Deviceinfo" carries the box's identity, "<ID+pwd>/FreeMonitRequest|Reply" the register
 * reads and writes, and "<ID+pwd>/FileManager/Reply" goes on to FileTransfer. LAN boxes are reached
 * by TCP: port 10000 carries the same JSON in a framed, password-signed packet, and port 502 the
 * register traffic through MTcpExtend.
 */
using BasePublicLib.Comm;
using BasePublicLib.Data;
using BoxV2_02_Aiot.Business.Communication.DevCom;
using BoxV2_02_Aiot.Business.Communication.DevCom21;
using BoxV2_02_Aiot.Business.ConfigDoc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace BoxV2_02_Aiot.Business
{
    public class DevComm
    {
        private static DevComm _init;

        private bool _isconnect;

        /// <summary>
        ///  设备信息
        /// </summary>
        public ABoxBase BoxBaseInfo;

        /// <summary>
        ///  局域网传输对象
        /// </summary>
        private Socket lansocket;

        /// <summary>
        ///  局域网传输对象
        /// </summary>
        public MTcpExtend MtcpObj;

        /// <summary>
        ///  远程Mqtt
        /// </summary>
        public MqttComObj mqttComObj;

        /// <summary>
        /// 局域网Tcp连接超时时间
        /// </summary>
        private int LanSocketTimeout = 5000;

        private static object rcvlock = new object();

        public static DevComm Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new DevComm();
                }
                return _init;
            }
            set => _init = value;
        }

        /// <summary>
        /// 是否远程操作
        /// </summary>
        private bool IsRemote { get => GlbObj.Init.IsRemote; }

        /// <summary>
        /// 是否已经连接
        /// </summary>
        public bool IsConnect { get => _isconnect; set => _isconnect = value; }

        /// <summary>
        /// 确认连接 初始化信息
        /// </summary>
        public void InitParam(ABoxBase box)
        {
            BoxBaseInfo = box;
            lansocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }

        /// <summary>
        /// 初始化远程连接信息
        /// </summary>
        public void InitParam(string deviceid, string password)
        {
            BoxBaseInfo = new ABoxBase();
            BoxBaseInfo.DeviceID = deviceid.ToUpper();
            BoxBaseInfo.Password = password;
        }

        /// <summary>
        /// 根据设置的参数进行连接操作
        /// </summary>
        public void Connect()
        {
            if (IsRemote)
            {
                if (ConnectRemote() == null)
                    throw new Exception(MLanguage.Switch("设备不在线或设备ID、密码错误", "The device is offline or the device ID or password is wrong"));
            }
            else ConnectInLan();
            IsConnect = true;
        }

        public void Dispose()
        {
            IsConnect = false;
            try { if (MtcpObj != null) MtcpObj.Dispose(); } catch (Exception) { }
            try { if (lansocket != null) lansocket.Dispose(); } catch (Exception) { }
            try { if (mqttComObj != null) mqttComObj.Dispose(); } catch (Exception) { }
            BoxBaseInfo = null;
        }

        #region 配置读写
        /// <summary>
        /// 读取全部配置
        /// </summary>
        public void ReadConfig(AboxInfo boxInfo)
        {
            ReadConfig(new List<ConfigType>
            {
                ConfigType.InternetParam, ConfigType.LoginService, ConfigType.SerialTransmit, ConfigType.VPNParam,
                ConfigType.MqttUserService, ConfigType.DeviceTopic, ConfigType.LocalName, ConfigType.EdgeComputer, ConfigType.Log
            }, boxInfo);
        }

        /// <summary>
        /// 读取单项配置
        /// </summary>
        public void ReadConfig(ConfigType config, AboxInfo boxInfo)
        {
            ReadConfig(new List<ConfigType> { config }, boxInfo);
        }

        /// <summary>
        /// 读取配置，按回复内容载入到boxInfo
        /// </summary>
        public void ReadConfig(List<ConfigType> configlist, AboxInfo boxInfo)
        {
            CreatReadJson(configlist, out JObject jsread);
            JObject rcv = Request(jsread, ParamLoad.Init.MqttReadConfigRcvTimout);
            JObject param = rcv["DeviceParam"] as JObject;
            if (param == null) throw new Exception(MLanguage.Switch("读取配置回复格式错误", "The reply of reading configuration is malformed"));
            if (boxInfo.Basinfo == null) boxInfo.Basinfo = BoxBaseInfo;
            foreach (ConfigType type in configlist)
            {
                string key = (type == ConfigType.MonitorCom0 || type == ConfigType.MonitorCom1) ? ConfigType.DeviceTopic.ToString() : type.ToString();
                JObject jsobj = param[key] as JObject;
                if (jsobj == null) throw new Exception(MLanguage.Switch("读取配置缺少内容：", "The configuration read lacks: ") + type.ToString());
                boxInfo.LoadJsonInfo(jsobj, type);
            }
        }

        /// <summary>
        /// 写入单项配置
        /// </summary>
        public void WriteConfig(ConfigType config, AboxInfo boxInfo)
        {
            WriteConfig(new List<ConfigType> { config }, boxInfo);
        }

        /// <summary>
        /// 写入配置
        /// </summary>
        public void WriteConfig(List<ConfigType> configlist, AboxInfo boxInfo)
        {
            JObject jswrite = new JObject(new JProperty("Unix", StringFormat.CreateOnlyUnix()));
            jswrite.Add(new JProperty("Type", "Write"));
            jswrite.Add(boxInfo.SaveConfigInfo(configlist));
            Request(jswrite, ParamLoad.Init.MqttWriteConfigRcvTimout);
        }

        /// <summary>
        /// 发送命令，目前包括删除配置和恢复出厂
        /// </summary>
        public void SendCommand(ABoxCmdName cmdName)
        {
            JObject command = new JObject(new JProperty("Unix", StringFormat.CreateOnlyUnix()));
            command.Add(new JProperty("Type", cmdName.ToString()));
            Request(command, ParamLoad.Init.MqttOrderRcvTimout);
        }

        /// <summary>
        /// 发送请求并等待回复
        /// </summary>
        private JObject Request(JObject request, int timeout)
        {
            if (IsRemote)
            {
                MqttCheckAndReConnect();
                var mqttrt = new MqttReturnTask();
                lock (tasklock)
                {
                    MqttMsgTaskGroup[request["Unix"].ToString()] = mqttrt;
                }
                string topic = BoxBaseInfo.DeviceID + BoxBaseInfo.Password + "/ConfigRequest";
                mqttComObj.Client.Publish(topic, Encoding.UTF8.GetBytes(request.ToString()), uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                JObject rcv;
                try
                {
                    rcv = mqttrt.ReciveJsonMsg(timeout);
                }
                finally
                {
                    lock (tasklock)
                    {
                        MqttMsgTaskGroup.Remove(request["Unix"].ToString());
                    }
                }
                if (!mqttrt.IsSucceed)
                    throw new Exception(MLanguage.Switch("设备执行失败：", "Device execution failed: ") + (rcv["ErrorMessage"] ?? "").ToString());
                return rcv;
            }
            else
            {
                TcpCheckAndReConnect();
                var sendbyts = CreatSendbyts(request);
                lansocket.Send(sendbyts);
                var recvbyts = ReciveMsgBytes(lansocket);
                CheckDataHeadFormat(recvbyts, sendbyts);
                if (recvbyts.Length <= 12) return new JObject();
                return JsonConvert.DeserializeObject<JObject>(Encoding.UTF8.GetString(recvbyts, 12, recvbyts.Length - 12));
            }
        }
        #endregion

        #region 寄存器读写
        /// <summary>
        /// 读取任务值
        /// </summary>
        public void ReadTaskValue(List<FMTaskObj> tasklist)
        {
            if (IsRemote)
            {
                MqttFreeMonit(tasklist);
                foreach (FMTaskObj obj in tasklist)
                {
                    if (obj.Result != "OK")
                        throw new Exception(obj.Type + obj.Offest + MLanguage.Switch("读值失败", "Read value failed"));
                }
            }
            else
            {
                foreach (FMTaskObj obj in tasklist)
                {
                    if (obj.Type == "M")
                    {
                        var res = MtcpObj.ReadCoil(XNetType.M, obj.Offest, (ushort)obj.Count);
                        if (!res.IsSuccess) throw new Exception(obj.Type + obj.Offest + MLanguage.Switch("读值失败:\r\n", "Read value failed:\r\n") + res.Message);
                        obj.Result = "OK";
                        obj.Value = new ushort[res.Content.Length];
                        for (int i = 0; i < res.Content.Length; i++)
                        {
                            obj.Value[i] = (ushort)(res.Content[i] ? 1 : 0);
                        }
                    }
                    else if (obj.Type == "D" || obj.Type == "SD")
                    {
                        var res = MtcpObj.ReadRegsUshort(obj.Type == "D" ? XNetType.D : XNetType.SD, obj.Offest, (ushort)obj.Count);
                        if (!res.IsSuccess) throw new Exception(obj.Type + obj.Offest + MLanguage.Switch("读值失败:\r\n", "Read value failed:\r\n") + res.Message);
                        obj.Result = "OK";
                        obj.Value = res.Content;
                    }
                    else
                        throw new Exception(MLanguage.Switch("读值失败:未知数据格式", "Read value failure: unknown data format") + obj.Type);
                }
            }
        }

        /// <summary>
        /// 读取寄存器，结果填入regs
        /// </summary>
        public void ReadRegs(XNetType regtype, int offest, ushort[] regs)
        {
            FMTaskObj rtask = new FMTaskObj();
            rtask.Action = "Read";
            rtask.Type = AreaName(regtype);
            rtask.Offest = offest;
            rtask.Count = regs.Length;
            ReadTaskValue(new List<FMTaskObj> { rtask });
            Array.Copy(rtask.Value, regs, Math.Min(regs.Length, rtask.Value.Length));
        }

        /// <summary>
        /// 读取线圈，结果（0或1）填入coils；ReadTaskValue按区域名读线圈，故与ReadRegs同
        /// </summary>
        public void ReadCoils(XNetType coiltype, int offest, ushort[] coils)
        {
            ReadRegs(coiltype, offest, coils);
        }

        /// <summary>
        /// 通信出错后重建连接：isforce 为真或连接已断开时重连
        /// </summary>
        public void RefreshComHandle(bool isforce)
        {
            try
            {
                if (IsRemote)
                {
                    if (isforce) mqttComObj.Dispose();
                    MqttCheckAndReConnect();
                }
                else
                {
                    if (isforce) Dispose();
                    TcpCheckAndReConnect();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// 写入操作
        /// </summary>
        public void WriteRegs(XNetType regtype, int offest, ushort[] regs)
        {
            if (IsRemote)
            {
                FMTaskObj wtask = new FMTaskObj();
                wtask.Action = "Write";
                wtask.Type = AreaName(regtype);
                wtask.Offest = offest;
                wtask.Value = regs;
                MqttFreeMonit(new List<FMTaskObj> { wtask });
                if (wtask.Result != "OK")
                    throw new Exception(MLanguage.Switch("写寄存器内容失败！", "Failed to write register contents!"));
            }
            else
            {
                var res = MtcpObj.WriteRegsUShort(regtype, offest, regs);
                if (!res.IsSuccess) throw new Exception(res.Message);
            }
        }

        /// <summary>
        /// 写入线圈
        /// </summary>
        public void WriteCoils(XNetType coiltype, int offest, ushort[] coils)
        {
            if (IsRemote)
            {
                FMTaskObj wtask = new FMTaskObj();
                wtask.Action = "Write";
                wtask.Type = AreaName(coiltype);
                wtask.Offest = offest;
                wtask.Value = coils;
                MqttFreeMonit(new List<FMTaskObj> { wtask });
                if (wtask.Result != "OK")
                    throw new Exception(MLanguage.Switch("写线圈内容失败！", "Description Failed to write the coil content!"));
            }
            else
            {
                bool[] vs = new bool[coils.Length];
                for (int i = 0; i < coils.Length; i++)
                {
                    if (coils[i] != 0) vs[i] = true;
                }
                var res = MtcpObj.WriteCoil(coiltype, offest, vs);
                if (!res.IsSuccess) throw new Exception(res.Message);
            }
        }

        /// <summary>
        /// 区域在任务中的名称：M、D、SD 有别名（YX、DATA、StatusRegs...），ToString 不一定给出这三个名称
        /// </summary>
        private static string AreaName(XNetType area)
        {
            if (area == XNetType.M) return "M";
            if (area == XNetType.D) return "D";
            if (area == XNetType.SD) return "SD";
            return area.ToString();
        }
        #endregion

        #region 局域网
        /// <summary>
        /// 产生随机数
        /// </summary>
        static byte[] RandomNumber()
        {
            byte[] rbyte = new byte[4];
            var rnd = new RNGCryptoServiceProvider();
            rnd.GetBytes(rbyte);
            return rbyte;
        }

        /// <summary>
        /// 接收消息
        /// </summary>
        private static byte[] ReciveMsgBytes(Socket comsocket)
        {
            lock (rcvlock)
            {
                var lenbyte = new byte[4];
                int totalPos = 0;
                while (totalPos < 4)
                {
                    int rcvlen = comsocket.Receive(lenbyte, totalPos, 4 - totalPos, SocketFlags.None);
                    totalPos += rcvlen;
                    if (rcvlen <= 0) throw new Exception("Error[0001]:" + MLanguage.Switch("远程主机积极拒绝", "The remote host actively rejects"));
                }
                int totallen = (lenbyte[0] << 24) + (lenbyte[1] << 16) + (lenbyte[2] << 8) + lenbyte[3];
                if (totallen < 0) throw new Exception(MLanguage.Switch("未知格式", "Unknown format"));
                using (var msgstream = new MemoryStream())
                {
                    var buffer = new byte[4096];
                    totalPos = 0;
                    while (totalPos < totallen)
                    {
                        int rcvlen = comsocket.Receive(buffer, 0, Math.Min(buffer.Length, totallen - totalPos), SocketFlags.None);
                        if (rcvlen <= 0) throw new Exception("Error[0001]:" + MLanguage.Switch("远程主机积极拒绝", "The remote host actively rejects"));
                        msgstream.Write(buffer, 0, rcvlen);
                        totalPos += rcvlen;
                    }
                    return msgstream.ToArray();
                }
            }
        }

        /// <summary>
        ///  创造发送给设备的数据
        /// </summary>
        private byte[] CreatSendbyts(JObject jsobj)
        {
            var jsbyts = Encoding.UTF8.GetBytes(jsobj.ToString());
            var sendbyts = new byte[jsbyts.Length + 30];
            var lenbyt = BitConverter.GetBytes(jsbyts.Length + 26);
            sendbyts[0] = lenbyt[3];
            sendbyts[1] = lenbyt[2];
            sendbyts[2] = lenbyt[1];
            sendbyts[3] = lenbyt[0];
            var rnbyt = RandomNumber();
            sendbyts[4] = rnbyt[0];
            sendbyts[5] = rnbyt[1];
            byte[] date = BitConverter.GetBytes(DateTime.Now.Ticks);
            Array.Copy(date, 0, sendbyts, 6, 8);
            byte[] pwbyts = new byte[8];
            var pwtmp = Encoding.UTF8.GetBytes(BoxBaseInfo.Password);
            if (pwtmp.Length >= 8) Array.Copy(pwtmp, 0, pwbyts, 0, 8);
            else Array.Copy(pwtmp, 0, pwbyts, 0, pwtmp.Length);
            var newpw = PeltaroEncode.ByteEncrypt(pwbyts, DateTime.Now.Second);
            Array.Copy(newpw, 0, sendbyts, 14, 16);
            Array.Copy(jsbyts, 0, sendbyts, 30, jsbyts.Length);
            return sendbyts;
        }

        /// <summary>
        /// 检查收到回应头部格式是否正确
        /// </summary>
        private void CheckDataHeadFormat(byte[] rcvbyts, byte[] sendbyts)
        {
            if (rcvbyts.Length < 12 || !ByteFormat.CompareBytes(rcvbyts, 0, sendbyts, 4, 10))
                throw new Exception(MLanguage.Switch("回复信息错序", "The reply message is out of order"));
            UInt16 rescode = Convert.ToUInt16(rcvbyts[10] * 0x100 + rcvbyts[11]);
            switch (rescode)
            {
                case 0: break;
                case 1: throw new Exception(MLanguage.Switch("密码错误", "Password error"));
                case 2: throw new Exception(MLanguage.Switch("未知格式", "Unknown format"));
                case 3: throw new Exception(MLanguage.Switch("执行失败", "Execution failure"));
                default: throw new Exception(MLanguage.Switch("未知错误码", "Unknown error code"));
            }
        }

        /// <summary>
        /// 创建读取配置内容
        /// </summary>
        private string CreatReadJson(List<ConfigType> configlist, out JObject jsread)
        {
            string unixval = StringFormat.CreateOnlyUnix();
            jsread = new JObject(new JProperty("Unix", unixval));
            JProperty typeProp = new JProperty("Type", "Read");
            JProperty deviceParam = new JProperty("DeviceParam", new JObject());
            jsread.Add(typeProp);
            jsread.Add(deviceParam);
            foreach (ConfigType type in configlist)
            {
                if (type == ConfigType.MonitorCom0)
                {
                    JProperty serialParam = new JProperty("SerialParam", new JObject());
                    JProperty serialPort = new JProperty("SerialPort0", new JObject(serialParam));
                    JProperty deviceTopic = new JProperty(ConfigType.DeviceTopic.ToString(), new JObject(serialPort));
                    (deviceParam.Value as JObject).Add(deviceTopic);
                }
                else if (type == ConfigType.MonitorCom1)
                {
                    JProperty serialParam = new JProperty("SerialParam", new JObject());
                    JProperty serialPort = new JProperty("SerialPort1", new JObject(serialParam));
                    JProperty deviceTopic = new JProperty(ConfigType.DeviceTopic.ToString(), new JObject(serialPort));
                    (deviceParam.Value as JObject).Add(deviceTopic);
                }
                else
                    (deviceParam.Value as JObject).Add(new JProperty(type.ToString(), new JObject()));
            }
            return unixval;
        }

        /// <summary>
        /// 局域网连接
        /// </summary>
        private void ConnectInLan()
        {
            IPEndPoint point = new IPEndPoint(IPAddress.Parse(BoxBaseInfo.DeviceIP), 10000);
            IAsyncResult result = lansocket.BeginConnect(point, null, null);
            bool success = result.AsyncWaitHandle.WaitOne(LanSocketTimeout);
            if (!success || !lansocket.Connected) throw new Exception(MLanguage.Switch("超时时间已到，未连接到指定服务器", "The timeout period has expired. The specified server is not connected"));
            lansocket.ReceiveTimeout = LanSocketTimeout;
            MtcpObj = new MTcpExtend(BoxBaseInfo.DeviceIP);
            MtcpObj.AutoReConnect = true;
            var conn = MtcpObj.Connect();
            if (!conn.IsSuccess) throw new Exception(MLanguage.Switch("设备局域网通信连接失败：\r\n", "The LAN communication connection of the device fails:\r\n") + conn.Message);
        }

        /// <summary>
        /// Tcp通信失联重连
        /// </summary>
        public void TcpCheckAndReConnect()
        {
            if (!lansocket.Connected)
            {
                lansocket.Close();
                lansocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint point = new IPEndPoint(IPAddress.Parse(BoxBaseInfo.DeviceIP), 10000);
                IAsyncResult result = lansocket.BeginConnect(point, null, null);
                bool success = result.AsyncWaitHandle.WaitOne(LanSocketTimeout);
                if (!success)
                {
                    lansocket.Close();
                    throw new Exception(MLanguage.Switch("超时时间已到，未连接到指定服务器", "The timeout period has expired. The specified server is not connected"));
                }
                lansocket.ReceiveTimeout = LanSocketTimeout;
            }
            if (MtcpObj.ComSocket != null && !MtcpObj.ComSocket.Connected)
            {
                MtcpObj.Dispose();
                MtcpObj = new MTcpExtend(BoxBaseInfo.DeviceIP);
                MtcpObj.AutoReConnect = true;
                var conn = MtcpObj.Connect();
                if (!conn.IsSuccess) throw new Exception(MLanguage.Switch("设备局域网通信连接失败：\r\n", "The LAN communication connection of the device fails:\r\n") + conn.Message);
            }
        }
        #endregion

        #region 远程
        /// <summary>
        /// 连接到设备
        /// </summary>
        /// <returns>设备信息</returns>
        public ABoxBase ConnectRemote()
        {
            AboxInfo.Init.Basinfo = null;
            if (mqttComObj != null) mqttComObj.Dispose();
            mqttComObj = new MqttComObj();
            mqttComObj.Client = new uPLibrary.Networking.M2Mqtt.MqttClient(ParamLoad.Init.MqttHost, ParamLoad.Init.MqttPort, false, null, null, uPLibrary.Networking.M2Mqtt.MqttSslProtocols.None);
            mqttComObj.Client.MqttMsgPublishReceived += MqttReciveMsg;
            mqttComObj.Client.Connect("", "<MQTT_USERNAME>", "<MQTT_PASSWORD>");
            byte[] comQos = new byte[] { uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_EXACTLY_ONCE };
            string topicTmp = BoxBaseInfo.DeviceID + BoxBaseInfo.Password;
            foreach (string sub in new string[] { "/Display", "/ErrorMessage", "/FreeMonitReply", "/FileManager/Reply", "/Deviceinfo" })
            {
                mqttComObj.Client.Subscribe(new string[] { topicTmp + sub }, comQos);
            }
            DateTime now = DateTime.Now;
            while ((DateTime.Now - now).TotalSeconds < 10)
            {
                System.Threading.Thread.Sleep(200);
                if (AboxInfo.Init.Basinfo != null)
                {
                    if (AboxInfo.Init.Basinfo.SoftVerArry[0] > 2) throw new Exception(MLanguage.Switch("当前上位机不支持配置该版本的ABox，请到官网更新BoxManager！", "The current host computer does not support the configuration of ABox version, please go to the official website to update BoxManager!"));
                    if (AboxInfo.Init.Basinfo.SoftVerArry[0] == 2 && AboxInfo.Init.Basinfo.SoftVerArry[1] > 3) throw new Exception(MLanguage.Switch("当前上位机不支持配置该版本的ABox，请到官网更新BoxManager！", "The current host computer does not support the configuration of ABox version, please go to the official website to update BoxManager!"));
                    BoxBaseInfo = AboxInfo.Init.Basinfo;
                    return AboxInfo.Init.Basinfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Mqtt通信失联重连
        /// </summary>
        public void MqttCheckAndReConnect()
        {
            if (mqttComObj != null && mqttComObj.Client != null && mqttComObj.Client.IsConnected) return;
            try
            {
                if (ConnectRemote() == null)
                    throw new Exception(MLanguage.Switch("设备不在线", "The device is offline"));
            }
            catch (Exception dex)
            {
                throw new Exception(MLanguage.Switch("连接数据服务器失败:\r\n", "Failed to connect to the data server :\r\n") + dex.Message);
            }
        }

        /// <summary>
        ///  接收消息
        /// </summary>
        private void MqttReciveMsg(object sender, uPLibrary.Networking.M2Mqtt.Messages.MqttMsgPublishEventArgs e)
        {
            try
            {
                string devid = BoxBaseInfo.DeviceID;
                if (!e.Topic.StartsWith(devid)) return;
                if (e.Topic.Contains("FileManager/Reply"))
                {
                    FileTransfer.Init.ReciveMqttMsg(sender, e);
                    return;
                }
                string msg = Encoding.UTF8.GetString(e.Message);
                JObject rcvjson = JsonConvert.DeserializeObject<JObject>(msg);
                if (e.Topic.Contains("Deviceinfo"))
                {
                    ABoxBase basinfo = new ABoxBase();
                    basinfo.Password = BoxBaseInfo.Password;
                    basinfo.LocalName = rcvjson["ABoxInfo"]["LocalName"].ToString();
                    basinfo.Iccid = rcvjson["ABoxInfo"]["ICCID"].ToString();
                    basinfo.DeviceType = rcvjson["ABoxInfo"]["DeviceType"].ToString();
                    basinfo.WorkMode = rcvjson["ABoxInfo"]["Workmode"].ToString();
                    basinfo.Priority = rcvjson["ABoxInfo"]["Priority"].ToString();
                    basinfo.DeviceID = rcvjson["ABoxInfo"]["DeviceID"].ToString();
                    basinfo.DeviceIP = "";
                    basinfo.HardVersion = rcvjson["ABoxInfo"]["HardVersion"].ToString();
                    basinfo.SoftVersion = rcvjson["ABoxInfo"]["SoftVersion"].ToString();
                    basinfo.CustomerID = rcvjson["ABoxInfo"]["CustomerID"].ToString();
                    basinfo.CustomerVersion = rcvjson["ABoxInfo"]["CustomerVersion"].ToString();
                    basinfo.RefreshShowInfo();
                    AboxInfo.Init.Basinfo = basinfo;
                }
                else
                {
                    string unix = rcvjson["Unix"].ToString();
                    lock (tasklock)
                    {
                        if (MqttMsgTaskGroup.ContainsKey(unix))
                        {
                            MqttMsgTaskGroup[unix].RcvJson = rcvjson;
                            if (!e.Topic.Contains("ErrorMessage"))
                                MqttMsgTaskGroup[unix].IsSucceed = true;
                            MqttMsgTaskGroup[unix].IsRecived = true;
                            MqttMsgTaskGroup.Remove(unix);
                        }
                        if (MqttMsgTaskGroup.Count > 10)
                        {
                            for (int i = MqttMsgTaskGroup.Count - 1; i >= 0; i--)
                            {
                                if ((DateTime.Now - MqttMsgTaskGroup.ElementAt(i).Value.CreateTime).TotalMilliseconds > 60000)
                                    MqttMsgTaskGroup.Remove(MqttMsgTaskGroup.ElementAt(i).Key);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Mqtt方式返回消息组
        /// </summary>
        Dictionary<string, MqttReturnTask> MqttMsgTaskGroup = new Dictionary<string, MqttReturnTask>();

        /// <summary>
        /// 任务线程锁
        /// </summary>
        private object tasklock = new object();

        private JObject CreatFreeMonitJson(List<FMTaskObj> monittask)
        {
            JArray writeArray = new JArray();
            JArray readArray = new JArray();
            foreach (FMTaskObj obj in monittask)
            {
                if (obj.Action == "Write")
                {
                    JObject awobj = new JObject(new JProperty("Type", obj.Type));
                    awobj.Add(new JProperty("Offest", obj.Offest));
                    awobj.Add(new JProperty("Value", new JArray(obj.Value.Select(v => (int)v))));
                    writeArray.Add(awobj);
                }
                if (obj.Action == "Read")
                {
                    JObject arobj = new JObject(new JProperty("Type", obj.Type));
                    arobj.Add(new JProperty("Offest", obj.Offest));
                    arobj.Add(new JProperty("Count", obj.Count));
                    readArray.Add(arobj);
                }
            }
            JObject freeMonitorObj = new JObject(new JProperty("WriteData", writeArray));
            freeMonitorObj.Add(new JProperty("ReadData", readArray));
            JObject json = new JObject(new JProperty("Unix", StringFormat.CreateOnlyUnix()));
            json.Add(new JProperty("FreeMonitor", freeMonitorObj));
            return json;
        }

        /// <summary>
        /// 自由监控
        /// </summary>
        private void MqttFreeMonit(List<FMTaskObj> monittask)
        {
            MqttCheckAndReConnect();//先确认连接是否可用
            Dictionary<string, FMTaskObj> matchlist = new Dictionary<string, FMTaskObj>();
            foreach (FMTaskObj obj in monittask)
            {
                matchlist.Add(obj.Type + obj.Offest, obj);
            }
            var json = CreatFreeMonitJson(monittask);
            var mqttrt = new MqttReturnTask();
            lock (tasklock)
            {
                MqttMsgTaskGroup.Add(json["Unix"].ToString(), mqttrt);
            }
            string topic = BoxBaseInfo.DeviceID + BoxBaseInfo.Password + "/FreeMonitRequest";
            mqttComObj.Client.Publish(topic, Encoding.UTF8.GetBytes(json.ToString()), uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
            JObject rcv = mqttrt.ReciveJsonMsg(ParamLoad.Init.MqttOrderRcvTimout);
            var cvw = rcv["FreeMonitorReply"]["WriteData"] as JArray;
            var cva = rcv["FreeMonitorReply"]["ReadData"] as JArray;
            foreach (JToken jt in cvw)
            {
                var jos = jt as JObject;
                var obj = matchlist[jos["Type"].ToString() + jos["Offest"].ToString()];
                obj.Result = jos["Result"].ToString();
            }
            foreach (JToken jt in cva)
            {
                var jos = jt as JObject;
                var obj = matchlist[jos["Type"].ToString() + jos["Offest"].ToString()];
                obj.Result = jos["Result"].ToString();
                var jas = jos["Value"] as JArray;
                obj.Value = new ushort[jas.Count];
                int cnt = 0;
                foreach (var val in jas)
                {
                    obj.Value[cnt] = Convert.ToUInt16(val);
                    cnt++;
                }
            }
        }
        #endregion
    }
}
