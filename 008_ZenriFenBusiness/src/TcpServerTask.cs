/*
 * Runs two TCP listeners that use the packet format of TcpDataPacket: a command port and a log
 * port. Each port accepts clients on its own background thread and serves each client on another
 * thread. Every client must first pass a handshake checked against ConfigInfo. Command clients
 * then loop on requests, where function code 3 returns run status and 4 returns the history log.
 * Log clients are only registered in ClientList, and SendNewLogMsg pushes each new log entry to
 * all of them.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZenriFen.Business
{
    public class TcpServerTask
    {
        private static TcpServerTask _init;
        /// <summary>
        /// Created lazily on the first read; the setter can replace it.
        /// </summary>
        public static TcpServerTask Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new TcpServerTask();
                }
                return _init;
            }
            set => _init = value;
        }

        /// <summary>
        /// Log clients that passed the handshake. The list is guarded by listlock, and a socket is
        /// removed only when a send to it fails.
        /// </summary>
        private List<Socket> ClientList= new List<Socket>();


        private object listlock = new object();

        /// <summary>
        /// Set to true only after both listeners are bound and their threads have started.
        /// </summary>
        private bool IsBind = false;

        /// <summary>
        /// Binds both ports on every local IPv4 address with a backlog of 10. Any failure is logged
        /// and rethrown, so the caller learns that startup failed.
        /// </summary>
        public void StartTask()
        {

            Socket comsocket = null;
            try
            {
                comsocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint comlcl = new IPEndPoint(IPAddress.Any, ConfigInfo.Init.TcpComPort);
                comsocket.Bind(comlcl);
                comsocket.Listen(10);

                Socket logsocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint loglcl = new IPEndPoint(IPAddress.Any, ConfigInfo.Init.TcpLogPort);
                logsocket.Bind(loglcl);
                logsocket.Listen(10);

                Thread comth = new Thread(TcpComListen);
                comth.IsBackground = true;
                comth.Start(comsocket);
                Thread logth = new Thread(TcpLogListen);
                logth.IsBackground = true;
                logth.Start(logsocket);

                Thread.Sleep(100);

                IsBind = true;
            }
            catch (Exception ex)
            {
                comsocket?.Close();
                LogRecord.WriteLog("Tcp服务初始化失败：" + ex.Message, LogType.ERROR);
                throw new Exception("Tcp服务初始化失败：" + ex.Message);
            }


        }
        /// <summary>
        /// Accept errors are logged and retried after 10 ms, so the loop never exits.
        /// </summary>
        private void TcpComListen(object socket)
        {
            Socket listenercom = socket as Socket;
            while (true)
            {
                try
                {
                    Socket susocket = listenercom.Accept();
                    Thread th = new Thread(TcpComTask);
                    th.IsBackground = true;
                    th.Start(susocket);
                }
                catch (Exception ex)
                {
                    LogRecord.WriteLog("TCP通信交互监听服务发生异常：" + ex.Message, ex, LogType.DEBUG);
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// One thread per command client. After the handshake it serves requests until an error
        /// occurs. A failed read, an unknown function code or a bad request body ends the loop,
        /// disposes the socket and logs at debug level.
        /// </summary>
        private void TcpComTask(object socketobj)
        {
            Socket comsocket = socketobj as Socket;
            try
            {
                if (!CheckHandsharkInfo(comsocket))
                    return;

                while (true)
                {
                    byte[] requestbyte = TcpDataPacket.ReciveTcpPacket(comsocket);
                    if (requestbyte == null)
                        throw new Exception("数据接收出错！");
                    ushort order = BitConverter.ToUInt16(requestbyte, 8);
                    switch (order)
                    {
                        case 3:
                            ReplyReadRunInfo(comsocket, requestbyte);
                            break;
                        case 4:
                            ReplyReadHistoryLog(comsocket, requestbyte);
                            break;
                        default:
                            throw new Exception("功能码异常!");
                    }
                }
            }
            catch (Exception ex)
            {
                comsocket.Dispose();
                LogRecord.WriteLog("TCP通信交互客户端发生异常：" + ex.Message, ex, LogType.DEBUG);
            }
        }

        /// <summary>
        /// 验证用户名和回复握手信息
        /// </summary>
        /// <param name="comsocket"></param>
        /// <returns></returns>
        private bool CheckHandsharkInfo(Socket comsocket)
        {

            // The first packet must be a handshake whose body has ConnectHandshake with UserName
            // and Password. A missing field or bad JSON throws, and the caller then drops the
            // connection.
            byte[] requestbyte = TcpDataPacket.ReciveTcpPacket(comsocket);
            if (requestbyte == null)
                throw new Exception("握手数据接收出错！");
            string jsonstr = Encoding.UTF8.GetString(requestbyte, 16, requestbyte.Length - 16);
            JObject jtypesinfo = JsonConvert.DeserializeObject<JObject>(jsonstr);
            string reqname = jtypesinfo["ConnectHandshake"]["UserName"].ToString();
            string reqps = jtypesinfo["ConnectHandshake"]["Password"].ToString();


            JObject jb = new JObject();

            JProperty pb1 = new JProperty("ConnectHandshakeReply","0");
            JProperty pb2 = new JProperty("UserName", ConfigInfo.Init.UserName);
            jb.Add(pb1);
            jb.Add(pb2);

            // Reply code 0 means accepted, 1 a wrong password and 2 a wrong user name. The user
            // name check runs second, so when both are wrong the reply is 2.
            if (reqps != ConfigInfo.Init.LoginPassword)
                pb1.Value = "1";
            if (reqname != ConfigInfo.Init.UserName)
                pb1.Value = "2";

            byte[] wrtbyte = Encoding.UTF8.GetBytes(jb.ToString());

            byte[] sebyte = new byte[wrtbyte.Length + 16];
            byte[] lenbyte = BitConverter.GetBytes(wrtbyte.Length);
            // The reply reuses the first 12 header bytes of the request, so the tag, function code
            // and serial number come back unchanged and only the length and body are new. The two
            // Reply methods use the same pattern.
            Array.Copy(requestbyte, 0, sebyte, 0, 12);
            Array.Copy(lenbyte, 0, sebyte, 12, 4);
            Array.Copy(wrtbyte, 0, sebyte, 16, wrtbyte.Length);

            comsocket.Send(sebyte);

            if(pb1.Value.ToString()!="0")
            {
                // Closing with a timeout lets the queued reply still be sent; returning false
                // makes the caller stop without handling any requests.
                comsocket.Close(10000);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 回复运行状态信息
        /// </summary>
        /// <param name="comsocket"></param>
        /// <param name="requestbyte"></param>
        private void ReplyReadRunInfo(Socket comsocket,byte[] requestbyte)
        {
            // Only a body whose RunInfo.Command is Read is answered; anything else throws and ends
            // the client's session. The reply carries the OPC client count, the box and tag
            // counts, and whether the MQTT data connection is up.
            string jsonstr = Encoding.UTF8.GetString(requestbyte, 16, requestbyte.Length - 16);
            JObject jtypesinfo = JObject.Parse(jsonstr);
            if(jtypesinfo["RunInfo"]["Command"].ToString() != "Read")
                throw new Exception("读运行状态信息的请求数据格式不正确");

            int cnt = OpcManager.Init.ClientCount;
            int boxcnt = GlobalBase.BoxInfoList.Count;
            int tagcnt = GlobalBase.OpcTagList.Count;
            // Reads MqttComTask's client directly, so MqttComTask.StartTask must already have
            // created it.
            bool iscn = MqttComTask.Init.MqttDataClient.ClientObj.IsConnected;

            JProperty pb1 = new JProperty("RunInfoReply", "0");
            JProperty pb2 = new JProperty("ClientNum", cnt);
            JProperty pb3 = new JProperty("DeviceNum", boxcnt);
            JProperty pb4 = new JProperty("TagNum", tagcnt);
            JProperty pb5 = new JProperty("MqttUserdataConnect", iscn);
            JObject jcontent = new JObject(pb2);
            jcontent.Add(pb3);
            jcontent.Add(pb4);
            jcontent.Add(pb5);

            JProperty pb6 = new JProperty("Content",jcontent);
            JObject jsenda = new JObject(pb1);
            jsenda.Add(pb6);

            byte[] wrtbyte = Encoding.UTF8.GetBytes(jsenda.ToString());
            byte[] sebyte = new byte[wrtbyte.Length + 16];
            byte[] lenbyte = BitConverter.GetBytes(wrtbyte.Length);
            Array.Copy(requestbyte, 0, sebyte, 0, 12);
            Array.Copy(lenbyte, 0, sebyte, 12, 4);
            Array.Copy(wrtbyte, 0, sebyte, 16, wrtbyte.Length);
            comsocket.Send(sebyte);
        }

        private void ReplyReadHistoryLog(Socket comsocket, byte[] requestbyte)
        {
            // Uses the same request check and framing as ReplyReadRunInfo, with HistoryLogInfo as
            // the key and LogRunInfo.HistoryLog as the Content.
            string jsonstr = Encoding.UTF8.GetString(requestbyte, 16, requestbyte.Length - 16);
            JObject jtypesinfo = JObject.Parse(jsonstr);
            if (jtypesinfo["HistoryLogInfo"]["Command"].ToString() != "Read")
                throw new Exception("读历史日志信息的请求数据格式不正确");

            JProperty pb1 = new JProperty("HistoryLogInfoReply", "0");
            JProperty pb2 = new JProperty("Content", LogRunInfo.HistoryLog);
            JObject jsenda = new JObject(pb1);
            jsenda.Add(pb2);

            byte[] wrtbyte = Encoding.UTF8.GetBytes(jsenda.ToString());
            byte[] sebyte = new byte[wrtbyte.Length + 16];
            byte[] lenbyte = BitConverter.GetBytes(wrtbyte.Length);
            Array.Copy(requestbyte, 0, sebyte, 0, 12);
            Array.Copy(lenbyte, 0, sebyte, 12, 4);
            Array.Copy(wrtbyte, 0, sebyte, 16, wrtbyte.Length);
            comsocket.Send(sebyte);
        }


        /// <summary>
        /// Same accept loop as TcpComListen, for the log port.
        /// </summary>
        private void TcpLogListen(object socket)
        {
            Socket listenerlog = socket as Socket;
            while (true)
            {
                try
                {
                    Socket susocket = listenerlog.Accept();
                    Thread th = new Thread(TcpLogTask);
                    th.IsBackground = true;
                    th.Start(susocket);
                }
                catch (Exception ex)
                {
                    LogRecord.WriteLog("TCP日志通信监听服务发生异常：" + ex.Message, ex, LogType.DEBUG);
                    Thread.Sleep(10);
                }
            }
        }
        /// <summary>
        /// Log clients send nothing after the handshake. The socket is stored in ClientList, and
        /// the thread then blocks in Receive. When Receive returns, the thread ends, but the socket
        /// stays in the list until a later send to it fails.
        /// </summary>
        private void TcpLogTask(object socketobj)
        {
            Socket logsocket = socketobj as Socket;
            try
            {
                if (!CheckHandsharkInfo(logsocket))
                    return;
                lock (listlock)
                {
                    ClientList.Add(logsocket);
                }
                byte[] tmpbyte = new byte[10];
                logsocket.Receive(tmpbyte);
            }
            catch (Exception ex)
            {
                logsocket.Dispose();
                LogRecord.WriteLog("TCP日志通信客户端发生异常：" + ex.Message, ex, LogType.DEBUG);
            }
        }

        /// <summary>
        /// Builds one NewLogInfo packet, {"NewLogInfo": {"Time": "yyyy-MM-dd HH:mm:ss", "Message":
        /// content}}, and sends it to every registered log client. Returns false only if building
        /// the packet throws; failed sends to single clients still count as success.
        /// </summary>
        public bool SendNewLogMsg(MsgLog msg)
        {
            try
            {
                JProperty pb1 = new JProperty("Time", msg.Time.ToString("yyyy-MM-dd HH:mm:ss"));
                JProperty pb2 = new JProperty("Message", msg.Content);
                JObject ja = new JObject(pb1);
                ja.Add(pb2);
                JProperty pb3 = new JProperty("NewLogInfo", ja);
                JObject jv = new JObject(pb3);

                byte[] sebyte = Encoding.UTF8.GetBytes(jv.ToString());
                byte[] lenbyte = BitConverter.GetBytes(sebyte.Length);

                byte[] allsebyte = new byte[sebyte.Length + 16];
                // Framed by hand rather than with CreatTcpSendData: byte 8 is set to 5, the serial
                // bytes stay zero, and SerialNo is left untouched.
                Array.Copy(TcpDataPacket.PacketTag, allsebyte, 6);
                allsebyte[8] = 0x05;
                Array.Copy(lenbyte, 0, allsebyte, 12, 4);
                Array.Copy(sebyte, 0, allsebyte, 16, sebyte.Length);

                lock (listlock)
                {
                    // Walking backwards keeps the removal of a failed socket from shifting the
                    // indexes still to be visited.
                    for(int i = ClientList.Count-1;i>=0;i--)
                    {
                        Socket tmpsk = ClientList.ElementAt(i);
                        try
                        {
                            tmpsk.Send(allsebyte);
                        }
                        catch (Exception)
                        {
                            tmpsk.Dispose();
                            ClientList.Remove(tmpsk);
                        }
                    }

                }
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }
    }
}
