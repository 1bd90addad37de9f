/*
 * Connects to a device either over the LAN or remotely through an MQTT broker, and routes every
 * read, write and command through whichever channel GlbObj.Init.IsRemote selects. One of the two
 * InitParam overloads must run before Connect. Over the LAN it keeps two links: a raw socket on
 * port 10000 that carries length-prefixed JSON command frames, and an MTcpExtend connection for
 * coil and register access. Over MQTT each request carries a "Unix" key and is parked in
 * MqttMsgTaskGroup before publishing. The broker callback MqttReciveMsg matches replies back by
 * that key, and it also fills AboxInfo21.Init.Basinfo, which ConnectRemote polls for.
 */
using BasePublicLib;
using BasePublicLib.Comm;
using BasePublicLib.Data;
using BoxUser.Business.Communication.DevCom21;
using BoxUser.Business.ConfigDoc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

namespace BoxUser.Business {
    public class DevComm21 {

        /// <summary>
        /// Backing field for Init; it is created on first read, and the setter can replace or clear
        /// it.
        /// </summary>
        private static DevComm21 _init;

        /// <summary>
        /// Only stored and returned through IsConnect; nothing in this class changes it.
        /// </summary>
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

        /// <summary>
        /// Static, so frame reads in ReciveMsgBytes are serialized across all instances and the
        /// bytes of two frames never interleave.
        /// </summary>
        private static object rcvlock = new object();

        /// <summary>
        /// Lazy singleton accessor shared by all callers of this class.
        /// </summary>
        public static DevComm21 Init {
            get {
                if (_init == null) {
                    _init = new DevComm21();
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
        /// <param name="box"></param>
        public void InitParam(ABoxBase box) {
            // LAN setup: the socket is created here but not connected, and ConnectInLan requires
            // it to exist.
            BoxBaseInfo = box;
            lansocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }

        /// <summary>
        /// 初始化远程连接信息
        /// </summary>
        public void InitParam(string deviceid, string password) {
            // Remote setup creates no socket. The ID is uppercased because MqttReciveMsg compares
            // the topic prefix exactly against DeviceID.
            BoxBaseInfo = new ABoxBase();
            BoxBaseInfo.DeviceID = deviceid.ToUpper();
            BoxBaseInfo.Password = password;
        }

        /// <summary>
        /// 根据设置的参数进行连接操作
        /// </summary>
        public void Connect() {
            // The device info returned by ConnectRemote is discarded here, so callers read it from
            // AboxInfo21.Init.Basinfo instead.
            if (IsRemote) ConnectRemote();
            else ConnectInLan();
        }


        /// <summary>
        /// Each member is null-checked, so this works after either InitParam overload. An exception
        /// in one step ends the sequence without reaching the caller, and BoxBaseInfo must be set
        /// again through InitParam before reuse.
        /// </summary>
        public void Dispose() {
            try {
                MtcpObj?.Dispose();
                BoxBaseInfo = null;
                lansocket?.Dispose();
                mqttComObj?.Dispose();
            }
            catch (Exception) {

            }
        }


        /// <summary>
        /// 读取任务值
        /// </summary>
        /// <param name="tasklist"></param>
        public void ReadTaskValue(List<FMTaskObj> tasklist) {
            // Remote path: every task goes out in one MQTT round trip, and any task whose Result
            // is not "OK" aborts with a bare exception.
            if (IsRemote) {
                MqttFreeMonit(tasklist);
                foreach (FMTaskObj obj in tasklist) {
                    if (obj.Result != "OK")
                        throw new Exception();
                }
            }
            else {
                foreach (FMTaskObj obj in tasklist) {
                    if (obj.Type == "M") {
                        // Coils are read as booleans and stored as 1 or 0. obj.Value must already
                        // hold at least Count elements, or the copy loop throws
                        // IndexOutOfRangeException.
                        var res = MtcpObj.ReadCoil(XNetType.YX, obj.Offest, (ushort)obj.Count);
                        if (!res.IsSuccess) throw new Exception(obj.Type + obj.Offest + MLanguage.Switch("读值失败:\r\n", "Read value failed:\r\n") + res.Message);
                        obj.Result = "OK";
                        for (int i = 0; i < res.Content.Length; i++) {
                            if (res.Content[i]) obj.Value[i] = 1; else obj.Value[i] = 0;
                        }
                    }
                    else if (obj.Type == "D") {
                        // "D" reads data registers and "SD" reads status registers, and both copy
                        // the words unchanged into obj.Value.
                        var res = MtcpObj.ReadRegsUshort(XNetType.DataRegs, obj.Offest, (ushort)obj.Count);
                        if (!res.IsSuccess) throw new Exception(obj.Type + obj.Offest + MLanguage.Switch("读值失败:\r\n", "Read value failed:\r\n") + res.Message);
                        obj.Result = "OK";
                        for (int i = 0; i < res.Content.Length; i++) {
                            obj.Value[i] = res.Content[i];
                        }
                    }
                    else if (obj.Type == "SD") {
                        var res = MtcpObj.ReadRegsUshort(XNetType.StatusRegs, obj.Offest, (ushort)obj.Count);
                        if (!res.IsSuccess) throw new Exception(obj.Type + obj.Offest + MLanguage.Switch("读值失败:\r\n", "Read value failed:\r\n") + res.Message);
                        obj.Result = "OK";
                        for (int i = 0; i < res.Content.Length; i++) {
                            obj.Value[i] = res.Content[i];
                        }
                    }
                    else
                        throw new Exception(MLanguage.Switch("读值失败:未知数据格式", "Read value failure: unknown data format") + obj.Type);
                }
            }
        }

        /// <summary>
        /// 写入操作
        /// </summary>
        /// <param name="regtype">寄存器类型</param>
        /// <param name="offest"></param>
        /// <param name="regs"></param>
        public void WriteRegs(XNetType regtype, int offest, ushort[] regs) {
            // A remote write is sent as a single-task free-monitor request whose Type is the enum
            // name. Count is left unset because CreatFreeMonitJson emits only Type, Offest and
            // Value for writes.
            if (IsRemote) {
                FMTaskObj wtask = new FMTaskObj();
                wtask.Action = "Write";
                wtask.Type = regtype.ToString();
                wtask.Offest = offest;
                wtask.Value = regs;
                List<FMTaskObj> tasklist = new List<FMTaskObj>();
                tasklist.Add(wtask);
                MqttFreeMonit(tasklist);
                if (wtask.Result != "OK")
                    throw new Exception(MLanguage.Switch("写寄存器内容失败！", "Failed to write register contents!"));
            }
            else {
                // LAN write goes directly through MtcpObj, and a failure is rethrown with its
                // message.
                var res = MtcpObj.WriteRegsUShort(regtype, offest, regs);
                if (!res.IsSuccess) throw new Exception(res.Message);
            }
        }

        /// <summary>
        /// 写入操作
        /// </summary>
        /// <param name="coiltype">线圈类型</param>
        /// <param name="offest"></param>
        /// <param name="coils"></param>
        public void WriteCoils(XNetType coiltype, int offest, ushort[] coils) {
            if (IsRemote) {
                FMTaskObj wtask = new FMTaskObj();
                wtask.Action = "Write";
                wtask.Type = coiltype.ToString();
                wtask.Offest = offest;
                wtask.Value = coils;
                List<FMTaskObj> tasklist = new List<FMTaskObj>();
                tasklist.Add(wtask);
                MqttFreeMonit(tasklist);
                if (wtask.Result != "OK")
                    throw new Exception(MLanguage.Switch("写线圈内容失败！", "Description Failed to write the coil content!"));
            }
            else {
                // Any nonzero word becomes true, so {0, 5, 1} is written as {false, true, true}.
                bool[] vs = new bool[coils.Length];
                for (int i = 0; i < coils.Length; i++) {
                    if (coils[i] != 0) vs[i] = true;

                }
                var res = MtcpObj.WriteCoil(coiltype, offest, vs);
                if (!res.IsSuccess) throw new Exception(res.Message);
            }
        }


        public void RefreshComHandle(bool isforce) {

        }

        /// <summary>
        /// 产生随机数
        /// </summary>
        /// <returns></returns>
        static byte[] RandomNumber() {
            // Four bytes from the cryptographic generator; CreatSendbyts uses only the first two
            // as part of the request tag that the device echoes back.
            byte[] rbyte = new byte[4];
            var rnd = new RNGCryptoServiceProvider();
            rnd.GetBytes(rbyte);
            return rbyte;
        }

        /// <summary>
        /// 接收消息
        /// </summary>
        /// <returns></returns>
        private static byte[] ReciveMsgBytes(Socket comsocket) {
            // A frame is a 4-byte big-endian length followed by that many bytes. Receive may
            // return fewer bytes than asked for, so both parts are read in loops. A return of 0
            // means the peer closed the link and raises an error, while ReceiveTimeout makes a
            // stalled read throw instead of blocking.
            lock (rcvlock) {
                var lenbyte = new byte[4];
                int totalPos = 0;
                while (totalPos < 4) {
                    int rcvlen = comsocket.Receive(lenbyte, totalPos, 4 - totalPos, SocketFlags.None);
                    totalPos += rcvlen;
                    if (rcvlen <= 0) throw new Exception("Error[0001]:" + MLanguage.Switch("远程主机积极拒绝", "The remote host actively rejects"));
                }
                // Big-endian decode: header bytes 00 00 01 2C give 300, which is read in chunks of
                // at most 4096 bytes. A set top bit makes the value negative, and that is
                // rejected.
                int totallen = (lenbyte[0] << 24) + (lenbyte[1] << 16) + (lenbyte[2] << 8) + lenbyte[3];
                if (totallen < 0) throw new Exception(MLanguage.Switch("未知格式", "Unknown format"));
                using (var msgstream = new MemoryStream()) {
                    var buffer = new byte[4096];
                    totalPos = 0;
                    while (totalPos < totallen) {
                        int rcvlen = comsocket.Receive(buffer, 0, Math.Min(buffer.Length, totallen - totalPos), SocketFlags.None);
                        if (rcvlen <= 0) throw new Exception("Error[0001]:" + MLanguage.Switch("远程主机积极拒绝", "The remote host actively rejects"));
                        msgstream.Write(buffer, 0, rcvlen);
                        totalPos += rcvlen;
                    }
                    // The returned bytes exclude the length prefix, so index 0 here lines up with
                    // sendbyts[4]; CheckDataHeadFormat relies on this offset.
                    return msgstream.ToArray();
                }
            }
        }


        /// <summary>
        ///  创造发送给设备的数据
        /// </summary>
        /// <param name="jsobj"></param>
        /// <returns></returns>
        private byte[] CreatSendbyts(JObject jsobj) {
            // Frame layout: bytes 0–3 hold the big-endian count of bytes after the prefix, 4–5 are
            // random, 6–13 are DateTime.Now.Ticks, 14–29 are the encoded password and 30 onward is
            // the UTF-8 JSON. A 100-byte JSON gives a 130-byte frame whose length field is 126.
            var jsbyts = Encoding.UTF8.GetBytes(jsobj.ToString());
            var sendbyts = new byte[jsbyts.Length + 30];
            // BitConverter yields machine byte order, and bytes 3..0 are copied in reverse so the
            // prefix is big-endian on little-endian machines.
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
            // The password is truncated or zero-padded to 8 bytes, so "abc" becomes 61 62 63 00 00
            // 00 00 00. Array.Copy throws if ByteEncrypt returns fewer than 16 bytes.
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
        /// <param name="rcvbyts"></param>
        /// <param name="sendbyts"></param>
        private void CheckDataHeadFormat(byte[] rcvbyts, byte[] sendbyts) {
            // The reply must echo sendbyts[4..13] (random tag plus ticks) at its start, which ties
            // it to this request. Bytes 10–11 then form a big-endian status, so 00 01 gives 1, a
            // password error, and only 0 passes.
            if (!ByteFormat.CompareBytes(rcvbyts, 0, sendbyts, 4, 10))
                throw new Exception(MLanguage.Switch("回复信息错序", "The reply message is out of order"));
            UInt16 rescode = Convert.ToUInt16(rcvbyts[10] * 0x100 + rcvbyts[11]);
            switch (rescode) {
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
        private string CreatReadJson(List<ConfigType> configlist, AboxInfo21 boxInfo, out JObject jsread) {
            // Builds {"Unix", "Type":"Read", "DeviceParam":{...}} with an empty object per
            // requested type. MonitorCom0 and MonitorCom1 nest as DeviceTopic → SerialPortN →
            // SerialParam. Each type may appear only once, and both MonitorCom entries cannot be
            // listed together, because JObject.Add throws on a duplicate name such as DeviceTopic.
            string unixval = StringFormat.CreateOnlyUnix();
            jsread = new JObject(new JProperty("Unix", unixval));
            JProperty typeProp = new JProperty("Type", "Read");
            JProperty deviceParam = new JProperty("DeviceParam", new JObject());
            jsread.Add(typeProp);
            jsread.Add(deviceParam);
            foreach (ConfigType type in configlist) {
                if (type == ConfigType.MonitorCom0) {
                    JProperty serialParam = new JProperty("SerialParam", new JObject());
                    JProperty serialPort = new JProperty("SerialPort0", new JObject(serialParam));
                    JProperty deviceTopic = new JProperty(ConfigType.DeviceTopic.ToString(), new JObject(serialPort));
                    (deviceParam.Value as JObject).Add(deviceTopic);
                }
                else if (type == ConfigType.MonitorCom1) {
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
        /// <returns></returns>
        private void ConnectInLan() {
            // Opens the command socket on port 10000 with a 5000 ms connect wait, and EndConnect
            // rethrows errors such as a refused connection. DeviceIP must be IPv4 text or
            // IPAddress.Parse throws, and InitParam(ABoxBase) must have created lansocket.
            IPEndPoint point = new IPEndPoint(IPAddress.Parse(BoxBaseInfo.DeviceIP), 10000);
            IAsyncResult result = lansocket.BeginConnect(point, null, null);
            bool success = result.AsyncWaitHandle.WaitOne(LanSocketTimeout);
            if (!success) throw new Exception(MLanguage.Switch("超时时间已到，未连接到指定服务器", "The timeout period has expired. The specified server is not connected"));
            lansocket.EndConnect(result);
            lansocket.ReceiveTimeout = LanSocketTimeout;
            // The register/coil channel is a separate connection to the same IP, and it must
            // succeed for the LAN connection to count as usable.
            MtcpObj = new MTcpExtend(BoxBaseInfo.DeviceIP);
            MtcpObj.AutoReConnect = true;
            var conn = MtcpObj.Connect();
            if (!conn.IsSuccess) throw new Exception(MLanguage.Switch("设备局域网通信连接失败：\r\n", "The LAN communication connection of the device fails:\r\n") + conn.Message);
        }

        /// <summary>
        /// Tcp通信失联重连
        /// </summary>
        public void TcpCheckAndReConnect() {
            // Socket.Connected reflects the last operation, so a dropped link is only noticed
            // after a failed send or receive. A closed socket cannot reconnect, so a new one is
            // built, and on timeout it is closed before throwing.
            if (!lansocket.Connected) {
                lansocket.Close();
                lansocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint point = new IPEndPoint(IPAddress.Parse(BoxBaseInfo.DeviceIP), 10000);
                IAsyncResult result = lansocket.BeginConnect(point, null, null);
                bool success = result.AsyncWaitHandle.WaitOne(LanSocketTimeout);
                if (!success) {
                    lansocket.Close();
                    throw new Exception(MLanguage.Switch("超时时间已到，未连接到指定服务器", "The timeout period has expired. The specified server is not connected"));
                }
                lansocket.ReceiveTimeout = LanSocketTimeout;
            }
            // MtcpObj must already exist, which ConnectInLan ensures. It is rebuilt only when it
            // has a socket that reports disconnected; a null ComSocket is left alone.
            if (MtcpObj.ComSocket != null && !MtcpObj.ComSocket.Connected) {
                MtcpObj.Dispose();
                MtcpObj = new MTcpExtend(BoxBaseInfo.DeviceIP);
                MtcpObj.AutoReConnect = true;
                var conn = MtcpObj.Connect();
                if (!conn.IsSuccess) throw new Exception(MLanguage.Switch("设备局域网通信连接失败：\r\n", "The LAN communication connection of the device fails:\r\n") + conn.Message);
            }
        }

        /// <summary>
        /// 发送命令，目前包括删除配置和恢复出厂
        /// </summary>
        /// <param name="cmdName"></param>
        /// <returns></returns>
        private void SendCommandLan(ABoxCmdName cmdName) {
            // Sends {"Unix", "Type": command name} as one frame on the command socket, waits for
            // one reply frame and validates only its header; the reply body is ignored.
            TcpCheckAndReConnect();
            var datetime = DateTime.Now;
            datetime = datetime.ToUniversalTime();
            // Subtracting the tick count of the Unix epoch and dividing by 10,000,000 ticks per
            // second gives whole Unix seconds as text.
            string unixval = ((datetime.Ticks - 621355968000000000L) / 10000000).ToString();
            JObject command = new JObject(new JProperty("Unix", unixval));
            JProperty type = new JProperty("Type", cmdName.ToString());
            command.Add(type);
            var sendbyts = CreatSendbyts(command);
            lansocket.Send(sendbyts);
            var recvbyts = ReciveMsgBytes(lansocket);
            CheckDataHeadFormat(recvbyts, sendbyts);
        }

        /// <summary>
        /// 连接到设备
        /// </summary>
        /// <returns>设备信息</returns>
        public ABoxBase ConnectRemote() {
            // Clearing Basinfo makes the poll below wait for fresh device info. The handler is
            // detached from the old client before disposal so stale events never reach
            // MqttReciveMsg.
            AboxInfo21.Init.Basinfo = null;
            if (mqttComObj != null) {
                if (mqttComObj.Client != null) mqttComObj.Client.MqttMsgPublishReceived -= MqttReciveMsg;
                mqttComObj.Dispose();
            }
            mqttComObj = new MqttComObj();
            mqttComObj.Client = new uPLibrary.Networking.M2Mqtt.MqttClient(ParamLoad.Init.MqttHost, ParamLoad.Init.MqttPort, false, null, null, uPLibrary.Networking.M2Mqtt.MqttSslProtocols.None);
            mqttComObj.Client.Connect("", "<MQTT_USERNAME>", "<MQTT_PASSWORD>");
            // The handler is attached before subscribing, so the first messages on the subscribed
            // topics are not missed.
            mqttComObj.Client.MqttMsgPublishReceived += MqttReciveMsg;
            byte[] comQos = new byte[] { uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_EXACTLY_ONCE };
            // Every topic is prefixed with DeviceID followed by Password; MqttReciveMsg reads the
            // first 17 characters of the topic back as the ID.
            string topicTmp = BoxBaseInfo.DeviceID + BoxBaseInfo.Password;
            string[] topic1 = new string[] { topicTmp + "/Deviceinfo" };
            mqttComObj.Client.Subscribe(topic1, comQos);
            string[] topic2 = new string[] { topicTmp + "/Display" };
            mqttComObj.Client.Subscribe(topic2, comQos);
            string[] topic3 = new string[] { topicTmp + "/ErrorMessage" };
            mqttComObj.Client.Subscribe(topic3, comQos);
            string[] topic4 = new string[] { topicTmp + "/FreeMonitReply" };
            mqttComObj.Client.Subscribe(topic4, comQos);
            // Polls every 200 ms for up to 10 s. Version 2.3 is accepted, while 2.4 or 3.0 is
            // rejected. A timeout returns null rather than throwing, so callers must check for
            // null.
            DateTime now = DateTime.Now;
            while ((DateTime.Now - now).TotalSeconds < 10) {
                System.Threading.Thread.Sleep(200);
                if (AboxInfo21.Init.Basinfo != null) {
                    if (AboxInfo21.Init.Basinfo.SoftVerArry[0] > 2) throw new Exception(MLanguage.Switch("当前上位机不支持配置该版本的ABox，请到官网更新BoxManager！", "The current host computer does not support the configuration of ABox version, please go to the official website to update BoxManager!"));
                    if (AboxInfo21.Init.Basinfo.SoftVerArry[0] == 2 && AboxInfo21.Init.Basinfo.SoftVerArry[1] > 3) throw new Exception(MLanguage.Switch("当前上位机不支持配置该版本的ABox，请到官网更新BoxManager！", "The current host computer does not support the configuration of ABox version, please go to the official website to update BoxManager!"));
                    return AboxInfo21.Init.Basinfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Mqtt通信失联重连
        /// </summary>
        public void MqttCheckAndReConnect() {
            // Requires mqttComObj to exist, meaning ConnectRemote has run once. A null result from
            // ConnectRemote is not treated as a failure here.
            if (mqttComObj.Client != null && mqttComObj.Client.IsConnected) return;
            try {
                ConnectRemote();
            }
            catch (Exception dex) {
                throw new Exception(MLanguage.Switch("连接数据服务器失败:\r\n", "Failed to connect to the data server :\r\n") + dex.Message);
            }
        }

        /// <summary>
        ///  接收消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MqttReciveMsg(object sender, uPLibrary.Networking.M2Mqtt.Messages.MqttMsgPublishEventArgs e) {
            try {
                // The first 17 topic characters are taken as the device ID, and messages for other
                // devices are dropped. A shorter topic, bad JSON or a missing field throws, and
                // the catch below discards the message.
                string deviid = e.Topic.Substring(0, 17);
                if (deviid != this.BoxBaseInfo.DeviceID) return;
                if (e.Topic.Contains("FileManager/Reply")) {
                    return;
                }
                string msg = Encoding.UTF8.GetString(e.Message);
                JObject rcvjson = JsonConvert.DeserializeObject<JObject>(msg);
                // The Deviceinfo payload fills a new ABoxBase under "ABoxInfo". The password is
                // copied from the current info because the payload lacks it, and DeviceIP stays
                // empty remotely. Setting Basinfo last is what ends ConnectRemote's poll.
                if (e.Topic.Contains("Deviceinfo")) {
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
                    AboxInfo21.Init.Basinfo = basinfo;
                }
                else {
                    // Replies are matched by their "Unix" value. An ErrorMessage reply delivers
                    // its JSON without IsSucceed, and the entry is removed so a repeated reply
                    // with the same key is ignored.
                    string unix = rcvjson["Unix"].ToString();
                    lock (tasklock) {
                        if (MqttMsgTaskGroup.ContainsKey(unix)) {
                            MqttMsgTaskGroup[unix].RcvJson = rcvjson;
                            if (!e.Topic.Contains("ErrorMessage"))
                                MqttMsgTaskGroup[unix].IsSucceed = true;
                            MqttMsgTaskGroup[unix].IsRecived = true;
                            MqttMsgTaskGroup.Remove(unix);
                        }
                    }
                }
                // When more than 10 requests are pending, those older than 6000 ms are swept,
                // walking indexes from last to first.
                if (MqttMsgTaskGroup.Count > 10) {
                    lock (tasklock) {
                        for (int i = MqttMsgTaskGroup.Count - 1; i >= 0; i--) {
                            if ((DateTime.Now - MqttMsgTaskGroup.ElementAt(i).Value.CreateTime).TotalMilliseconds > 6000)
                                MqttMsgTaskGroup.Remove(MqttMsgTaskGroup.ElementAt(i).Key);
                        }
                    }
                }
            }
            catch (Exception) {

            }
        }

        private bool IsMqttExit = false;

        /// <summary>
        /// Mqtt方式返回消息组
        /// </summary>
        Dictionary<string, MqttReturnTask> MqttMsgTaskGroup = new Dictionary<string, MqttReturnTask>();

        /// <summary>
        /// 任务线程锁
        /// </summary>
        private object tasklock = new object();


        /// <summary>
        /// Produces {"Unix", "FreeMonitor":{"WriteData":[{Type,Offest,Value}],
        /// "ReadData":[{Type,Offest,Count}]}}, and tasks with any other Action are left out. For
        /// example, a read of Type "D", Offest 100, Count 2 becomes
        /// {"Type":"D","Offest":100,"Count":2}.
        /// </summary>
        private JObject CreatFreeMonitJson(List<FMTaskObj> monittask) {
            JArray writeArray = new JArray();
            JArray readArray = new JArray();
            foreach (FMTaskObj obj in monittask) {
                if (obj.Action == "Write") {
                    JProperty awo_tp = new JProperty("Type", obj.Type);
                    JProperty awo_of = new JProperty("Offest", obj.Offest);
                    JArray awo_as = new JArray();
                    foreach (var va in obj.Value) {
                        awo_as.Add(va);
                    }
                    JProperty awo_va = new JProperty("Value", awo_as);
                    JObject awobj = new JObject(awo_tp);
                    awobj.Add(awo_of);
                    awobj.Add(awo_va);
                    writeArray.Add(awobj);
                }
                if (obj.Action == "Read") {
                    JProperty arto_ty = new JProperty("Type", obj.Type);
                    JProperty arto_of = new JProperty("Offest", obj.Offest);
                    JProperty arto_co = new JProperty("Count", obj.Count);
                    JObject awobj = new JObject(arto_ty);
                    awobj.Add(arto_of);
                    awobj.Add(arto_co);
                    readArray.Add(awobj);
                }
            }
            JProperty writeDataProp = new JProperty("WriteData", writeArray);
            JProperty readDataProp = new JProperty("ReadData", readArray);
            JObject freeMonitorObj = new JObject(writeDataProp);
            freeMonitorObj.Add(readDataProp);
            string unixval = StringFormat.CreateOnlyUnix();
            JObject json = new JObject(new JProperty("Unix", unixval));
            JProperty tmpj = new JProperty("FreeMonitor", freeMonitorObj);
            json.Add(tmpj);
            return json;
        }


        /// <summary>
        /// 自由监控
        /// </summary>
        /// <param name="monittask"></param>
        private void MqttFreeMonit(List<FMTaskObj> monittask) {
            // Tasks are indexed by Type plus Offest, so "D" at 100 becomes key "D100". Two tasks
            // with the same key make Dictionary.Add throw before anything is sent.
            MqttCheckAndReConnect();//先确认连接是否可用
            Dictionary<string, FMTaskObj> matchlist = new Dictionary<string, FMTaskObj>();
            foreach (FMTaskObj obj in monittask) {
                matchlist.Add(obj.Type + obj.Offest, obj);
            }
            var json = CreatFreeMonitJson(monittask);
            var Qbytes = Encoding.UTF8.GetBytes(json.ToString());
            string topic = BoxBaseInfo.DeviceID + BoxBaseInfo.Password + "/FreeMonitRequest";
            var mqttrt = new MqttReturnTask();
            lock (tasklock) {
                // The request is registered before publishing so that a fast reply finds its
                // entry. A Unix value that is already pending makes Add throw ArgumentException.
                MqttMsgTaskGroup.Add(json["Unix"].ToString(), mqttrt);
            }
            mqttComObj.Client.Publish(topic, Qbytes, uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
            // The reply arrives through the MqttReturnTask that MqttReciveMsg fills. If it lacks
            // FreeMonitorReply or either array, the indexing below throws.
            JObject rcv = mqttrt.ReciveJsonMsg(5000);
            var cvw = rcv["FreeMonitorReply"]["WriteData"] as JArray;
            var cva = rcv["FreeMonitorReply"]["ReadData"] as JArray;
            // Each reply entry is mapped back by the same Type+Offest key built above. An entry
            // the request did not contain throws KeyNotFoundException.
            foreach (JToken jt in cvw) {
                var jos = jt as JObject;
                var obj = matchlist[jos["Type"].ToString() + jos["Offest"].ToString()];
                obj.Result = jos["Result"].ToString();
            }
            foreach (JToken jt in cva) {
                var jos = jt as JObject;
                var obj = matchlist[jos["Type"].ToString() + jos["Offest"].ToString()];
                obj.Result = jos["Result"].ToString();
                // Read values replace obj.Value with an array sized to the reply, and an empty
                // reply gives an empty array. Values outside 0–65535 make Convert.ToUInt16 throw.
                var jas = jos["Value"] as JArray;
                if (jas.Count > 0) {
                    obj.Value = new ushort[jas.Count];
                    int cnt = 0;
                    foreach (var val in jas) {
                        obj.Value[cnt] = Convert.ToUInt16(val);
                        cnt++;
                    }
                }
                else {
                    obj.Value = new ushort[0];
                }
            }
        }

    }
}
