/*
 * Finds gateways and HMI panels on the local network by UDP broadcast and turns their replies into
 * ABoxBase records. Creating the shared instance starts a background thread that, while IsSniffer
 * is true, broadcasts a request every three seconds. GetLocalList binds a shared socket to port
 * 62255 on first use and broadcasts a discovery request from every local IPv4 address. It then
 * reads replies until the receive timeout ends the loop, checking each reply's layout and parsing
 * its JSON. Replies are deduplicated by device ID plus sender address.
 */
using HmiCommunication;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;

namespace BoxV2_02.Business.ConfigDoc
{
    public class UdpScan
    {
        /// <summary>
        /// 匹配IP地址
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        private static bool IsIP(string ip)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(ip, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");
        }

        private static UdpScan _init;

        public static UdpScan Init
        {
            get { if (_init == null) _init = new UdpScan(); return UdpScan._init; }
            set { UdpScan._init = value; }
        }

        /// <summary>
        /// Static and created by the first GetLocalList call. It stays open between scans, so later
        /// calls reuse the bound port.
        /// </summary>
        private static Socket UdpSocket;

        /// <summary>
        /// The sniffer thread polls this flag every cycle; while it is false the thread only
        /// sleeps.
        /// </summary>
        public bool IsSniffer { get; set; }
        [System.Runtime.InteropServices.DllImport("Iphlpapi.dll")]//获取远程系统MAC地址
        private static extern int SendARP(Int32 dest, Int32 host, byte[] mac, ref Int32 length);
        [System.Runtime.InteropServices.DllImport("Ws2_32.dll")]//把IP后面的地址转成Int32
        private static extern Int32 inet_addr(string ip);

        /// <summary>
        /// Resolves the address with the Windows SendARP call and formats the six-byte buffer as
        /// hyphen-separated hex pairs, such as "00-1A-2B-3C-4D-5E". A failed lookup or an
        /// exception gives the empty string.
        /// </summary>
        public static string GetMACByIP(string ip)
        {
            try
            {
                byte[] macarry = new byte[6];
                Int32 rec = inet_addr(ip);
                Int64 macinfo = 0;
                Int32 len = 6;
                Int32 res = SendARP(rec, 0, macarry, ref len);
                if (res != 0) return "";
                return BitConverter.ToString(macarry, 0, 6);
            }
            catch (Exception)
            {
            }
            return "";
        }

        //UDP广播
        private static void BroadCastMsg(byte[] sendbyts)
        {
            // The adapter list is rebuilt on every call. There is one UdpClient per local
            // non-loopback IPv4 address, keyed by that address's MAC (or the address when no MAC
            // is found), so addresses that share a MAC get one client. Each client is bound to its
            // own address with port 0, so the broadcast leaves through every local network. Each
            // client is closed right after sending.
            Dictionary<string, UdpClient> AptIpList = new Dictionary<string, UdpClient>();
            //获取本机Ip
            string name = Dns.GetHostName();
            IPAddress[] ipadrlist = Dns.GetHostAddresses(name);
            foreach (IPAddress ipa in ipadrlist)
            {
                // The three-character prefix test excludes 127.x.x.x loopback addresses.
                if (ipa.AddressFamily == AddressFamily.InterNetwork && ipa.ToString().Substring(0, 3) != "127")
                {
                    string mac = GetMACByIP(ipa.ToString());
                    if (mac == "") mac = ipa.ToString();
                    if (!AptIpList.ContainsKey(mac))
                    {
                        UdpClient client = new UdpClient(new IPEndPoint(ipa, 0));
                        AptIpList.Add(mac, client);
                    }
                }
            }
            foreach (var item in AptIpList)
            {
                // Sent to the limited broadcast address on port 62255, the same port GetLocalList
                // binds for replies.
                item.Value.Send(sendbyts, sendbyts.Length, "255.255.255.255", 62255);
                item.Value.Close();
            }
        }

        /// <summary>
        /// Same as the one-message overload, except that each adapter sends both messages in order
        /// before its client is closed.
        /// </summary>
        private static void BroadCastMsg(byte[] sendbyts1, byte[] sendbyts2)
        {
            Dictionary<string, UdpClient> AptIpList = new Dictionary<string, UdpClient>();
            //获取本机Ip
            string name = Dns.GetHostName();
            IPAddress[] ipadrlist = Dns.GetHostAddresses(name);
            foreach (IPAddress ipa in ipadrlist)
            {
                if (ipa.AddressFamily == AddressFamily.InterNetwork && ipa.ToString().Substring(0, 3) != "127")
                {
                    string mac = GetMACByIP(ipa.ToString());
                    if (mac == "") mac = ipa.ToString();
                    if (!AptIpList.ContainsKey(mac))
                    {
                        UdpClient client = new UdpClient(new IPEndPoint(ipa, 0));
                        AptIpList.Add(mac, client);
                    }
                }
            }
            foreach (var item in AptIpList)
            {
                item.Value.Send(sendbyts1, sendbyts1.Length, "255.255.255.255", 62255);
                item.Value.Send(sendbyts2, sendbyts2.Length, "255.255.255.255", 62255);
                item.Value.Close();
            }
        }

        /// <summary>
        /// Abox嗅探线程
        /// </summary>
        public UdpScan()
        {
            // Each construction starts its own endless thread, and Init constructs on first read.
            // As a background thread it does not keep the process alive.
            Thread thr = new Thread(new ThreadStart(ABoxSniffer));
            thr.IsBackground = true;
            thr.Start();
        }

        private void ABoxSniffer()
        {
            // This request differs from the one GetLocalList sends only in its second byte.
            byte[] strexm = new byte[] { 0x00, 0x03, 0x58, 0x49, 0x4E, 0x4A, 0x45, 0x58, 0x53, 0x50 };
            while (true)
            {
                try
                {
                    if (IsSniffer) BroadCastMsg(strexm);
                }
                catch (Exception)
                {
                    // After a failed broadcast this extra wait adds to the normal one, so retries
                    // come every six seconds instead of three.
                    Thread.Sleep(3000);
                }
                Thread.Sleep(3000);//嗅探周期3S
            }
        }

        /// <summary>
        /// Compares len bytes starting at the two offsets. Reading past either array's end is
        /// caught and reported as a mismatch instead of throwing.
        /// </summary>
        public static bool CompareBytes(byte[] bt1, int bt1index, byte[] bt2, int bt2index, int len)
        {
            try
            {
                for (int i = 0; i < len; i++)
                {
                    if (bt1[i + bt1index] != bt2[i + bt2index]) return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 获取局域网ABox列表
        /// </summary>
        /// <returns></returns>
        public List<ABoxBase> GetLocalList()
        {
            // This setup runs only on the first call. ReuseAddress lets the bind share port 62255.
            // The 500 ms timeout is the only thing that ends the receive loop below. A bind
            // failure closes the socket and is rethrown as a plain Exception with its own message.
            if (UdpSocket == null)
            {
                Socket sock = null;
                try
                {
                    sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    sock.Bind(new IPEndPoint(IPAddress.Any, 62255));
                    sock.ReceiveTimeout = 500;
                    UdpSocket = sock;
                }
                catch (Exception E)
                {
                    sock?.Close();
                    throw new Exception("绑定UDP扫描端口失败", E);
                }
            }
            //做广播数据
            byte[] sendbyts = new byte[] { 0x00, 0x01, 0x58, 0x49, 0x4E, 0x4A, 0x45, 0x58, 0x53, 0x50 };
            // The socket is already bound before the broadcast, so replies that arrive before
            // reading begins are still queued for it.
            BroadCastMsg(sendbyts);
            //--------------------------接收部分----------------------------//
            List<ABoxBase> templist = new List<ABoxBase>();
            List<string> templistID = new List<string>();
            try
            {
                // Eight-byte signature every reply must carry. It comes right after the 2 type
                // bytes in gateway replies and after 6 bytes in HMI replies.
                byte[] headerArry = new byte[] { 0x58, 0x49, 0x4E, 0x4A, 0x45, 0x58, 0x53, 0x50 };
                byte[] result = new byte[1500];
                EndPoint remotepoint = new IPEndPoint(IPAddress.Any, 0);
                // The loop ends only when ReceiveFrom throws, normally after 500 ms with no
                // datagram. The outer catch absorbs that, and the collected list is returned.
                // Replies that keep arriving more often than that keep the loop running.
                while (true)
                {
                    int datalen = UdpSocket.ReceiveFrom(result, SocketFlags.None, ref remotepoint);//返回获取的长度
                    try
                    {
                        ABoxBase abox = new ABoxBase();
                        // Gateway layout: 2 type bytes, then the 8-byte signature, then a 2-byte
                        // big-endian JSON length at offsets 10 and 11, then the JSON. Example: a
                        // 112-byte datagram with length bytes 0x00 0x64 gives jsonlen 100, which
                        // equals 112 − 12, so it is accepted. Any mismatch skips the datagram.
                        if (result[0] == 0x00 && result[1] == 0x02)//Abox
                        {
                            int jsonlen = result[10] * 256 + result[11];
                            if (datalen > 12 && CompareBytes(headerArry, 0, result, 2, 8) && jsonlen == datalen - 12)
                            {
                                string json = Encoding.UTF8.GetString(result, 12, jsonlen);//取得json包
                                JObject jsob = JsonConvert.DeserializeObject<JObject>(json);
                                abox.BoxType = "1";
                                // A missing key or invalid JSON throws inside the inner try, and
                                // that reply is skipped without notice.
                                abox.LocalName = jsob["ABoxInfo"]["LocalName"].ToString();
                                abox.Iccid = jsob["ABoxInfo"]["ICCID"].ToString();
                                abox.DeviceType = jsob["ABoxInfo"]["DeviceType"].ToString();
                                abox.WorkMode = jsob["ABoxInfo"]["Workmode"].ToString();
                                abox.Priority = jsob["ABoxInfo"]["Priority"].ToString();
                                abox.DeviceID = jsob["ABoxInfo"]["DeviceID"].ToString();
                                // The IP comes from the datagram's sender, not from the JSON.
                                abox.DeviceIP = (remotepoint as IPEndPoint).Address.ToString();
                                abox.HardVersion = jsob["ABoxInfo"]["HardVersion"].ToString();
                                abox.SoftVersion = jsob["ABoxInfo"]["SoftVersion"].ToString();
                                abox.CustomerID = jsob["ABoxInfo"]["CustomerID"].ToString();
                                abox.CustomerVersion = jsob["ABoxInfo"]["CustomerVersion"].ToString();
                                // This relies on DeviceType and a SoftVersion with at least three
                                // parts already being set.
                                abox.RefreshShowInfo();
                            }
                            else continue;
                        }
                        else if (result[0] == 0x10 && result[1] == 0x02)//HMI
                        {
                            // HMI replies have 4 more bytes before the signature, so the length
                            // sits at offsets 14 and 15 and the JSON starts at 16. Priority,
                            // CustomerID and CustomerVersion stay null for these records.
                            int jsonlen = result[14] * 256 + result[15];
                            if (datalen > 16 && CompareBytes(headerArry, 0, result, 6, 8) && jsonlen == datalen - 16)
                            {
                                string json = Encoding.UTF8.GetString(result, 16, jsonlen);//取得json包
                                JObject jsob = JsonConvert.DeserializeObject<JObject>(json);
                                abox.BoxType = "2";
                                abox.LocalName = jsob["HmiInfo"]["LocalName"].ToString();
                                abox.Iccid = jsob["HmiInfo"]["ICCID"].ToString();
                                abox.DeviceType = jsob["HmiInfo"]["DeviceType"].ToString();
                                abox.DevTypeStr = HmiDevice.ParshDeviceType(abox.DeviceType);
                                abox.WorkMode = jsob["HmiInfo"]["Workmode"].ToString();
                                abox.DeviceID = jsob["HmiInfo"]["DeviceID"].ToString();
                                abox.DeviceIP = (remotepoint as IPEndPoint).Address.ToString();
                                abox.HardVersion = jsob["HmiInfo"]["HardVersion"].ToString();
                                abox.SoftVersion = jsob["HmiInfo"]["SoftVersion"].ToString();
                                // The display fields are filled here instead of through
                                // RefreshShowInfo, so the full SoftVersion text is shown.
                                abox.VersionInfo = abox.HardVersion + "/" + abox.SoftVersion;
                                abox.CustomInfo = "----";
                            }
                            else continue;
                        }
                        else continue;
                        // The key is DeviceID followed by IP. A device heard twice in one scan is
                        // listed once, while one device answering from two addresses is listed
                        // twice.
                        string iddant = abox.DeviceID + abox.DeviceIP;
                        if (!templistID.Contains(iddant))
                        {
                            templist.Add(abox);
                            templistID.Add(iddant);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            // The list is empty when no valid reply arrived; any receive error ends collection the
            // same way the timeout does.
            return templist;
        }
    }
}
