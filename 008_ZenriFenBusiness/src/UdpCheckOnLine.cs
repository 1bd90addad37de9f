/*
 * Queries a UDP server for which of a list of device IDs are online. Each call builds an XML
 * request with a fresh command number and sends it over one shared datagram socket. It waits for a
 * reply up to the socket timeout, unmasks the reply bytes and parses them as JSON. A reply is
 * accepted only if it echoes the same command number and a zero code, and its Value rows become
 * OnLineDevice entries. NoLock hands out command numbers, and SockLock keeps each thread's
 * send-and-receive pair from interleaving with another's. CheckOnLineListLarge splits long lists
 * into batches for CheckOnLineList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZenriFen.Business
{
    public class UdpCheckOnLine
    {
        Socket ComSock;
        EndPoint ServerEndPoint;
        /// <summary>
        /// Returns true for any string that IPAddress.TryParse accepts; the constructor resolves
        /// anything else through DNS.
        /// </summary>
        private bool IsIpv4(string _str)
        {
            IPAddress ip;
            if (IPAddress.TryParse(_str, out ip))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private object NoLock = new object();
        private object SockLock = new object();
        /// <summary>
        /// Next command number to issue; it is read and incremented under NoLock, so concurrent
        /// calls get distinct values.
        /// </summary>
        private int CmdNo = 0;
        /// <summary>
        /// 构造在线检测对象
        /// </summary>
        /// <param name="serveraddr">服务器地址（IP 或域名）</param>
        /// <param name="port">udp 端口</param>
        /// <exception cref="SocketException"></exception>
        public UdpCheckOnLine(string serveraddr, int port)
        {
            Random r = new Random();
            // Command numbers start at a random value from 10000 to 799999, and each request then
            // takes the next one.
            CmdNo = r.Next(10000, 800000);

            IPAddress ipAddress = null;
            if (IsIpv4(serveraddr))
            {
                ipAddress = IPAddress.Parse(serveraddr);
            }
            else
            {
                IPHostEntry ipHostInfo = Dns.GetHostEntry(serveraddr);
                IPAddress[] ipAddresss = ipHostInfo.AddressList;
                // Keeps the first IPv4 address in the DNS answer and skips all other address
                // families.
                foreach (IPAddress ip in ipAddresss)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ipAddress = ip;
                        break;
                    }
                }
            }
            ServerEndPoint = new IPEndPoint(ipAddress, port);
            ComSock = new Socket(ipAddress.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            //接收数据超时时间
            ComSock.ReceiveTimeout = 3500;
        }

        /// <summary>
        /// Checks up to 1000 IDs in one datagram. It returns TooMuchDevs above 1000 and TimeOut
        /// when no reply arrives. It returns SerialError when the reply's CmdNo differs, maps a
        /// nonzero server Code to an error code, and otherwise returns Success with the online
        /// list.
        /// </summary>
        public ResultOnLine CheckOnLineList(List<string> _checkdevs)
        {
            //串号需要每次都不重复
            System.Threading.Thread.Sleep(30);
            ResultOnLine r = new ResultOnLine();
            if (_checkdevs.Count > 1000)
            {
                r.ResultCode = OnLineCode.TooMuchDevs;
                return r;
            }
            int _cmdno = 0;
            lock (NoLock)
            {
                _cmdno = CmdNo++;
                System.Threading.Thread.Sleep(20);
            }
            XmlDocument xmldoc = GetRequestXml(_cmdno.ToString(), _checkdevs);
            byte[] sendbyts = Encoding.UTF8.GetBytes(xmldoc.InnerXml);

            //接收响应
            byte[] recbyts = new byte[65536];
            int n = 0;
            lock (SockLock)
            {
            // Reads and discards any datagrams already queued, such as a late reply to an earlier
            // timed-out request, so the next Receive gets the answer to this request.
            while (ComSock.Available > 0)
                ComSock.Receive(recbyts);
            ComSock.SendTo(sendbyts, ServerEndPoint);
            try
            {
                n = ComSock.Receive(recbyts);
            }
            catch (SocketException ex)
            {
                if (ex.SocketErrorCode == SocketError.TimedOut)
                {
                    r.ResultCode = OnLineCode.TimeOut;
                    return r;
                }
                throw ex;
            }
            }
            // n bytes arrived, and the last one is the mask key, so the payload is n-1 bytes long.
            byte[] decbyts = DecryptBytes(recbyts, n);
            string recstr = Encoding.UTF8.GetString(decbyts);
            JObject jsobj = (JObject)JsonConvert.DeserializeObject(recstr);
            // A reply carrying another command number is rejected rather than applied; for
            // example, request 10500 answered with 10499 gives SerialError.
            string recno = jsobj["OnLineCheck"]["CmdNo"].ToString();
            if (recno != _cmdno.ToString())
            {
                r.ResultCode = OnLineCode.SerialError;
                return r;
            }
            string retcode = jsobj["OnLineCheck"]["Code"].ToString();
            if (retcode != "0")
            {
                // Server codes 1 and 2 map to the enum members with the same values, and any other
                // nonzero code becomes OtherState.
                switch (retcode)
                {
                    case "1":
                        r.ResultCode = OnLineCode.XNetServerError;
                        return r;
                    case "2":
                        r.ResultCode = OnLineCode.MqttServerError;
                        return r;
                    default:
                        r.ResultCode = OnLineCode.OtherState;
                        return r;
                }
            }
            List<OnLineDevice> _onlinelist = new List<OnLineDevice>();
            JArray jvaluearr = jsobj["OnLineCheck"]["Value"] as JArray;
            // Each Value entry is an array: [0] is the device ID, [1] the password, [2] a flag
            // where "0" means XNet, and [3] the protocol.
            foreach (JToken t in jvaluearr)
            {
                JArray devarr = t as JArray;
                OnLineDevice od = new OnLineDevice();
                od.DeviceID = devarr.ElementAt(0).ToString();
                od.Password = devarr.ElementAt(1).ToString();
                if (devarr.ElementAt(2).ToString() == "0")
                    od.IsXnet = true;
                else
                    od.IsXnet = false;
                od.Protocol = devarr.ElementAt(3).ToString();
                _onlinelist.Add(od);
            }
            r.ResultCode = OnLineCode.Success;
            r.OnLineList = _onlinelist;
            return r;
        }

        /// <summary>
        /// Accepts up to 10000 IDs and sends them in batches of 60 through CheckOnLineList,
        /// appending each batch's online devices. The first failed batch's result is returned as
        /// is, and results gathered from earlier batches are dropped. For example, 130 IDs go out
        /// as batches of 60, 60 and then 10.
        /// </summary>
        public ResultOnLine CheckOnLineListLarge(List<string> _checkdevs)
        {
            ResultOnLine r = new ResultOnLine();
            OnLineCode r_code = OnLineCode.TooMuchDevs;
            if (_checkdevs.Count > 10000)
            {
                r.ResultCode = r_code;
                return r;
            }
            if (_checkdevs.Count <= 60)
            {
                return CheckOnLineList(_checkdevs);
            }
            List<string> _idlist = new List<string>();
            foreach (string _id in _checkdevs)
            {
                _idlist.Add(_id);
                // When the count is a multiple of 60, the loop leaves _idlist empty, so the final
                // call sends an empty IdList.
                if (_idlist.Count >= 60)
                {
                    ResultOnLine _ron = CheckOnLineList(_idlist);
                    if (_ron.ResultCode == OnLineCode.Success)
                        r.OnLineList.AddRange(_ron.OnLineList);
                    else
                        return _ron;
                    _idlist.Clear();
                }
            }
            ResultOnLine ron = CheckOnLineList(_idlist);
            if (ron.ResultCode == OnLineCode.Success)
            {
                r.OnLineList.AddRange(ron.OnLineList);
                r.ResultCode = OnLineCode.Success;
                return r;
            }
            else
                return ron;
        }

        /// <summary>
        /// Builds UdpServiceCmd with Version 1, Name IfDevicesOnline, the command number, Type
        /// Request, and an IdList holding each ID followed by a semicolon; for example, ["A","B"]
        /// gives "A;B;".
        /// </summary>
        static XmlDocument GetRequestXml(string cmdno, List<string> _checkdevs)
        {
            XmlDocument xmldoc = new XmlDocument();
            XmlElement cmd = xmldoc.CreateElement("UdpServiceCmd");
            XmlElement verele = xmldoc.CreateElement("Version");
            XmlElement nameele = xmldoc.CreateElement("Name");
            XmlElement noele = xmldoc.CreateElement("CmdNo");
            XmlElement typeele = xmldoc.CreateElement("Type");
            XmlElement idele = xmldoc.CreateElement("IdList");
            xmldoc.AppendChild(cmd);
            cmd.AppendChild(verele);
            cmd.AppendChild(nameele);
            cmd.AppendChild(noele);
            cmd.AppendChild(typeele);
            cmd.AppendChild(idele);
            verele.InnerXml = "1";
            nameele.InnerXml = "IfDevicesOnline";
            noele.InnerXml = cmdno;
            typeele.InnerXml = "Request";
            StringBuilder idsb = new StringBuilder("");
            foreach (string id in _checkdevs)
            {
                idsb.Append(id + ";");
            }
            idele.InnerXml = idsb.ToString();
            return xmldoc;
        }
        /// <summary>
        /// 解密函数
        /// </summary>
        static byte[] DecryptBytes(byte[] sourcebyt, int decptlen)
        {
            // decptlen must be at least 1, because its final byte is the key and the bytes before
            // it are the payload.
            byte[] tempbyts = new byte[decptlen - 1];
            byte key = sourcebyt[decptlen - 1];
            for (int i = 0; i < decptlen - 1; i++)
            {
                // Each byte is XORed with the key and then bit-inverted; for example, 0xA5 with
                // key 0x0F gives 0xAA and then 0x55.
                tempbyts[i] = (byte)(~(sourcebyt[i] ^ key));
            }
            return tempbyts;
        }
        public void Dispose()
        {
            // Any exception raised while disposing the socket is swallowed.
            try
            {
                ComSock.Dispose();
            }
            catch
            { }
        }
    }
}
