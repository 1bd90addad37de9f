/*
 * Joins a serial port to a device over TCP by pairing a SerialCom, which gathers serial bytes into
 * frames, with a socket read on a background thread. ComToTcp.Start must run before any data
 * moves, and Dispose resets it so Start can run again. Frp writes a hidden INI settings file for
 * one device ID and channel; FrpStart then launches the tunnel client on that same file name, and
 * FrpClose kills it. OpenVPN either waits for the tunnel's local VPN port 1194 and then runs the
 * VPN client, or rewrites the client config to reach a device directly. IpInfo holds one shared
 * observable list of IpInfoObj rows whose changes notify WPF bindings.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;

namespace BoxUser.Business.VirtualTrans
{
    /// <summary>
    /// Forwards serial frames to a TCP endpoint and writes TCP data back to the serial port.
    /// IsStart gates the receive thread, and IsTcpOK keeps Start from connecting twice.
    /// </summary>
    public class ComToTcp
    {
        SerialCom SerialObj;
        Socket tcpsocket;
        IPEndPoint ipinfo;
        bool IsStart;
        /// <summary>
        /// Becomes true once the first connect succeeds. Only Dispose clears it, so a Start that
        /// fails while opening the serial port keeps the live socket and skips connecting on the
        /// next call.
        /// </summary>
        bool IsTcpOK;
        /// <summary>
        /// Makes sure the port-reuse hint is shown at most once per instance. Dispose does not
        /// clear it.
        /// </summary>
        bool IsHintReuse;
        public ComToTcp()
        {
            SerialObj = new SerialCom();
            tcpsocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IsStart = false;
            IsTcpOK = false;
        }
        /// <summary>
        /// Each dispose call has its own try, so a failure on the serial port still lets the socket
        /// be disposed. Both flags are reset so that a later Start connects again.
        /// </summary>
        public void Dispose()
        {
            try
            {
                SerialObj.Dispose();
            }
            catch { }
            try
            {
                tcpsocket.Dispose();
            }
            catch { }

            IsStart = false;
            IsTcpOK = false;
        }


        /// <summary>
        /// Returns true or throws. It throws if the instance is already started, FormatException
        /// for an unparsable IP, or SocketException if the connect fails, and in that case the
        /// serial port is never opened. The parity argument maps 1 to Odd, 2 to Even and any other
        /// value to None. The speed is fixed at 115200 with 8 data bits and 1 stop bit.
        /// </summary>
        public bool Start(string _comName, string _devip, int _devport, int _parity)
        {
            if (IsStart) { throw new Exception("ComToTcp功能已经开启"); }
            // Connect blocks the calling thread until it succeeds or fails.
            if (!IsTcpOK)
            {
                //IP端口
                ipinfo = new IPEndPoint(IPAddress.Parse(_devip), _devport);

                tcpsocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                tcpsocket.Connect(ipinfo);

                // The receive thread starts before IsStart is true. Its outer loop spins until
                // Start sets IsStart at the end.
                Thread tdTcpRcv = new Thread(TcpReciveData);
                tdTcpRcv.IsBackground = true;
                tdTcpRcv.Start();
                IsTcpOK = true;
            }
            switch (_parity)
            {
                case 1: SerialObj.Parity = Parity.Odd; break;
                case 2: SerialObj.Parity = Parity.Even; break;
                default: SerialObj.Parity = Parity.None; break;
            }
            
            SerialObj.PortName = _comName;
            SerialObj.BaudRate = 115200;
            SerialObj.DataBits = 8;
            SerialObj.Handshake = Handshake.None;
            SerialObj.ReadTimeout = -1;
            SerialObj.StopBits = StopBits.One;
            SerialObj.DtrEnable = true;

            // Serial bytes that stop arriving for 10 ms are passed on as one array, so each pause
            // in the serial stream becomes one TCP send.
            SerialObj.FrameTime = 10;
            // Assigned, not added, so a Start retried after a failed Open or run again after
            // Dispose sends each frame once. This replaces SerialCom's default no-op handler.
            SerialObj.MyReciveEvent = new ReciveHandle(ComReciveData);
            SerialObj.ReadBufferSize = 1024 * 1024;
            SerialObj.WriteBufferSize = 1024 * 1024;
            // If the port is busy or missing, Open throws after TCP is already connected. IsStart
            // stays false, so Start may be called again.
            SerialObj.Open();
            IsStart = true;
            return true;
        }

        /// <summary>
        /// 串口接收的数据发表Tcp客户端
        /// </summary>
        /// <param name="rcvbytes"></param>
        void ComReciveData(byte[] rcvbytes)
        {
            // Runs on SerialCom's flushing thread, or on the serial event thread when FrameTime is
            // zero.
            try
            {
                tcpsocket.Send(rcvbytes);
            }
            catch (Exception ex)
            {
                // Only socket errors lead to a reconnect to the saved endpoint. The chunk that
                // failed is not resent, and a failed reconnect is swallowed so the next chunk
                // tries again.
                if (ex is SocketException)
                {
                    try
                    {
                        tcpsocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        tcpsocket.Connect(ipinfo);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Copies every TCP chunk to the serial port until IsStart goes false after having once
        /// been true.
        /// </summary>
        void TcpReciveData()
        {
            // hasRun records that the inner loop has run at least once. This separates the state "not
            // started yet", where the loop keeps waiting, from "stopped", where the thread exits.
            bool hasRun = false;
            while (true)
            {
                if (!IsStart && hasRun) { return; }

                while (IsStart)
                {
                    hasRun = true;
                    Thread.Sleep(0);

                    try
                    {
                        // Receive blocks until data arrives and fills at most this 1 MB buffer.
                        // rcvcount is how many bytes to forward; zero means the device closed the
                        // connection, which reconnects as a socket error does.
                        byte[] data = new byte[1024 * 1024];
                        int rcvcount = tcpsocket.Receive(data);
                        if (rcvcount == 0) { throw new SocketException((int)SocketError.ConnectionReset); }
                        //接收数据
                        SerialObj.Write(data, 0, rcvcount);
                        // The whole chunk must equal the notice exactly, so the hint fires only
                        // when the notice arrives alone in one Receive. The notice is still
                        // written to the serial port before this check.
                        string StrHelloEnd = Encoding.UTF8.GetString(data, 0, rcvcount);
                        if (StrHelloEnd == "Port already in use\r\n")
                        {
                            if (!IsHintReuse)
                            {
                                MsgHint.Show(MLanguage.Switch("存在客户端复用情况，建议退出串口透传！", "There is client reuse. It is recommended to exit serial pass-through!"));
                                IsHintReuse = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Serial write errors also land here but do not reconnect. Only socket
                        // errors replace the socket.
                        if (ex is SocketException)
                        {
                            try
                            {
                                tcpsocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                                tcpsocket.Connect(ipinfo);
                            }
                            catch { }
                        }
                        // Any failure pauses the loop for 2 s, which caps reconnect attempts at
                        // about one every 2 s.
                        Thread.Sleep(2000);
                    }
                }
            }
        }

    }

    /// <summary>
    /// Builds the tunnel client's INI settings for one device and channel, and starts or kills the
    /// client processes. Each FrpConfig method differs only in its section suffix and local port.
    /// </summary>
    public class Frp
    {
        string FrpcIniPath;
        string ID;

        /// <summary>
        /// The constructor is the only one and always overwrites these two fields.
        /// </summary>
        public string ServerAddr = "203.0.113.10";
        public string ServerToken = "YOUR_FRP_TOKEN";

        public Frp(string frpserver, string frptokey)
        {
            ServerAddr = frpserver;
            ServerToken = frptokey;
        }

        /// <summary>
        /// 开启FRP服务
        /// </summary>
        public static void FrpStart(string _fileName)
        {
            // For example, Sysx86 true selects frpc_32.exe, otherwise frpc_64.exe, under the
            // config tool's modules folder.
            string bits = "";
            if (GlbObj.Init.Sysx86) bits = "32"; else bits = "64";
            // Quotes the settings path so that spaces in ApplicationPath survive as one argument.
            // _fileName must match the name passed to the FrpConfig method.
            string filename = "\"" + GlbObj.Init.ApplicationPath + "\\" + _fileName + "\"";
            ProcessStartInfo startInfo = new ProcessStartInfo(GlbObj.Init.ConfigToolPath + "\\modules\\ABox\\element\\frpc_" + bits + ".exe", "-c " + filename);
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // Starts the process hidden and does not wait, so a bad config only shows up in the
            // client's own log.
            Process.Start(startInfo);
        }

        /// <summary>
        /// 结束Frp进程
        /// </summary>
        public static void FrpClose()
        {
            // Kills every process whose name contains "frpc", including ones not started here.
            // Errors are swallowed.
            try
            {
                string bits = "";
                if (GlbObj.Init.Sysx86) bits = "32"; else bits = "64";
                Process[] processes = Process.GetProcesses();
                foreach (Process process in processes)
                {
                    try
                    {
                        if (process.ProcessName.Contains("frpc"))
                        {
                            process.Kill();
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        public void FrpConfigSerialttyS0(string _id, string _password, string _fileName)
        {
            FrpcIniPath = GlbObj.Init.ApplicationPath + "\\" + _fileName;
            //idcode 8byte
            string hexString = "";
            // Substring throws ArgumentOutOfRangeException if _id is shorter than 17 characters.
            // Characters after the 17th are ignored.
            string[] array = new string[] { _id.Substring(0, 3), _id.Substring(3, 3), _id.Substring(6, 3), _id.Substring(9, 4), _id.Substring(13, 4) };
            // Only the first 8 of the 10 bytes are filled and turned into hex.
            byte[] idcode = new byte[10];
            // Only the first group is split across two bytes. The casts keep the low byte, so for
            // example "300" in the second group becomes 0x2c.
            idcode[0] = (byte)(Convert.ToInt32(array[0]) >> 8);
            idcode[1] = (byte)(Convert.ToInt32(array[0]));
            idcode[2] = (byte)(Convert.ToInt32(array[1]));
            idcode[3] = (byte)(Convert.ToInt32(array[2]));
            // A non-hex character here, or a non-digit in the decimal groups, throws
            // FormatException before the file is touched.
            idcode[4] = (byte)(Convert.ToInt32(array[3], 16) >> 8);
            idcode[5] = (byte)(Convert.ToInt32(array[3], 16));
            idcode[6] = (byte)(Convert.ToInt32(array[4]) >> 8);
            idcode[7] = (byte)(Convert.ToInt32(array[4]));

            // Two lowercase hex digits per byte give a 16-character ID.
            for (int i = 0; i < 8; i++)
            {
                hexString += idcode[i].ToString("x2");
            }

            ID = hexString;
            // The [common] block is identical in all four config methods. The password goes into
            // the sk line in plain text.
            string ConfigString = "[common]\r\n";
            ConfigString += "server_addr = " + ServerAddr + "\r\n";
            ConfigString += "server_port = 540\r\n";
            ConfigString += "privilege_token = " + ServerToken + "\r\n";
            ConfigString += "tcp_mux = true\r\n";
            ConfigString += "pool_count = 5\r\n";
            ConfigString += "protocol = tcp\r\n";
            ConfigString += "log_file = ./frpc.log\r\n";
            ConfigString += "log_level = info\r\n";
            ConfigString += "log_max_days = 1\r\n";
            ConfigString += "tls_enable = true\r\n\r\n";
            // The visitor section and server_name both take the hex ID plus the channel suffix,
            // and this channel listens locally on port 1199.
            ConfigString += "[" + hexString + "_ttyS0_visitor]\r\n";
            ConfigString += "role = visitor\r\n";
            ConfigString += "type = stcp\r\n";
            ConfigString += "server_name = " + hexString + "_ttyS0\r\n";
            ConfigString += "sk = " + _password + "\r\n";
            ConfigString += "bind_addr = 127.0.0.1\r\n";
            ConfigString += "bind_port = 1199\r\n";
            ConfigString += "use_encryption = false\r\n";
            ConfigString += "use_compression = true\r\n\r\n";
            try
            {
                // The old file is deleted first because it was left Hidden, and writing over a
                // hidden file with WriteAllText throws UnauthorizedAccessException.
                File.Delete(FrpcIniPath);
            }
            catch
            { }
            File.WriteAllText(FrpcIniPath, ConfigString);

            FileInfo fileInfo = new FileInfo(FrpcIniPath);
            if (fileInfo.Exists)
            {
                // Setting Attributes replaces every other flag, so only Hidden remains set.
                fileInfo.Attributes = FileAttributes.Hidden;
            }
        }

        /// <summary>
        /// Same as the ttyS0 method, except for the _ttyS1 names and local port 1200.
        /// </summary>
        public void FrpConfigSerialttyS1(string _id, string _password, string _fileName)
        {
            FrpcIniPath = GlbObj.Init.ApplicationPath + "\\" + _fileName;
            //idcode 8byte
            string hexString = "";
            string[] array = new string[] { _id.Substring(0, 3), _id.Substring(3, 3), _id.Substring(6, 3), _id.Substring(9, 4), _id.Substring(13, 4) };
            byte[] idcode = new byte[10];
            idcode[0] = (byte)(Convert.ToInt32(array[0]) >> 8);
            idcode[1] = (byte)(Convert.ToInt32(array[0]));
            idcode[2] = (byte)(Convert.ToInt32(array[1]));
            idcode[3] = (byte)(Convert.ToInt32(array[2]));
            idcode[4] = (byte)(Convert.ToInt32(array[3], 16) >> 8);
            idcode[5] = (byte)(Convert.ToInt32(array[3], 16));
            idcode[6] = (byte)(Convert.ToInt32(array[4]) >> 8);
            idcode[7] = (byte)(Convert.ToInt32(array[4]));

            for (int i = 0; i < 8; i++)
            {
                hexString += idcode[i].ToString("x2");
            }

            ID = hexString;
            string ConfigString = "[common]\r\n";
            ConfigString += "server_addr = " + ServerAddr + "\r\n";
            ConfigString += "server_port = 540\r\n";
            ConfigString += "privilege_token = " + ServerToken + "\r\n";
            ConfigString += "tcp_mux = true\r\n";
            ConfigString += "pool_count = 5\r\n";
            ConfigString += "protocol = tcp\r\n";
            ConfigString += "log_file = ./frpc.log\r\n";
            ConfigString += "log_level = info\r\n";
            ConfigString += "log_max_days = 1\r\n";
            ConfigString += "tls_enable = true\r\n\r\n";
            ConfigString += "[" + hexString + "_ttyS1_visitor]\r\n";
            ConfigString += "role = visitor\r\n";
            ConfigString += "type = stcp\r\n";
            ConfigString += "server_name = " + hexString + "_ttyS1\r\n";
            ConfigString += "sk = " + _password + "\r\n";
            ConfigString += "bind_addr = 127.0.0.1\r\n";
            ConfigString += "bind_port = 1200\r\n";
            ConfigString += "use_encryption = false\r\n";
            ConfigString += "use_compression = true\r\n\r\n";
            try
            {
                File.Delete(FrpcIniPath);
            }
            catch
            { }
            File.WriteAllText(FrpcIniPath, ConfigString);

            FileInfo fileInfo = new FileInfo(FrpcIniPath);
            if (fileInfo.Exists)
            {
                fileInfo.Attributes = FileAttributes.Hidden;
            }
        }

        /// <summary>
        /// Same layout with the _VPN names and local port 1194, which is the port OpenVPN.StartTask
        /// probes before launching the VPN client.
        /// </summary>
        public void FrpConfigVPN(string _id, string _password, string _fileName)
        {
            FrpcIniPath = GlbObj.Init.ApplicationPath + "\\" + _fileName;
            //idcode 8byte
            string hexString = "";
            string[] array = new string[] { _id.Substring(0, 3), _id.Substring(3, 3), _id.Substring(6, 3), _id.Substring(9, 4), _id.Substring(13, 4) };
            byte[] idcode = new byte[10];
            idcode[0] = (byte)(Convert.ToInt32(array[0]) >> 8);
            idcode[1] = (byte)(Convert.ToInt32(array[0]));
            idcode[2] = (byte)(Convert.ToInt32(array[1]));
            idcode[3] = (byte)(Convert.ToInt32(array[2]));
            idcode[4] = (byte)(Convert.ToInt32(array[3], 16) >> 8);
            idcode[5] = (byte)(Convert.ToInt32(array[3], 16));
            idcode[6] = (byte)(Convert.ToInt32(array[4]) >> 8);
            idcode[7] = (byte)(Convert.ToInt32(array[4]));

            for (int i = 0; i < 8; i++)
            {
                hexString += idcode[i].ToString("x2");
            }

            ID = hexString;
            string ConfigString = "[common]\r\n";
            ConfigString += "server_addr = " + ServerAddr + "\r\n";
            ConfigString += "server_port = 540\r\n";
            ConfigString += "privilege_token = " + ServerToken + "\r\n";
            ConfigString += "tcp_mux = true\r\n";
            ConfigString += "pool_count = 5\r\n";
            ConfigString += "protocol = tcp\r\n";
            ConfigString += "log_file = ./frpc.log\r\n";
            ConfigString += "log_level = info\r\n";
            ConfigString += "log_max_days = 1\r\n";
            ConfigString += "tls_enable = true\r\n\r\n";
            ConfigString += "[" + hexString + "_VPN_visitor]\r\n";
            ConfigString += "role = visitor\r\n";
            ConfigString += "type = stcp\r\n";
            ConfigString += "server_name = " + hexString + "_VPN\r\n";
            ConfigString += "sk = " + _password + "\r\n";
            ConfigString += "bind_addr = 127.0.0.1\r\n";
            ConfigString += "bind_port = 1194\r\n";
            ConfigString += "use_encryption = false\r\n";
            ConfigString += "use_compression = true\r\n\r\n";
            // Not wrapped in a try. File.Delete does nothing when the file is absent, so only
            // errors such as a locked file propagate to the caller.
            File.Delete(FrpcIniPath);
            File.WriteAllText(FrpcIniPath, ConfigString);

            FileInfo fileInfo = new FileInfo(FrpcIniPath);
            if (fileInfo.Exists)
            {
                fileInfo.Attributes = FileAttributes.Hidden;
            }
        }

        /// <summary>
        /// Same layout with the _download names and local port 1201. Unlike the others, the file
        /// ends without a blank line.
        /// </summary>
        public void FrpConfigDownLoad(string _id, string _password, string _fileName)
        {
            FrpcIniPath = GlbObj.Init.ApplicationPath + "\\" + _fileName;
            //idcode 8byte
            string hexString = "";
            string[] array = new string[] { _id.Substring(0, 3), _id.Substring(3, 3), _id.Substring(6, 3), _id.Substring(9, 4), _id.Substring(13, 4) };
            byte[] idcode = new byte[10];
            idcode[0] = (byte)(Convert.ToInt32(array[0]) >> 8);
            idcode[1] = (byte)(Convert.ToInt32(array[0]));
            idcode[2] = (byte)(Convert.ToInt32(array[1]));
            idcode[3] = (byte)(Convert.ToInt32(array[2]));
            idcode[4] = (byte)(Convert.ToInt32(array[3], 16) >> 8);
            idcode[5] = (byte)(Convert.ToInt32(array[3], 16));
            idcode[6] = (byte)(Convert.ToInt32(array[4]) >> 8);
            idcode[7] = (byte)(Convert.ToInt32(array[4]));

            for (int i = 0; i < 8; i++)
            {
                hexString += idcode[i].ToString("x2");
            }

            ID = hexString;
            string ConfigString = "[common]\r\n";
            ConfigString += "server_addr = " + ServerAddr + "\r\n";
            ConfigString += "server_port = 540\r\n";
            ConfigString += "privilege_token = " + ServerToken + "\r\n";
            ConfigString += "tcp_mux = true\r\n";
            ConfigString += "pool_count = 5\r\n";
            ConfigString += "protocol = tcp\r\n";
            ConfigString += "log_file = ./frpc.log\r\n";
            ConfigString += "log_level = info\r\n";
            ConfigString += "log_max_days = 1\r\n";
            ConfigString += "tls_enable = true\r\n\r\n";
            ConfigString += "[" + hexString + "_download_visitor]\r\n";
            ConfigString += "role = visitor\r\n";
            ConfigString += "type = stcp\r\n";
            ConfigString += "server_name = " + hexString + "_download\r\n";
            ConfigString += "sk = " + _password + "\r\n";
            ConfigString += "bind_addr = 127.0.0.1\r\n";
            ConfigString += "bind_port = 1201\r\n";
            ConfigString += "use_encryption = false\r\n";
            ConfigString += "use_compression = true\r\n";
            File.Delete(FrpcIniPath);
            File.WriteAllText(FrpcIniPath, ConfigString);

            FileInfo fileInfo = new FileInfo(FrpcIniPath);
            if (fileInfo.Exists)
            {
                fileInfo.Attributes = FileAttributes.Hidden;
            }
        }
    }

    /// <summary>
    /// Lazily creates one shared instance on first read of Init. Assigning Init replaces it.
    /// </summary>
    public class IpInfo
    {
        private static IpInfo _init;
        public static IpInfo Init
        {
            get { if (_init == null) { _init = new IpInfo(); } return _init; }
            set { _init = value; }
        }
        /// <summary>
        /// An ObservableCollection raises add and remove notifications, so a WPF list bound to it
        /// updates as rows change.
        /// </summary>
        public ObservableCollection<IpInfoObj> ObjList = new ObservableCollection<IpInfoObj>();
    }

    /// <summary>
    /// One device row. Setters raise PropertyChanged only when the value actually changes.
    /// </summary>
    public class IpInfoObj : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Skips equal values, so setting the same value twice raises nothing. CallerMemberName
        /// fills in the calling property's name.
        /// </summary>
        private void UpdateProperty<T>(ref T properValue, T newValue, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (object.Equals(properValue, newValue))
            {
                return;
            }
            properValue = newValue;
            OnPropertyChanged(propertyName);
        }


        private string _ipaddre;
        public string IpAddre { get { return _ipaddre; } set { UpdateProperty(ref _ipaddre, value); } }
        public long IpValue
        {
            get
            {
                try
                {
                    string[] sizeArr = IpAddre.Split(new char[] { '.' });
                    if (sizeArr.Length == 4)
                    {
                        return (Int64.Parse(sizeArr[0]) << 24) + (Int64.Parse(sizeArr[1]) << 16) + Int64.Parse(sizeArr[2]) * 256 + Int64.Parse(sizeArr[3]);
                    }
                    // A value with other than four parts, a non-number, or a null IpAddre (the
                    // exception is caught) returns this sentinel. It is larger than any address
                    // with octets in byte range.
                    return 99999999999999999;
                }
                catch
                {
                    return 99999999999999999;
                }
            }
        }
        private string _timedelay;
        public string TimeDelay { get { return _timedelay; } set { UpdateProperty(ref _timedelay, value); } }

        private long _timedelaylong;
        /// <summary>
        /// Unlike the other properties, writes to this one raise no PropertyChanged.
        /// </summary>
        public long TimeDelaylong { get { return _timedelaylong; } set { _timedelaylong = value; } }

        private bool _isalive;
        /// <summary>
        /// Setting IsAlive also sets State to "Alive" or "Dead" and OnLine to Visible or Hidden.
        /// </summary>
        public bool IsAlive
        {
            get { return _isalive; }
            set
            {
                if (value)
                {
                    State = "Alive";
                    OnLine = Visibility.Visible;
                }
                else
                {
                    State = "Dead";
                    OnLine = Visibility.Hidden;
                }
                // State and OnLine are updated before _isalive, so handlers reacting to IsAlive
                // already see the matching values.
                UpdateProperty(ref _isalive, value);
            }
        }
        private string _state;
        public string State { get { return _state; } set { UpdateProperty(ref _state, value); } }

        private Visibility _online;
        /// <summary>
        /// Hidden rather than Collapsed keeps the element's layout space in WPF, so rows do not
        /// shift when a device goes offline.
        /// </summary>
        public Visibility OnLine { get { return _online; } set { UpdateProperty(ref _online, value); } }
    }

    /// <summary>
    /// A Ping that also carries the address string it was created for.
    /// </summary>
    class MyPing : Ping
    {
        private string _ipaddre;
        public string IpAddre { get { return _ipaddre; } set { _ipaddre = value; } }
    }

    /// <summary>
    /// OpenVPN管理类
    /// </summary>
    public class OpenVPN
    {
        /// <summary>
        /// Starts as a no-op, so the output handler can call it without a null check. Callers can
        /// replace it or add handlers to receive the VPN client's output lines.
        /// </summary>
        public RecivePrintHandle MyPrintReciveEvent;
        /// <summary>
        /// Written by StartLanVPN just before its thread starts, and read by StartLanTask.
        /// </summary>
        string DeviceIp;
        public OpenVPN()
        {
            MyPrintReciveEvent = new RecivePrintHandle(IgnoreOutput);
        }
        private void IgnoreOutput(string printinfo)
        {
        }

        /// <summary>
        /// 打开OpenVPN
        /// </summary>
        public void StartVPN()
        {
            // Runs on a background thread because StartTask may wait more than 17 s. The thread
            // does not keep the application alive.
            Thread tdVPNStart = new Thread(StartTask);
            tdVPNStart.IsBackground = true;
            tdVPNStart.Start();
        }

        void StartTask()
        {
            try
            {
                //延时2s后打开vpn,frp传输vpn是需要时间
                Thread.Sleep(2000);
                // The clock starts after the 2 s pause, so probing lasts up to 15 s on top of it.
                DateTime startTime = DateTime.Now;
                Socket cSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint iPEndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 1194);
                // Probes once a second, and the first successful connect ends the wait. After 15 s
                // without success the launch goes ahead anyway.
                while ((DateTime.Now - startTime).TotalSeconds < 15)
                {
                    Thread.Sleep(1000);
                    //尝试连接vpn
                    try
                    {
                        // The connection is used only to see whether something is listening on the
                        // local tunnel port, so it is closed at once.
                        cSocket.Connect(iPEndPoint);
                        cSocket.Close();
                        break;

                    }
                    catch (Exception)
                    {
                    }

                }
                // Picks the x86 or x64 client folder under the path read by GetMainPath.
                string priname;
                if (GlbObj.Init.Sysx86) priname = "32"; else priname = "64";
                string path;
                switch (priname)
                {
                    case "32": path = GetMainPath() + "\\modules\\ABox\\element\\openvpn\\openvpn_x86"; break;
                    case "64": path = GetMainPath() + "\\modules\\ABox\\element\\openvpn\\openvpn_x64"; break;
                    default:
                        throw new Exception(MLanguage.Switch("未知操作系统", "Unknown operating system"));
                }

                string filename = path + "\\openvpn.ovpn";
                // The Process object is not disposed, so its redirected output goes on being read
                // and forwarded while the VPN client runs. CloseVPN is what ends the client.
                Process p = new Process();
                p.StartInfo.FileName = path + "\\openvpn.exe";
                p.StartInfo.Arguments = "--config \"" + filename + "\"";
                // Output redirection requires UseShellExecute to be false. CreateNoWindow hides
                // the console.
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.StandardOutputEncoding = Encoding.UTF8;
                p.Start();
                p.BeginOutputReadLine();
                p.OutputDataReceived += new DataReceivedEventHandler(process_OutputDataReceived);
            }
            catch (Exception ex)
            {
                // Any failure, including an unreadable config path, is shown to the user with the
                // exception message appended.
                MsgHint.Show(MLanguage.Switch("VPN启动失败\r\n:", "VPN startup failed \r\n:") + ex.Message);
            }
        }

        /// <summary>
        /// Starts the VPN client against a device reached directly at devip instead of through the
        /// local tunnel.
        /// </summary>
        public void StartLanVPN(string devip)
        {
            DeviceIp = devip;
            Thread tdLanStart = new Thread(StartLanTask);
            tdLanStart.IsBackground = true;
            tdLanStart.Start();
        }

        void StartLanTask()
        {
            try
            {
                string priname;
                if (GlbObj.Init.Sysx86) priname = "32"; else priname = "64";
                string path;
                switch (priname)
                {
                    case "32": path = GetMainPath() + "\\modules\\ABox\\element\\openvpn\\openvpn_x86"; break;
                    case "64": path = GetMainPath() + "\\modules\\ABox\\element\\openvpn\\openvpn_x64"; break;
                    default:
                        throw new Exception(MLanguage.Switch("未知操作系统", "Unknown operating system"));
                }
                string filename = path + "\\openvpn.ovpn";

                string templan = File.ReadAllText(filename).Replace("127.0.0.1", DeviceIp);
                // The copy is named openvpn.ovpnlan in the same folder and is overwritten on each
                // call.
                filename += "lan";
                File.WriteAllText(filename, templan);
                // Not disposed either, so the client's output keeps being forwarded.
                Process p = new Process();
                p.StartInfo.FileName = path + "\\openvpn.exe";
                p.StartInfo.Arguments = "--config \"" + filename + "\"";
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.StandardOutputEncoding = Encoding.UTF8;
                p.Start();
                p.BeginOutputReadLine();
                p.OutputDataReceived += new DataReceivedEventHandler(process_OutputDataReceived);
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("VPN启动失败\r\n:", "VPN startup failed \r\n:") + ex.Message);
            }
        }
        /// <summary>
        /// Empty or null lines, including the null that marks the end of the stream, are not
        /// forwarded.
        /// </summary>
        void process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data)) MyPrintReciveEvent(e.Data);
        }

        /// <summary>
        /// 关闭OpenVPN
        /// </summary>
        public static void CloseVPN()
        {
            // Matches the name exactly, which excludes the ".exe" suffix. This kills every running
            // client with that name. Errors are swallowed.
            try
            {
                Process[] processes = Process.GetProcesses();
                foreach (Process process in processes)
                {
                    try
                    {
                        if (process.ProcessName == "openvpn")
                        {
                            process.Kill();
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }


        /// <summary>
        /// With the default ANSI character set, this binds to the ANSI variant of the function,
        /// which fills the byte buffer in the system code page.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, Byte[] retVal, int size, string filePath);
        /// <summary>
        /// Reads serverPath from the [common] section of config.ini under the shared
        /// application-data folder. The result is the base folder for the VPN client paths.
        /// </summary>
        private static string GetMainPath()
        {
            string path;
            Byte[] Buffer = new Byte[65535];
            int bufLen;
            string section = "common";
            string key = "serverPath";
            string PubPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            string filePath = PubPath + @"\PELTARO\XNET\config.ini";
            // The returned length is the number of characters copied, not counting the terminator.
            // The size passed is 65534, one less than the buffer.
            bufLen = GetPrivateProfileString(section, key, null,
                                            Buffer, Buffer.GetUpperBound(0),
                                            filePath);

            // GetEncoding(0) is the system default ANSI code page, which matches what the ANSI
            // call wrote.
            path = System.Text.Encoding.GetEncoding(0).GetString(Buffer);
            // Cuts off the unused zero bytes left in the 64 KB buffer.
            path = path.Substring(0, bufLen);
            return path;
        }
    }

    /// <summary>
    /// A SerialPort that groups incoming bytes into frames. The serial event handler appends bytes
    /// to rcvtemp, and a polling thread flushes them to MyReciveEvent when the line goes quiet or
    /// enough bytes build up.
    /// </summary>
    class SerialCom : SerialPort
    {
        /// <summary>
        /// startindex is both the number of buffered bytes and the next write position.
        /// </summary>
        byte[] rcvtemp = new byte[10240];
        int startindex = 0;
        DateTime LastRcvTime = DateTime.Now;
        /// <summary>
        /// Guards rcvtemp and startindex between the serial event thread and the flushing thread.
        /// </summary>
        object lockobj = new object();
        public ReciveHandle MyReciveEvent;
        /// <summary>
        /// The flushing thread starts here and runs, as a background thread, for as long as
        /// FrameTime stays nonzero.
        /// </summary>
        public SerialCom()
        {
            FrameTime = 2;
            DataReceived += ComReciveData;
            MyReciveEvent = new ReciveHandle(IgnoreReceived);
            Thread tdthread = new Thread(RefreshData);
            tdthread.IsBackground = true;
            tdthread.Start();
        }
        private void IgnoreReceived(byte[] date)
        {
        }

        private int _frametime;
        public int FrameTime { get { return _frametime; } set { _frametime = value; } }

        /// <summary>
        /// Reads everything pending at once. It then either forwards it at once or appends it and
        /// stamps the time for RefreshData.
        /// </summary>
        void ComReciveData(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                int length = this.BytesToRead;
                // DataReceived can fire with nothing left to read, for example after an earlier
                // read already took the bytes.
                if (length < 1) { return; }
                //一次性接收数据
                byte[] bytes = new byte[length];
                this.Read(bytes, 0, length);
                //如果时间为零，则直接立即转发
                if (FrameTime == 0)
                {
                    MyReciveEvent(bytes); return;
                }
                // The append and the timestamp happen under the lock, so a flush never sees a new
                // length without the new bytes.
                lock (lockobj)
                {
                    Array.Copy(bytes, 0, rcvtemp, startindex, length);
                    //记录数据结束位置
                    startindex += length;
                    LastRcvTime = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Polls about once per millisecond and hands each completed frame to MyReciveEvent.
        /// </summary>
        void RefreshData()
        {
            try
            {
                while (true)
                {
                    // Once FrameTime is zero this thread ends for good, and ComReciveData forwards
                    // bytes directly.
                    if (FrameTime == 0) { return; }
                    // Flushes when data is waiting and no byte has arrived for FrameTime ms, or
                    // when 2000 or more bytes have built up. For example, with FrameTime 10,
                    // chunks arriving 3 ms apart are gathered, and they go out as one array 10 ms
                    // after the last one.
                    if ((((DateTime.Now - LastRcvTime).TotalMilliseconds >= FrameTime) && startindex > 0) || startindex >= 2000)
                    {
                        byte[] bytes;
                        lock (lockobj)
                        {
                            bytes = new byte[startindex];
                            Array.Copy(rcvtemp, 0, bytes, 0, startindex);
                            startindex = 0;
                        }
                        // Called outside the lock, so a slow consumer such as a TCP send does not
                        // block the serial event handler from buffering.
                        MyReciveEvent(bytes);
                    }
                    Thread.Sleep(1);
                }
            }
            catch(Exception ex)
            {
                
            }
        }
    }
}
