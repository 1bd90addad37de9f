/*
 * Runs the tool's side of the local OPC server: it starts and stops the server process and keeps
 * two loopback TCP links to it. OpcServiceInit reads the settings once and starts a background
 * thread that polls every 200 ms. That thread counts the server processes, connects and signs in
 * when needed, and then refreshes run status into ServerInfo. The command socket carries
 * request/reply traffic; once signed in, the log socket gets its own thread that reads pushed log
 * lines until the link drops. StartOpcService writes the signed-in account into the config before
 * launching the process, and the handshake sends that same account.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace BoxUser.Business.OpcServer
{
    public class OpcTask
    {
        private static OpcTask _init;
        public static OpcTask Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new OpcTask();
                }
                return _init;
            }
            set
            {
                _init = value;
            }
        }

        /// <summary>
        /// 参数加载
        /// </summary>
        public void OpcServiceInit()
        {
            // IsInit keeps a second call from reading the settings again; IsPolling keeps any
            // later call from starting another polling thread.
            if (!IsInit)
            {
                // Settings are read before the thread starts because the thread takes its ports
                // from them.
                OpcConfigParam.Init.ReadConfigParam();
                if (!IsPolling)
                {
                    Thread t = new Thread(new ThreadStart(RefreshServerInfo));
                    t.IsBackground = true;
                    t.Start();
                    IsPolling = true;
                }
                IsInit = true;
            }
        }
        private bool IsInit = false;
        private bool IsPolling = false;

        /// <summary>
        /// 析构函数
        /// </summary>
        public void OpcServiceDispose()
        { 
            try
            {
                // Replaces ServerInfo with a fresh object and closes both sockets. The next poll
                // then finds the command link down and reconnects if the server is still running.
                ServerInfo = new OpcServerInfo();
                IsInit = false;
                if (ComSocket != null) ComSocket.Close();
                if (LogSocket != null) LogSocket.Close();
            }
            catch (Exception) { }
        }

        private Socket ComSocket;
        private Socket LogSocket;
        public OpcServerInfo ServerInfo=new OpcServerInfo();


        /// <summary>
        /// A null or unconnected socket counts as down. Otherwise a zero-length Send is tried and
        /// any exception counts as down, because Connected reflects only the state after the last
        /// operation.
        /// </summary>
        public static bool TcpSocketIsConnect(Socket socket)
        {
            try
            {
                if (socket == null) return false;
                if (socket.Connected == false) return false;     
                byte[] buffer =new byte[0];
                socket.Send(buffer);
                return true;
            }
            catch   {  }
            return false;
        }
        

        /// <summary>
        /// 信息获取线程
        /// </summary>
        private void RefreshServerInfo()
        {
            int serverHanleId = 0;
            while (true)
            {
                try
                {
                    Process[] ps = Process.GetProcessesByName("ZenriFen");
                    // With exactly one server process, the thread connects if needed and otherwise
                    // polls run status.
                    if (ps.Length==1)
                    {
                        ServerInfo.IsRuning = true;
                        ServerInfo.ServerNum = ps.Length;
                        Process sp = ps[0];

                        // Only the command socket is tested; when it is down, or the last
                        // handshake failed and left no accepted user, both sockets are rebuilt
                        // together.
                        if (TcpSocketIsConnect(ComSocket)==false || !ServerInfo.IsReadName)
                        {
                            // Clears the accepted user so that IsHandShark stays false until the
                            // new handshake succeeds.
                            ServerInfo.UserName = ServerInfo._usernamedefault;
                            Thread.Sleep(800);
                            if (ComSocket != null) ComSocket.Close();
                            if (LogSocket != null) LogSocket.Close();
                            ComSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                            LogSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                            System.Net.IPEndPoint ieptcp = new System.Net.IPEndPoint(System.Net.IPAddress.Parse("127.0.0.1"), OpcConfigParam.Init.TcpComPort);
                            System.Net.IPEndPoint iepTcpLog = new System.Net.IPEndPoint(System.Net.IPAddress.Parse("127.0.0.1"), OpcConfigParam.Init.TcpLogPort);
                            ComSocket.Connect(ieptcp);
                            LogSocket.Connect(iepTcpLog);
                            //校验用户密码
                            OpcPacket.HandsharkInfo(ComSocket, ServerInfo);
                            //校验成功后重新读取日志消息
                            if (ServerInfo.IsHandShark)
                            {
                                // Runs only if the command handshake set UserName to the login
                                // name. The log socket is signed in the same way before the
                                // history is read over the command socket.
                                OpcPacket.HandsharkInfo(LogSocket, ServerInfo);
                                OpcPacket.ReadLogInfo(ComSocket, ServerInfo);
                                // Pushed log lines are read on a separate thread so that its
                                // blocking reads do not stall the polling loop.
                                Thread t = new Thread(new ThreadStart(ReadNewLogMsg));
                                t.IsBackground = true;
                                t.Start();
                                Thread.Sleep(1200);
                            }
                            serverHanleId = sp.Id;
                        }
                        else
                        {
                            // Run status is requested only after a successful handshake; otherwise
                            // the link stays open with no traffic.
                            if (ServerInfo.IsHandShark)
                            {
                                OpcPacket.ReadRunInfo(ComSocket, ServerInfo);//读取运行参数
                            }
                            else
                            {
                            }
                        }
                    }
                    else if (ps.Length > 1)
                    {
                        // With several server processes, the counts are cleared and no link is
                        // made; only the process count is kept.
                        ServerInfo.InitParamValue();
                        ServerInfo.IsRuning = true;
                        ServerInfo.ServerNum = ps.Length;
                    }
                    else
                    {
                        // With no process, setting false resets all status values.
                        ServerInfo.IsRuning = false;
                    }
                }
                catch (Exception){ }
                // Every error in a cycle is swallowed and the loop runs again after 200 ms, so a
                // failed connect or handshake is simply retried on the next cycle.
                Thread.Sleep(200);
            }
        }

        private void ReadNewLogMsg()
        {
            try
            {
                bool runf = true;
                while (runf)
                {
                    // Loops until a read returns false; an exception also ends the thread.
                    runf = OpcPacket.ReadNewLogMsg(LogSocket, ServerInfo);
                }
            }
            catch (Exception)
            {

            }
            
        }
        private void StartServerApp()
        {
            System.Diagnostics.Process[] ps = System.Diagnostics.Process.GetProcessesByName("ZenriFen");
            // Launches only when no server process exists, using an executable path relative to
            // the working directory and a hidden window.
            if (ps.Length < 1)
            {
                System.Diagnostics.Process newp = new System.Diagnostics.Process();
                newp.StartInfo.FileName = System.IO.Path.Combine("modules", "OPCServer", "ZenriFen.exe");
                newp.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                newp.Start();
            }
        }

        /// <summary>
        /// 启动Opc服务
        /// </summary>
        /// <returns></returns>
        public void StartOpcService()
        {
            try
            {
                // At least one device with OPC enabled is required before anything is written.
                if (UserDoc.Init.OpcDevList.Count < 1) throw new Exception(MLanguage.Switch("没有开启Opc功能的ABox！", "ABox without Opc enabled!"));
                // The signed-in account is saved into the config file before launch; the handshake
                // later sends the same name and password.
                OpcConfigParam.Init.UserName = UserDoc.Init.LoginName;
                OpcConfigParam.Init.LoginPassword = UserDoc.Init.UserPassWord; ;
                OpcConfigParam.Init.WriteConfigParam();
                StartServerApp();
            }
            catch (Exception ex)
            {
                // Every failure is rethrown with a localized prefix in front of the inner message.
                throw new Exception(MLanguage.Switch("开启Opc服务失败：", "Description Failed to enable the Opc service:")+ ex.Message);
            }
        }

        /// <summary>
        /// 关闭Opc服务
        /// </summary>
        /// <returns></returns>
        public void StopOpcService()
        {
            try
            {
                System.Diagnostics.Process[] ps = System.Diagnostics.Process.GetProcessesByName("ZenriFen");
                foreach (System.Diagnostics.Process p in ps)
                {
                    // Kills every instance and waits for it to exit, then checks again after
                    // 100 ms; any process still listed is reported as an error.
                    p.Kill();
                    p.WaitForExit();
                }
                Thread.Sleep(100);

                ps = System.Diagnostics.Process.GetProcessesByName("ZenriFen");
                if (ps.Length != 0) throw new Exception("服务程序异常运行");
            }
            catch (Exception ex)
            {
                throw new Exception("关闭Opc服务失败：" + ex.Message);
            }
        }
    }
}
