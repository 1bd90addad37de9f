/*
 * Finds gateway boxes and operator panels on every local IPv4 network by broadcasting a request to
 * UDP port 62255 and collecting replies on a shared socket bound to that same port. GetLocalList
 * sends the request through BroadCastMsg, reads datagrams until 500 ms pass with none, parses each
 * reply's length-prefixed JSON body into an ABoxBase and drops repeats. BroadCastMsg rebuilds a
 * per-adapter client table on every call, keyed by the MAC that GetMACByIP reports for each local
 * address. Separately, each UdpScan instance starts a background thread that repeats a different
 * broadcast every three seconds while IsSniffer is true.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;


namespace BoxUser.Business.ConfigDoc
{
    public class UdpScan
    {
        /// <summary>
        /// IP Helper ARP request: fills mac with the hardware address for dest and sets length to
        /// the number of bytes written, returning zero on success.
        /// </summary>
        [DllImport("Iphlpapi.dll")]
        private static extern int SendARP(int dest, int host, byte[] mac, ref int length);

        /// <summary>
        /// Winsock conversion of a dotted IPv4 string to the network-order integer that SendARP
        /// expects.
        /// </summary>
        [DllImport("Ws2_32.dll")]
        private static extern int inet_addr(string ip);
        /// <summary>
        /// Socket对象
        /// </summary>
        private static Socket UdpSocket;
        /// <summary>
        /// Lazily created shared instance: the first get constructs UdpScan and so starts a sniffer
        /// thread. Every new UdpScan starts its own thread, so assigning or creating further
        /// instances adds more broadcast loops.
        /// </summary>
        private static UdpScan _init;
        public static UdpScan Init
        {
            get
            {
                if (_init == null) _init=new UdpScan();
                return _init;
            }
            set => _init = value;
        }
        /// <summary>
        /// Read by the sniffer thread on each pass; while it is false the loop only sleeps, so
        /// setting it true starts broadcasts within about three seconds.
        /// </summary>
        public bool IsSniffer { get; set; }

        /// <summary>
        /// Runs ABoxSniffer on a background thread, so the endless loop does not keep the process
        /// alive after the foreground threads end.
        /// </summary>
        public UdpScan()
        {
            Thread t = new Thread(ABoxSniffer);
            t.IsBackground = true;
            t.Start();
        }
        /// <summary>
        /// Loops forever, broadcasting the sniffer message every three seconds while IsSniffer is
        /// set. When BroadCastMsg throws, the catch sleeps three seconds and the loop sleeps three
        /// more, so a failure pushes the next attempt to six seconds.
        /// </summary>
        private void ABoxSniffer()
        {
            byte[] headerbyte = {0x00,0x03,0x58, 0x49, 0x4E, 0x4A, 0x45, 0x58, 0x53, 0x50 };
            while(true)
            {
                try
                {
                    if (IsSniffer) BroadCastMsg(headerbyte);
                }
                catch (Exception) 
                { 
                    //sniffer没有成功，等待3秒然后重建sniffer
                    Thread.Sleep(3000);
                }
                Thread.Sleep(3000);
            }
        }
        /// <summary>
        /// 字符数组对比
        /// </summary>
        /// <param name="bt1">数据1</param>
        /// <param name="bt1index">起始位置</param>
        /// <param name="bt2">数据2</param>
        /// <param name="bt2index">数据2起始位置</param>
        /// <param name="len">长度</param>
        /// <returns>提供长度相等返回真，否则假</returns>
        public static bool CompareBytes(byte[] bt1, int bt1index, byte[] bt2, int bt2index, int len)
        {

            // Compares len bytes of bt1 from bt1index with bt2 from bt2index. An index past either
            // array throws inside the loop and is caught, so out-of-range input yields false,
            // while len 0 yields true.
            try
            {
                for (int i = 0; i < len; i++)
                {
                    if (bt1[i + bt1index] != bt2[i + bt2index]) return false;
                }
                return true;
            }
            catch (Exception e) { return false; }
        }
        /// <summary>
        /// Broadcasts the scan request and returns each distinct device that answered. The receive
        /// loop has no exit of its own: it ends when ReceiveFrom times out and throws, which the
        /// outer catch absorbs. The call therefore lasts until 500 ms pass without a datagram, and
        /// steady traffic keeps it waiting. Only a failed bind raises a localized exception.
        /// </summary>
        public List<ABoxBase> GetLocalList()
        {
            // The socket is static and created once, so later calls reuse it. It is bound before
            // broadcasting, so replies arriving right after the send are queued.
            if (UdpSocket == null)
            {
                Socket UdpServer = null;
                try
                {
                    UdpServer = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    // ReuseAddress lets the bind succeed when another socket already uses port
                    // 62255, which is also the broadcast destination.
                    UdpServer.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    UdpServer.Bind(new IPEndPoint(IPAddress.Any, 62255));
                    // This 500 ms timeout is what ends the collection loop below.
                    UdpServer.ReceiveTimeout = 500;
                    UdpSocket = UdpServer;
                }
                catch (Exception E) { UdpServer?.Close(); throw new Exception(MLanguage.Switch("绑定UDP扫描端口失败", "Failed to bind the UDP scan port."), E); }

            }
            // Scan request: the same eight tag bytes as the sniffer message and adminTag, after a
            // different two-byte prefix.
            byte[] headerbyte = { 0x00, 0x01, 0x58, 0x49, 0x4E, 0x4A, 0x45, 0x58, 0x53, 0x50 };
            BroadCastMsg(headerbyte);

            List<ABoxBase> ABoxList = new List<ABoxBase>();
            List<string> ABoxIDList = new List<string>();
            try
            {
                byte[] adminTag = { 0x58, 0x49, 0x4E, 0x4A, 0x45, 0x58, 0x53, 0x50 };
                byte[] ipandportbytes = new byte[1500];
                // Each ReceiveFrom overwrites defpoint with the sender, which supplies DeviceIP.
                EndPoint defpoint = new IPEndPoint(IPAddress.Any, 0);
                //一直监听，知道超时退出;
                while (true)
                {
                    int iplength = UdpSocket.ReceiveFrom(ipandportbytes, SocketFlags.None, ref defpoint);

                    try
                    {
                        ABoxBase ABox = new ABoxBase();
                        // The first two bytes choose the reply layout. With 0x00 0x02 the
                        // eight-byte tag sits at offset 2 behind a 12-byte header; with 0x10 0x02
                        // it sits at offset 6 behind a 16-byte header. Any other prefix is
                        // skipped.
                        if (ipandportbytes[0] == 0x00 && ipandportbytes[1] == 0x02)
                        {
                            //标准TCP/UDP数据请求格式=协议头8+包类型2+包长度2 包头用
                            int bodylen = ipandportbytes[10] * 256 + ipandportbytes[11];
                            //如果不是包头及长度不对则不相应，排除
                            if (iplength <= 12 || !CompareBytes(adminTag, 0, ipandportbytes, 2, 8)) continue;
                            // The body length is bytes 10 and 11 read big-endian. For 0x01 0x2C it
                            // is 300, so the datagram must be exactly 312 bytes or it is ignored.
                            if (bodylen != iplength - 12) continue;

                            // The body is UTF-8 JSON with an ABoxInfo object. A missing key makes
                            // the next indexer or ToString run on null and throw, and the inner
                            // catch then drops only this datagram.
                            string jsonstr = Encoding.UTF8.GetString(ipandportbytes, 12, bodylen);
                            JObject jsonobj = JsonConvert.DeserializeObject<JObject>(jsonstr);
                            // BoxType "1" marks a gateway reply, as "2" marks a panel reply below.
                            ABox.BoxType = "1";
                            ABox.LocalName = jsonobj["ABoxInfo"]["LocalName"].ToString();
                            ABox.Iccid = jsonobj["ABoxInfo"]["ICCID"].ToString();
                            ABox.DeviceType = jsonobj["ABoxInfo"]["DeviceType"].ToString();
                            ABox.WorkMode = jsonobj["ABoxInfo"]["Workmode"].ToString();
                            ABox.Priority = jsonobj["ABoxInfo"]["Priority"].ToString();
                            ABox.DeviceID = jsonobj["ABoxInfo"]["DeviceID"].ToString();
                            ABox.DeviceIP = (defpoint as IPEndPoint).Address.ToString();
                            ABox.HardVersion = jsonobj["ABoxInfo"]["HardVersion"].ToString();
                            ABox.SoftVersion = jsonobj["ABoxInfo"]["SoftVersion"].ToString();

                            ABox.CustomerID = jsonobj["ABoxInfo"]["CustomerID"].ToString();
                            ABox.CustomerVersion = jsonobj["ABoxInfo"]["CustomerVersion"].ToString();
                            // Only this layout calls RefreshShowInfo; the panel layout sets
                            // VersionInfo and CustomInfo directly instead.
                            ABox.RefreshShowInfo();
                        }
                        else if (ipandportbytes[0] == 0x10 && ipandportbytes[1] == 0x02)
                        {
                            // Same check with a 16-byte header: bytes 14 and 15 give the length,
                            // so a 200-byte body needs a 216-byte datagram.
                            int bodylen = ipandportbytes[14] * 256 + ipandportbytes[15];
                            //如果不是包头及长度不对则不相应，排除
                            if (iplength <= 16 || !CompareBytes(adminTag, 0, ipandportbytes, 6, 8)) continue;
                            if (bodylen != iplength - 16) continue;

                            string jsonstr = Encoding.UTF8.GetString(ipandportbytes, 16, bodylen);
                            JObject jsonobj = JsonConvert.DeserializeObject<JObject>(jsonstr);
                            ABox.BoxType = "2";
                            ABox.LocalName = jsonobj["HmiInfo"]["LocalName"].ToString();
                            ABox.Iccid = jsonobj["HmiInfo"]["ICCID"].ToString();
                            ABox.DeviceType = jsonobj["HmiInfo"]["DeviceType"].ToString();
                            // Panel replies also get DevTypeStr from HmiDevice.ParshDeviceType and
                            // carry no Priority or customer fields.
                            ABox.DevTypeStr = HmiDevice.ParshDeviceType(ABox.DeviceType);
                            ABox.WorkMode = jsonobj["HmiInfo"]["Workmode"].ToString();
                            ABox.DeviceID = jsonobj["HmiInfo"]["DeviceID"].ToString();
                            ABox.DeviceIP = (defpoint as IPEndPoint).Address.ToString();
                            ABox.HardVersion = jsonobj["HmiInfo"]["HardVersion"].ToString();
                            ABox.SoftVersion = jsonobj["HmiInfo"]["SoftVersion"].ToString();
                            // Hardware and software versions are joined with a slash, e.g.
                            // 1.0/2.3.
                            ABox.VersionInfo = ABox.HardVersion + "/" + ABox.SoftVersion;
                            ABox.CustomInfo = "----";
                        }
                        else continue;
                        string boxIpStr = ABox.DeviceID + ABox.DeviceIP;
                        if (!ABoxIDList.Contains(boxIpStr))
                        {
                            ABoxList.Add(ABox);
                            ABoxIDList.Add(boxIpStr);
                        }
                    }
                    catch (Exception e) { }
                }
            }
            catch (Exception e) {}

            // Reached after the timeout or another socket error; whatever was collected so far is
            // returned, possibly an empty list.
            return ABoxList;
        }
        //IP监测代码
        private static bool IsIP(string ip) => System.Text.RegularExpressions.Regex.IsMatch(ip, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");
        //获取ARP缓存表中IP，对应的Mac
        public static string GetMACByIP(string ip)
        {
            // Formats the six bytes SendARP writes as hyphen-separated upper-case hex, e.g.
            // 00-1A-2B-3C-4D-5E. The empty string is returned when the lookup fails or an exception is thrown.
            try
            {
                byte[] mac = new byte[6];
                int dest = inet_addr(ip);
                long host_long = 0;
                int length = 6;
                int res = SendARP(dest, 0, mac, ref length);
                if (res != 0) return "";
                return BitConverter.ToString(mac, 0, 6);
            }
            catch (Exception ex){}
            return "";
        }

        /// <summary>
        /// 广播报文-组播
        /// </summary>
        /// <param name="sendbyts">将发送的报文</param>
        private static void BroadCastMsg(byte[] sendbyts)
        {
            //清空原来的MAC-MUTICAST对应关系
            Dictionary<string, UdpClient> AptIpList = new Dictionary<string, UdpClient>();
            //获取本机IP地址数组
            string Local_Host_Loc = Dns.GetHostName();
            // Resolves all addresses of this host, so each IPv4 adapter can get its own sending
            // client.
            IPAddress[] _IPAddress_ForReference = Dns.GetHostAddresses(Local_Host_Loc);
            //查看MAC表中对应的IP点
            foreach (IPAddress _TmpIp in _IPAddress_ForReference)
            {
                if (_TmpIp.AddressFamily == AddressFamily.InterNetwork)
                {

                    // Skips loopback by its 127 prefix. Every IPv4 text is at least seven
                    // characters, so Substring(0, 3) cannot fail.
                    if (_TmpIp.ToString().Substring(0, 3) != "127")
                    {
                        string _TmpMac_Address = GetMACByIP(_TmpIp.ToString());
                        if (_TmpMac_Address == "") _TmpMac_Address = _TmpIp.ToString();
                        // Clients are keyed by MAC text (or the address when no MAC is found), so two addresses on one adapter send only
                        // once, through whichever came first. Binding each client to its local
                        // address with port 0 makes the broadcast leave through that adapter from
                        // an ephemeral port.
                        if (!AptIpList.ContainsKey(_TmpMac_Address))
                        {
                            //绑定IP端口以实现广播路径动态选择
                            UdpClient BroadCastClient = new UdpClient(new IPEndPoint(_TmpIp, 0));
                            AptIpList.Add(_TmpMac_Address, BroadCastClient);
                        }
                    }
                }
            }
            // Each client sends to the limited broadcast address on port 62255, waits 10 ms, then
            // closes. After a send failure it is still closed and the remaining adapters are
            // tried.
            foreach (var _TmpDict in AptIpList)
            {
                try
                {
                    _TmpDict.Value.Send(sendbyts, sendbyts.Length, "255.255.255.255", 62255);
                    System.Threading.Thread.Sleep(10);
                    _TmpDict.Value.Close();
                }
                catch
                {
                    try
                    {
                        _TmpDict.Value.Close();
                    }
                    catch
                    {

                    }
                }
            }
            //删除当前组播关系，以适应网络转换，每次重建UDP套节字.为了广播需要额外使用更多的流量，这个很少的开销是可以接受的
        }
        /// <summary>
        /// 广播报文-组播
        /// </summary>
        /// <param name="sendbyts1">将发送的报文1</param>
        /// <param name="sendbyts2">将发送的报文2</param>
        private static void BroadCastMsg(byte[] sendbyts1, byte[] sendbyts2)
        {
            //清空原来的MAC-MUTICAST对应关系
            Dictionary<string, UdpClient> AptIpList = new Dictionary<string, UdpClient>();
            //获取本机IP地址数组
            string Local_Host_Loc = Dns.GetHostName();
            IPAddress[] _IPAddress_ForReference = Dns.GetHostAddresses(Local_Host_Loc);
            //查看MAC表中对应的IP点
            foreach (IPAddress _TmpIp in _IPAddress_ForReference)
            {
                if (_TmpIp.AddressFamily == AddressFamily.InterNetwork)
                {

                    if (_TmpIp.ToString().Substring(0, 3) != "127")
                    {
                        string _TmpMac_Address = GetMACByIP(_TmpIp.ToString());
                        if (_TmpMac_Address == "") _TmpMac_Address = _TmpIp.ToString();
                        if (!AptIpList.ContainsKey(_TmpMac_Address))
                        {
                            //绑定IP端口以实现广播路径动态选择
                            UdpClient BroadCastClient = new UdpClient(new IPEndPoint(_TmpIp, 0));
                            AptIpList.Add(_TmpMac_Address, BroadCastClient);
                        }
                    }
                }
            }
            // Sends both messages back to back through each adapter, with no pause and no
            // per-client catch. An exception from one send ends the loop and reaches the caller.
            foreach (var _TmpDict in AptIpList)
            {
                _TmpDict.Value.Send(sendbyts1, sendbyts1.Length, "255.255.255.255", 62255);
                _TmpDict.Value.Send(sendbyts2, sendbyts2.Length, "255.255.255.255", 62255);
                _TmpDict.Value.Close();
            }
            //删除当前组播关系，以适应网络转换，每次重建UDP套节字.为了广播需要额外使用更多的流量，这个很少的开销是可以接受的
        }

    }
}
