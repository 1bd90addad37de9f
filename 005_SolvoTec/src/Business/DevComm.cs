/*
 * The link to one V2.03 box, built on BoxUser's DevComm21. Remote: MQTT through the broker in
 * ParamLoad, topics prefixed by device ID + password: requests go to <P>/ConfigRequest and
 * <P>/FreeMonitRequest, answers come on <P>/Display, <P>/FreeMonitReply or <P>/ErrorMessage and
 * are matched to the request by its "Unix" value; <P>/Deviceinfo carries the box's identity, which
 * a remote connect waits for and keeps as AboxInfo's Basinfo; <P>/FileManager/Reply goes on to
 * FileTransfer.
 * LAN: JSON requests over TCP port 10000 of the device (4-byte big-endian length, 2 random bytes,
 * 8 bytes of ticks, 16-byte password block, JSON; the answer echoes bytes 4-13, then a 2-byte
 * result code, then JSON), and registers and coils through MTcpExtend on port 502. A read or write
 * through one of this part's XNetType link kinds goes to the device area RegArea names, by that name
 * remotely and by its code on the LAN. The box is AboxInfo's Basinfo unless InitParam names another. One shared instance is reached through Init.
 */
using BasePublicLib.Comm;
using BasePublicLib.Data;
using SolvoTec.Business.Communication.DevCom21;
using SolvoTec.Business.ConfigDoc;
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
using XNetType = SolvoTec.XNetType;

namespace SolvoTec.Business
{
    public class DevComm
    {
        private static DevComm _init;

        /// <summary>
        ///  设备信息
        /// </summary>
        public ABoxBase BoxBaseInfo
        {
            get { return _boxbaseinfo ?? AboxInfo.Init.Basinfo; }
            set { _boxbaseinfo = value; }
        }
        private ABoxBase _boxbaseinfo;

        /// <summary>
        ///  局域网配置传输对象(端口10000)
        /// </summary>
        private Socket lansocket;

        /// <summary>
        ///  局域网寄存器传输对象(端口502)
        /// </summary>
        public MTcpExtend MtcpObj;

        /// <summary>
        ///  远程Mqtt
        /// </summary>
        public MqttComObj mqttComObj = new MqttComObj();

        /// <summary>
        /// 局域网Tcp连接超时时间
        /// </summary>
        public int LanSocketTimeout = 5000;

        private static object rcvlock = new object();

        public static DevComm Init
        {
            get
            {
                if (_init == null) _init = new DevComm();
                return _init;
            }
            set { _init = value; }
        }

        /// <summary>
        /// 是否远程操作
        /// </summary>
        private bool IsRemote { get { return GlbObj.Init.IsRemote; } }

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
        }

        public void Dispose()
        {
            try { if (MtcpObj != null) MtcpObj.Dispose(); } catch (Exception) { }
            try { if (lansocket != null) lansocket.Dispose(); } catch (Exception) { }
            try { mqttComObj.Dispose(); } catch (Exception) { }
            MtcpObj = null;
            lansocket = null;
        }

        #region 配置读写
        /// <summary>
        /// 读取全部配置到 boxInfo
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
        /// 读取一项配置到 boxInfo
        /// </summary>
        public void ReadConfig(ConfigType config, AboxInfo boxInfo)
        {
            ReadConfig(new List<ConfigType>() { config }, boxInfo);
        }

        /// <summary>
        /// 读取多项配置到 boxInfo；设备回复中缺少的项抛出异常
        /// </summary>
        public void ReadConfig(List<ConfigType> configlist, AboxInfo boxInfo)
        {
            JObject jsread;
            CreatReadJson(configlist, out jsread);
            JObject rcv = Exchange(jsread, ParamLoad.Init.MqttReadConfigRcvTimout);
            if (boxInfo.Basinfo == null) boxInfo.Basinfo = BoxBaseInfo;
            foreach (ConfigType type in configlist)
            {
                string name = (type == ConfigType.MonitorCom0 || type == ConfigType.MonitorCom1) ? ConfigType.DeviceTopic.ToString() : type.ToString();
                JObject section = rcv["DeviceParam"]?[name] as JObject;
                if (section == null) throw new Exception(MLanguage.Switch("设备回复缺少配置项：", "The reply lacks the configuration: ") + type.ToString());
                boxInfo.LoadJsonInfo(section, type);
            }
        }

        /// <summary>
        /// 写入一项配置
        /// </summary>
        public void WriteConfig(ConfigType config, AboxInfo boxInfo)
        {
            WriteConfig(new List<ConfigType>() { config }, boxInfo);
        }

        /// <summary>
        /// 写入多项配置
        /// </summary>
        public void WriteConfig(List<ConfigType> configlist, AboxInfo boxInfo)
        {
            JObject jswrite = new JObject(new JProperty("Unix", StringFormat.CreateOnlyUnix()));
            jswrite.Add(new JProperty("Type", "Write"));
            jswrite.Add(boxInfo.SaveConfigInfo(configlist));
            Exchange(jswrite, ParamLoad.Init.MqttWriteConfigRcvTimout);
        }

        /// <summary>
        /// 发送命令（使能配置、恢复出厂、升级等）
        /// </summary>
        public void SendCommand(ABoxCmdName cmdName)
        {
            JObject command = new JObject(new JProperty("Unix", StringFormat.CreateOnlyUnix()));
            command.Add(new JProperty("Type", cmdName.ToString()));
            Exchange(command, ParamLoad.Init.MqttWriteConfigRcvTimout);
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
        /// 发送一个请求并等待回复（远程时最多等待 mqtttimeout 毫秒）
        /// </summary>
        private JObject Exchange(JObject request, int mqtttimeout)
        {
            if (IsRemote) return MqttRequest("/ConfigRequest", request, mqtttimeout);
            TcpCheckAndReConnect();
            var sendbyts = CreatSendbyts(request);
            lock (rcvlock)
            {
                ClearReceive(lansocket);
                lansocket.Send(sendbyts);
                var recvbyts = ReciveMsgBytes(lansocket);
                CheckDataHeadFormat(recvbyts, sendbyts);
                if (recvbyts.Length <= 12) return new JObject();
                return JObject.Parse(Encoding.UTF8.GetString(recvbyts, 12, recvbyts.Length - 12));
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
                        var res = MtcpObj.ReadCoil(Area(obj.Type), obj.Offest, (ushort)obj.Count);
                        if (!res.IsSuccess) throw new Exception(obj.Type + obj.Offest + MLanguage.Switch("读值失败:\r\n", "Read value failed:\r\n") + res.Message);
                        obj.Result = "OK";
                        for (int i = 0; i < res.Content.Length; i++)
                        {
                            if (res.Content[i]) obj.Value[i] = 1; else obj.Value[i] = 0;
                        }
                    }
                    else if (obj.Type == "D" || obj.Type == "SD")
                    {
                        var res = MtcpObj.ReadRegsUshort(Area(obj.Type), obj.Offest, (ushort)obj.Count);
                        if (!res.IsSuccess) throw new Exception(obj.Type + obj.Offest + MLanguage.Switch("读值失败:\r\n", "Read value failed:\r\n") + res.Message);
                        obj.Result = "OK";
                        for (int i = 0; i < res.Content.Length; i++)
                        {
                            obj.Value[i] = res.Content[i];
                        }
                    }
                    else
                        throw new Exception(MLanguage.Switch("读值失败:未知数据格式", "Read value failure: unknown data format") + obj.Type);
                }
            }
        }

        /// <summary>
        /// 读取寄存器到 regs（个数为 regs 的长度）
        /// </summary>
        public void ReadRegs(XNetType regtype, int offest, ushort[] regs)
        {
            if (IsRemote)
            {
                FMTaskObj rtask = new FMTaskObj();
                rtask.Action = "Read";
                rtask.Type = RegArea(regtype);
                rtask.Offest = offest;
                rtask.Count = regs.Length;
                rtask.Value = new ushort[regs.Length];
                MqttFreeMonit(new List<FMTaskObj>() { rtask });
                if (rtask.Result != "OK")
                    throw new Exception(MLanguage.Switch("读寄存器内容失败！", "Failed to read register contents!"));
                Array.Copy(rtask.Value, regs, Math.Min(regs.Length, rtask.Value.Length));
            }
            else
            {
                TcpCheckAndReConnect();
                var res = MtcpObj.ReadRegsUshort(Area(RegArea(regtype)), offest, (ushort)regs.Length);
                if (!res.IsSuccess) throw new Exception(res.Message);
                Array.Copy(res.Content, regs, Math.Min(regs.Length, res.Content.Length));
            }
        }

        /// <summary>
        /// 读取线圈到 coils（个数为 coils 的长度，值为0或1）
        /// </summary>
        public void ReadCoils(XNetType coiltype, int offest, ushort[] coils)
        {
            if (IsRemote)
            {
                FMTaskObj rtask = new FMTaskObj();
                rtask.Action = "Read";
                rtask.Type = CoilArea;
                rtask.Offest = offest;
                rtask.Count = coils.Length;
                rtask.Value = new ushort[coils.Length];
                MqttFreeMonit(new List<FMTaskObj>() { rtask });
                if (rtask.Result != "OK")
                    throw new Exception(MLanguage.Switch("读线圈内容失败！", "Failed to read the coil content!"));
                Array.Copy(rtask.Value, coils, Math.Min(coils.Length, rtask.Value.Length));
            }
            else
            {
                TcpCheckAndReConnect();
                var res = MtcpObj.ReadCoil(Area(CoilArea), offest, (ushort)coils.Length);
                if (!res.IsSuccess) throw new Exception(res.Message);
                for (int i = 0; i < coils.Length && i < res.Content.Length; i++)
                {
                    coils[i] = (ushort)(res.Content[i] ? 1 : 0);
                }
            }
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
        /// 写入寄存器
        /// </summary>
        public void WriteRegs(XNetType regtype, int offest, ushort[] regs)
        {
            if (IsRemote)
            {
                FMTaskObj wtask = new FMTaskObj();
                wtask.Action = "Write";
                wtask.Type = RegArea(regtype);
                wtask.Offest = offest;
                wtask.Value = regs;
                MqttFreeMonit(new List<FMTaskObj>() { wtask });
                if (wtask.Result != "OK")
                    throw new Exception(MLanguage.Switch("写寄存器内容失败！", "Failed to write register contents!"));
            }
            else
            {
                TcpCheckAndReConnect();
                var res = MtcpObj.WriteRegsUShort(Area(RegArea(regtype)), offest, regs);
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
                wtask.Type = CoilArea;
                wtask.Offest = offest;
                wtask.Value = coils;
                MqttFreeMonit(new List<FMTaskObj>() { wtask });
                if (wtask.Result != "OK")
                    throw new Exception(MLanguage.Switch("写线圈内容失败！", "Failed to write the coil content!"));
            }
            else
            {
                TcpCheckAndReConnect();
                bool[] vs = new bool[coils.Length];
                for (int i = 0; i < coils.Length; i++)
                {
                    if (coils[i] != 0) vs[i] = true;
                }
                var res = MtcpObj.WriteCoil(Area(CoilArea), offest, vs);
                if (!res.IsSuccess) throw new Exception(res.Message);
            }
        }

        /// <summary>
        /// The device's name of the register area behind a link kind, as 003's DevComm21 addresses
        /// the same pages: the serial devices' data (D) and special (SD) registers, else the box's
        /// own registers (UDP: system info, device flags, the status word).
        /// </summary>
        internal static string RegArea(XNetType type)
        {
            switch (type)
            {
                case XNetType.XNetCOM: return "D";
                case XNetType.XNetSDNode: return "SD";
                default: return "UDP";
            }
        }

        /// <summary>
        /// The coils the pages read and write: the serial devices' M area.
        /// </summary>
        private const string CoilArea = "M";

        /// <summary>
        /// The area code of a device area name, for the LAN requests.
        /// </summary>
        internal static BasePublicLib.Comm.XNetType Area(string name)
        {
            return (BasePublicLib.Comm.XNetType)Enum.Parse(typeof(BasePublicLib.Comm.XNetType), name);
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
        /// 接收消息（4字节大端长度 + 内容）
        /// </summary>
        private static byte[] ReciveMsgBytes(Socket comsocket)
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

        /// <summary>
        /// 丢弃上一次交换遗留的字节
        /// </summary>
        private static void ClearReceive(Socket comsocket)
        {
            while (comsocket.Available > 0)
            {
                byte[] bt = new byte[comsocket.Available];
                comsocket.Receive(bt);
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
            var pwtmp = Encoding.UTF8.GetBytes(BoxBaseInfo.Password ?? "");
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

        private Socket ConnectLanSocket()
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IPEndPoint point = new IPEndPoint(IPAddress.Parse(BoxBaseInfo.DeviceIP), 10000);
            IAsyncResult result = socket.BeginConnect(point, null, null);
            bool success = result.AsyncWaitHandle.WaitOne(LanSocketTimeout);
            if (!success || !socket.Connected)
            {
                socket.Close();
                throw new Exception(MLanguage.Switch("超时时间已到，未连接到指定服务器", "The timeout period has expired. The specified server is not connected"));
            }
            socket.EndConnect(result);
            socket.ReceiveTimeout = LanSocketTimeout;
            return socket;
        }

        private void ConnectModbus()
        {
            MtcpObj = new MTcpExtend(BoxBaseInfo.DeviceIP);
            MtcpObj.AutoReConnect = true;
            var conn = MtcpObj.Connect();
            if (!conn.IsSuccess) throw new Exception(MLanguage.Switch("设备局域网通信连接失败：\r\n", "The LAN communication connection of the device fails:\r\n") + conn.Message);
        }

        /// <summary>
        /// 局域网连接
        /// </summary>
        private void ConnectInLan()
        {
            if (lansocket != null) lansocket.Dispose();
            lansocket = ConnectLanSocket();
            ConnectModbus();
        }

        /// <summary>
        /// Tcp通信失联重连
        /// </summary>
        public void TcpCheckAndReConnect()
        {
            if (lansocket == null || !lansocket.Connected)
            {
                if (lansocket != null) lansocket.Dispose();
                lansocket = ConnectLanSocket();
            }
            if (MtcpObj == null || MtcpObj.ComSocket == null || !MtcpObj.ComSocket.Connected)
            {
                ConnectModbus();
            }
        }
        #endregion

        #region 远程
        /// <summary>
        /// Mqtt方式返回消息组
        /// </summary>
        Dictionary<string, MqttReturnTask> MqttMsgTaskGroup = new Dictionary<string, MqttReturnTask>();

        /// <summary>
        /// 任务线程锁
        /// </summary>
        private object tasklock = new object();

        private string TopicHead { get { return BoxBaseInfo.DeviceID + BoxBaseInfo.Password; } }

        /// <summary>
        /// 连接到设备
        /// </summary>
        /// <returns>设备信息</returns>
        public ABoxBase ConnectRemote()
        {
            // The box named so far keeps the topics while AboxInfo waits for the box's own identity.
            _boxbaseinfo = BoxBaseInfo;
            AboxInfo.Init.Basinfo = null;
            mqttComObj.Dispose();
            mqttComObj.Client = new uPLibrary.Networking.M2Mqtt.MqttClient(ParamLoad.Init.MqttHost, ParamLoad.Init.MqttPort, false, null, null, uPLibrary.Networking.M2Mqtt.MqttSslProtocols.None);
            mqttComObj.Client.MqttMsgPublishReceived += MqttReciveMsg;
            mqttComObj.Client.Connect(Guid.NewGuid().ToString("N"));
            byte[] comQos = new byte[] { uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE };
            foreach (string sub in new string[] { "/Display", "/ErrorMessage", "/FreeMonitReply", "/FileManager/Reply", "/Deviceinfo" })
            {
                mqttComObj.Client.Subscribe(new string[] { TopicHead + sub }, comQos);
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
            if (mqttComObj.Client != null && mqttComObj.Client.IsConnected) return;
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
                if (!e.Topic.StartsWith(TopicHead)) return;
                if (e.Topic.Contains("FileManager/Reply"))
                {
                    Communication.DevCom.FileTransfer.Init.ReciveMqttMsg(sender, e);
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
                    return;
                }
                string unix = rcvjson["Unix"].ToString();
                MqttReturnTask task = null;
                lock (tasklock)
                {
                    if (MqttMsgTaskGroup.TryGetValue(unix, out task)) MqttMsgTaskGroup.Remove(unix);
                }
                if (task != null)
                {
                    task.RcvJson = rcvjson;
                    if (!e.Topic.Contains("ErrorMessage")) task.IsSucceed = true;
                    task.IsRecived = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 通过Mqtt发送请求并等待带有相同Unix的回复
        /// </summary>
        private JObject MqttRequest(string topic, JObject json, int timeout)
        {
            MqttCheckAndReConnect();
            var mqttrt = new MqttReturnTask();
            string unix = json["Unix"].ToString();
            lock (tasklock)
            {
                MqttMsgTaskGroup[unix] = mqttrt;
            }
            try
            {
                mqttComObj.Client.Publish(TopicHead + topic, Encoding.UTF8.GetBytes(json.ToString()), uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                JObject rcv = mqttrt.ReciveJsonMsg(timeout);
                if (!mqttrt.IsSucceed)
                {
                    string errmsg = rcv["ErrorMessage"] == null ? rcv.ToString() : rcv["ErrorMessage"].ToString();
                    throw new Exception(MLanguage.Switch("设备执行失败：", "The device failed: ") + errmsg);
                }
                return rcv;
            }
            finally
            {
                lock (tasklock)
                {
                    MqttMsgTaskGroup.Remove(unix);
                }
            }
        }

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
            Dictionary<string, FMTaskObj> matchlist = new Dictionary<string, FMTaskObj>();
            foreach (FMTaskObj obj in monittask)
            {
                matchlist[obj.Type + obj.Offest] = obj;
            }
            var json = CreatFreeMonitJson(monittask);
            JObject rcv = MqttRequest("/FreeMonitRequest", json, ParamLoad.Init.MqttOrderRcvTimout);
            var cvw = rcv["FreeMonitorReply"]["WriteData"] as JArray;
            var cva = rcv["FreeMonitorReply"]["ReadData"] as JArray;
            foreach (JToken jt in cvw)
            {
                var jos = jt as JObject;
                FMTaskObj obj;
                if (matchlist.TryGetValue(jos["Type"].ToString() + jos["Offest"].ToString(), out obj))
                    obj.Result = jos["Result"].ToString();
            }
            foreach (JToken jt in cva)
            {
                var jos = jt as JObject;
                FMTaskObj obj;
                if (!matchlist.TryGetValue(jos["Type"].ToString() + jos["Offest"].ToString(), out obj)) continue;
                obj.Result = jos["Result"].ToString();
                var jas = jos["Value"] as JArray;
                obj.Value = jas == null ? new ushort[0] : jas.Select(v => Convert.ToUInt16(v)).ToArray();
            }
        }
        #endregion
    }
}

namespace SolvoTec.Business
{
    /// <summary>
    /// Lets this part's XNetType pick the area of an MTcpExtend register write, as the status
    /// write of ConfigView does.
    /// </summary>
    public static class MTcpExtendArea
    {
        public static ModbusResult WriteRegsUShort(this MTcpExtend mtcp, XNetType mobjtype, int startaddr, ushort[] writeushort)
        {
            return mtcp.WriteRegsUShort(DevComm.Area(DevComm.RegArea(mobjtype)), startaddr, writeushort);
        }
    }
}
