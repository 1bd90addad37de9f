/*
 * Polls for the gateway server process on a background thread and opens two local TCP connections
 * to it, a command port and a log port whose numbers come from the XML config. It then exchanges
 * framed JSON messages over them. OpcPacket builds and parses frames: a 16-byte header followed by
 * a UTF-8 JSON body, where each reply must echo the function code and serial number of its
 * request. OpcServerInfo is the shared state that the poll thread fills and the UI reads, and it
 * resets itself when the process is gone. OpcConfigParam loads and saves the config file, which
 * StartOpcService writes before launching the process so the server starts with the current login.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace BoxV2_02.Business.OpcServer
{
    /// <summary>
    /// Apart from the shared serial counter, these helpers hold no state. Every request method
    /// sends on the given socket and then blocks until one whole reply frame arrives, so two
    /// requests running at once on the same socket would read each other's replies.
    /// </summary>
    public class OpcPacket
    {
        /// <summary>
        /// Serial number stamped into every outgoing header; it is shared by all sockets and
        /// advances each time a frame is built.
        /// </summary>
        static ushort SerialNo = 0;
        static byte[] PacketTag = { 0x4F, 0x70, 0x63, 0x43, 0x6F, 0x6D };
        /// <summary>
        /// Compares len bytes starting at the two offsets. A null array or an index past either end
        /// is caught and reported as a mismatch instead of being thrown.
        /// </summary>
        private static bool CompareByteArray(byte[] bytes1,int index1,byte[] bytes2,int index2,int len)
        {
            try
            {
                for(int i=0;i<len;i++)
                {
                    if (bytes1[index1 + i] != bytes2[index2 + i])
                        return false;
                }
                return true;
            }
            catch
            { }
            return false;
        }
        /// <summary>
        /// Frame layout: bytes 0–5 hold the tag, bytes 6–7 stay zero, bytes 8–9 hold the function
        /// code and bytes 10–11 the serial number (both as little-endian 16-bit values), bytes
        /// 12–15 hold the content length, and the content starts at byte 16.
        /// </summary>
        private static byte[] CreatTcpSendData(UInt16 funcode,byte[] content)
        {
            // The serial runs 1, 2 … 60001 and then wraps to 1, so the first frame after start
            // carries 1.
            if (SerialNo > 60000) SerialNo = 1;
            else SerialNo++;

            byte[] DataBuff = new byte[content.Length + 16];

            Array.Copy(PacketTag, DataBuff, 6);
            // Example: function code 0x02 gives bytes 8–9 = 02 00, and serial 300 gives bytes
            // 10–11 = 2C 01 because 300 = 1×256 + 44.
            DataBuff[8] = (byte)(funcode % 256);
            DataBuff[9] = (byte)(funcode / 256);
            DataBuff[10] = (byte)(SerialNo % 256);
            DataBuff[11] = (byte)(SerialNo / 256);
            // BitConverter writes in machine byte order, and ReciveTcpPacket reads the length back
            // with the same converter.
            byte[] datalen = System.BitConverter.GetBytes(content.Length);
            Array.Copy(datalen, 0, DataBuff, 12, 4);
            Array.Copy(content, 0, DataBuff, 16, content.Length);
            return DataBuff;
        }

        /// <summary>
        /// Reads exactly one frame: it loops until the 16 header bytes are in, checks the tag, then
        /// loops until the body length announced in the header has been read. Any failure is
        /// swallowed and yields null, including a closed connection (Receive returning 0) or a
        /// wrong tag.
        /// </summary>
        private static byte[] ReciveTcpPacket(Socket socket)
        {
            try
            {
                byte[] data = new byte[16];
                int readLen = 0;
                // Receive may return fewer bytes than asked for, so reading continues at readLen
                // until the header is complete.
                while (readLen < 16)
                {
                    int len = socket.Receive(data, readLen, 16 - readLen, SocketFlags.None);
                    readLen += len;
                    if (len <= 0)
                        throw new Exception("远程主机积极拒绝");
                }
                if (!CompareByteArray(data, 0, PacketTag, 0, 6)) throw new Exception("Tcp报文协议标识错误");
                // The body length comes from bytes 12–15. A length of 0 skips the second loop and
                // returns only the header.
                int datalen= System.BitConverter.ToInt32(data ,12);
                byte[] DataBuff = new byte[datalen + 16];
                readLen = 0;
                while(readLen<datalen)
                {
                    int len = socket.Receive(DataBuff, readLen + 16, datalen - readLen, SocketFlags.None);
                    readLen += len;
                    if (len <= 0)
                        throw new Exception("远程主机积极拒绝");
                }
                // The header is copied in front of the body so callers can compare bytes 6–11 and
                // read the function code at byte 8.
                Array.Copy(data, DataBuff, 16);
                return DataBuff;
            }
            catch (Exception)
            { }
            return null;
        }

        /// <summary>
        /// Sends the login name and password from UserDoc.Init as a ConnectHandshake object with
        /// function code 0x02, then waits for the reply. A reply value of "1" raises an exception.
        /// Otherwise the user name returned by the server is stored, and IsHandShark turns true
        /// when that name equals the login name.
        /// </summary>
        public static void HandsharkInfo(Socket socket,OpcServerInfo serverinfo)
        {
            JProperty jusername = new JProperty("UserName", UserDoc.Init.LoginName);
            JProperty jpasword = new JProperty("Password", UserDoc.Init.UserPassWord);
            JObject jsonobjcon = new JObject(jusername);
            jsonobjcon.Add(jpasword);

            JProperty jconnecthandshake = new JProperty("ConnectHandshake", jsonobjcon);
            JObject jsonobj = new JObject(jconnecthandshake);
         
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jsonobj.ToString());

            byte[] data = CreatTcpSendData(0x02, bytes);
            socket.Send(data);
            //读取服务器回复
            byte[] redata = ReciveTcpPacket(socket);
            // Bytes 6–11 (reserved bytes, function code and serial) of the reply must equal those
            // of the request, so a reply to any other request is rejected.
            if (!CompareByteArray(data, 6, redata, 6, 6)) throw new Exception("握手请求Tcp报文头错误");
           
            // The JSON body starts right after the 16-byte header.
            string str = System.Text.Encoding.UTF8.GetString(redata, 16, redata.Length - 16);
            JObject jsonObj = JsonConvert.DeserializeObject<JObject>(str);
            var replyCode = jsonObj["ConnectHandshakeReply"].ToString();
            if (replyCode == "1")
            {
                throw new Exception("密码错误！");
            }
            serverinfo.UserName = jsonObj["UserName"].ToString();
        }
        /// <summary>
        /// Requests the stored log history with function code 0x04 and passes all entries to
        /// AddShowMsg as one batch. Any reply status other than "0" raises an exception.
        /// </summary>
        public static void ReadLogInfo(Socket socket, OpcServerInfo serverinfo)
        {
            JProperty jcommand = new JProperty("Command", "Read");
            JObject jsonobjcon = new JObject(jcommand);
            JProperty jslive = new JProperty("HistoryLogInfo", jsonobjcon);
            JObject jsonobj = new JObject(jslive);
         
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jsonobj.ToString());

            byte[] data = CreatTcpSendData(0x04, bytes);
            socket.Send(data);
            //读取服务器回复
            byte[] redata = ReciveTcpPacket(socket);
            if (!CompareByteArray(data, 6, redata, 6, 6)) throw new Exception("读取历史日志Tcp报文头错误");
            string str = System.Text.Encoding.UTF8.GetString(redata, 16, redata.Length - 16);
            JObject jsonObj = JsonConvert.DeserializeObject<JObject>(str);
            var replyCode = jsonObj["HistoryLogInfoReply"].ToString();
            if (replyCode != "0")
            {
                throw new Exception("读取历史日志消息失败！");
            }
            JArray jtext = jsonObj["Content"] as JArray;
            List<MsgLog> msgloglist = new List<MsgLog>();
            foreach(JObject jlog in jtext)
            {
                // Times must match yyyy-MM-dd HH:mm:ss exactly, or ParseExact throws and the whole
                // batch is lost.
                DateTime time = DateTime.ParseExact(jlog["Time"].ToString(), "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture);
                string msg = jlog["Message"].ToString();
                MsgLog msglog = new MsgLog(time, msg);
                msgloglist.Add(msglog);
            }
            serverinfo.AddShowMsg(msgloglist);
        }
        /// <summary>
        /// Blocks until the server pushes the next frame on the log socket. Frames whose function
        /// code byte is not 0x05 are ignored. Nothing is sent here, so no header echo is checked.
        /// </summary>
        public static void ReadNewLogMsg(Socket socket, OpcServerInfo serverinfo)
        {
            //读取服务器回复,实时消息
            byte[] redata = ReciveTcpPacket(socket);
            if (redata[8] != 0x05) return;
            string str = System.Text.Encoding.UTF8.GetString(redata, 16, redata.Length - 16);
            JObject jsonObj = JsonConvert.DeserializeObject<JObject>(str);
            DateTime time = DateTime.ParseExact(jsonObj["NewLogInfo"]["Time"].ToString(), "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture);
            string msg = jsonObj["NewLogInfo"]["Message"].ToString();
            MsgLog msglog = new MsgLog(time, msg);
            serverinfo.AddShowMsg(msglog);
        }
        /// <summary>
        /// Polls counts and MQTT status with function code 0x03. It copies ClientNum, DeviceNum
        /// (into BoxNum), TagNum and MqttUserdataConnect into serverinfo.
        /// </summary>
        public static void ReadRunInfo(Socket socket, OpcServerInfo serverinfo)
        {
            JProperty jcommand = new JProperty("Command", "Read");
            JObject jsonobjcon = new JObject(jcommand);
            JProperty jslive = new JProperty("RunInfo", jsonobjcon);
            JObject jsonobj = new JObject(jslive);

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jsonobj.ToString());

            byte[] data = CreatTcpSendData(0x03, bytes);
            socket.Send(data);
            //读取服务器回复
            byte[] redata = ReciveTcpPacket(socket);
            if (!CompareByteArray(data, 6, redata, 6, 6)) throw new Exception("读取运行信息Tcp报文头错误");
            string str = System.Text.Encoding.UTF8.GetString(redata, 16, redata.Length - 16);
            JObject jsonObj = JsonConvert.DeserializeObject<JObject>(str);
            var replyCode = jsonObj["RunInfoReply"].ToString();
            if (replyCode != "0")
            {
                throw new Exception("读取运行状态消息失败！");
            }
            serverinfo.ClientNum = Convert.ToInt32( jsonObj["Content"]["ClientNum"]);        
            serverinfo.BoxNum = Convert.ToInt32(jsonObj["Content"]["DeviceNum"]);
            serverinfo.TagNum = Convert.ToInt32(jsonObj["Content"]["TagNum"]);
            serverinfo.MqttConnect = Convert.ToBoolean(jsonObj["Content"]["MqttUserdataConnect"]);
        }
    }
    /// <summary>
    /// State written by the poll thread and read by the UI; all counts and text are cleared
    /// whenever IsRuning is set to false.
    /// </summary>
    public class OpcServerInfo
    {
        bool _isruning;       
        public bool IsRuning
        {
            get{ return _isruning;  }
            set
            {
                // Setting false always resets every value, even when it was already false, so the
                // poll loop clears them on each pass while no process exists.
                if (!value) InitParamValue();
                _isruning = value;
            }
        }

        /// <summary>
        /// True only when the process is running and the server's handshake reply named the current
        /// login user.
        /// </summary>
        public bool IsHandShark
        {
            get {
                if (IsRuning&& UserName== UserDoc.Init.LoginName)
                    return true;
                return false;
            }
        }

        string _username;
        public string _usernamedefault = "------";
        public string UserName
        {
            get {
                // While not running, reading UserName also overwrites the stored name with the
                // placeholder, so a name from an earlier session cannot reappear.
                if(!IsRuning) _username= _usernamedefault;
                return _username; }
            set { _username = value; }
        }
        public int ServerNum { get; set; }
        public int ClientNum { get; set; }
        public int BoxNum { get; set; }
        public int TagNum { get; set; }
        public bool MqttConnect { get; set; }
        List<MsgLog> MsgLogList = new List<MsgLog>();
        public string ShowMsgStr = "";
        /// <summary>
        /// Appends a batch of formatted messages. A message whose text already occurs in
        /// ShowMsgStr is skipped and the rest of the batch is still added, so loading history
        /// again after it was shown adds only what is new.
        /// </summary>
        public void AddShowMsg(List<MsgLog> msglist)
        {
            StringBuilder sb = new StringBuilder();
            foreach (MsgLog l in msglist)
            {
                if (ShowMsgStr.Contains(l.ShowInfoStr))
                    continue;
                sb.Append(l.ShowInfoStr);
            }
            ShowMsgStr += sb.ToString();
        }
        public void AddShowMsg(MsgLog msglist)
        {
            // Duplicates are found by a substring search over all text shown so far.
            if (!ShowMsgStr.Contains(msglist.ShowInfoStr))
                ShowMsgStr += msglist.ShowInfoStr;
        }
        /// <summary>
        /// True once a running server has returned a user name other than the placeholder, whether
        /// or not it matches the login name.
        /// </summary>
        public bool IsReadName
        {
            get
            {
                if (!IsRuning) return false;
                if (UserName == _usernamedefault) return false;
                return true;
            }
        }
        /// <summary>
        /// Returns to the not-running state: placeholder name, zero counts and no messages.
        /// </summary>
        public void InitParamValue()
        {
            UserName = _usernamedefault;
            ClientNum = 0;
            ServerNum = 0;
            BoxNum = 0;
            TagNum = 0;
            MqttConnect = false;
            MsgLogList.Clear();
            ShowMsgStr = "";
        }
    }
    /// <summary>
    /// Process-wide settings reached through Init. ReadConfigParam must run before
    /// WriteConfigParam, because writing edits the XmlDocument that reading loaded.
    /// </summary>
    public class OpcConfigParam
    {
        static OpcConfigParam _init = null;
        public static OpcConfigParam Init
        {
            get {
                if (_init == null)
                { _init = new OpcConfigParam(); }
                return _init; }
            set { _init = value; }
        }

        public string MqttSysHost{get;set;}
        public Int32 MqttSysPort { get; set; }

        public string MqttDataHost { get; set; }
        public Int32 MqttDataPort { get; set; }
        public string MqttDataLoginame { get; set; }
        public string MqttDataPassword { get; set; }
        public string FileCloudHost { get; set; }
        public Int32 FileCloudPort { get; set; }
        public string FileCloudToken { get; set; }
        public bool IsPowerBoot { get; set; }
        public Int32 TcpComPort { get; set; }
        public Int32 TcpLogPort { get; set; }
        public DateTime ConfigTime { get; set; }
        /// <summary>
        /// A relative path, resolved against the current directory, which is also where
        /// StartServerApp looks for the server executable.
        /// </summary>
        string xmlfilepath = "modules\\OPCServer\\OpcConfig.xml";
        public string UserName { get; set; }
        public string LoginPassword { get; set; }

        public XmlDocument XmlDoc { get; set; }
        
       
        /// <summary>
        /// Loads every setting from fixed XPath locations. A missing node throws when read, and a
        /// malformed number or date throws from Convert or ParseExact.
        /// </summary>
        public void ReadConfigParam()
        {
            XmlDoc = new XmlDocument();
            XmlDoc.Load(xmlfilepath);
            MqttSysHost = XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttSysInfo/Host").InnerText;
            MqttSysPort = Convert.ToInt32( XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttSysInfo/Port").InnerXml);

            MqttDataHost = XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttData/Host").InnerText;
            MqttDataPort = Convert.ToInt32(XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttData/Port").InnerXml);
            MqttDataLoginame = XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttData/UserName").InnerText;
            MqttDataPassword = XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttData/Password").InnerText;

            FileCloudHost = XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/FileCloudServer/Host").InnerText;
            FileCloudPort = Convert.ToInt32(XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/FileCloudServer/Port").InnerXml);
            FileCloudToken = XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/FileCloudServer/SevToken").InnerText;

            // Convert.ToBoolean accepts the True/False text that WriteConfigParam writes back.
            IsPowerBoot = Convert.ToBoolean(XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/IsPowerBoot").InnerXml);

            TcpComPort = Convert.ToInt32(XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/TcpPort/ComPort").InnerXml);
            TcpLogPort = Convert.ToInt32(XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/TcpPort/LogPort").InnerXml);
            string timestr = XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/ConfigTime").InnerXml;
            ConfigTime = DateTime.ParseExact(timestr, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture);
            UserName = XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/UserInfo/UserName").InnerText;
            LoginPassword = XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/UserInfo/Password").InnerText;
        }
        /// <summary>
        /// Puts the properties back into the loaded document and saves it over the file. ConfigTime
        /// is stamped with the current time, not with the ConfigTime property.
        /// </summary>
        public void WriteConfigParam()
        {
            XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttSysInfo/Host").InnerText=MqttSysHost;
            XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttSysInfo/Port").InnerXml=MqttSysPort.ToString() ;

            XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttData/Host").InnerText=MqttDataHost;
            XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttData/Port").InnerXml =MqttDataPort.ToString();
            XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttData/UserName").InnerText =MqttDataLoginame;
            XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/MqttData/Password").InnerText = MqttDataPassword;

            XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/FileCloudServer/Host").InnerText =FileCloudHost;
            XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/FileCloudServer/Port").InnerXml =FileCloudPort.ToString();
            XmlDoc.SelectSingleNode("/OpcConfig/ServerInfo/FileCloudServer/SevToken").InnerText =FileCloudToken;

            XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/IsPowerBoot").InnerXml=IsPowerBoot.ToString();

            XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/TcpPort/ComPort").InnerXml =TcpComPort.ToString();
            XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/TcpPort/LogPort").InnerXml =TcpLogPort.ToString();
            XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/ConfigTime").InnerXml =DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/UserInfo/UserName").InnerText =UserName;
            XmlDoc.SelectSingleNode("/OpcConfig/StartInfo/UserInfo/Password").InnerText =LoginPassword;
            XmlDoc.Save(xmlfilepath);
        }                           
    }
    /// <summary>
    /// Singleton that owns the poll thread and the two sockets.
    /// </summary>
    public class OpcTask
    {
        static OpcTask _init;
        bool IsInit;
        public static OpcTask Init
        {
            get
            {
                if (_init == null)
                { _init = new OpcTask(); }
                return _init;
            }
            set { _init = value; }
        }
        /// <summary>
        /// OpcServiceDispose replaces this object instead of clearing it; the poll thread reads the
        /// field on each use, so it picks up the new object.
        /// </summary>
        public OpcServerInfo ServerInfo=new OpcServerInfo();
        Socket ComSocket, LogSocket;
        volatile Thread PollThread;
        /// <summary>
        /// IsInit keeps a second poll thread from starting. The config is read first because the
        /// loop needs its TCP ports.
        /// </summary>
        public void OpcServiceInit()
        {
            if(!IsInit)
            {
                OpcConfigParam.Init.ReadConfigParam();
                Thread pollThread = new Thread(new ThreadStart(RefreshServerInfo));
                PollThread = pollThread;
                pollThread.IsBackground = true;
                pollThread.Start();
                IsInit = true;
            }
        }
        /// <summary>
        /// Closing the sockets makes a blocked Receive in the log thread fail, which ends that
        /// thread.
        /// </summary>
        public void OpcServiceDispose()
        {
            try
            {
                ServerInfo = new OpcServerInfo();
                PollThread = null;
                IsInit = false;
                if (ComSocket != null)
                    ComSocket.Close();
                if (LogSocket != null)
                    LogSocket.Close();
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Runs until the service is disposed, one pass every 200 ms. Exactly one server process means connected or
        /// connecting; more than one clears the counts and shows only ServerNum; none marks the
        /// server as not running. id remembers the process already connected to: a new process id
        /// triggers a reconnect and handshake, while the same id only polls run info.
        /// </summary>
        void RefreshServerInfo()
        {
            int id = 0;
            while (PollThread == Thread.CurrentThread)
            {
                try
                {                    
                    Process[] processname = Process.GetProcessesByName("ZenriFen");
                    if (processname.Length == 1)
                    {
                        ServerInfo.IsRuning = true;
                        ServerInfo.ServerNum = processname.Length;
                        Process p = processname[0];
                        if (id != p.Id)
                        {
                            ServerInfo.UserName = ServerInfo._usernamedefault;
                            // Gives a freshly started server time to open its ports before
                            // connecting.
                            Thread.Sleep(800);
                            if (ComSocket != null) ComSocket.Close();
                            if (LogSocket != null) LogSocket.Close();
                            ComSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                            LogSocket= new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                            IPEndPoint endPoint1 = new IPEndPoint(IPAddress.Parse("127.0.0.1"), OpcConfigParam.Init.TcpComPort);
                            IPEndPoint endPoint2 = new IPEndPoint(IPAddress.Parse("127.0.0.1"), OpcConfigParam.Init.TcpLogPort);
                            ComSocket.Connect(endPoint1);//开启连接
                            LogSocket.Connect(endPoint2);//开启连接
                            // The command socket handshakes first. Only if its reply named the
                            // login user does the log socket handshake, the history load and the
                            // live log reader follow.
                            OpcPacket.HandsharkInfo(ComSocket, ServerInfo);
                            if (ServerInfo.IsHandShark)
                            {
                                OpcPacket.HandsharkInfo(LogSocket, ServerInfo);
                                OpcPacket.ReadLogInfo(ComSocket, ServerInfo);
                                Thread logThread = new Thread(new ThreadStart(ReadNewLogMsg));
                                logThread.IsBackground = true;
                                logThread.Start();
                                Thread.Sleep(1200);
                            }
                            // If anything above throws, id keeps its old value and the whole
                            // connection is retried on the next pass. Once stored, the same
                            // process is not handshaken again.
                            id = p.Id;
                        }
                        else
                        {
                            if (ServerInfo.IsHandShark)
                            {
                                OpcPacket.ReadRunInfo(ComSocket, ServerInfo);
                            }
                        }
                    }
                    else if (processname.Length > 1)
                    {
                        ServerInfo.InitParamValue();
                        ServerInfo.IsRuning = true;
                        ServerInfo.ServerNum = processname.Length; 
                    }
                    else
                    {
                        ServerInfo.IsRuning = false; 
                    }                 
                }
                catch (Exception)
                {                  
                }
                // The 200 ms pause also applies after a caught failure, so a failing step is
                // retried at most five times a second.
                Thread.Sleep(200);
            }
        }
        /// <summary>
        /// Reads pushed log frames until a read fails, for example when the socket is closed, and
        /// then ends silently.
        /// </summary>
        void ReadNewLogMsg()
        {
            try
            {
                for (; ; )
                {
                    OpcPacket.ReadNewLogMsg(LogSocket, ServerInfo);
                }
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Starts the executable with a hidden window, but only when no instance is running; the
        /// relative path depends on the current directory.
        /// </summary>
        void StartServerApp()//启动opc服务
        {
            Process[] processname = Process.GetProcessesByName("ZenriFen");
            if (processname.Length < 1)
            {
                Process p = new Process();
                p.StartInfo.FileName = "modules\\OPCServer\\ZenriFen.exe";
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.Start();
            }
        }
        /// <summary>
        /// Refuses when UserDoc.Init.OpcDevList is empty. It then saves the login name and password
        /// into the config before launching, so the server reads them at startup. Every failure is
        /// rethrown with a prefix added to its message.
        /// </summary>
        public void StartOpcService()
        {
            try
            {
                if (UserDoc.Init.OpcDevList.Count < 1)
                    throw new Exception("没有开启Opc功能的ABox！");
                OpcConfigParam.Init.UserName = UserDoc.Init.LoginName;
                OpcConfigParam.Init.LoginPassword = UserDoc.Init.UserPassWord;
                OpcConfigParam.Init.WriteConfigParam();
                StartServerApp();
            }
            catch (Exception ex)
            {
                throw new Exception("开启Opc服务失败：" + ex.Message);
            }
        }
        /// <summary>
        /// Kills every instance and waits for it to exit, waits 100 ms and fails if any instance
        /// remains. The poll loop then finds no process and resets ServerInfo.
        /// </summary>
        public void StopOpcService()
        {
            try
            {
                Process[] processname = Process.GetProcessesByName("ZenriFen");
                foreach (Process p in processname)
                {
                    p.Kill();
                    p.WaitForExit();
                }
                Thread.Sleep(100);
                processname = Process.GetProcessesByName("ZenriFen");
                if (processname.Length != 0)
                    throw new Exception("服务程序异常运行");     
            }
            catch (Exception ex)
            {
                throw new Exception("关闭Opc服务失败：" + ex.Message);
            }
        }
    }
}
