/*
 * Client for a protocol service reached over one TCP socket. It finds devices, claims and releases
 * ports, and reads and writes registers, coils, config blocks and stream objects. Each request is
 * a frame that starts with a two-byte big-endian count of the bytes that follow, then a command
 * byte, then usually the target's net and station numbers taken from the shared DeviceInfo, so
 * FindDevice or AdderLink has to run before the data calls. Each call sends one frame and reads
 * one length-prefixed reply while holding the semaphore sema, which keeps replies from mixing
 * between callers and with the keep-alive ping sent every 120 seconds. The _Remote variants put a
 * ten-byte header built from a 17-character id after the command byte, which moves every later
 * field ten bytes on. When the service process is not running, the constructors start it from a
 * path read from an ini file, and ReSetServer kills, restarts and reconnects it.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace XNetClient
{
    /// <summary>
    /// One instance owns one TcpClient, one semaphore and one keep-alive thread. Every public
    /// request method reports failure by throwing a plain Exception, usually built from both a
    /// Chinese and an English message passed to Language.GetString, so callers can only tell errors
    /// apart by their message text.
    /// </summary>
    public class XNet
    {
        #region 声明

        /// <summary>
        /// 通讯口号
        /// </summary>
        public static class ComPortNo
        {
            /// <summary>
            /// Same value as the port number 129 that the FindDevice string overloads pick for
            /// their Ethernet names and that AdderLink passes to SetComPort.
            /// </summary>
            public const byte UsbComPort = 0x81;
            /// <summary>
            /// Same value as the 240 that the FindDevice string overloads pick for the remote port
            /// names.
            /// </summary>
            public const byte DeviceUsePort = 0xF0;
        }

        /// <summary>
        /// Binary semaphore with one slot. Every send/receive pair and the keep-alive ping take it,
        /// so only one request is ever in flight on the socket and each reply is read by the caller
        /// that sent its request. The constructors create it only after Connect succeeds, so a
        /// constructor that throws never creates it.
        /// </summary>
        Semaphore sema;
        /// <summary>
        /// Static, so it is shared by every instance. StartServer writes into it the folder it
        /// reads from the ini file before it launches the service executable from that folder.
        /// </summary>
        public static string ExePath;

        #region Ini

        [DllImport("kernel32")]
        private static extern bool WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// StartServer calls this with a byte buffer and decodes the result itself, so the text
        /// arrives in the ANSI code page that DllImport marshalling uses by default.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, byte[] retVal, int size, string filePath);

        #endregion
        #endregion

        /// <summary>
        /// Receive timeout in milliseconds for the socket. A reply that does not arrive in time
        /// makes Receive throw a SocketException, and most methods below rewrap it. ReSetServer
        /// applies the stored value again to the new client it creates.
        /// </summary>
        public int TimeoutValue
        {
            get { return _timeoutvalue; }
            set
            {
                try
                {
                    // The socket is written before the backing field. If this assignment throws,
                    // the catch below swallows the exception and the getter keeps returning the
                    // old value.
                    tcpClient.ReceiveTimeout = value;
                    _timeoutvalue = value;
                }
                catch { }
            }
        }
        /// <summary>
        /// Backing field. Besides the getter, ReSetServer reads it to configure the replacement
        /// TcpClient.
        /// </summary>
        int _timeoutvalue;
        /// <summary>
        /// The single connection that every request uses. Only ReSetServer replaces it. The
        /// keep-alive thread compares the client it captured with this field to learn that it has
        /// been replaced and must stop.
        /// </summary>
        TcpClient tcpClient = new TcpClient();

        /// <summary>
        /// Current target, shared by most requests. Net and station go into bytes 3 to 6 of local
        /// frames and bytes 13 to 16 of remote frames. FindDevice and AdderLink overwrite it, so a
        /// call to either changes the target of every later request on this instance.
        /// </summary>
        public DeviceInfo DeviceInfo = new DeviceInfo();

        /// <summary>
        /// Largest chunk, in bytes, that SOWrite and SORead place in one packet, and the limit that
        /// SOWriteOnePacket checks. For example, a 45002-byte object is split into chunks of 20000,
        /// 20000 and 5002 bytes.
        /// </summary>
        const int PacketMaxLength = 20000;
        /// <summary>
        /// Seconds between keep-alive pings. KeepAliveThread adds one to its count after each
        /// one-second sleep and sends a ping when the count reaches this value.
        /// </summary>
        const int AliveTimeOut_s = 120;

        /// <summary>
        /// Stop flag for KeepAliveThread. CloseXNet sets it, and ReSetServer clears it again before
        /// starting a new thread. The loop reads it once a second, so a thread can keep running for
        /// up to about a second after the flag is set.
        /// </summary>
        bool ReleaseThread = false;

        #region 连接管理
        /// <summary>
        /// Connects to the local service on loopback port 2323 with a 10-second receive timeout,
        /// starting the service first if no process with its name is running. A failed connection
        /// is rethrown as a plain Exception with the socket's message appended, and then neither
        /// the semaphore nor the keep-alive thread is created.
        /// </summary>
        public XNet()
        {
            // Set before connecting, so the timeout is already in place when the first reply is
            // read.
            TimeoutValue = 10000;

            //如果XNet没起来，则启动
            if (IfServerIsRunning() == false)
            {
                // StartServer only launches the process and does not wait for it to start
                // listening.
                StartServer();

                // Gives the new process 100 ms before the Connect below. If it is not listening by
                // then, Connect fails and the constructor throws.
                Thread.Sleep(100);
            }
            // Clears the target identity. Net, station and commNo are left as they are until
            // FindDevice or AdderLink assigns them.
            DeviceInfo.type = 0;
            DeviceInfo.serial = 0;
            DeviceInfo.model = 0;
            DeviceInfo.idStr = "";
            DeviceInfo.idArray = null;

            try
            {
                // Fixed loopback address and port of the local service. ReSetServer reconnects to
                // the same pair.
                tcpClient.Connect("127.0.0.1", 2323);
            }
            catch (Exception _e)
            {
                // Only the message of the socket error is kept in the new exception.
                throw new Exception("信捷XNet服务启动异常，请重新安装或修复XinjeConfigTool工具:\r\n" + _e.Message);
            }
            // One free slot out of one: the first WaitOne passes at once and later callers block
            // until Release.
            sema = new Semaphore(1, 1);

            // Starts a background thread bound to the client that was just connected. See
            // KeepAliveThread.
            StartAliveThread();
        }

        public XNet(string _xnetIp, int _xnetPort)
        {
            TimeoutValue = 1500;

            //如果XNet没起来，而且是本机，则启动
            if (IfServerIsRunning() == false && _xnetIp == "127.0.0.1")
            {
                // Same start-and-wait step as in the parameterless constructor.
                StartServer();

                Thread.Sleep(100);
            }
            DeviceInfo.type = 0;
            DeviceInfo.serial = 0;
            DeviceInfo.model = 0;
            DeviceInfo.idStr = "";
            DeviceInfo.idArray = null;
            // If this throws, the constructor exits before sema and the keep-alive thread are set
            // up.
            tcpClient.Connect(_xnetIp, _xnetPort);
            try
            {
            }
            catch 
            {

            }
            sema = new Semaphore(1, 1);



            // The keep-alive thread captures the client connected above, as in the other
            // constructor.
            StartAliveThread();
        }
        /// <summary>
        /// Stops the keep-alive loop through its flag and closes the socket. Any exception from
        /// Close is swallowed. CloseServer calls this before killing the service process.
        /// </summary>
        public void CloseXNet()
        {
            try
            {
                // The flag is set first, so the keep-alive thread ends at its next check instead
                // of pinging a client that is being closed.
                ReleaseThread = true;
                tcpClient.Close();
            }
            catch { }
        }
        /// <summary>
        /// With _waitResult true, kills every process with the service's name, starts the service
        /// again, and under sema replaces tcpClient with a new connection to the local service
        /// before starting a fresh keep-alive thread. With false it returns at once and runs the
        /// same steps about one millisecond later on a timer thread, so errors from that run never
        /// reach this caller.
        /// </summary>
        public void ReSetServer(bool _waitResult)
        {
            if (_waitResult == true)
            {
                // CloseServer first calls CloseXNet, which sets ReleaseThread. The flag is cleared
                // again below, just before the new keep-alive thread starts.
                CloseServer();
                Thread.Sleep(50);
                StartServer();
                // The 50 ms pause gives the new process a short time before the Connect below. If
                // the process is not listening by then, Connect throws out of this method.
                Thread.Sleep(50);
                // Type, serial and model are reset, but net and station are kept, so a target set
                // earlier by AdderLink still applies after the restart.
                DeviceInfo.type = 0;
                DeviceInfo.serial = 0;
                DeviceInfo.model = 0;

                // Taking the semaphore waits for any request already on the wire, so no caller is
                // halfway through reading a reply when the client object is swapped.
                sema.WaitOne();
                try
                {
                    // Once the field points to a new client, the old keep-alive thread sees the
                    // change and exits at its next check.
                    tcpClient.Close();
                    tcpClient = new TcpClient();

                    // Reconnects to the local address no matter which address the instance was
                    // constructed with.
                    tcpClient.Connect("127.0.0.1", 2323);
                    // A new TcpClient starts with its own default timeout, so the stored value is
                    // applied to it again.
                    tcpClient.ReceiveTimeout = TimeoutValue;
                }
                finally
                {
                    // The semaphore is released in finally, so a failed Connect still frees it for
                    // other callers.
                    sema.Release();
                }
                ReleaseThread = false;
                StartAliveThread();
            }
            else
            {
                // One-shot timer with a 1 ms interval. AutoReset false makes Elapsed fire only
                // once, on a thread-pool thread.
                System.Timers.Timer t = new System.Timers.Timer(1);
                t.Elapsed += new System.Timers.ElapsedEventHandler(ReSetServer_Tick);
                t.AutoReset = false;
                t.Enabled = true;
            }

        }
        /// <summary>
        /// 检查X_NET是否启动
        /// </summary>
        /// <returns></returns>
        public static bool IfServerIsRunning()
        {
            // Matches processes by exact name only, so a process with that name started from any
            // path counts as the running service.
            System.Diagnostics.Process[] prcesses = System.Diagnostics.Process.GetProcesses();
            foreach (System.Diagnostics.Process p in prcesses)
            {
                if (p.ProcessName == "X_Net_Windows")
                    return true;
            }
            return false;
        }
        /// <summary>
        /// 杀掉X_NET
        /// </summary>
        public void CloseServer()
        {
            try
            {
                // Closing first sets ReleaseThread, so the keep-alive thread stops instead of
                // pinging a service that is about to be killed. Failures from the close are
                // ignored so that the kill below still runs.
                CloseXNet();
            }
            catch { }
            // Kills every process with the service's name, not only one started by this instance,
            // so other clients on the machine lose their service too.
            System.Diagnostics.Process[] prcesses = System.Diagnostics.Process.GetProcesses();
            foreach (System.Diagnostics.Process p in prcesses)
            {
                if (p.ProcessName == "X_Net_Windows")
                    p.Kill();
            }
        }

        #region 异地连接
        /// <summary>
        /// Logs in to a remote target given by a 17-character id and a password. It sends a fixed
        /// 61-byte frame under the semaphore and turns a nonzero status byte in the reply into one
        /// of the messages below. On success it applies TimeoutValue to the socket again.
        /// </summary>
        public void ButldRemoteLink(string _id, string _password, int _delaytime)
        {
            // Both buffers are fixed at 200 bytes. The frame uses 61 of them, and a reply body has
            // room for 198 bytes after the two-byte prefix.
            byte[] sendbuf = new byte[200];
            byte[] receivebuf = new byte[200];


            System.Array.Clear(sendbuf, 0, sendbuf.Length);
            System.Array.Clear(receivebuf, 0, receivebuf.Length);

            // Prefix 0x003B is 59, the number of bytes after the prefix, so 2 + 59 = 61 bytes are
            // sent. Byte 2 is the command code.
            sendbuf[0] = 0;
            sendbuf[1] = 0x3b;
            sendbuf[2] = 0x05;


            // Splits the id into fields of 3, 3, 3, 4 and 4 characters at offsets 0, 3, 6, 9 and
            // 13, so _id needs at least 17 characters. Here Substring runs before the try, so a
            // shorter id throws ArgumentOutOfRangeException directly. Every remote method repeats
            // this split and packing.
            string[] id_arry = new string[5]{
        _id.Substring(0,3),_id.Substring(3,3),_id.Substring(6,3),
        _id.Substring(9,4),_id.Substring(13,4) };


            try
            {
                // The first field is packed as a decimal 16-bit big-endian value, and the second
                // and third as decimal single bytes, keeping only the low 8 bits. For id
                // "123045067AB120042", bytes 3 to 6 become 0, 123, 45 and 67.
                sendbuf[3] = (byte)(Convert.ToInt32(id_arry[0]) >> 8);
                sendbuf[4] = (byte)Convert.ToInt32(id_arry[0]);
                sendbuf[5] = (byte)Convert.ToInt32(id_arry[1]);
                sendbuf[6] = (byte)Convert.ToInt32(id_arry[2]);


                // The fourth field is parsed as hexadecimal and the fifth as decimal, each as two
                // big-endian bytes. For the example id above, "AB12" gives 0xAB, 0x12 and "0042"
                // gives 0, 42.
                sendbuf[7] = (byte)(Convert.ToInt32(id_arry[3], 16) >> 8);
                sendbuf[8] = (byte)Convert.ToInt32(id_arry[3], 16);
                sendbuf[9] = (byte)(Convert.ToInt32(id_arry[4]) >> 8);
                sendbuf[10] = (byte)Convert.ToInt32(id_arry[4]);


                // Bytes 11 and 12 are zero in every frame that carries an id.
                sendbuf[11] = (byte)(0);
                sendbuf[12] = (byte)0;
 
            }
            catch (Exception _e)
            {
                // Conversion failures from Convert, such as a letter in a decimal field, leave
                // here as the same exception object.
                throw _e;
            }

            // The password starts at byte 53, and bytes 13 to 52 stay zero. Only 61 bytes are
            // sent, so bytes 53 to 60, the first eight bytes of the UTF-8 password, go on the
            // wire. A password longer than 147 bytes does not fit the buffer and makes Array.Copy
            // throw.
            byte[] pssword = System.Text.Encoding.UTF8.GetBytes(_password);

            System.Array.Copy(pssword, 0, sendbuf, 53, pssword.Length);
            // Taken only after the frame is fully built, so parse errors above never hold the
            // semaphore. The finally below releases it on every exit path.
            sema.WaitOne();
            try
            {
            // Sends only the first 61 bytes of the 200-byte buffer.
            tcpClient.Client.Send(sendbuf, 61, SocketFlags.None);

            int recv_number = 0;

            //读取两个字节的长度
            while (recv_number < 2)
            {
                int number = 0;
                // Receive can return fewer bytes than requested, so the loop repeats until both
                // prefix bytes have arrived. A return of 0 means the other end closed the
                // connection.
                number = tcpClient.Client.Receive(receivebuf, recv_number, 2 - recv_number, SocketFlags.None);
                if (number == 0)
                {
                    throw new Exception(Language.GetString("Socket异常，远程主机积极拒绝。",
                                                          "Socket error，Connection disconnected."));
                }
                recv_number += number;
            }
            // Big-endian length of the reply body. For example, prefix bytes 0x00 and 0x05 give 5.
            int bufferLength = (receivebuf[0] << 8) + receivebuf[1];

            recv_number = 0;
            while (recv_number < bufferLength)
            {
                int number = 0;

                // The body is stored from index 2, right after the prefix, so the status byte
                // lands at receivebuf[2]. Each Receive asks only for the bytes still missing.
                number = tcpClient.Client.Receive(receivebuf, 2 + recv_number, bufferLength - recv_number, SocketFlags.None);


                if (number == 0)
                {
                    throw new Exception(Language.GetString("Socket异常，远程主机积极拒绝。",
                                                          "Socket error，Connection disconnected."));
                }
                recv_number += number;
            }
            // Zero means success. Every nonzero status throws: known codes get their own messages,
            // and others get a generic message with the number appended.
            if (receivebuf[2] != 0)
            {
                switch (receivebuf[2])
                {
                    case 0x01:
                        throw new Exception(Language.GetString("设备未响应。",
                                                              "Device no answer."));
                    case 0x10:
                        throw new Exception(Language.GetString("发起方未登录。",
                                                              "PC logon failed."));
                    case 0x11:
                        throw new Exception(Language.GetString("接收方未登录。", "device not logon."));
                    case 0x12:
                        throw new Exception(Language.GetString("安全模式不匹配。", "Different safemode."));
                    case 0x13:
                        throw new Exception(Language.GetString("密码错误。", "Password error."));
                    case 0x20:
                        throw new Exception(Language.GetString("未注册的发起方。", "PC not register."));
                    case 0x21:
                        throw new Exception(Language.GetString("发起方口令错误。", "PC cmd error."));
                    case 0x22:
                        throw new Exception(Language.GetString("不被允许的接收方。", "ABox no answer."));
                    case 0x23:
                        throw new Exception(Language.GetString("未注册的接收方。", "Device not register."));
                    case 0x24:
                        throw new Exception(Language.GetString("接收方口令错误。", "Device cmd error"));
                    // 0xFF gets a longer message that points at the server name, network and local
                    // link settings.
                    case 0xff:
                        throw new Exception(Language.GetString("登录失败，请检查服务器域名、电脑网络状况、及协议栈配置的本地连接是否正确。", "Logon error."));
                    default:
                        throw new Exception(Language.GetString("登录失败，错误码：", "Logon error，Error code:") + receivebuf[2].ToString());
                }
            }
            // Applied directly to the underlying socket after a successful login. This is the same
            // setting that TimeoutValue writes through tcpClient.
            tcpClient.Client.ReceiveTimeout = TimeoutValue;
            }
            finally
            {
                sema.Release();
            }
        }
        #endregion

        /// <summary>
        /// Claims port number _com on the service with a 4-byte frame: length 2, command 0x81, then
        /// the port. A nonzero status at receivebuf[2] throws with its number.
        /// </summary>
        public void SetComPort(byte _com)
        {
            byte[] sendbuf = new byte[20];
            byte[] receivebuf = new byte[20];

            System.Array.Clear(sendbuf, 0, sendbuf.Length);
            System.Array.Clear(receivebuf, 0, receivebuf.Length);


            // Prefix 0x0002 counts the command byte and the port byte.
            sendbuf[0] = 0;
            sendbuf[1] = 0x02;
            sendbuf[2] = 0x81;
            sendbuf[3] = _com;


            // Held from the send until the reply has been read completely. The finally below
            // returns it on every path.
            sema.WaitOne();
            try
            {
            // Only 4 of the 20 buffer bytes are sent.
            tcpClient.Client.Send(sendbuf, 4, SocketFlags.None);


            int recv_number = 0;

            //读取两个字节的长度
            while (recv_number < 2)
            {
                int number = 0;
                // Same two-stage read as in ButldRemoteLink: first the two prefix bytes, then
                // exactly that many body bytes stored from index 2.
                number = tcpClient.Client.Receive(receivebuf, recv_number, 2 - recv_number, SocketFlags.None);
                if (number == 0)
                {
                    throw new Exception(Language.GetString("Socket异常，远程主机积极拒绝。",
                                                          "Socket error，Connection disconnected."));
                }
                recv_number += number;
            }
            // A reply body longer than 18 bytes does not fit this 20-byte buffer after the prefix.
            int iTempLen = (receivebuf[0] << 8) + receivebuf[1];

            recv_number = 0;
            while (recv_number < iTempLen)
            {
                int number = 0;

                number = tcpClient.Client.Receive(receivebuf, 2 + recv_number, iTempLen - recv_number, SocketFlags.None);


                if (number == 0)
                {
                    throw new Exception(Language.GetString("Socket异常，远程主机积极拒绝。",
                                                          "Socket error，Connection disconnected."));
                }
                recv_number += number;
            }

            // The status sits at index 2 because the body was stored after the prefix in the same
            // buffer.
            if (receivebuf[2] != 0)
            {
                throw new Exception("Error code:" + receivebuf[2].ToString());
            }
            }
            finally
            {
                sema.Release();
            }
        }
        /// <summary>
        /// Accepts names that start with "com" in any case and parses the digits after the first
        /// 'm', so "COM3" becomes 3. A name shorter than three characters makes Substring throw
        /// before the check. A number over 255 or no digits at all, as in "COM300" or "COM", is
        /// reported as the "COMx error" message.
        /// </summary>
        public void SetComPort(string _comPort)
        {
            byte comIndex = 0;
            if (_comPort.Substring(0, 3).ToLower() == "com")
            {
                try
                {
                    // Split('m') on "com12" gives "co" and "12", and index 1 holds the number.
                    comIndex = Convert.ToByte(_comPort.ToLower().Split('m')[1]);
                }
                catch
                {
                    throw new Exception(Language.GetString("不支持的端口",
                                                          "COMx error"));
                }
            }
            else
            {
                // Any other name, such as "USB1", is refused with the same message as a bad
                // number.
                throw new Exception(Language.GetString("不支持的端口",
                                                      "COMx error"));
            }
            // Only a value that parsed gets here, and it is sent as the port byte.
            SetComPort(comIndex);
        }
        /// <summary>
        /// Mirror of SetComPort with command 0x82. It uses the same frame length, the same
        /// two-stage read and the same check of the status at receivebuf[2].
        /// </summary>
        public void ReleaseComPort(byte _com)
        {
            byte[] sendbuf = new byte[20];
            byte[] receivebuf = new byte[20];

            System.Array.Clear(sendbuf, 0, sendbuf.Length);
            System.Array.Clear(receivebuf, 0, receivebuf.Length);


            sendbuf[0] = 0;
            sendbuf[1] = 0x02;
            sendbuf[2] = 0x82;
            sendbuf[3] = _com;


            sema.WaitOne();
            try
            {
            tcpClient.Client.Send(sendbuf, 4, SocketFlags.None);


            int recv_number = 0;

            //读取两个字节的长度
            while (recv_number < 2)
            {
                int number = 0;
                number = tcpClient.Client.Receive(receivebuf, recv_number, 2 - recv_number, SocketFlags.None);
                if (number == 0)
                {
                    throw new Exception(Language.GetString("Socket异常，远程主机积极拒绝。",
                                                          "Socket error，Connection disconnected."));
                }
                recv_number += number;
            }
            int iTempLen = (receivebuf[0] << 8) + receivebuf[1];

            recv_number = 0;
            while (recv_number < iTempLen)
            {
                int number = 0;

                number = tcpClient.Client.Receive(receivebuf, 2 + recv_number, iTempLen - recv_number, SocketFlags.None);


                if (number == 0)
                {
                    throw new Exception(Language.GetString("Socket异常，远程主机积极拒绝。",
                                                          "Socket error，Connection disconnected."));
                }
                recv_number += number;
            }

            // A nonzero status is reported only as a number, without a bilingual message.
            if (receivebuf[2] != 0)
            {
                throw new Exception("Error code:" + receivebuf[2].ToString());
            }
            }
            finally
            {
                sema.Release();
            }
        }
        /// <summary>
        /// Releases the port that FindDevice last stored in DeviceInfo.commNo. AdderLink does not
        /// change commNo.
        /// </summary>
        public void ReleaseComPort()
        {
            ReleaseComPort(DeviceInfo.commNo);
        }
        /// <summary>
        /// Parses the port name as SetComPort(string) does, then releases that port number.
        /// </summary>
        public void ReleaseComPort(string _comPort)
        {
            byte comIndex = 0;
            if (_comPort.Substring(0, 3).ToLower() == "com")
            {
                try
                {
                    comIndex = Convert.ToByte(_comPort.ToLower().Split('m')[1]);
                }
                catch
                {
                    throw new Exception(Language.GetString("不支持的端口", "COMx error"));
                }
            }
            else
            {
                throw new Exception(Language.GetString("不支持的端口", "COMx error"));
            }
            ReleaseComPort(comIndex);
        }
        /// <summary>
        /// Searches port _comPort for a device that matches type, serial and model. On success it
        /// stores the reply in DeviceInfo and returns net and station as a dotted string of four
        /// numbers. Statuses 1 to 4 and every other nonzero value throw the messages below, and
        /// DeviceInfo is then left unchanged.
        /// </summary>
        public string FindDevice(byte _comPort, byte _type, byte _serial, byte _model)
        {
            byte[] sendbuf = new byte[20];
            byte[] receivebuf = new byte[20];

            System.Array.Clear(sendbuf, 0, sendbuf.Length);
            System.Array.Clear(receivebuf, 0, receivebuf.Length);


            // Prefix 5 covers command 0x00 and the four parameter bytes, so the frame is 7 bytes
            // long.
            sendbuf[0] = 0;
            sendbuf[1] = 0x05;
            sendbuf[2] = 0x00;
            sendbuf[3] = _comPort;
            sendbuf[4] = _type;
            sendbuf[5] = _serial;
            sendbuf[6] = _model;


            sema.WaitOne();
            try
            {
            // The semaphore is released in the finally at the end, after the switch below has
            // returned or thrown.
            tcpClient.Client.Send(sendbuf, 7, SocketFlags.None);


            int recv_number = 0;

            //读取两个字节的长度
            while (recv_number < 2)
            {
                int number = 0;
                number = tcpClient.Client.Receive(receivebuf, recv_number, 2 - recv_number, SocketFlags.None);
                if (number == 0)
                {
                    throw new Exception(Language.GetString("Socket异常，远程主机积极拒绝。",
                                                          "Socket error，Connection disconnected."));
                }
                recv_number += number;
            }
            // Prefix plus body must fit the 20-byte buffer, which leaves 18 body bytes. A
            // successful reply fills body bytes up to index 10.
            int iTempLen = (receivebuf[0] << 8) + receivebuf[1];

            recv_number = 0;
            while (recv_number < iTempLen)
            {
                int number = 0;

                number = tcpClient.Client.Receive(receivebuf, 2 + recv_number, iTempLen - recv_number, SocketFlags.None);


                if (number == 0)
                {
                    throw new Exception(Language.GetString("Socket异常，远程主机积极拒绝。",
                                                          "Socket error，Connection disconnected."));
                }
                recv_number += number;
            }

            switch (receivebuf[2])
            {
                // Status 0: bytes 3 to 10 hold type, serial, model, net (high byte, low byte),
                // station (high byte, low byte) and the port number.
                case 0:
                    DeviceInfo.type = receivebuf[3];
                    DeviceInfo.serial = receivebuf[4];
                    DeviceInfo.model = receivebuf[5];
                    // Byte2Word joins the high and low byte, so 0xC0 and 0xA8 give 0xC0A8.
                    DeviceInfo.net = Byte2Word(receivebuf[6], receivebuf[7]);
                    DeviceInfo.station = Byte2Word(receivebuf[8], receivebuf[9]);
                    DeviceInfo.commNo = receivebuf[10];

                    int[] ipStr=new int[4];
                    ipStr[0]=(DeviceInfo.net/256);
                    ipStr[1]=(DeviceInfo.net%256);
                    ipStr[2]=(DeviceInfo.station/256);
                    ipStr[3]=(DeviceInfo.station%256);
                    // DeviceInfo.IpAddre is not set here. The (byte, string) overload of
                    // FindDevice sets it.
                    return ipStr[0] + "." + ipStr[1] + "." + ipStr[2] + "." + ipStr[3];
                case 1:
                    throw new Exception("Default error.");
                case 2:
                    throw new Exception("Illegal commNo.");
                case 3:
                    throw new Exception("Can't find the commNo.");
                case 4:
                    throw new Exception("Find timeout.");
                default:
                    throw new Exception("Default error.");
            }
            }
            finally
            {
                sema.Release();
            }
        }
        /// <summary>
        /// Finds a device by its 17-character id on port _comPort with a 14-byte frame (length 12,
        /// command 0x07). On success it updates the shared DeviceInfo, including IpAddre. It
        /// returns a new DeviceInfo that holds only IpAddre, type, serial and model; net, station
        /// and commNo stay only in the shared field.
        /// </summary>
        public DeviceInfo FindDevice(byte _comPort, string _id)
        {
            byte[] sendbuf = new byte[20];
            byte[] receivebuf = new byte[20];

            System.Array.Clear(sendbuf, 0, sendbuf.Length);
            System.Array.Clear(receivebuf, 0, receivebuf.Length);

            // Substring runs outside the try, so a short id throws ArgumentOutOfRangeException as
            // it is, while conversion errors below are rewrapped.
            string[] id_arry = new string[5]{
        _id.Substring(0,3),_id.Substring(3,3),_id.Substring(6,3),
        _id.Substring(9,4),_id.Substring(13,4) };

            sendbuf[0] = 0;
            sendbuf[1] = 0x0c;
            sendbuf[2] = 0x07;
            // The port sits at byte 3, so the id fields start at byte 4, one byte later than in
            // ButldRemoteLink.
            sendbuf[3] = _comPort;
            try
            {
                sendbuf[4] = (byte)(Convert.ToInt32(id_arry[0]) >> 8);
                sendbuf[5] = (byte)Convert.ToInt32(id_arry[0]);
                sendbuf[6] = (byte)Convert.ToInt32(id_arry[1]);
                sendbuf[7] = (byte)Convert.ToInt32(id_arry[2]);

                sendbuf[8] = (byte)(Convert.ToInt32(id_arry[3], 16) >> 8);
                sendbuf[9] = (byte)Convert.ToInt32(id_arry[3], 16);
                sendbuf[10] = (byte)(Convert.ToInt32(id_arry[4]) >> 8);
                sendbuf[11] = (byte)Convert.ToInt32(id_arry[4]);

                // The two zero bytes close the id block, as they do in the other id frames.
                sendbuf[12] = 0;
                sendbuf[13] = 0;
            }
            catch (Exception _e)
            {
                // Only the message survives. Callers cannot tell a FormatException from an
                // OverflowException by type.
                throw new Exception(_e.Message);
            }
            // Taken after the frame is built and released in the finally below, whether the switch
            // returns or throws.
            sema.WaitOne();
            try
            {
            tcpClient.Client.Send(sendbuf, 14, SocketFlags.None);


            int recv_number = 0;

            //读取两个字节的长度
            while (recv_number < 2)
            {
                int number = 0;
                number = tcpClient.Client.Receive(receivebuf, recv_number, 2 - recv_number, SocketFlags.None);
                if (number == 0)
                {
                    throw new Exception(Language.GetString("Socket异常，远程主机积极拒绝。",
                                                          "Socket error，Connection disconnected."));
                }
                recv_number += number;
            }
            int iTempLen = (receivebuf[0] << 8) + receivebuf[1];

            recv_number = 0;
            while (recv_number < iTempLen)
            {
                int number = 0;

                number = tcpClient.Client.Receive(receivebuf, 2 + recv_number, iTempLen - recv_number, SocketFlags.None);


                if (number == 0)
                {
                    throw new Exception(Language.GetString("Socket异常，远程主机积极拒绝。",
                                                          "Socket error，Connection disconnected."));
                }
                recv_number += number;
            }

            // Same status meanings as the type/serial/model search.
            switch (receivebuf[2])
            {
                case 0:
                    DeviceInfo.type = receivebuf[3];
                    DeviceInfo.serial = receivebuf[4];
                    DeviceInfo.model = receivebuf[5];
                    DeviceInfo.net = Byte2Word(receivebuf[6], receivebuf[7]);
                    DeviceInfo.station = Byte2Word(receivebuf[8], receivebuf[9]);
                    DeviceInfo.commNo = receivebuf[10];

                    int[] ipStr = new int[4];
                    ipStr[0] = (DeviceInfo.net / 256);
                    ipStr[1] = (DeviceInfo.net % 256);
                    ipStr[2] = (DeviceInfo.station / 256);
                    ipStr[3] = (DeviceInfo.station % 256);
                    // The dotted form is built exactly as in the other search overload.
                    DeviceInfo.IpAddre = ipStr[0] + "." + ipStr[1] + "." + ipStr[2] + "." + ipStr[3];

                    // A separate object, so later calls that change the shared DeviceInfo do not
                    // change what is returned here.
                    DeviceInfo dev = new DeviceInfo()
                    {
                        IpAddre = DeviceInfo.IpAddre,
                        type=DeviceInfo.type,
                        serial=DeviceInfo.serial,
                        model=DeviceInfo.model
                    };
                    return dev;
                case 1:
                    throw new Exception("Default error.");
                case 2:
                    throw new Exception("Illegal commNo.");
                case 3:
                    throw new Exception("Can't find the commNo.");
                case 4:
                    throw new Exception("Find timeout.");
                default:
                    throw new Exception("Default error.");
            }
            }
            finally
            {
                sema.Release();
            }
        }
        /// <summary>
        /// Maps a port name to a port number and runs the id search. The returned copy is
        /// discarded, so the result is visible only through DeviceInfo. "comN" gives N, the
        /// Ethernet names give 129, the remote names give 240, and "auto" names or any other text
        /// give 0.
        /// </summary>
        public void FindDevice(string _commuPort, string _id)
        {
            byte comIndex = 0;
            if (_commuPort.Substring(0, 3).ToLower() == "com")
            {
                // This parse is not wrapped, so a bad number comes out as Convert's own
                // FormatException or OverflowException.
                comIndex = Convert.ToByte(_commuPort.ToLower().Split('m')[1]);
            }
            else if (_commuPort.ToLower() == "ethernet" || _commuPort == "以太网" || _commuPort == "以太网口" || _commuPort == "网口")
            {
                // 129 is the value of ComPortNo.UsbComPort, and AdderLink uses it too.
                comIndex = 129;
            }
            else if (_commuPort.ToLower() == "remote" || _commuPort == "远程通信口")
            {
                // 240 is the value of ComPortNo.DeviceUsePort.
                comIndex = 240;
            }
            else if (_commuPort.ToLower() == "auto" || _commuPort == "autotry" || _commuPort == "自动查找")
            {
                comIndex = 0;
            }
            else
            {
                // Any name that is not recognised falls back to 0, the same number as the "auto"
                // names.
                comIndex = 0;
            }
            FindDevice(comIndex, _id);
        }
        /// <summary>
        /// Maps the port name as the overload above does, maps the device kind to type and serial
        /// numbers, and runs the type/serial/model search with model 0. The dotted address that the
        /// search returns is discarded; DeviceInfo holds the result.
        /// </summary>
        public void FindDevice(string _commuPort, XNetDevice _dev)
        {
            byte comIndex = 0, devType = 0, devSerial = 0, devModel = 0;
            if (_commuPort.Substring(0, 3).ToLower() == "com")
            {
                comIndex = Convert.ToByte(_commuPort.ToLower().Split('m')[1]);
            }
            else if (_commuPort.ToLower() == "ethernet" || _commuPort == "以太网" || _commuPort == "以太网口")
            {
                comIndex = 129;
            }
            else if (_commuPort.ToLower() == "remote" || _commuPort == "远程通信口")
            {
                comIndex = 240;
            }
            else if (_commuPort.ToLower() == "auto" || _commuPort == "autotry" || _commuPort == "自动查找")
            {
                comIndex = 0;
            }
            else
            {
                comIndex = 0;
            }

            // PLC and panel kinds set only the type. The box kinds share type 20 and differ only
            // in serial. Any kind not listed leaves type and serial at 0.
            switch (_dev)
            {
                case XNetDevice.PLC_XD:
                    devType = 3;
                    break;
                case XNetDevice.PLC_XE:
                    devType = 4;
                    break;
                case XNetDevice.TouchWin:
                    devType = 5;
                    break;
                case XNetDevice._4GBox:
                    devType = 20;
                    devSerial = 1;
                    break;
                case XNetDevice.WBox:
                    devType = 20;
                    devSerial = 2;
                    break;
                case XNetDevice.COBox:
                    devType = 20;
                    devSerial = 4;
                    break;
                case XNetDevice.ABox:
                    devType = 20;
                    devSerial = 3;
                    break;
            }

            // Model is always 0 in this search, whatever the device kind.
            FindDevice(comIndex, devType, devSerial, devModel);

        }
        public void AdderLink(string _ipStr)
        {
            ushort[] ipAddre = new ushort[4];
            // An address with fewer than four parts makes the loop below throw
            // IndexOutOfRangeException. Extra parts are ignored.
            string[] ipAddreStr = _ipStr.Split('.');

            for (int i = 0; i < 4; i++)
            {
                // ushort.Parse throws on text that is not a number or is above 65535.
                ipAddre[i] = ushort.Parse(ipAddreStr[i]);
            }

            // DeviceInfo changes only after this call succeeds, so a refused port leaves the old
            // target in place.
            SetComPort(129);
            // Each pair becomes one word with the first number in the high byte. A part above 255
            // overlaps its neighbour after the shift, and the cast keeps only the low 16 bits.
            DeviceInfo.net = (ushort)((ipAddre[0] << 8) | ipAddre[1]);
            DeviceInfo.station = (ushort)((ipAddre[2] << 8) | ipAddre[3]);
            DeviceInfo.type = 255;
            DeviceInfo.serial = 255;
            DeviceInfo.model = 255;
        }
        /// <summary>
        /// Same as the string overload, with net and station given directly.
        /// </summary>
        public void AdderLink(ushort _net, ushort _station)
        {
            SetComPort(129);
            DeviceInfo.net = _net;
            DeviceInfo.station = _station;
            DeviceInfo.type = 255;
            DeviceInfo.serial = 255;
            DeviceInfo.model = 255;
        }
        #endregion

        #region 流对象
        /// <param name="_type">类型</param>
        /// <param name="_deviceCommNo">根据type区分</param>
        /// <param name="_data">文件内容</param>
        /// <param name="_datalen">内容长度</param>
        public void WriteConfig(byte _type, byte _deviceCommNo, byte[] _data, int _datalen)
        {
            // Writes a config block to the current target. The frame holds command 1, net and
            // station, operation byte 1 (ReadConfig sends 0), _type, then for type 1 a port byte
            // and the data from byte 10, otherwise the data from byte 9. For type 1 with 100 data
            // bytes the frame is 110 bytes and the prefix 108. The 65530-byte buffer allows at
            // most 65520 data bytes for type 1.
            byte[] sendbuf = new byte[65530];
            byte[] receivebuf = new byte[200];

            System.Array.Clear(sendbuf, 0, sendbuf.Length);
            System.Array.Clear(receivebuf, 0, receivebuf.Length);

            // Released in the catch on failure and right after the try on success, both before the
            // status is checked, so each path releases it exactly once.
            sema.WaitOne();
            try
            {
                sendbuf[2] = 1;
                // Net and then station, each big-endian, from the shared DeviceInfo.
                sendbuf[3] = (byte)(DeviceInfo.net >> 8);
                sendbuf[4] = (byte)(DeviceInfo.net);
                sendbuf[5] = (byte)(DeviceInfo.station >> 8);
                sendbuf[6] = (byte)(DeviceInfo.station);
                sendbuf[7] = 1;
                sendbuf[8] = _type;
                if (_type == 1)
                {
                    sendbuf[9] = _deviceCommNo;

                    System.Array.Copy(_data, 0, sendbuf, 10, _datalen);
                    // The prefix is the total frame length minus the two prefix bytes.
                    sendbuf[0] = (byte)(((_datalen + 10) - 2) >> 8);
                    sendbuf[1] = (byte)((_datalen + 10) - 2);
                    tcpClient.Client.Send(sendbuf, _datalen + 10, SocketFlags.None);
                }
                else
                {
                    // Without the port byte the header is 9 bytes, so 100 data bytes give 109
                    // bytes with prefix 107.
                    sendbuf[0] = (byte)(((_datalen + 9) - 2) >> 8);
                    sendbuf[1] = (byte)((_datalen + 9) - 2);

                    System.Array.Copy(_data, 0, sendbuf, 9, _datalen);
                    tcpClient.Client.Send(sendbuf, _datalen + 9, SocketFlags.None);
                }

                int recv_number = 0;

                //读取两个字节的长度
                while (recv_number < 2)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf, recv_number, 2 - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("Socket异常，远程主机积极拒绝。",
                                                              "Socket error，Connection disconnected."));
                    }
                    recv_number += number;
                }
                int iTempLen = (receivebuf[0] << 8) + receivebuf[1];

                recv_number = 0;
                while (recv_number < iTempLen)
                {
                    int number = 0;

                    // The reply body is stored from index 2, as in SetComPort, so the status is at
                    // receivebuf[2].
                    number = tcpClient.Client.Receive(receivebuf, 2 + recv_number, iTempLen - recv_number, SocketFlags.None);


                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("Socket异常，远程主机积极拒绝。",
                                                              "Socket error，Connection disconnected."));
                    }
                    recv_number += number;
                }
            }
            catch (Exception _e)
            {
                sema.Release();
                // Rewrapped as a plain Exception that carries only the message, as in every method
                // below that has this catch.
                throw new Exception(_e.Message);
            }
            sema.Release();

            // The status is checked only after the semaphore has been released.
            switch (receivebuf[2])
            {
                case 0:
                    break;
                default:
                    throw new Exception("Write error:" + receivebuf[2].ToString());
            }
        }
        /// <summary>
        /// Requests a config block with operation byte 0. Type 1 sends a 10-byte frame (prefix 8)
        /// with its port byte; other types send a 9-byte frame (prefix 7). On status 0 it returns a
        /// new 65530-byte array holding the body after the status byte, padded with zeros; a body
        /// of 101 bytes gives 100 data bytes followed by zeros. The caller does not get the length.
        /// </summary>
        public byte[] ReadConfig(byte _type, byte _deviceCommNo)
        {
            byte[] sendbuf = new byte[200];
            byte[] receivebuf = new byte[65530];

            System.Array.Clear(sendbuf, 0, sendbuf.Length);
            System.Array.Clear(receivebuf, 0, receivebuf.Length);

            sema.WaitOne();
            // Declared outside the try because the copy after the status check needs it.
            int bufferLength;
            try
            {
                sendbuf[2] = 1;
                sendbuf[3] = (byte)(DeviceInfo.net >> 8);
                sendbuf[4] = (byte)(DeviceInfo.net);
                sendbuf[5] = (byte)(DeviceInfo.station >> 8);
                sendbuf[6] = (byte)(DeviceInfo.station);
                sendbuf[7] = 0;
                sendbuf[8] = _type;
                if (_type == 1)
                {
                    sendbuf[9] = _deviceCommNo;

                    sendbuf[0] = 0;
                    sendbuf[1] = 8;
                    tcpClient.Client.Send(sendbuf, 10, SocketFlags.None);
                }
                else
                {
                    sendbuf[0] = 0;
                    sendbuf[1] = 7;
                    tcpClient.Client.Send(sendbuf, 9, SocketFlags.None);
                }
                int recv_number = 0;

                //读取两个字节的长度
                while (recv_number < 2)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf, recv_number, 2 - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("Socket异常，远程主机积极拒绝。",
                                                              "Socket error，Connection disconnected."));
                    }
                    recv_number += number;
                }
                bufferLength = (receivebuf[0] << 8) + receivebuf[1];

                recv_number = 0;
                while (recv_number < bufferLength)
                {
                    int number = 0;

                    // The body is stored from index 2. A body longer than 65528 bytes does not fit
                    // the buffer.
                    number = tcpClient.Client.Receive(receivebuf, 2 + recv_number, (bufferLength - recv_number), SocketFlags.None);


                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("Socket异常，远程主机积极拒绝。",
                                                              "Socket error，Connection disconnected."));
                    }
                    recv_number += number;
                }
            }
            catch (Exception _e)
            {
                sema.Release();
                throw new Exception(_e.Message);
            }
            sema.Release();

            switch (receivebuf[2])
            {
                case 0:
                    byte[] buff = new byte[65530];
                    System.Array.Clear(buff, 0, buff.Length);
                    // Starts at index 3 to skip the prefix and the status byte, and copies the
                    // body length minus one.
                    System.Array.Copy(receivebuf, 3, buff, 0, bufferLength - 1);
                    return buff;
                default:
                    throw new Exception("Read error:" + receivebuf[2].ToString());
            }
        }

        /// <summary>
        /// Remote form of WriteConfig. Command 0x21 and the id header in bytes 3 to 12 move net,
        /// station, operation, type and port ten bytes on, so data starts at byte 20 for type 1 and
        /// at 19 otherwise. Id errors are rethrown with an "id error :" prefix before the semaphore
        /// is taken.
        /// </summary>
        public void WriteConfig_Remote(string _id, byte _type, byte _deviceCommNo, byte[] _data, int _datalen)
        {
            byte[] sendbuf = new byte[65530];
            byte[] receivebuf = new byte[200];

            System.Array.Clear(sendbuf, 0, sendbuf.Length);
            System.Array.Clear(receivebuf, 0, receivebuf.Length);

            #region 远程申请

            sendbuf[2] = 0x21;

            string[] id_arry;
            try
            {
                // Here Substring runs inside the try, so a short id is also reported as "id error
                // :".
                id_arry = new string[5]{
            _id.Substring(0,3),_id.Substring(3,3),_id.Substring(6,3),
            _id.Substring(9,4),_id.Substring(13,4) };

                sendbuf[3] = (byte)(Convert.ToInt32(id_arry[0]) >> 8);
                sendbuf[4] = (byte)Convert.ToInt32(id_arry[0]);
                sendbuf[5] = (byte)Convert.ToInt32(id_arry[1]);
                sendbuf[6] = (byte)Convert.ToInt32(id_arry[2]);

                sendbuf[7] = (byte)(Convert.ToInt32(id_arry[3], 16) >> 8);
                sendbuf[8] = (byte)Convert.ToInt32(id_arry[3], 16);
                sendbuf[9] = (byte)(Convert.ToInt32(id_arry[4]) >> 8);
                sendbuf[10] = (byte)Convert.ToInt32(id_arry[4]);

                sendbuf[11] = 0;
                sendbuf[12] = 0;
            }
            catch (Exception _e)
            {
                throw new Exception("id error :" + _e.Message);
            }
            #endregion

            sema.WaitOne();
            try
            {
                // Same target fields as in WriteConfig, ten bytes later.
                sendbuf[13] = (byte)(DeviceInfo.net >> 8);
                sendbuf[14] = (byte)(DeviceInfo.net);
                sendbuf[15] = (byte)(DeviceInfo.station >> 8);
                sendbuf[16] = (byte)(DeviceInfo.station);
                sendbuf[17] = 1;
                sendbuf[18] = _type;
                if (_type == 1)
                {
                    sendbuf[19] = _deviceCommNo;

                    System.Array.Copy(_data, 0, sendbuf, 20, _datalen);
                    // For type 1 with 100 data bytes the frame is 120 bytes and the prefix 118.
                    sendbuf[0] = (byte)(((_datalen + 20) - 2) >> 8);
                    sendbuf[1] = (byte)((_datalen + 20) - 2);
                    tcpClient.Client.Send(sendbuf, _datalen + 20, SocketFlags.None);
                }
                else
                {
                    sendbuf[0] = (byte)(((_datalen + 19) - 2) >> 8);
                    sendbuf[1] = (byte)((_datalen + 19) - 2);

                    System.Array.Copy(_data, 0, sendbuf, 19, _datalen);
                    tcpClient.Client.Send(sendbuf, _datalen + 19, SocketFlags.None);
                }

                int recv_number = 0;

                //读取两个字节的长度
                while (recv_number < 2)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf, recv_number, 2 - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("Socket异常，远程主机积极拒绝。",
                                                              "Socket error，Connection disconnected."));
                    }
                    recv_number += number;
                }
                int iTempLen = (receivebuf[0] << 8) + receivebuf[1];

                recv_number = 0;
                while (recv_number < iTempLen)
                {
                    int number = 0;

                    number = tcpClient.Client.Receive(receivebuf, 2 + recv_number, iTempLen - recv_number, SocketFlags.None);


                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("Socket异常，远程主机积极拒绝。",
                                                              "Socket error，Connection disconnected."));
                    }
                    recv_number += number;
                }
            }
            catch (Exception _e)
            {
                sema.Release();
                throw new Exception(_e.Message);
            }
            sema.Release();

            // As in WriteConfig, the status is checked after the semaphore is released and is
            // found at receivebuf[2].
            switch (receivebuf[2])
            {
                case 0:
                    break;
                default:
                    throw new Exception("Write error:" + receivebuf[2].ToString());
            }
        }
        /// <summary>
        /// Remote form of ReadConfig. It sends a 20-byte frame (prefix 18) for type 1 or a 19-byte
        /// frame (prefix 17) otherwise, and handles the reply the same way, returning the same
        /// zero-padded 65530-byte result.
        /// </summary>
        public byte[] ReadConfig_Remote(string _id, byte _type, byte _deviceCommNo)
        {
            byte[] sendbuf = new byte[200];
            byte[] receivebuf = new byte[65530];

            System.Array.Clear(sendbuf, 0, sendbuf.Length);
            System.Array.Clear(receivebuf, 0, receivebuf.Length);

            #region 远程申请

            sendbuf[2] = 0x21;

            string[] id_arry;
            try
            {
                id_arry = new string[5]{
            _id.Substring(0,3),_id.Substring(3,3),_id.Substring(6,3),
            _id.Substring(9,4),_id.Substring(13,4) };

                sendbuf[3] = (byte)(Convert.ToInt32(id_arry[0]) >> 8);
                sendbuf[4] = (byte)Convert.ToInt32(id_arry[0]);
                sendbuf[5] = (byte)Convert.ToInt32(id_arry[1]);
                sendbuf[6] = (byte)Convert.ToInt32(id_arry[2]);

                sendbuf[7] = (byte)(Convert.ToInt32(id_arry[3], 16) >> 8);
                sendbuf[8] = (byte)Convert.ToInt32(id_arry[3], 16);
                sendbuf[9] = (byte)(Convert.ToInt32(id_arry[4]) >> 8);
                sendbuf[10] = (byte)Convert.ToInt32(id_arry[4]);

                sendbuf[11] = 0;
                sendbuf[12] = 0;
            }
            catch (Exception _e)
            {
                throw new Exception("id error :" + _e.Message);
            }
            #endregion

            sema.WaitOne();
            int bufferLength;
            try
            {
                sendbuf[13] = (byte)(DeviceInfo.net >> 8);
                sendbuf[14] = (byte)(DeviceInfo.net);
                sendbuf[15] = (byte)(DeviceInfo.station >> 8);
                sendbuf[16] = (byte)(DeviceInfo.station);
                sendbuf[17] = 0;
                sendbuf[18] = _type;
                if (_type == 1)
                {
                    sendbuf[19] = _deviceCommNo;

                    sendbuf[0] = 0;
                    // 18 bytes follow the prefix: command, the 10-byte id header, target,
                    // operation, type and port.
                    sendbuf[1] = 18;
                    tcpClient.Client.Send(sendbuf, 20, SocketFlags.None);
                }
                else
                {
                    sendbuf[0] = 0;
                    sendbuf[1] = 17;
                    tcpClient.Client.Send(sendbuf, 19, SocketFlags.None);
                }
                int recv_number = 0;

                //读取两个字节的长度
                while (recv_number < 2)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf, recv_number, 2 - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("Socket异常，远程主机积极拒绝。",
                                                              "Socket error，Connection disconnected."));
                    }
                    recv_number += number;
                }
                bufferLength = (receivebuf[0] << 8) + receivebuf[1];

                recv_number = 0;
                while (recv_number < bufferLength)
                {
                    int number = 0;

                    number = tcpClient.Client.Receive(receivebuf, 2 + recv_number, (bufferLength - recv_number), SocketFlags.None);


                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("Socket异常，远程主机积极拒绝。",
                                                              "Socket error，Connection disconnected."));
                    }
                    recv_number += number;
                }
            }
            catch (Exception _e)
            {
                sema.Release();
                throw new Exception(_e.Message);
            }
            sema.Release();

            switch (receivebuf[2])
            {
                case 0:
                    byte[] buff = new byte[65530];
                    System.Array.Clear(buff, 0, buff.Length);
                    // Same copy as in ReadConfig: everything after the status byte, from index 0
                    // of the result.
                    System.Array.Copy(receivebuf, 3, buff, 0, bufferLength - 1);
                    return buff;
                default:
                    throw new Exception("Read error:" + receivebuf[2].ToString());
            }
        }
        #endregion

        #region 寄存器
        /// <summary>
        /// Reads _regs.Length registers of kind _regType, starting at _offSet on the current
        /// target, into _regs in place. The 14-byte request holds command 2, net and station,
        /// operation 1 (writes use 0x81), the kind, a 24-bit big-endian offset and a 16-bit count.
        /// The reply body is read into receivebuf from index 0: a status byte, then two bytes per
        /// register, low byte first.
        /// </summary>
        public void ReadRegs(XNetRegs _regType, uint _offSet, ushort[] _regs)
        {
            #region 参数检查
            int regNum = _regs.Length;
            // At most 500 per call. 500 registers give a 1001-byte body, well inside the 9000-byte
            // buffer. An empty array still sends a request for zero registers.
            if (regNum > 500)
            {
                throw new Exception(Language.GetString("每次读取寄存器个数不能超过500个。",
                                                      "You can read no more than 500 regs once."));
            }
            #endregion
            // 12 bytes follow the prefix, so only the first 14 of the 24 buffer bytes are sent.
            int payload_len = 12;
            byte[] sendbuf = new Byte[24];
            byte[] receivebuf_head = new Byte[2];
            byte[] receivebuf = new Byte[9000];

            sendbuf[0] = (byte)(payload_len >> 8);
            sendbuf[1] = (byte)payload_len;
            sendbuf[2] = 2;
            sendbuf[3] = (byte)(DeviceInfo.net >> 8);
            sendbuf[4] = (byte)DeviceInfo.net;
            sendbuf[5] = (byte)(DeviceInfo.station >> 8);
            sendbuf[6] = (byte)DeviceInfo.station;
            sendbuf[7] = 1;
            // The enum value is cast straight to its byte code on the wire.
            sendbuf[8] = (byte)_regType;
            // Only the low 24 bits of _offSet are sent: 0x012345 goes out as 0x01, 0x23, 0x45, and
            // 0x1000000 goes out as zero.
            sendbuf[9] = (byte)(_offSet >> 16);
            sendbuf[10] = (byte)(_offSet >> 8);
            sendbuf[11] = (byte)_offSet;
            // The count goes out big-endian, so 300 registers give 0x01, 0x2C.
            sendbuf[12] = (byte)(regNum >> 8);
            sendbuf[13] = (byte)regNum;

            // Taken only around the send and the reply read. Frame building and decoding happen
            // outside it.
            sema.WaitOne();
            try
            {
                tcpClient.Client.Send(sendbuf, 14, SocketFlags.None);

                int recv_number = 0;

                //读取两个字节的长度
                while (recv_number < 2)
                {
                    int number = 0;
                    // The prefix goes into its own two-byte array, so the body starts at index 0
                    // of receivebuf. In the config and port calls the status sits at index 2
                    // instead.
                    number = tcpClient.Client.Receive(receivebuf_head, recv_number, 2 - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读取寄存器失败 ,tcpClient recv到0个字节",
                                                              "Read regs error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
                int iTempLen = (receivebuf_head[0] << 8) + receivebuf_head[1];

                recv_number = 0;
                while (recv_number < iTempLen)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf, recv_number, iTempLen - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读取寄存器失败,tcpClient recv到0个字节",
                                                              "Read regs error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
            }
            catch (Exception _e)
            {

                // Released here on failure and after the try on success, so each path gives it
                // back exactly once.
                sema.Release();
                throw new Exception(_e.Message);
            }

            sema.Release();

            // A nonzero status byte means no register values are decoded.
            if (receivebuf[0] == 0)
            {
                // Decodes regNum registers starting after the status byte. If the reply holds
                // fewer register bytes, the tail of _regs gets the zeros of the freshly allocated
                // buffer.
                BufToRegs(receivebuf, 1, _regs, regNum);
            }
            else
            {
                throw new Exception(Language.GetString("读取寄存器失败，错误码" + receivebuf[0].ToString(),
                                                      "Read regs error,Error code:" + receivebuf[0].ToString()));
            }
        }
        /// <summary>
        /// Remote form of ReadRegs: command 0x22, the id header in bytes 3 to 12 and the same
        /// request fields in bytes 13 to 23, 24 bytes in all with prefix 22. Reply reading and
        /// decoding are the same as in ReadRegs.
        /// </summary>
        public void ReadRegs_Remote(string _id, XNetRegs _regType, uint _offSet, ushort[] _regs)
        {
            #region 参数检查
            int regNum = _regs.Length;
            if (regNum > 500)
            {
                throw new Exception(Language.GetString("每次读取寄存器个数不能超过500个。",
                                                      "You can read no more than 500 regs once."));
            }
            #endregion
            int payload_len = 22;
            byte[] sendbuf = new Byte[24];
            byte[] receivebuf_head = new Byte[2];
            byte[] receivebuf = new Byte[9000];

            sendbuf[0] = (byte)(payload_len >> 8);
            sendbuf[1] = (byte)payload_len;
            sendbuf[2] = 0x22;  //限方问询口令

            #region 远程申请
            string[] id_arry;
            try
            {
                id_arry = new string[5]{
            _id.Substring(0,3),_id.Substring(3,3),_id.Substring(6,3),
            _id.Substring(9,4),_id.Substring(13,4) };

                sendbuf[3] = (byte)(Convert.ToInt32(id_arry[0]) >> 8);
                sendbuf[4] = (byte)Convert.ToInt32(id_arry[0]);
                sendbuf[5] = (byte)Convert.ToInt32(id_arry[1]);
                sendbuf[6] = (byte)Convert.ToInt32(id_arry[2]);

                sendbuf[7] = (byte)(Convert.ToInt32(id_arry[3], 16) >> 8);
                sendbuf[8] = (byte)Convert.ToInt32(id_arry[3], 16);
                sendbuf[9] = (byte)(Convert.ToInt32(id_arry[4]) >> 8);
                sendbuf[10] = (byte)Convert.ToInt32(id_arry[4]);

                sendbuf[11] = 0;
                sendbuf[12] = 0;
            }
            catch (Exception _e)
            {
                throw new Exception("id error :" + _e.Message);
            }
            #endregion

            // From here on the layout matches ReadRegs bytes 3 to 13, moved on by ten.
            sendbuf[13] = (byte)(DeviceInfo.net >> 8);
            sendbuf[14] = (byte)DeviceInfo.net;
            sendbuf[15] = (byte)(DeviceInfo.station >> 8);
            sendbuf[16] = (byte)DeviceInfo.station;
            sendbuf[17] = 1;
            sendbuf[18] = (byte)_regType;
            sendbuf[19] = (byte)(_offSet >> 16);
            sendbuf[20] = (byte)(_offSet >> 8);
            sendbuf[21] = (byte)_offSet;
            sendbuf[22] = (byte)(regNum >> 8);
            sendbuf[23] = (byte)regNum;

            sema.WaitOne();
            try
            {
                tcpClient.Client.Send(sendbuf, 24, SocketFlags.None);

                int recv_number = 0;

                //读取两个字节的长度
                while (recv_number < 2)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf_head, recv_number, 2 - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读取寄存器失败,tcpClient recv到0个字节",
                                                              "Read regs error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
                int iTempLen = (receivebuf_head[0] << 8) + receivebuf_head[1];

                recv_number = 0;
                while (recv_number < iTempLen)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf, recv_number, iTempLen - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读取寄存器失败,tcpClient recv到0个字节",
                                                              "Read regs error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
            }
            catch (Exception _e)
            {
                sema.Release();
                // Unlike most methods here, a socket failure is rethrown as the original exception
                // object, so callers see its type.
                throw _e;
            }
            sema.Release();

            if (receivebuf[0] == 0)
            {
                BufToRegs(receivebuf, 1, _regs, regNum);
            }
            else
            {
                throw new Exception(Language.GetString("读取寄存器失败，错误码" + receivebuf[0].ToString(),
                                                      "Read regs error,Error code:" + receivebuf[0].ToString()));
            }
        }
        /// <summary>
        /// Writes the values in _regs to the target, starting at _offSet. The frame is 14 + 2n
        /// bytes with prefix 12 + 2n, so 10 registers give 34 bytes with prefix 32. Operation byte
        /// 0x81 marks a write, and the values follow from byte 14, low byte first. The reply status
        /// is at receivebuf[0].
        /// </summary>
        public void WriteRegs(XNetRegs _regType, uint _offSet, ushort[] _regs)
        {
            #region 参数检查
            int regNum = _regs.Length;
            if (regNum > 500)
            {
                throw new Exception(Language.GetString("每次读取寄存器个数不能超过500个。",
                                                      "You can read no more than 500 regs once."));
            }
            #endregion
            int sendbufLength, payload_len;
            #region reply
            // 500 registers give 1014 bytes, far inside the 65536-byte buffer.
            sendbufLength = 14 + regNum * 2;
            payload_len = sendbufLength - 2;
            #endregion


            byte[] sendbuf = new Byte[65536];
            byte[] receivebuf_head = new Byte[2];
            byte[] receivebuf = new Byte[9000];

            sendbuf[0] = (byte)(payload_len >> 8);
            sendbuf[1] = (byte)payload_len;
            sendbuf[2] = 2;
            sendbuf[3] = (byte)(DeviceInfo.net >> 8);
            sendbuf[4] = (byte)DeviceInfo.net;
            sendbuf[5] = (byte)(DeviceInfo.station >> 8);
            sendbuf[6] = (byte)DeviceInfo.station;
            sendbuf[7] = 0x81;
            sendbuf[8] = (byte)_regType;
            sendbuf[9] = (byte)(_offSet >> 16);
            sendbuf[10] = (byte)(_offSet >> 8);
            sendbuf[11] = (byte)_offSet;
            sendbuf[12] = (byte)(regNum >> 8);
            sendbuf[13] = (byte)regNum;

            // Fills bytes 14 to 14 + 2n - 1 in the order that BufToRegs reads back.
            RegsToBuf(_regs, sendbuf, 14, regNum);

            sema.WaitOne();
            try
            {
                tcpClient.Client.Send(sendbuf, sendbufLength, SocketFlags.None);

                int recv_number = 0;

                //读取两个字节的长度
                while (recv_number < 2)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf_head, recv_number, 2 - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("写寄存器失败,tcpClient recv到0个字节",
                                                              "Write regs error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
                // The write reply carries only a status byte that is checked below, but any longer
                // body is still read in full so the socket holds nothing extra for the next
                // request.
                int bufferLength = (receivebuf_head[0] << 8) + receivebuf_head[1];

                recv_number = 0;
                while (recv_number < bufferLength)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf, recv_number, bufferLength - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读取寄存器失败,tcpClient recv到0个字节",
                                                              "Read regs error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
            }
            catch (Exception _e)
            {
                sema.Release();
                throw new Exception(_e.Message);
            }
            sema.Release();

            // Zero is the only success value.
            switch (receivebuf[0])
            {
                case 0:
                    break;
                default:
                    throw new Exception("Write error:" + receivebuf[0].ToString());
            }
        }
        /// <summary>
        /// Remote form of WriteRegs: 24 + 2n bytes, with values from byte 24. With 500 registers
        /// that is 1024 bytes, inside the 1500-byte buffer.
        /// </summary>
        public void WriteRegs_Remote(string _id, XNetRegs _regType, uint _offSet, ushort[] _regs)
        {
            #region 参数检查
            int regNum = _regs.Length;
            if (regNum > 500)
            {
                throw new Exception(Language.GetString("每次读取寄存器个数不能超过500个。",
                                                      "You can read no more than 500 regs once."));
            }
            #endregion

            int payload_len;
            int sendbufLength;
            #region reply
            sendbufLength = 24 + regNum * 2;
            payload_len = sendbufLength - 2;
            #endregion



            byte[] sendbuf = new byte[1500];
            byte[] receivebuf_head = new Byte[2];
            byte[] receivebuf = new byte[9000];

            sendbuf[0] = (byte)(payload_len >> 8);
            sendbuf[1] = (byte)payload_len;
            sendbuf[2] = 0x22;  //限方问询口令

            string[] id_arry;
            #region 远程申请
            try
            {
                id_arry = new string[5]{
            _id.Substring(0,3),_id.Substring(3,3),_id.Substring(6,3),
            _id.Substring(9,4),_id.Substring(13,4) };

                sendbuf[3] = (byte)(Convert.ToInt32(id_arry[0]) >> 8);
                sendbuf[4] = (byte)Convert.ToInt32(id_arry[0]);
                sendbuf[5] = (byte)Convert.ToInt32(id_arry[1]);
                sendbuf[6] = (byte)Convert.ToInt32(id_arry[2]);

                sendbuf[7] = (byte)(Convert.ToInt32(id_arry[3], 16) >> 8);
                sendbuf[8] = (byte)Convert.ToInt32(id_arry[3], 16);
                sendbuf[9] = (byte)(Convert.ToInt32(id_arry[4]) >> 8);
                sendbuf[10] = (byte)Convert.ToInt32(id_arry[4]);

                sendbuf[11] = 0;
                sendbuf[12] = 0;
            }
            catch (Exception _e)
            {
                // Unlike the other remote methods, this one adds the id text itself to the error
                // message.
                throw new Exception("id error :" + _e.Message + "\r\n" + _id);
            }
            #endregion
            sendbuf[13] = (byte)(DeviceInfo.net >> 8);
            sendbuf[14] = (byte)DeviceInfo.net;
            sendbuf[15] = (byte)(DeviceInfo.station >> 8);
            sendbuf[16] = (byte)DeviceInfo.station;
            // 0x81 marks a write, as in WriteRegs.
            sendbuf[17] = 0x81;
            sendbuf[18] = (byte)_regType;
            sendbuf[19] = (byte)(_offSet >> 16);
            sendbuf[20] = (byte)(_offSet >> 8);
            sendbuf[21] = (byte)_offSet;
            sendbuf[22] = (byte)(regNum >> 8);
            sendbuf[23] = (byte)regNum;

            // Values start right after the 24-byte remote header.
            RegsToBuf(_regs, sendbuf, 24, regNum);

            sema.WaitOne();
            try
            {
                tcpClient.Client.Send(sendbuf, sendbufLength, SocketFlags.None);

                int recv_number = 0;

                //读取两个字节的长度
                while (recv_number < 2)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf_head, recv_number, 2 - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("写寄存器失败,tcpClient recv到0个字节",
                                                              "Write regs error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
                int iTempLen = (receivebuf_head[0] << 8) + receivebuf_head[1];

                recv_number = 0;
                while (recv_number < iTempLen)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf, recv_number, iTempLen - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读取寄存器失败,tcpClient recv到0个字节",
                                                              "Read regs error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
            }
            catch (Exception _e)
            {
                sema.Release();
                throw new Exception(_e.Message);
            }
            sema.Release();

            switch (receivebuf[0])
            {
                case 0:
                    break;
                default:
                    throw new Exception("Write error:" + receivebuf[0].ToString());
            }
        }
        /// <summary>
        /// Reads little-endian pairs: bytes 0x34, 0x12 at the start index give 0x1234. _regs must
        /// hold at least _num entries, and _buf must reach _bufStartIndex + 2 * _num.
        /// </summary>
        private void BufToRegs(byte[] _buf, int _bufStartIndex, ushort[] _regs, int _num)
        {
            for (int i = 0; i < _num; i++)
            {
                _regs[i] = (ushort)((_buf[_bufStartIndex + i * 2]) + (_buf[_bufStartIndex + i * 2 + 1] << 8));
            }
        }
        /// <summary>
        /// Inverse of BufToRegs. Each value is written low byte then high byte, so 0x1234 becomes
        /// 0x34, 0x12.
        /// </summary>
        private void RegsToBuf(ushort[] _regs, byte[] _buf, int _bufStartIndex, int _num)
        {
            for (int i = 0; i < _num; i++)
            {
                _buf[i * 2 + _bufStartIndex] = (byte)_regs[i];
                _buf[i * 2 + 1 + _bufStartIndex] = (byte)(_regs[i] >> 8);
            }
        }

        #endregion

        #region 线圈
        /// <summary>
        /// Reads _coils.Length coil states into _coils, each as 0 or 1. The request layout matches
        /// ReadRegs, with the coil kind at byte 8. The reply holds a status byte, a start-bit
        /// number and packed bits from index 2, which BufToCoils unpacks starting at that bit.
        /// </summary>
        public void ReadCoils(XNetCoils _coilType, uint _offSet, ushort[] _coils)
        {
            #region 参数检查
            // At most 500 coils, which fit in 63 packed bytes.
            int coilNum = _coils.Length;
            if (coilNum > 500)
            {
                throw new Exception(Language.GetString("每次读取线圈个数不能超过500个。", "You can read no more than 500 coils once."));
            }
            #endregion
            int payload_len = 12;
            byte[] sendbuf = new Byte[24];
            byte[] receivebuf_head = new Byte[2];
            byte[] receivebuf = new Byte[9000];

            sendbuf[0] = (byte)(payload_len >> 8);
            sendbuf[1] = (byte)payload_len;
            sendbuf[2] = 2;
            sendbuf[3] = (byte)(DeviceInfo.net >> 8);
            sendbuf[4] = (byte)DeviceInfo.net;
            sendbuf[5] = (byte)(DeviceInfo.station >> 8);
            sendbuf[6] = (byte)DeviceInfo.station;
            // Operation 1 is a read, as for registers.
            sendbuf[7] = 1;
            sendbuf[8] = (byte)_coilType;
            sendbuf[9] = (byte)(_offSet >> 16);
            sendbuf[10] = (byte)(_offSet >> 8);
            sendbuf[11] = (byte)_offSet;
            sendbuf[12] = (byte)(coilNum >> 8);
            sendbuf[13] = (byte)coilNum;

            sema.WaitOne();
            try
            {
                tcpClient.Client.Send(sendbuf, 14, SocketFlags.None);

                int recv_number = 0;

                //读取两个字节的长度
                while (recv_number < 2)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf_head, recv_number, 2 - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读取线圈失败,tcpClient recv到0个字节",
                                                              "Read coils error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
                int iTempLen = (receivebuf_head[0] << 8) + receivebuf_head[1];

                recv_number = 0;
                while (recv_number < iTempLen)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf, recv_number, iTempLen - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读取线圈失败,tcpClient recv到0个字节",
                                                              "Read coils error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
            }
            catch (Exception _e)
            {
                sema.Release();
                throw new Exception(_e.Message);
            }
            sema.Release();

            if (receivebuf[0] == 0)
            {
                // receivebuf[1] moves the first coil inside the packed bytes. A value of 3 means
                // coil 0 is bit 3 of the first data byte.
                BufToCoils(receivebuf, 2, receivebuf[1], _coils, coilNum);
            }
            else
            {
                throw new Exception(Language.GetString("读取线圈失败，错误码" + receivebuf[0].ToString(),
                                                      "Read coils error,Error code:" + receivebuf[0].ToString()));
            }
        }
        /// <summary>
        /// Remote form of ReadCoils with command 0x22 and the id header. The request is 24 bytes
        /// and the reply is decoded in the same way.
        /// </summary>
        public void ReadCoils_Remote(string _id, XNetCoils _coilType, uint _offSet, ushort[] _coils)
        {

            #region 参数检查
            int coilNum = _coils.Length;
            if (coilNum > 500)
            {
                throw new Exception(Language.GetString("每次读取线圈个数不能超过500个。", "You can read no more than 500 coils once."));
            }
            #endregion
            int payload_len = 22;
            byte[] sendbuf = new Byte[24];
            byte[] receivebuf_head = new Byte[2];
            byte[] receivebuf = new Byte[9000];

            sendbuf[0] = (byte)(payload_len >> 8);
            sendbuf[1] = (byte)payload_len;
            sendbuf[2] = 0x22;  //限方问询口令

            #region 远程申请
            string[] id_arry;
            try
            {
                id_arry = new string[5]{
            _id.Substring(0,3),_id.Substring(3,3),_id.Substring(6,3),
            _id.Substring(9,4),_id.Substring(13,4) };

                sendbuf[3] = (byte)(Convert.ToInt32(id_arry[0]) >> 8);
                sendbuf[4] = (byte)Convert.ToInt32(id_arry[0]);
                sendbuf[5] = (byte)Convert.ToInt32(id_arry[1]);
                sendbuf[6] = (byte)Convert.ToInt32(id_arry[2]);

                sendbuf[7] = (byte)(Convert.ToInt32(id_arry[3], 16) >> 8);
                sendbuf[8] = (byte)Convert.ToInt32(id_arry[3], 16);
                sendbuf[9] = (byte)(Convert.ToInt32(id_arry[4]) >> 8);
                sendbuf[10] = (byte)Convert.ToInt32(id_arry[4]);

                sendbuf[11] = 0;
                sendbuf[12] = 0;
            }
            catch (Exception _e)
            {
                throw new Exception("id error :" + _e.Message);
            }
            #endregion

            sendbuf[13] = (byte)(DeviceInfo.net >> 8);
            sendbuf[14] = (byte)DeviceInfo.net;
            sendbuf[15] = (byte)(DeviceInfo.station >> 8);
            sendbuf[16] = (byte)DeviceInfo.station;
            sendbuf[17] = 1;
            sendbuf[18] = (byte)_coilType;
            sendbuf[19] = (byte)(_offSet >> 16);
            sendbuf[20] = (byte)(_offSet >> 8);
            sendbuf[21] = (byte)_offSet;
            sendbuf[22] = (byte)(coilNum >> 8);
            sendbuf[23] = (byte)coilNum;

            sema.WaitOne();
            try
            {
                tcpClient.Client.Send(sendbuf, 24, SocketFlags.None);

                int recv_number = 0;
                //读取两个字节的长度
                while (recv_number < 2)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf_head, recv_number, 2 - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读取线圈失败,tcpClient recv到0个字节",
                                                              "Read coils error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
                int iTempLen = (receivebuf_head[0] << 8) + receivebuf_head[1];

                recv_number = 0;
                while (recv_number < iTempLen)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf, recv_number, iTempLen - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读取线圈失败,tcpClient recv到0个字节",
                                                              "Read coils error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
            }
            catch (Exception _e)
            {
                sema.Release();
                throw new Exception(_e.Message);
            }
            sema.Release();

            if (receivebuf[0] == 0)
            {
                // Same decoding as ReadCoils, using the start bit from receivebuf[1].
                BufToCoils(receivebuf, 2, receivebuf[1], _coils, coilNum);
            }
            else
            {
                throw new Exception(Language.GetString("读取线圈失败，错误码" + receivebuf[0].ToString(),
                                                      "Read coils error,Error code:" + receivebuf[0].ToString()));
            }
        }
        /// <summary>
        /// Writes _coils as packed bits. The length is 15 plus one byte for each started group of
        /// eight coils: 10 coils give 15 + 1 + 1 = 17 bytes with prefix 15, and 16 coils also give
        /// 17 bytes. Byte 14 is a zero start-bit field, so coil 0 is bit 0 of byte 15.
        /// </summary>
        public void WriteCoils(XNetCoils _coilType, uint _offSet, ushort[] _coils)
        {
            #region 参数检查
            int coilNum = _coils.Length;
            if (coilNum > 500)
            {
                throw new Exception(Language.GetString("每次读取寄存器个数不能超过500个。", "You can read no more than 500 regs once."));
            }
            #endregion

            int payload_len, sendbufLength;
            #region reply
            // This branch computes a ceiling division, so a count that is a multiple of eight gets
            // no extra byte.
            if (coilNum % 8 == 0)
            {
                sendbufLength = 15 + coilNum / 8;
            }
            else
            {
                sendbufLength = 15 + coilNum / 8 + 1;
            }
            payload_len = sendbufLength - 2;
            #endregion



            byte[] sendbuf = new Byte[1500];
            byte[] receivebuf_head = new Byte[2];
            byte[] receivebuf = new Byte[9000];

            sendbuf[0] = (byte)(payload_len >> 8);
            sendbuf[1] = (byte)payload_len;
            sendbuf[2] = 2;
            sendbuf[3] = (byte)(DeviceInfo.net >> 8);
            sendbuf[4] = (byte)DeviceInfo.net;
            sendbuf[5] = (byte)(DeviceInfo.station >> 8);
            sendbuf[6] = (byte)DeviceInfo.station;
            // 0x81 marks a write, as for registers.
            sendbuf[7] = 0x81;
            sendbuf[8] = (byte)_coilType;
            sendbuf[9] = (byte)(_offSet >> 16);
            sendbuf[10] = (byte)(_offSet >> 8);
            sendbuf[11] = (byte)_offSet;
            sendbuf[12] = (byte)(coilNum >> 8);
            sendbuf[13] = (byte)coilNum;

            // Zero start bit, the counterpart of the start-bit byte that ReadCoils receives.
            sendbuf[14] = 0;
            CoilsToBuf(_coils, sendbuf, 15, coilNum);

            sema.WaitOne();
            try
            {
                tcpClient.Client.Send(sendbuf, sendbufLength, SocketFlags.None);


                int recv_number = 0;

                //读取两个字节的长度
                while (recv_number < 2)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf_head, recv_number, 2 - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("写寄存器失败,tcpClient recv到0个字节",
                                                              "Write regs error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
                int iTempLen = (receivebuf_head[0] << 8) + receivebuf_head[1];

                recv_number = 0;
                while (recv_number < iTempLen)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf, recv_number, iTempLen - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读取寄存器失败,tcpClient recv到0个字节",
                                                              "Read regs error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
            }
            catch (Exception _e)
            {
                sema.Release();
                throw new Exception(_e.Message);
            }
            sema.Release();

            switch (receivebuf[0])
            {
                case 0:
                    break;
                default:
                    throw new Exception("Write error:" + receivebuf[0].ToString());
            }
        }
        /// <summary>
        /// Remote form of WriteCoils: 25 + ceil(n/8) bytes, with the start-bit byte at 24 and the
        /// bits from 25.
        /// </summary>
        public void WriteCoils_Remote(string _id, XNetCoils _coilType, uint _offSet, ushort[] _coils)
        {
            #region 参数检查
            int coilNum = _coils.Length;
            if (coilNum > 500)
            {
                throw new Exception(Language.GetString("每次读取寄存器个数不能超过500个。", "You can read no more than 500 regs once."));
            }
            #endregion

            int payload_len, sendbufLength;
            #region reply
            // 10 coils give 25 + 1 + 1 = 27 bytes with prefix 25.
            if (coilNum % 8 == 0)
            {
                sendbufLength = 25 + coilNum / 8;
            }
            else
            {
                sendbufLength = 25 + coilNum / 8 + 1;
            }
            payload_len = sendbufLength - 2;
            #endregion


            byte[] sendbuf = new Byte[1500];
            byte[] receivebuf_head = new Byte[2];
            byte[] receivebuf = new Byte[9000];

            sendbuf[0] = (byte)(payload_len >> 8);
            sendbuf[1] = (byte)payload_len;
            sendbuf[2] = 0x22;  //限方问询口令

            #region 远程申请

            string[] id_arry;
            try
            {
                id_arry = new string[5]{
            _id.Substring(0,3),_id.Substring(3,3),_id.Substring(6,3),
            _id.Substring(9,4),_id.Substring(13,4) };

                sendbuf[3] = (byte)(Convert.ToInt32(id_arry[0]) >> 8);
                sendbuf[4] = (byte)Convert.ToInt32(id_arry[0]);
                sendbuf[5] = (byte)Convert.ToInt32(id_arry[1]);
                sendbuf[6] = (byte)Convert.ToInt32(id_arry[2]);

                sendbuf[7] = (byte)(Convert.ToInt32(id_arry[3], 16) >> 8);
                sendbuf[8] = (byte)Convert.ToInt32(id_arry[3], 16);
                sendbuf[9] = (byte)(Convert.ToInt32(id_arry[4]) >> 8);
                sendbuf[10] = (byte)Convert.ToInt32(id_arry[4]);

                sendbuf[11] = 0;
                sendbuf[12] = 0;
            }
            catch (Exception _e)
            {
                throw new Exception("id error :" + _e.Message);
            }
            #endregion
            sendbuf[13] = (byte)(DeviceInfo.net >> 8);
            sendbuf[14] = (byte)DeviceInfo.net;
            sendbuf[15] = (byte)(DeviceInfo.station >> 8);
            sendbuf[16] = (byte)DeviceInfo.station;
            sendbuf[17] = 0x81;
            sendbuf[18] = (byte)_coilType;
            sendbuf[19] = (byte)(_offSet >> 16);
            sendbuf[20] = (byte)(_offSet >> 8);
            sendbuf[21] = (byte)_offSet;
            sendbuf[22] = (byte)(coilNum >> 8);
            sendbuf[23] = (byte)coilNum;

            sendbuf[24] = 0;
            CoilsToBuf(_coils, sendbuf, 25, coilNum);

            sema.WaitOne();
            try
            {
                tcpClient.Client.Send(sendbuf, sendbufLength, SocketFlags.None);

                int recv_number = 0;

                //读取两个字节的长度
                while (recv_number < 2)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf_head, recv_number, 2 - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("写寄存器失败,tcpClient recv到0个字节",
                                                              "Write regs error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
                int iTempLen = (receivebuf_head[0] << 8) + receivebuf_head[1];

                recv_number = 0;
                while (recv_number < iTempLen)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf, recv_number, iTempLen - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读取寄存器失败,tcpClient recv到0个字节",
                                                              "Read regs error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
            }
            catch (Exception _e)
            {
                sema.Release();
                throw new Exception(_e.Message);
            }
            sema.Release();

            switch (receivebuf[0])
            {
                case 0:
                    break;
                default:
                    throw new Exception("Write error:" + receivebuf[0].ToString());
            }
        }
        /// <summary>
        /// Coil i is bit (i + _startBit), counted from the least significant bit of the byte at
        /// _bufStartIndex. With _startBit 3 and i 6 the bit number is 9, so the value comes from
        /// bit 1 of _buf[_bufStartIndex + 1].
        /// </summary>
        private void BufToCoils(byte[] _buf, int _bufStartIndex, byte _startBit, ushort[] _coils, int _num)
        {
            for (int i = 0; i < _num; i++)
            {
                byte temp = 0;
                int bit = i + _startBit;
                temp = (byte)((_buf[_bufStartIndex + bit / 8] >> (bit % 8)) & 0x1);
                _coils[i] = temp;
            }
        }
        /// <summary>
        /// Clears the (_num + 7) / 8 target bytes first, because the loop only sets bits with OR.
        /// Only the lowest bit of each value counts: {1, 0, 1} packs to 0x05, and a value of 2 is
        /// written as 0.
        /// </summary>
        private void CoilsToBuf(ushort[] _coils, byte[] _buf, int _bufStartIndex, int _num)
        {
            System.Array.Clear(_buf, _bufStartIndex, (_num + 7) >> 3);
            for (int i = 0; i < _num; i++)
            {
                byte temp = (byte)(((byte)_coils[i]) & 0x1);
                _buf[_bufStartIndex + i / 8] |= (byte)(temp << (i % 8));
            }
        }
        #endregion

        #region 流对象
        /// <summary>
        /// Passes a null file name to the full overload.
        /// </summary>
        public void WriteStreamObject(byte _soClass, uint _soNo, byte[] _soPublicInfo, byte[] _soPrivateInfo, byte[] _objContent)
        {
            WriteStreamObject(_soClass, _soNo, _soPublicInfo, _soPrivateInfo, _objContent, null);
        }
        /// <summary>
        /// Appends two check bytes to the content, announces the total length with ApplyWrite, then
        /// sends the content in chunks with SOWrite. The announced length already includes the two
        /// added bytes, and each chunk is addressed by its offset within that total. If ApplyWrite
        /// throws, no chunk is sent.
        /// </summary>
        public void WriteStreamObject(byte _soClass, uint _soNo, byte[] _soPublicInfo, byte[] _soPrivateInfo, byte[] _objContent, string _fileName)
        {
            #region 
            // Builds a new array, so _objContent is left unchanged.
            byte[] content = AddCRC16(_objContent);
            ApplyWrite(_soClass, _soNo, (uint)content.Length, _soPublicInfo, _soPrivateInfo);
            SOWrite(_soClass, _soNo, content);
            #endregion
        }
        /// <summary>
        /// Announces a stream-object write. The frame is 56 bytes plus the private info: command 3,
        /// target, operation 2, class, 24-bit object number, four zero bytes, the object length
        /// twice as 32-bit big-endian values, the 32-byte public info at byte 24 and the private
        /// info at 56. With 8 private bytes the frame is 64 bytes with prefix 62.
        /// </summary>
        void ApplyWrite(byte _soClass, uint _soNo, uint _objLength, byte[] _soPublicInfo, byte[] _soPrivateInfo)
        {
            #region check
            // The public part must be exactly 32 bytes, because the private part is placed at the
            // fixed offset 56. _soPrivateInfo must not be null, since its length sets the frame
            // size.
            if (_soPublicInfo.Length != 32)
            {
                throw new Exception(Language.GetString("流对象信息公共部分长度异常，必须为32字节。",
                                                      "SO public info Length error(!=32byte)."));
            }
            #endregion
            int sendbuflen = 24 + 32 + _soPrivateInfo.Length;
            int payload_len = sendbuflen - 2;
            byte[] sendbuf = new byte[sendbuflen];
            byte[] receivebuf_head = new Byte[2];
            byte[] receivebuf = new Byte[50];

            sendbuf[0] = (byte)(payload_len >> 8);
            sendbuf[1] = (byte)payload_len;
            sendbuf[2] = 3;
            sendbuf[3] = (byte)(DeviceInfo.net >> 8);
            sendbuf[4] = (byte)DeviceInfo.net;
            sendbuf[5] = (byte)(DeviceInfo.station >> 8);
            sendbuf[6] = (byte)DeviceInfo.station;
            sendbuf[7] = 2;
            sendbuf[8] = _soClass;
            // Only the low 24 bits of the object number are sent, as with register offsets.
            sendbuf[9] = (byte)(_soNo >> 16);
            sendbuf[10] = (byte)(_soNo >> 8);
            sendbuf[11] = (byte)_soNo;
            sendbuf[12] = sendbuf[13] = sendbuf[14] = sendbuf[15] = 0;
            // The same 32-bit length is written into both bytes 16 to 19 and bytes 20 to 23. For
            // 45002 bytes each copy is 0x00, 0x00, 0xAF, 0xCA.
            sendbuf[16] = (byte)(_objLength >> 24);
            sendbuf[17] = (byte)(_objLength >> 16);
            sendbuf[18] = (byte)(_objLength >> 8);
            sendbuf[19] = (byte)_objLength;
            sendbuf[20] = (byte)(_objLength >> 24);
            sendbuf[21] = (byte)(_objLength >> 16);
            sendbuf[22] = (byte)(_objLength >> 8);
            sendbuf[23] = (byte)_objLength;
            System.Array.Copy(_soPublicInfo, 0, sendbuf, 24, _soPublicInfo.Length);
            System.Array.Copy(_soPrivateInfo, 0, sendbuf, 24 + _soPublicInfo.Length, _soPrivateInfo.Length);

            // As in the register calls, the status is checked only after the semaphore has been
            // released.
            sema.WaitOne();
            try
            {
                tcpClient.Client.Send(sendbuf, sendbuflen, SocketFlags.None);

                int recv_number = 0;

                //读取两个字节的长度
                while (recv_number < 2)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf_head, recv_number, 2 - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读失败,tcpClient recv到0个字节",
                                                              "Read error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
                int iTempLen = (receivebuf_head[0] << 8) + receivebuf_head[1];

                recv_number = 0;
                while (recv_number < iTempLen)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf, recv_number, iTempLen - recv_number, SocketFlags.None);

                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读失败,tcpClient recv到0个字节",
                                                              "Read error,tcpClient recv 0 bytes."));

                    }
                    recv_number += number;
                }
            }
            catch (Exception _e)
            {
                sema.Release();
                throw new Exception(_e.Message);
            }
            sema.Release();

            // Statuses 3, 4 and 5 get their own messages. Every other nonzero code is reported by
            // number.
            switch (receivebuf[0])
            {
                case 0:
                    break;
                case 3:
                    throw new Exception(Language.GetString("正在写流对象。 errcode：3", "Writing. errcode：3"));

                case 4:
                    throw new Exception(Language.GetString("正在读该流对象。 errcode：4", "Reading. errcode：4"));

                case 5:
                    throw new Exception(Language.GetString("流对象太大,内存不够.", "SO object out of value"));

                default:
                    throw new Exception(Language.GetString("申请写失败:", "Apply write error:") + receivebuf[0].ToString());
            }
        }
        /// <summary>
        /// Sends a file name for a stream object with operation 0x12. The name is encoded with the
        /// system default encoding and must stay under 256 bytes, because its length goes into the
        /// single byte 16. The frame is 17 bytes plus the encoded name.
        /// </summary>
        void SOStartWrite(byte _soClass, uint _soNo, string _fileName)
        {
            #region 参数检查
            // A null name makes GetBytes throw before anything is sent.
            byte[] _fileBuff = System.Text.Encoding.Default.GetBytes(_fileName);
            if (_fileBuff.Length >= 256)
            {
                throw new Exception(Language.GetString("流对象文件名长度异常，必须小于256字节。", "SO file name length error(>=256byte)."));
            }
            #endregion
            int sendbuflen = 17 + _fileBuff.Length;
            int payload_len = sendbuflen - 2;
            byte[] sendbuf = new byte[sendbuflen];
            byte[] receivebuf_head = new Byte[2];
            byte[] receivebuf = new byte[50];

            sendbuf[0] = (byte)(payload_len >> 8);
            sendbuf[1] = (byte)payload_len;
            sendbuf[2] = 3;
            sendbuf[3] = (byte)(DeviceInfo.net >> 8);
            sendbuf[4] = (byte)DeviceInfo.net;
            sendbuf[5] = (byte)(DeviceInfo.station >> 8);
            sendbuf[6] = (byte)DeviceInfo.station;
            sendbuf[7] = 0x12;
            sendbuf[8] = _soClass;
            sendbuf[9] = (byte)(_soNo >> 16);
            sendbuf[10] = (byte)(_soNo >> 8);
            sendbuf[11] = (byte)_soNo;
            sendbuf[12] = sendbuf[13] = sendbuf[14] = sendbuf[15] = 0;
            // The single length byte is why names of 256 bytes or more are refused above.
            sendbuf[16] = (byte)_fileBuff.Length;
            System.Array.Copy(_fileBuff, 0, sendbuf, 17, _fileBuff.Length);

            sema.WaitOne();
            try
            {
                tcpClient.Client.Send(sendbuf, sendbuflen, SocketFlags.None);

                int recv_number = 0;

                //读取两个字节的长度
                while (recv_number < 2)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf_head, recv_number, 2 - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读失败,tcpClient recv到0个字节",
                                                              "Read error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
                int iTempLen = (receivebuf_head[0] << 8) + receivebuf_head[1];

                recv_number = 0;
                while (recv_number < iTempLen)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf, recv_number, iTempLen - recv_number, SocketFlags.None);

                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读失败,tcpClient recv到0个字节",
                                                              "Read error,tcpClient recv 0 bytes."));

                    }
                    recv_number += number;
                }
            }
            catch (Exception _e)
            {
                sema.Release();
                throw new Exception(_e.Message);
            }
            sema.Release();

            switch (receivebuf[0])
            {
                case 0:
                    break;
                // For this operation, status 3 has its own message, different from its meaning in
                // ApplyWrite.
                case 3:
                    throw new Exception(Language.GetString("设备无法打开文件。 errcode：3", "Device can't open the file. errcode：3"));

                default:
                    throw new Exception(Language.GetString("失败:", "error:") + receivebuf[0].ToString());
            }
        }


        /// <summary>
        /// Splits the content into chunks of at most PacketMaxLength bytes and sends them in
        /// increasing offset order, each with its own request and reply. For 45002 bytes the
        /// offsets are 0, 20000 and 40000 and the lengths 20000, 20000 and 5002. A length of
        /// exactly 20000 goes out as one packet, because the loop test is strictly greater than.
        /// </summary>
        void SOWrite(byte _soClass, uint _soNo, byte[] _objContent)
        {
            uint offset = 0;
            uint length = 0;
            uint lengthLeft = (uint)_objContent.Length;
            while (lengthLeft > PacketMaxLength)
            {
                length = PacketMaxLength;
                lengthLeft = lengthLeft - PacketMaxLength;
                // A failed chunk throws here, and later chunks are not sent.
                SOWriteOnePacket(_soClass, _soNo, offset, length, _objContent, (int)offset);
                offset += PacketMaxLength;
            }
            // The final chunk carries whatever remains after the full-size chunks.
            SOWriteOnePacket(_soClass, _soNo, offset, lengthLeft, _objContent, (int)offset);
        }
        /// <summary>
        /// Sends one chunk: 20 header bytes, then _length bytes copied from _objContent starting at
        /// _startIndex. Bytes 12 to 15 hold the offset and bytes 16 to 19 the length, both 32-bit
        /// big-endian. A 5002-byte chunk gives a 5022-byte frame with prefix 5020.
        /// </summary>
        void SOWriteOnePacket(byte _soClass, uint _soNo, uint _offset, uint _length, byte[] _objContent, int _startIndex)
        {
            #region 参数检查
            // SOWrite never passes more than PacketMaxLength, so this check only affects other
            // callers.
            if (_length > PacketMaxLength)
            {
                throw new Exception(Language.GetString("分包过大，不得大于20k。", "Too large packet.(>20k)"));
            }
            #endregion
            int sendbuflen = 20 + ((int)_length);
            int payload_len = sendbuflen - 2;
            byte[] sendbuf = new byte[sendbuflen];
            byte[] receivebuf_head = new Byte[2];
            byte[] receivebuf = new byte[50];

            sendbuf[0] = (byte)(payload_len >> 8);
            sendbuf[1] = (byte)payload_len;
            sendbuf[2] = 3;
            sendbuf[3] = (byte)(DeviceInfo.net >> 8);
            sendbuf[4] = (byte)DeviceInfo.net;
            sendbuf[5] = (byte)(DeviceInfo.station >> 8);
            sendbuf[6] = (byte)DeviceInfo.station;
            sendbuf[7] = 20; //包命令
            sendbuf[8] = _soClass;
            sendbuf[9] = (byte)(_soNo >> 16);
            sendbuf[10] = (byte)(_soNo >> 8);
            sendbuf[11] = (byte)_soNo;
            sendbuf[12] = (byte)(_offset >> 24);
            sendbuf[13] = (byte)(_offset >> 16);
            sendbuf[14] = (byte)(_offset >> 8);
            sendbuf[15] = (byte)_offset;
            sendbuf[16] = (byte)(_length >> 24);
            sendbuf[17] = (byte)(_length >> 16);
            sendbuf[18] = (byte)(_length >> 8);
            sendbuf[19] = (byte)_length;
            // The chunk is copied into the frame, so later changes to the source array do not
            // affect what is sent.
            System.Array.Copy(_objContent, _startIndex, sendbuf, 20, _length);

            sema.WaitOne();
            try
            {
                tcpClient.Client.Send(sendbuf, sendbuflen, SocketFlags.None);

                int recv_number = 0;

                //读取两个字节的长度
                while (recv_number < 2)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf_head, recv_number, 2 - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读失败,tcpClient recv到0个字节",
                                                              "Read error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
                int iTempLen = (receivebuf_head[0] << 8) + receivebuf_head[1];

                recv_number = 0;
                while (recv_number < iTempLen)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf, recv_number, iTempLen - recv_number, SocketFlags.None);

                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读失败,tcpClient recv到0个字节",
                                                              "Read error,tcpClient recv 0 bytes."));

                    }
                    recv_number += number;
                }
            }
            catch (Exception _e)
            {
                sema.Release();
                throw new Exception(_e.Message);
            }
            sema.Release();

            // Any nonzero status stops the whole write, because SOWrite does not catch the
            // exception.
            switch (receivebuf[0])
            {
                case 0:
                    break;
                default:
                    throw new Exception(Language.GetString("写失败:", "Apply write error:") + receivebuf[0].ToString());
            }
        }

        public void WriteStreamObject_Remote(string _id, byte _soClass, uint _soNo, byte[] _soPublicInfo, byte[] _soPrivateInfo, byte[] _objContent)
        {
            WriteStreamObject_Remote(_id, _soClass, _soNo, _soPublicInfo, _soPrivateInfo, _objContent, null);
        }
        /// <summary>
        /// Remote form of the stream write: the same check bytes, announcement and chunking, with
        /// every frame carrying the id header.
        /// </summary>
        public void WriteStreamObject_Remote(string _id, byte _soClass, uint _soNo, byte[] _soPublicInfo, byte[] _soPrivateInfo, byte[] _objContent, string _fileName)
        {
            #region CRC
            byte[] content = AddCRC16(_objContent);
            ApplyWrite_Remote(_id, _soClass, _soNo, (uint)content.Length, _soPublicInfo, _soPrivateInfo);
            SOWrite_Remote(_id, _soClass, _soNo, content); 
            #endregion
        }
        /// <summary>
        /// Remote form of ApplyWrite with command 0x23. The id header adds ten bytes, so the fixed
        /// fields sit at bytes 17 to 33, the public info at 34 and the private info at 66.
        /// </summary>
        void ApplyWrite_Remote(string _id, byte _soClass, uint _soNo, uint _objLength, byte[] _soPublicInfo, byte[] _soPrivateInfo)
        {
            #region check
            if (_soPublicInfo.Length != 32)
            {
                throw new Exception(Language.GetString("流对象信息公共部分长度异常，必须为32字节。",
                                                      "SO public info Length error(!=32byte)."));
            }
            #endregion
            // 66 bytes plus the private info. With 8 private bytes that is 74 bytes with prefix
            // 72.
            int sendbuflen = 24 + 32 + _soPrivateInfo.Length + 10;
            int payload_len = sendbuflen - 2;
            byte[] sendbuf = new byte[sendbuflen];
            byte[] receivebuf_head = new Byte[2];
            byte[] receivebuf = new Byte[50];

            sendbuf[0] = (byte)(payload_len >> 8);
            sendbuf[1] = (byte)payload_len;
            sendbuf[2] = 0x23;

            string[] id_arry;
            #region 远程申请
            try
            {
                id_arry = new string[5]{
            _id.Substring(0,3),_id.Substring(3,3),_id.Substring(6,3),
            _id.Substring(9,4),_id.Substring(13,4) };

                sendbuf[3] = (byte)(Convert.ToInt32(id_arry[0]) >> 8);
                sendbuf[4] = (byte)Convert.ToInt32(id_arry[0]);
                sendbuf[5] = (byte)Convert.ToInt32(id_arry[1]);
                sendbuf[6] = (byte)Convert.ToInt32(id_arry[2]);

                sendbuf[7] = (byte)(Convert.ToInt32(id_arry[3], 16) >> 8);
                sendbuf[8] = (byte)Convert.ToInt32(id_arry[3], 16);
                sendbuf[9] = (byte)(Convert.ToInt32(id_arry[4]) >> 8);
                sendbuf[10] = (byte)Convert.ToInt32(id_arry[4]);

                sendbuf[11] = 0;
                sendbuf[12] = 0;
            }
            catch (Exception _e)
            {
                throw new Exception("id error :" + _e.Message);
            }
            #endregion
            sendbuf[13] = (byte)(DeviceInfo.net >> 8);
            sendbuf[14] = (byte)DeviceInfo.net;
            sendbuf[15] = (byte)(DeviceInfo.station >> 8);
            sendbuf[16] = (byte)DeviceInfo.station;

            sendbuf[17] = 2;
            sendbuf[18] = _soClass;
            sendbuf[19] = (byte)(_soNo >> 16);
            sendbuf[20] = (byte)(_soNo >> 8);
            sendbuf[21] = (byte)_soNo;
            sendbuf[22] = sendbuf[23] = sendbuf[24] = sendbuf[25] = 0;
            // The doubled object length, as in ApplyWrite, ten bytes later.
            sendbuf[26] = (byte)(_objLength >> 24);
            sendbuf[27] = (byte)(_objLength >> 16);
            sendbuf[28] = (byte)(_objLength >> 8);
            sendbuf[29] = (byte)_objLength;
            sendbuf[30] = (byte)(_objLength >> 24);
            sendbuf[31] = (byte)(_objLength >> 16);
            sendbuf[32] = (byte)(_objLength >> 8);
            sendbuf[33] = (byte)_objLength;
            System.Array.Copy(_soPublicInfo, 0, sendbuf, 34, _soPublicInfo.Length);
            System.Array.Copy(_soPrivateInfo, 0, sendbuf, 34 + _soPublicInfo.Length, _soPrivateInfo.Length);

            sema.WaitOne();
            try
            {
                tcpClient.Client.Send(sendbuf, sendbuflen, SocketFlags.None);

                int recv_number = 0;

                //读取两个字节的长度
                while (recv_number < 2)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf_head, recv_number, 2 - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读失败,tcpClient recv到0个字节",
                                                              "Read error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
                int iTempLen = (receivebuf_head[0] << 8) + receivebuf_head[1];

                recv_number = 0;
                while (recv_number < iTempLen)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf, recv_number, iTempLen - recv_number, SocketFlags.None);

                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读失败,tcpClient recv到0个字节",
                                                              "Read error,tcpClient recv 0 bytes."));

                    }
                    recv_number += number;
                }
            }
            catch (Exception _e)
            {
                sema.Release();
                throw new Exception(_e.Message);
            }
            sema.Release();

            switch (receivebuf[0])
            {
                case 0:
                    break;
                case 3:
                    throw new Exception(Language.GetString("正在写流对象。 errcode：3", "Writing. errcode：3"));

                case 4:
                    throw new Exception(Language.GetString("正在读该流对象。 errcode：4", "Reading. errcode：4"));

                case 5:
                    throw new Exception(Language.GetString("流对象太大,内存不够.", "SO object out of value"));

                default:
                    throw new Exception(Language.GetString("申请写失败:", "Apply write error:") + receivebuf[0].ToString());
            }
        }
        /// <summary>
        /// Same chunking as SOWrite, with each chunk sent by SOWriteOnePacket_Remote. The id is
        /// parsed again for every chunk.
        /// </summary>
        void SOWrite_Remote(string _id, byte _soClass, uint _soNo, byte[] _objContent)
        {
            uint offset = 0;
            uint length = 0;
            uint lengthLeft = (uint)_objContent.Length;
            while (lengthLeft > PacketMaxLength)
            {
                length = PacketMaxLength;
                lengthLeft = lengthLeft - PacketMaxLength;
                SOWriteOnePacket_Remote(_id, _soClass, _soNo, offset, length, _objContent, (int)offset);
                offset += PacketMaxLength;
            }
            SOWriteOnePacket_Remote(_id, _soClass, _soNo, offset, lengthLeft, _objContent, (int)offset);
        }

        /// <summary>
        /// Remote chunk frame: 30 header bytes, then the data from byte 30. A 20000-byte chunk
        /// gives 20030 bytes with prefix 20028.
        /// </summary>
        void SOWriteOnePacket_Remote(string _id, byte _soClass, uint _soNo, uint _offset, uint _length, byte[] _objContent, int _startIndex)
        {
            #region 参数检查
            if (_length > PacketMaxLength)
            {
                throw new Exception(Language.GetString("分包过大，不得大于20k。", "Too large packet.(>20k)"));
            }
            #endregion
            int sendbuflen = 30 + ((int)_length);
            int payload_len = sendbuflen - 2;
            byte[] sendbuf = new byte[sendbuflen];
            byte[] receivebuf_head = new Byte[2];
            byte[] receivebuf = new byte[50];

            sendbuf[0] = (byte)(payload_len >> 8);
            sendbuf[1] = (byte)payload_len;
            sendbuf[2] = 0x23;

            string[] id_arry;
            #region 远程申请
            try
            {
                id_arry = new string[5]{
            _id.Substring(0,3),_id.Substring(3,3),_id.Substring(6,3),
            _id.Substring(9,4),_id.Substring(13,4) };

                sendbuf[3] = (byte)(Convert.ToInt32(id_arry[0]) >> 8);
                sendbuf[4] = (byte)Convert.ToInt32(id_arry[0]);
                sendbuf[5] = (byte)Convert.ToInt32(id_arry[1]);
                sendbuf[6] = (byte)Convert.ToInt32(id_arry[2]);

                sendbuf[7] = (byte)(Convert.ToInt32(id_arry[3], 16) >> 8);
                sendbuf[8] = (byte)Convert.ToInt32(id_arry[3], 16);
                sendbuf[9] = (byte)(Convert.ToInt32(id_arry[4]) >> 8);
                sendbuf[10] = (byte)Convert.ToInt32(id_arry[4]);

                sendbuf[11] = 0;
                sendbuf[12] = 0;
            }
            catch (Exception _e)
            {
                throw new Exception("id error :" + _e.Message);
            }
            #endregion
            sendbuf[13] = (byte)(DeviceInfo.net >> 8);
            sendbuf[14] = (byte)DeviceInfo.net;
            sendbuf[15] = (byte)(DeviceInfo.station >> 8);
            sendbuf[16] = (byte)DeviceInfo.station;

            sendbuf[17] = 20;
            sendbuf[18] = _soClass;
            sendbuf[19] = (byte)(_soNo >> 16);
            sendbuf[20] = (byte)(_soNo >> 8);
            sendbuf[21] = (byte)_soNo;
            sendbuf[22] = (byte)(_offset >> 24);
            sendbuf[23] = (byte)(_offset >> 16);
            sendbuf[24] = (byte)(_offset >> 8);
            sendbuf[25] = (byte)_offset;
            sendbuf[26] = (byte)(_length >> 24);
            sendbuf[27] = (byte)(_length >> 16);
            sendbuf[28] = (byte)(_length >> 8);
            sendbuf[29] = (byte)_length;
            // Offset and length sit at bytes 22 to 29, ten bytes later than in the local chunk
            // frame.
            System.Array.Copy(_objContent, _startIndex, sendbuf, 30, _length);

            sema.WaitOne();
            try
            {
                tcpClient.Client.Send(sendbuf, sendbuflen, SocketFlags.None);

                int recv_number = 0;

                //读取两个字节的长度
                while (recv_number < 2)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf_head, recv_number, 2 - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读失败,tcpClient recv到0个字节",
                                                              "Read error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
                int iTempLen = (receivebuf_head[0] << 8) + receivebuf_head[1];

                recv_number = 0;
                while (recv_number < iTempLen)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf, recv_number, iTempLen - recv_number, SocketFlags.None);

                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读失败,tcpClient recv到0个字节",
                                                              "Read error,tcpClient recv 0 bytes."));

                    }
                    recv_number += number;
                }
            }
            catch (Exception _e)
            {
                sema.Release();
                throw new Exception(_e.Message);
            }
            sema.Release();

            switch (receivebuf[0])
            {
                case 0:
                    break;
                default:
                    throw new Exception(Language.GetString("写失败:", "Apply write error:") + receivebuf[0].ToString());
            }
        }
        /// <summary>
        /// Returns a copy of the content with the 16-bit value from CRC.GetCRC16 appended, high
        /// byte first. A value of 0x1234 adds 0x12 and then 0x34, so the result is two bytes longer
        /// than the input.
        /// </summary>
        byte[] AddCRC16(byte[] _objContent)
        {
            int CRC16 = CRC.GetCRC16(_objContent, _objContent.Length);
            List<byte> content = _objContent.ToList();
            content.Add((byte)(CRC16 >> 8));
            content.Add((byte)CRC16);
            return content.ToArray();
        }

        /// <summary>
        /// Reads a whole stream object. ApplyRead returns the reply after its status byte: the
        /// first four bytes are the content length (big-endian) and the next 32 bytes the public
        /// info. The public info is copied into the caller's array, which must hold at least 32
        /// bytes; the array reference itself is not replaced. A length of 0 throws. Otherwise an
        /// array of that size is filled by SORead and returned.
        /// </summary>
        public byte[] ReadStreamObject(byte _soClass, uint _soNo, ref byte[] _soPublicInfo)
        {
            #region 
            byte[] retbuff = ApplyRead(_soClass, _soNo);
            System.Array.Copy(retbuff, 4, _soPublicInfo, 0, 32);
            // For example, bytes 0x00, 0x00, 0x4E, 0x20 give 20000.
            int objContLen = (retbuff[0] << 24) + (retbuff[1] << 16) + (retbuff[2] << 8) + (retbuff[3]);
            if (objContLen == 0)
            {
                throw new Exception(Language.GetString("设备：请求读取的对象不存在。", "Device：Object not exist."));
            }
            byte[] objCont = new byte[objContLen];

            // The returned array has exactly the announced length. Each chunk's bytes are written
            // straight into it.
            SORead(_soClass, _soNo, ref objCont);
            #endregion
            return objCont;
        }
        /// <summary>
        /// Asks for read access with a 12-byte frame, operation 1. On status 0 it returns the 2047
        /// bytes after the status byte, taken from the whole 2048-byte buffer, so bytes beyond the
        /// received body are zeros.
        /// </summary>
        byte[] ApplyRead(byte _soClass, uint _soNo)
        {
            int sendbuflen = 12;
            int payload_len = sendbuflen - 2;
            byte[] sendbuf = new byte[sendbuflen];
            byte[] receivebuf_head = new Byte[2];
            byte[] receivebuf = new Byte[2048];

            sendbuf[0] = (byte)(payload_len >> 8);
            sendbuf[1] = (byte)payload_len;
            sendbuf[2] = 3;
            sendbuf[3] = (byte)(DeviceInfo.net >> 8);
            sendbuf[4] = (byte)DeviceInfo.net;
            sendbuf[5] = (byte)(DeviceInfo.station >> 8);
            sendbuf[6] = (byte)DeviceInfo.station;
            sendbuf[7] = 1;
            sendbuf[8] = _soClass;
            sendbuf[9] = (byte)(_soNo >> 16);
            sendbuf[10] = (byte)(_soNo >> 8);
            sendbuf[11] = (byte)_soNo;

            sema.WaitOne();
            try
            {
                tcpClient.Client.Send(sendbuf, sendbuflen, SocketFlags.None);

                int recv_number = 0;

                //读取两个字节的长度
                while (recv_number < 2)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf_head, recv_number, 2 - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读失败,tcpClient recv到0个字节",
                                                              "Read error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
                int iTempLen = (receivebuf_head[0] << 8) + receivebuf_head[1];

                recv_number = 0;
                while (recv_number < iTempLen)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf, recv_number, iTempLen - recv_number, SocketFlags.None);

                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读失败,tcpClient recv到0个字节",
                                                              "Read error,tcpClient recv 0 bytes."));

                    }
                    recv_number += number;
                }
            }
            catch (Exception _e)
            {
                sema.Release();
                throw new Exception(_e.Message);
            }
            sema.Release();

            // Status 3 and status 4 each have their own message.
            switch (receivebuf[0])
            {
                case 0:
                    break;
                case 3:
                    throw new Exception(Language.GetString("对象不存在。 errcode：4", "No this SO obj. errcode：4"));

                case 4:
                    throw new Exception(Language.GetString("正在写流对象。 errcode：4", "Writing. errcode：4"));

                default:
                    throw new Exception(Language.GetString("申请读失败:", "Apply read error:") + receivebuf[0].ToString());
            }
            // The size comes from the buffer, not from the received length, so the caller relies
            // on the length field inside the data.
            byte[] retbuff = new byte[receivebuf.Length - 1];
            System.Array.Copy(receivebuf, 1, retbuff, 0, (receivebuf.Length - 1));
            return retbuff;
        }
        /// <summary>
        /// Reads the object in chunks of at most PacketMaxLength bytes, using the same split as
        /// SOWrite. Each chunk is written straight into _objContent at its own offset.
        /// </summary>
        void SORead(byte _soClass, uint _soNo, ref byte[] _objContent)
        {

            uint offset = 0;
            uint length = 0;
            uint lengthLeft = (uint)_objContent.Length;
            while (lengthLeft > PacketMaxLength)
            {
                length = PacketMaxLength;
                lengthLeft = lengthLeft - PacketMaxLength;
                SOReadOnePacket(_soClass, _soNo, offset, length, ref _objContent, (int)offset);
                offset += PacketMaxLength;
            }
            SOReadOnePacket(_soClass, _soNo, offset, lengthLeft, ref _objContent, (int)offset);
        }
        /// <summary>
        /// Requests one chunk with a 20-byte frame: operation 19, with offset and length as in
        /// SOWriteOnePacket. The reply is read in three steps: the two-byte prefix, the single
        /// status byte, then the data directly into _objContent at _startIndex. The data length is
        /// the prefix minus one for the status byte, so a prefix of 20001 means 20000 data bytes.
        /// </summary>
        void SOReadOnePacket(byte _soClass, uint _soNo, uint _offset, uint _length, ref byte[] _objContent, int _startIndex)
        {
            int sendbuflen = 20;
            int payload_len = sendbuflen - 2;
            byte[] sendbuf = new byte[sendbuflen];
            byte[] receivebuf_head = new Byte[2];
            // One byte is all that is needed here, because only the status byte passes through
            // this buffer.
            byte[] receivebuf = new Byte[1];
            int number = 0;

            sendbuf[0] = (byte)(payload_len >> 8);
            sendbuf[1] = (byte)payload_len;
            sendbuf[2] = 3;
            sendbuf[3] = (byte)(DeviceInfo.net >> 8);
            sendbuf[4] = (byte)DeviceInfo.net;
            sendbuf[5] = (byte)(DeviceInfo.station >> 8);
            sendbuf[6] = (byte)DeviceInfo.station;
            sendbuf[7] = 19; //包命令
            sendbuf[8] = _soClass;
            sendbuf[9] = (byte)(_soNo >> 16);
            sendbuf[10] = (byte)(_soNo >> 8);
            sendbuf[11] = (byte)_soNo;
            sendbuf[12] = (byte)(_offset >> 24);
            sendbuf[13] = (byte)(_offset >> 16);
            sendbuf[14] = (byte)(_offset >> 8);
            sendbuf[15] = (byte)_offset;
            sendbuf[16] = (byte)(_length >> 24);
            sendbuf[17] = (byte)(_length >> 16);
            sendbuf[18] = (byte)(_length >> 8);
            sendbuf[19] = (byte)_length;

            sema.WaitOne();
            try
            {
                tcpClient.Client.Send(sendbuf, sendbuflen, SocketFlags.None);

                number = 0;
                int recv_number = 0;

                //读取两个字节的长度
                while (recv_number < 2)
                {
                    number = 0;
                    number = tcpClient.Client.Receive(receivebuf_head, recv_number, 2 - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读失败,tcpClient recv到0个字节",
                                                              "Read error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
                int iTempLen = (receivebuf_head[0] << 8) + receivebuf_head[1] - 1;
                // Rejects a reply longer than the chunk requested, or one that would run past the
                // end of _objContent. The cast to long keeps the sum from overflowing int.
                if (iTempLen > _length || (long)_startIndex + iTempLen > _objContent.Length)
                {
                    throw new Exception(Language.GetString("读失败,数据长度异常",
                                                          "Read error,data length error."));
                }

                number = 0;
                // Reads exactly one byte, the status, into the one-byte buffer.
                number = tcpClient.Client.Receive(receivebuf, 1, SocketFlags.None);
                if (number == 0)
                {
                    throw new Exception(Language.GetString("读失败,tcpClient recv到0个字节",
                                                          "Read error,tcpClient recv 0 bytes."));
                }
                switch (receivebuf[0])
                {
                    case 0:
                        break;
                    default:
                        throw new Exception(Language.GetString("读失败:", "Read error:") + receivebuf[0].ToString());
                }

                recv_number = 0;
                while (recv_number < iTempLen)
                {
                    number = 0;
                    // The data goes straight into the caller's array. If the reply is shorter than
                    // requested, the rest of this chunk's range keeps its earlier contents.
                    number = tcpClient.Client.Receive(_objContent, _startIndex + recv_number, iTempLen - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读失败,tcpClient recv到0个字节",
                                                              "Read error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
            }
            catch (Exception _e)
            {
                sema.Release();
                throw new Exception(_e.Message);
            }
            sema.Release();
        }

        /// <summary>
        /// Remote form of ReadStreamObject: the same length and public-info layout from
        /// ApplyRead_Remote, then a chunked read through SORead_Remote.
        /// </summary>
        public byte[] ReadStreamObject_Remote(string _id, byte _soClass, uint _soNo, ref byte[] _soPublicInfo)
        {
            #region 
            byte[] retbuff = ApplyRead_Remote(_id, _soClass, _soNo);
            System.Array.Copy(retbuff, 4, _soPublicInfo, 0, 32);
            int objContLen = (retbuff[0] << 24) + (retbuff[1] << 16) + (retbuff[2] << 8) + (retbuff[3]);
            if (objContLen == 0)
            {
                throw new Exception(Language.GetString("设备：请求读取的对象不存在。", "Device：Object not exist."));
            }
            byte[] objCont = new byte[objContLen];

            SORead_Remote(_id, _soClass, _soNo, ref objCont);
            #endregion
            return objCont;
        }
        /// <summary>
        /// Remote form of ApplyRead: command 0x23, the id header, then the same target, operation
        /// 1, class and object number, 22 bytes in all with prefix 20. The result is the same
        /// 2047-byte copy after the status byte.
        /// </summary>
        byte[] ApplyRead_Remote(string _id, byte _soClass, uint _soNo)
        {
            int sendbuflen = 22;
            int payload_len = sendbuflen - 2;
            byte[] sendbuf = new byte[sendbuflen];
            byte[] receivebuf_head = new Byte[2];
            byte[] receivebuf = new Byte[2048];

            sendbuf[0] = (byte)(payload_len >> 8);
            sendbuf[1] = (byte)payload_len;
            sendbuf[2] = 0x23;

            string[] id_arry;
            #region 远程限方口令
            try
            {
                id_arry = new string[5]{
            _id.Substring(0,3),_id.Substring(3,3),_id.Substring(6,3),
            _id.Substring(9,4),_id.Substring(13,4) };

                sendbuf[3] = (byte)(Convert.ToInt32(id_arry[0]) >> 8);
                sendbuf[4] = (byte)Convert.ToInt32(id_arry[0]);
                sendbuf[5] = (byte)Convert.ToInt32(id_arry[1]);
                sendbuf[6] = (byte)Convert.ToInt32(id_arry[2]);

                sendbuf[7] = (byte)(Convert.ToInt32(id_arry[3], 16) >> 8);
                sendbuf[8] = (byte)Convert.ToInt32(id_arry[3], 16);
                sendbuf[9] = (byte)(Convert.ToInt32(id_arry[4]) >> 8);
                sendbuf[10] = (byte)Convert.ToInt32(id_arry[4]);

                sendbuf[11] = 0;
                sendbuf[12] = 0;
            }
            catch (Exception _e)
            {
                throw new Exception("id error :" + _e.Message);
            }
            #endregion


            sendbuf[13] = (byte)(DeviceInfo.net >> 8);
            sendbuf[14] = (byte)DeviceInfo.net;
            sendbuf[15] = (byte)(DeviceInfo.station >> 8);
            sendbuf[16] = (byte)DeviceInfo.station;
            sendbuf[17] = 1;
            sendbuf[18] = _soClass;
            sendbuf[19] = (byte)(_soNo >> 16);
            sendbuf[20] = (byte)(_soNo >> 8);
            sendbuf[21] = (byte)_soNo;


            sema.WaitOne();
            try
            {
                tcpClient.Client.Send(sendbuf, sendbuflen, SocketFlags.None);

                int recv_number = 0;
                //读取两个字节的长度
                while (recv_number < 2)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf_head, recv_number, 2 - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读失败,tcpClient recv到0个字节",
                                                              "Read error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
                int iTempLen = (receivebuf_head[0] << 8) + receivebuf_head[1];

                recv_number = 0;
                while (recv_number < iTempLen)
                {
                    int number = 0;
                    number = tcpClient.Client.Receive(receivebuf, recv_number, iTempLen - recv_number, SocketFlags.None);

                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读失败,tcpClient recv到0个字节",
                                                              "Read error,tcpClient recv 0 bytes."));

                    }
                    recv_number += number;
                }
            }
            catch (Exception _e)
            {
                sema.Release();
                throw new Exception(_e.Message);
            }
            sema.Release();


            switch (receivebuf[0])
            {
                case 0:
                    break;
                case 3:
                    throw new Exception(Language.GetString("对象不存在。 errcode：4", "No this SO obj. errcode：4"));

                case 4:
                    throw new Exception(Language.GetString("正在写流对象。 errcode：4", "Writing. errcode：4"));

                default:
                    throw new Exception(Language.GetString("申请读失败:", "Apply read error:") + receivebuf[0].ToString());
            }
            // As in ApplyRead, the result is sized from the buffer, not from the received length.
            byte[] retbuff = new byte[receivebuf.Length - 1];
            System.Array.Copy(receivebuf, 1, retbuff, 0, (receivebuf.Length - 1));
            return retbuff;
        }
        /// <summary>
        /// Same chunking as SORead, through SOReadOnePacket_Remote.
        /// </summary>
        void SORead_Remote(string _id, byte _soClass, uint _soNo, ref byte[] _objContent)
        {
            uint offset = 0;
            uint length = 0;
            uint lengthLeft = (uint)_objContent.Length;
            while (lengthLeft > PacketMaxLength)
            {
                length = PacketMaxLength;
                lengthLeft = lengthLeft - PacketMaxLength;
                SOReadOnePacket_Remote(_id, _soClass, _soNo, offset, length, ref _objContent, (int)offset);
                offset += PacketMaxLength;
            }
            SOReadOnePacket_Remote(_id, _soClass, _soNo, offset, lengthLeft, ref _objContent, (int)offset);
        }
        /// <summary>
        /// Remote chunk request: 30 bytes with operation 19 at byte 17 and offset and length at
        /// bytes 22 to 29. The reply is handled exactly as in SOReadOnePacket.
        /// </summary>
        void SOReadOnePacket_Remote(string _id, byte _soClass, uint _soNo, uint _offset, uint _length, ref byte[] _objContent, int _startIndex)
        {
            int sendbuflen = 30;
            int payload_len = sendbuflen - 2;
            byte[] sendbuf = new byte[sendbuflen];
            byte[] receivebuf_head = new Byte[2];
            byte[] receivebuf = new Byte[1];
            int number = 0;

            sendbuf[0] = (byte)(payload_len >> 8);
            sendbuf[1] = (byte)payload_len;
            sendbuf[2] = 0x23;

            string[] id_arry;
            #region 远程申请
            try
            {
                id_arry = new string[5]{
            _id.Substring(0,3),_id.Substring(3,3),_id.Substring(6,3),
            _id.Substring(9,4),_id.Substring(13,4) };

                sendbuf[3] = (byte)(Convert.ToInt32(id_arry[0]) >> 8);
                sendbuf[4] = (byte)Convert.ToInt32(id_arry[0]);
                sendbuf[5] = (byte)Convert.ToInt32(id_arry[1]);
                sendbuf[6] = (byte)Convert.ToInt32(id_arry[2]);

                sendbuf[7] = (byte)(Convert.ToInt32(id_arry[3], 16) >> 8);
                sendbuf[8] = (byte)Convert.ToInt32(id_arry[3], 16);
                sendbuf[9] = (byte)(Convert.ToInt32(id_arry[4]) >> 8);
                sendbuf[10] = (byte)Convert.ToInt32(id_arry[4]);

                sendbuf[11] = 0;
                sendbuf[12] = 0;
            }
            catch (Exception _e)
            {
                throw new Exception("id error :" + _e.Message);
            }
            #endregion
            sendbuf[13] = (byte)(DeviceInfo.net >> 8);
            sendbuf[14] = (byte)DeviceInfo.net;
            sendbuf[15] = (byte)(DeviceInfo.station >> 8);
            sendbuf[16] = (byte)DeviceInfo.station;

            sendbuf[17] = 19; //包命令
            sendbuf[18] = _soClass;
            sendbuf[19] = (byte)(_soNo >> 16);
            sendbuf[20] = (byte)(_soNo >> 8);
            sendbuf[21] = (byte)_soNo;
            sendbuf[22] = (byte)(_offset >> 24);
            sendbuf[23] = (byte)(_offset >> 16);
            sendbuf[24] = (byte)(_offset >> 8);
            sendbuf[25] = (byte)_offset;
            sendbuf[26] = (byte)(_length >> 24);
            sendbuf[27] = (byte)(_length >> 16);
            sendbuf[28] = (byte)(_length >> 8);
            sendbuf[29] = (byte)_length;

            sema.WaitOne();
            try
            {
                tcpClient.Client.Send(sendbuf, sendbuflen, SocketFlags.None);

                number = 0;
                int recv_number = 0;

                //读取两个字节的长度
                while (recv_number < 2)
                {
                    number = 0;
                    number = tcpClient.Client.Receive(receivebuf_head, recv_number, 2 - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读失败,tcpClient recv到0个字节",
                                                              "Read error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
                // The status byte is not part of the data length, as in SOReadOnePacket.
                int iTempLen = (receivebuf_head[0] << 8) + receivebuf_head[1] - 1;
                if (iTempLen > _length || (long)_startIndex + iTempLen > _objContent.Length)
                {
                    throw new Exception(Language.GetString("读失败,数据长度异常",
                                                          "Read error,data length error."));
                }

                number = 0;
                number = tcpClient.Client.Receive(receivebuf, 1, SocketFlags.None);
                if (number == 0)
                {
                    throw new Exception(Language.GetString("读失败,tcpClient recv到0个字节",
                                                          "Read error,tcpClient recv 0 bytes."));
                }
                switch (receivebuf[0])
                {
                    case 0:
                        break;
                    default:
                        throw new Exception(Language.GetString("读失败:", "Read error:") + receivebuf[0].ToString());
                }

                recv_number = 0;
                while (recv_number < iTempLen)
                {
                    number = 0;
                    number = tcpClient.Client.Receive(_objContent, _startIndex + recv_number, iTempLen - recv_number, SocketFlags.None);
                    if (number == 0)
                    {
                        throw new Exception(Language.GetString("读失败,tcpClient recv到0个字节",
                                                              "Read error,tcpClient recv 0 bytes."));
                    }
                    recv_number += number;
                }
            }
            catch (Exception _e)
            {
                sema.Release();
                throw new Exception(_e.Message);
            }
            sema.Release();
        }
        #endregion

        #region 连接维持
        /// <summary>
        /// Copies the current tcpClient into a local before starting the thread, so the thread
        /// keeps its own reference and can detect when ReSetServer replaces the field. The thread
        /// is a background thread, so it does not keep the process alive.
        /// </summary>
        void StartAliveThread()
        {
            TcpClient client = tcpClient;
            Thread aliveThread = new Thread(() => KeepAliveThread(client));
            aliveThread.IsBackground = true;
            aliveThread.Start();
        }
        /// <summary>
        /// Sleeps one second at a time and, every AliveTimeOut_s seconds, sends the three-byte
        /// frame 0x00, 0x01, 0xFF under sema and reads up to three reply bytes. It ends when
        /// ReleaseThread is set, when tcpClient no longer refers to its client, or on any send or
        /// receive failure or zero-byte result, releasing sema first. The count runs from the start
        /// of the thread, not from the last request.
        /// </summary>
        void KeepAliveThread(TcpClient client)
        {
            try
            {
                int secCount = 0;
                // Checked once a second, so shutdown or replacement is noticed within about a
                // second unless a ping is in progress.
                while (ReleaseThread == false && client == tcpClient)
                {
                    Thread.Sleep(1000);
                    secCount++;
                    if (secCount >= AliveTimeOut_s)
                    {
                        secCount = 0;
                        // Waits for any request in progress to finish, so the ping never
                        // interleaves with another frame.
                        sema.WaitOne();
                        try
                        {
                            byte[] sendbuf = new byte[3];
                            byte[] receivebuf = new byte[3];
                            sendbuf[0] = 0;
                            sendbuf[1] = 1;
                            // Prefix 1 counts only the single command byte.
                            sendbuf[2] = 0xff;
                            int number = 0;
                            number = client.Client.Send(sendbuf, 3, SocketFlags.None);
                            // Each early exit releases sema itself, because the release at the end
                            // of the block is skipped.
                            if (number == 0) { sema.Release(); return; }

                            number = 0;
                            // One Receive call of up to three bytes. A reply of three bytes or
                            // fewer arriving together is consumed here.
                            number = client.Client.Receive(receivebuf, 3, SocketFlags.None);
                            if (number == 0) { sema.Release(); return; }
                        }
                        catch
                        {
                            sema.Release();
                            return;
                        }
                        sema.Release();
                    }
                }
            }
            catch { }
        }
        #endregion

        /// <summary>
        /// Reads the keys serverPath and serverName from section "common" of config.ini in a fixed
        /// folder under the common application-data directory. It stores the folder in the static
        /// ExePath and starts the file named serverName in that folder with a hidden window. It
        /// does not wait for the process, so the callers sleep before connecting.
        /// </summary>
        void StartServer()
        {
            string ProgramData;
            string iniPath;

            string section;
            string key;
            string sName;
            byte[] buff = new byte[65535];
            int length;

            section = "common";
            key = "serverPath";
            ProgramData = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            iniPath = ProgramData + @"\PELTARO\XNET\config.ini";

            // The return value is the number of characters copied, which trims the decoded buffer
            // down to the value. Passing GetUpperBound(0), 65534, leaves room for the terminating
            // zero.
            length = GetPrivateProfileString(section, key, null, buff, buff.GetUpperBound(0), iniPath);
            // GetEncoding(0) is the system default code page, the same one the ANSI form of the
            // ini call writes into the buffer.
            ExePath = System.Text.Encoding.GetEncoding(0).GetString(buff);
            ExePath = ExePath.Substring(0, length);

            key = "serverName";
            // The same buffer is reused. Trimming by the new length drops any leftovers from the
            // previous value.
            length = GetPrivateProfileString(section, key, null, buff, buff.GetUpperBound(0), iniPath);
            sName = System.Text.Encoding.GetEncoding(0).GetString(buff);
            sName = sName.Substring(0, length);

            // The variable that held the ini path is reused for the executable's full path.
            iniPath = ExePath + @"\" + sName;

            System.Diagnostics.ProcessStartInfo si = new System.Diagnostics.ProcessStartInfo(iniPath);
            si.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            // Process.Start throws if the path does not point to a file that can be started.
            System.Diagnostics.Process.Start(si);
        }

        /// <summary>
        /// Timer callback for ReSetServer(false). It runs the full reset on a thread-pool thread.
        /// </summary>
        void ReSetServer_Tick(object source, System.Timers.ElapsedEventArgs e)
        {
            ReSetServer(true);
        }
        /// <summary>
        /// Joins two bytes into a big-endian word: high 0x12 and low 0x34 give 0x1234. The masks
        /// keep each byte in its own half.
        /// </summary>
        ushort Byte2Word(byte high, byte low)
        {
            int TempData;
            TempData = (low & 0x00FF);
            TempData = TempData | (high << 8 & 0xFF00);
            return (ushort)(0xFFFF & TempData);
        }
    }
}
