/*
 * Asks a remote UDP service which gateway ids are online and parses the reply into devices with a
 * password, a network flag and a protocol. UdpCheckOnLine resolves the server once in its
 * constructor and reuses one socket for every request. Each CheckOnLineList call takes a fresh
 * command number under a lock, sends the ids as XML and waits up to 3.5 seconds for a single
 * datagram. That reply is unscrambled and read as JSON, and its command number must match the
 * request. CheckOnLineListLarge splits long lists into batches of 60 and merges them, stopping at
 * the first batch that fails.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;

namespace BoxV2_02.Business
{
    /// <summary>
    /// 释明：常用检测设备是否在线
    /// </summary>
    public class OnLineDevice
    {
        /// <summary>
        /// Filled from one four-element array in the reply, holding id, password, network flag and
        /// protocol in that order.
        /// </summary>
        public string DeviceID { get; set; }
        public string Password { get; set; }
        public bool IsXnet { get; set; }
        public string Protocol { get; set; }
    }

    public class ResultOnLine
    {
        public ResultOnLine()
        {
            OnLineList = new List<OnLineDevice>();
        }
        public OnLineCode ResultCode { get; set; }
        public List<OnLineDevice> OnLineList { get; set; }
    }
    public class UdpCheckOnLine
    {
        private Socket ComSock;
        private EndPoint ServerEndPoint;
        
        /// <summary>
        /// Returns true for any string that IPAddress.TryParse accepts, so only strings that are
        /// not address literals are resolved through DNS.
        /// </summary>
        private bool IsIpv4(string _str)
        {
            System.Net.IPAddress testaddr = null;
            if(System.Net.IPAddress.TryParse(_str, out testaddr))
            {
                return true;
            }
            return false;
        }
        private object NoLock = new object();
        private object SockLock = new object();
        /// <summary>
        /// Each request takes this number and increments it under NoLock, so concurrent calls never
        /// send the same number.
        /// </summary>
        private int CmdNo = 0;
        public UdpCheckOnLine(string serveraddr, int port)
        {
            Random tr = new Random();
            // Random.Next excludes its upper bound, so the first number lies between 10000 and
            // 799999.
            CmdNo = tr.Next(10000, 800000);
            IPAddress ipaddr = null;
            if (IsIpv4(serveraddr))
            {
                ipaddr = IPAddress.Parse(serveraddr);
            }
            else
            {
                IPHostEntry hostaddr = Dns.GetHostEntry(serveraddr);
                IPAddress[] ipaddrs = hostaddr.AddressList;
                // Takes the first IPv4 address in the DNS answer. When there is none, ipaddr stays
                // null and the IPEndPoint constructor below throws.
                foreach(IPAddress tempaddr in ipaddrs)
                {
                    if(tempaddr.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ipaddr = tempaddr;
                        break;
                    }
                }
            }
            ServerEndPoint = new IPEndPoint(ipaddr, port);
            ComSock = new Socket(ipaddr.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            // A blocking Receive gives up after 3500 ms with SocketError.TimedOut, which
            // CheckOnLineList reports as OnLineCode.TimeOut.
            ComSock.ReceiveTimeout = 3500;
        }
        public ResultOnLine CheckOnLineList(List<string> _checkdevs)
        {
            System.Threading.Thread.Sleep(30);
            ResultOnLine result = new ResultOnLine();
            // A request with more than 1000 ids is refused before anything is sent.
            if(_checkdevs.Count > 1000)
            {
                result.ResultCode = OnLineCode.TooMuchDevs;
                return result;
            }
            int tempCmdNo = 0;
            lock (NoLock)
            {
                // The post-increment hands out the current number, for example 12345, and leaves
                // 12346 for the next call. The sleep inside the lock keeps successive requests at
                // least 20 ms apart.
                tempCmdNo = CmdNo++;
                System.Threading.Thread.Sleep(20);
            }
            XmlDocument reqxml = GetRequestXml(tempCmdNo.ToString(), _checkdevs);
            byte[] sends = Encoding.UTF8.GetBytes(reqxml.InnerXml);
            // The buffer is larger than any UDP datagram, so a reply is never truncated.
            byte[] recbyte = new byte[65536];
            int reclen = 0;
            lock (SockLock)
            {
            while (ComSock.Available > 0)
                ComSock.Receive(recbyte);
            ComSock.SendTo(sends, ServerEndPoint);
            try
            {
                reclen = ComSock.Receive(recbyte);
            }
            catch(SocketException se)
            {
                if(se.SocketErrorCode == SocketError.TimedOut)
                {
                    result.ResultCode = OnLineCode.TimeOut;
                    return result;
                }
                else
                {
                    throw se;
                }
            }
            }
            // Only the first reclen bytes are unscrambled. The result must be a JSON object whose
            // OnLineCheck member holds CmdNo, Code and Value.
            string cmdString = Encoding.UTF8.GetString(DecryptBytes(recbyte, reclen));
            JObject model = (JObject)JsonConvert.DeserializeObject(cmdString);
            string CmdNumstr = model["OnLineCheck"]["CmdNo"].ToString();
            // A reply whose CmdNo differs from this request's number, such as a late answer to an
            // earlier call, yields SerialError.
            if (CmdNumstr != tempCmdNo.ToString())
            {
                result.ResultCode = OnLineCode.SerialError;
                return result;
            }
            string Statestr = model["OnLineCheck"]["Code"].ToString();
            // Code "0" continues to the device list. "1" and "2" map to the two server error
            // codes, and any other value maps to OtherState.
            if(Statestr != "0")
            {
                if (Statestr == "1")
                {
                    result.ResultCode = OnLineCode.XNetServerError;
                    return result;
                }
                else if (Statestr == "2")
                {
                    result.ResultCode = OnLineCode.MqttServerError;
                    return result;
                }
                else
                {
                    result.ResultCode = OnLineCode.OtherState;
                    return result;
                }
            }
            List<OnLineDevice> devOnlineList = new List<OnLineDevice>();
            JArray valueArray = model["OnLineCheck"]["Value"] as JArray;
            foreach(JToken tmpJtoken in valueArray)
            {
                JArray devInfoArray = tmpJtoken as JArray;
                OnLineDevice newDev = new OnLineDevice();
                newDev.DeviceID = devInfoArray.ElementAt(0).ToString();
                newDev.Password = devInfoArray.ElementAt(1).ToString();
                // A third element of "0" sets IsXnet to true, and every other value sets it to
                // false.
                if (devInfoArray.ElementAt(2).ToString() == "0")
                    newDev.IsXnet = true;
                else
                    newDev.IsXnet = false;
                newDev.Protocol = devInfoArray.ElementAt(3).ToString();
                devOnlineList.Add(newDev);
            }
            result.ResultCode = OnLineCode.Success;
            result.OnLineList = devOnlineList;
            return result;
        }
        public ResultOnLine CheckOnLineListLarge(List<string> _checkdevs)
        {
            ResultOnLine result = new ResultOnLine();
            OnLineCode CheckResCode = OnLineCode.TooMuchDevs;
            if(_checkdevs.Count > 10000)
            {
                result.ResultCode = CheckResCode;
                return result;
            }
            // A list of 60 or fewer ids is sent as one request with no batching.
            if(_checkdevs.Count <= 60)
            {
                return CheckOnLineList(_checkdevs);
            }
            List<string> tempDevList = new List<string>();
            foreach (string tmpitem in _checkdevs)
            {
                tempDevList.Add(tmpitem);
                // Each full batch of 60 is sent and its devices are appended. The first failing
                // batch's result is returned as it is, which drops the devices already gathered.
                // For 130 ids this sends batches of 60, 60 and then 10.
                if (tempDevList.Count >= 60)
                {
                    ResultOnLine tempResult = CheckOnLineList(tempDevList);
                    if (tempResult.ResultCode == OnLineCode.Success)
                        result.OnLineList.AddRange(tempResult.OnLineList);
                    else
                        return tempResult;
                    tempDevList.Clear();
                }
            }
            // The remainder is sent even when it is empty, so 120 ids give two full batches
            // followed by a request with an empty id list.
            ResultOnLine tempEndResult =CheckOnLineList(tempDevList);
            if (tempEndResult.ResultCode == OnLineCode.Success)
            {
                result.OnLineList.AddRange(tempEndResult.OnLineList);
                result.ResultCode = OnLineCode.Success;
                return result;
            }
            else
                return tempEndResult;
        }
        /// <summary>
        /// Builds UdpServiceCmd with Version 1, Name IfDevicesOnline, the command number, Type
        /// Request and IdList. Every id in IdList is followed by a semicolon, so ids A and B give
        /// "A;B;".
        /// </summary>
        private static XmlDocument GetRequestXml(string cmdno,List<string> _checkdevs)
        {
            XmlDocument reqxml = new XmlDocument();
            XmlElement UdpServiceCmdXml = reqxml.CreateElement("UdpServiceCmd");
            XmlElement VersionXml = reqxml.CreateElement("Version");
            XmlElement NameXml = reqxml.CreateElement("Name");
            XmlElement CmdNoXml = reqxml.CreateElement("CmdNo");
            XmlElement TypeXml = reqxml.CreateElement("Type");
            XmlElement IdListXml = reqxml.CreateElement("IdList");
            reqxml.AppendChild(UdpServiceCmdXml);
            UdpServiceCmdXml.AppendChild(VersionXml);
            UdpServiceCmdXml.AppendChild(NameXml);
            UdpServiceCmdXml.AppendChild(CmdNoXml);
            UdpServiceCmdXml.AppendChild(TypeXml);
            UdpServiceCmdXml.AppendChild(IdListXml);
            VersionXml.InnerXml = "1";
            NameXml.InnerXml = "IfDevicesOnline";
            CmdNoXml.InnerXml = cmdno;
            TypeXml.InnerXml = "Request";
            StringBuilder tempIDString = new StringBuilder("");
            foreach (string tmpdev in _checkdevs)
            {
                tempIDString.Append(tmpdev + ";");
            }
            IdListXml.InnerXml = tempIDString.ToString();
            return reqxml;
        }

        /// <summary>
        /// The last received byte is the key. Every earlier byte is XORed with it and then
        /// bit-inverted, giving decptlen - 1 bytes. For example, 0x41 with key 0x0F becomes 0x4E
        /// after the XOR and 0xB1 after the inversion.
        /// </summary>
        private static byte[] DecryptBytes(byte[] sourcebyt, int decptlen)
        {
            byte[] newbyte = new byte[decptlen - 1];
            byte xxxkey = sourcebyt[decptlen - 1];
            for (int i = 0; i < decptlen - 1; i++)
            {
                newbyte[i] = (byte)~(sourcebyt[i] ^ xxxkey);
            }
            return newbyte;
        }

        /// <summary>
        /// Releases the socket and swallows any exception, so this call never throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                ComSock.Dispose();
            }
            catch{ }            
        }
    }
}
