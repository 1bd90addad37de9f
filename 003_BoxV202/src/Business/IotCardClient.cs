/*
 * Queries an IoT SIM card service over a raw TCP socket and maps its JSON replies to Iotcard
 * objects. Every public request makes the same exchange. It connects to ServerHost:ServerPort and
 * reads a 5-byte greeting. It then sends a 16-byte header, holding the encrypted greeting in bytes
 * 0–9, a request-type byte at offset 11 and the body length at offset 12, followed by the UTF-8
 * JSON body. The reply starts with a 6-byte header whose bytes 2–5 give the body length, and
 * ReceiveReply reads exactly that many bytes. The host and port are loaded lazily from ParamLoad,
 * with the XNet server address as fallback.
 */
using BasePublicLib.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BoxV2_02.Business
{
    public class Iotcard
    {
        public string QueryID { get; set; }
        public bool IsPeltaro { get; set; }
        public string ICCID { get; set; }
        public string CardNumber { get; set; }
        public string State { get; set; }
        /// <summary>
        /// Maps state codes "0" to "6" to Chinese labels for stock, awaiting activation, normal,
        /// suspended, cancelled, other and test. Any other value, including null, gives an empty
        /// string.
        /// </summary>
        public string ShowState
        {
            get
            {
                switch (State)
                {
                    case "0":
                        return "库存";
                    case "1":
                        return "待激活";
                    case "2":
                        return "正常";
                    case "3":
                        return "停机";
                    case "4":
                        return "销号";
                    case "5":
                        return "其它";
                    case "6":
                        return "测试";
                    default:
                        return "";
                }
            }
        }
        public string LifeCycle { get; set; }
        public string ActiveDate { get; set; }
        public string ExpiredDate { get; set; }
        public string ApnStatus { get; set; }
        public string Operators { get; set; }
        public double PkgTotalFlow { get; set; }
        public string ShowPkgTotalFlow
        {
            get
            {
                // Divides by 1024 and keeps two decimals, e.g. 2048 becomes "2.00" and 1536
                // becomes "1.50". The three properties below work the same way.
                return (PkgTotalFlow / 1024.0).ToString("0.00");
            }
        }
        public double PkgUsedFlow { get; set; }
        public string ShowPkgUsedFlow
        {
            get
            {
                return (PkgUsedFlow / 1024.0).ToString("0.00");
            }
        }
        public double PkgLeftFlow { get; set; }
        public string ShowPkgLeftFlow
        {
            get
            {
                return (PkgLeftFlow / 1024.0).ToString("0.00");
            }
        }
        public double FlowUsage { get; set; }
        public string ShowFlowUsage
        {
            get
            {
                return (FlowUsage / 1024.0).ToString("0.00");
            }
        }

        /// <summary>
        /// A missing key makes the JObject indexer return null, and the following ToString or
        /// conversion then throws. IsPeltaro is set to true without reading it from the JSON,
        /// unlike QueryCardInfo, which takes it from the reply.
        /// </summary>
        public static Iotcard ParseJsonInfo(JObject cardjobj)
        {
            Iotcard iottmp = new Iotcard();
            iottmp.ICCID = cardjobj["iccid"].ToString();
            iottmp.CardNumber = cardjobj["msisdn"].ToString();
            iottmp.State = cardjobj["msStatus"].ToString();
            iottmp.LifeCycle = cardjobj["cycle"].ToString();
            iottmp.ActiveDate = cardjobj["activedate"].ToString();
            iottmp.ExpiredDate = cardjobj["expiredate"].ToString();
            iottmp.ApnStatus = cardjobj["apnstatus"].ToString();
            iottmp.Operators = cardjobj["yys"].ToString();
            iottmp.PkgTotalFlow = Convert.ToDouble(cardjobj["pkgtotalflow"]);
            iottmp.PkgUsedFlow = Convert.ToDouble(cardjobj["pkgusedflow"]);
            iottmp.PkgLeftFlow = Convert.ToDouble(cardjobj["pkgleftflow"]);
            iottmp.FlowUsage = Convert.ToDouble(cardjobj["flowusage"]);

            iottmp.IsPeltaro = true;

            return iottmp;
        }
    }

    public class IotCardClient
    {
        private static string _serverhost;
        /// <summary>
        /// When the cached host is empty or whitespace, the first read loads both host and port
        /// from ParamLoad. Assigning a host through the setter skips that load, so ServerPort keeps
        /// its current value.
        /// </summary>
        public static string ServerHost
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_serverhost))
                {
                    _serverhost = ParamLoad.Init.IotCardHost;
                    ServerPort = ParamLoad.Init.IotCardPort;
                }
                return _serverhost;
            }
            set
            {
                _serverhost = value;
            }
        }
        /// <summary>
        /// Default port, used until the ServerHost getter replaces it with ParamLoad's value.
        /// </summary>
        public static int ServerPort = 15000;

        /// <summary>
        /// CreateRequestData places the quoted ids between JsonHead and JsonTrail to form a
        /// QueryCard request.
        /// </summary>
        private static string JsonHead = @"{""Request"":""QueryCard"",""Data"":{""CardList"":[";
        private static string JsonTrail = @"]}}";

        private static bool IsEnglishChar(string checkstr)
        {
            // Returns true only when every character is an ASCII letter or digit, so ids can be
            // placed inside quotes without escaping. An empty string also passes, which is why
            // CreateRequestData checks for empty first.
            Regex re = new Regex(@"[^a-zA-Z0-9]");
            return !re.IsMatch(checkstr);
        }

        /// <summary>
        /// One Receive may return fewer bytes than asked, so this loops until exactly outlen bytes
        /// are read, in chunks of at most 8192. For example, outlen 20000 takes at least three
        /// reads: 8192, 8192 and 3616. Outlen 0 skips the loop and returns an empty array. A
        /// zero-byte read means the peer closed, and it is raised as an error rather than looped
        /// on.
        /// </summary>
        private static byte[] ReceiveReply(Socket clientsocket, int outlen)
        {
            // A negative length, such as header bytes read as a negative Int32, is rejected before
            // any buffer is allocated.
            if (outlen < 0)
                throw new Exception("回复信息长度错误！");
            using (MemoryStream replystream = new MemoryStream())
            {
                byte[] chunk = new byte[Math.Min(outlen, 8192)];
                int rennum = 0;
                while (rennum < outlen)
                {
                    int outnum = clientsocket.Receive(chunk, 0, Math.Min(chunk.Length, outlen - rennum), SocketFlags.None);
                    if (outnum <= 0)
                        throw new Exception("回复时远程主机积极拒绝");
                    replystream.Write(chunk, 0, outnum);
                    rennum += outnum;
                }
                return replystream.ToArray();
            }
        }

        /// <summary>
        /// For the ids "a1" and "b2" this builds
        /// {"Request":"QueryCard","Data":{"CardList":["a1","b2"]}}.
        /// </summary>
        private static byte[] CreateRequestData(HashSet<string> cardlist)
        {
            if (cardlist.Count < 1)
                throw new Exception("查询列表为空！");
            StringBuilder jsonstr = new StringBuilder();
            jsonstr.Append(JsonHead);
            for (int i = 0; i < cardlist.Count; i++)
            {
                var tmpstr = cardlist.ElementAt(i);
                if (string.IsNullOrEmpty(tmpstr))
                    throw new Exception("查询ID为空！");
                if (!IsEnglishChar(tmpstr))
                    throw new Exception("查询ID有非法字符：" + tmpstr);
                jsonstr.Append(@"""" + tmpstr + @""",");
            }
            // Drops the comma after the last id. The count check above guarantees at least one id,
            // so there is always a comma to remove.
            jsonstr.Remove(jsonstr.Length - 1, 1);
            jsonstr.Append(JsonTrail);
            return Encoding.UTF8.GetBytes(jsonstr.ToString());
        }

        /// <summary>
        /// An empty set returns an empty dictionary without opening a connection.
        /// </summary>
        public static Dictionary<string, Iotcard> QueryCardInfo(HashSet<string> cardlist)
        {
            Dictionary<string, Iotcard> infolist = new Dictionary<string, Iotcard>();
            if (cardlist.Count < 1)
                return infolist;

            //连接服务器发送命令,支持域名
            if (string.IsNullOrEmpty(ServerHost))
                ServerHost = GlbObj.Init.GetXNetServerAddress();
            byte[] outbuffer;
            // Connect accepts a host name and resolves it, but the socket is IPv4, so the name
            // must resolve to an IPv4 address.
            using (Socket clientsocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
            clientsocket.Connect(ServerHost, ServerPort);
            // Set after Connect, the timeout applies to each Receive below, and a read waiting
            // longer than 5 seconds throws a SocketException.
            clientsocket.ReceiveTimeout = 5000;
            //首先接收5个字节头检测连接状态
            byte[] tmphead = new byte[5];
            int rennum = 0;
            // Loops because the 5 greeting bytes may arrive across several reads. A zero-byte read
            // means the server closed the connection.
            while (rennum < 5)
            {
                int outnum = clientsocket.Receive(tmphead, rennum, 5 - rennum, SocketFlags.None);
                rennum += outnum;
                if (outnum <= 0)
                    throw new Exception("连接时远程主机积极拒绝");
            }
            //加密返回的字节再发送
            byte[] tmpEncrypt = PeltaroEncode.ByteEncrypt(tmphead, DateTime.Now.Millisecond);
            //发送数据
            byte[] tmpdata = CreateRequestData(cardlist);
            // BitConverter uses the machine's byte order, which is little-endian on x86/x64, so a
            // 300-byte body gives 2C 01 00 00 at offsets 12–15.
            byte[] tmpdatalen = BitConverter.GetBytes(tmpdata.Length);
            byte[] outdata = new byte[16 + tmpdata.Length];
            // Copies only the first 10 encrypted bytes, so ByteEncrypt must return at least 10.
            // Bytes 10 and 11 stay zero, which makes this request's type byte 0.
            Array.Copy(tmpEncrypt, 0, outdata, 0, 10);
            //请求类型暂时不需要处理，直接下一步
            Array.Copy(tmpdatalen, 0, outdata, 12, 4);
            Array.Copy(tmpdata, 0, outdata, 16, tmpdata.Length);
            clientsocket.Send(outdata);
            //开始接收数据
            byte[] outhead = new byte[6];
            rennum = 0;
            while (rennum < 6)
            {
                int outnum = clientsocket.Receive(outhead, rennum, 6 - rennum, SocketFlags.None);
                rennum += outnum;
                if (outnum <= 0)
                    throw new Exception("回复时远程主机积极拒绝");
            }
            // Bytes 0–1 of the reply header are read but never checked. Only the Int32 at bytes
            // 2–5 is used, as the body length.
            int outlen = BitConverter.ToInt32(outhead, 2);
            outbuffer = ReceiveReply(clientsocket, outlen);
            }
            // Unlike the QueryServerHost reply, this body is parsed as plain UTF-8 JSON without
            // decryption.
            string jsonstr = Encoding.UTF8.GetString(outbuffer);
            JObject jretobj = JsonConvert.DeserializeObject<JObject>(jsonstr);
            if (jretobj["Reply"].ToString() != "QueryCard")
                throw new Exception("回复信息命令错误！");
            var jretarray = jretobj["Data"]["CardInfo"] as JArray;
            // A missing or non-array CardInfo makes jretarray null and the loop throws. An element
            // that is not an object fails the JObject cast.
            foreach (JObject jobj in jretarray)
            {
                Iotcard iottmp = new Iotcard();
                iottmp.QueryID = jobj["QueryId"].ToString();
                iottmp.IsPeltaro = Convert.ToBoolean(jobj["IsPeltaro"]);
                // Detail fields are filled only for cards flagged IsPeltaro. Other entries carry
                // just QueryID and keep zero flows and null strings.
                if (iottmp.IsPeltaro)
                {
                    iottmp.ICCID = jobj["iccid"].ToString();
                    iottmp.CardNumber = jobj["msisdn"].ToString();
                    iottmp.State = jobj["msStatus"].ToString();
                    iottmp.LifeCycle = jobj["cycle"].ToString();
                    iottmp.ActiveDate = jobj["activedate"].ToString();
                    iottmp.ExpiredDate = jobj["expiredate"].ToString();
                    iottmp.ApnStatus = jobj["apnstatus"].ToString();
                    iottmp.Operators = jobj["yys"].ToString();
                    iottmp.PkgTotalFlow = Convert.ToDouble(jobj["pkgtotalflow"]);
                    iottmp.PkgUsedFlow = Convert.ToDouble(jobj["pkgusedflow"]);
                    iottmp.PkgLeftFlow = Convert.ToDouble(jobj["pkgleftflow"]);
                    iottmp.FlowUsage = Convert.ToDouble(jobj["flowusage"]);
                }
                // Entries are keyed by the QueryId the server returns, so callers look results up
                // by the id they sent. A QueryId repeated in the reply makes Add throw.
                infolist.Add(iottmp.QueryID, iottmp);
            }
            return infolist;
        }

        /// <summary>
        /// Returns the service's address, app id and app key through the three ref parameters. This
        /// request uses type byte 0x01 at offset 11.
        /// </summary>
        public static void QueryServerInfo(ref string adress, ref string appid, ref string appkey)
        {
            //连接服务器发送命令,支持域名
            if (string.IsNullOrEmpty(ServerHost))
                ServerHost = GlbObj.Init.GetXNetServerAddress();
            byte[] outbuffer;
            using (Socket clientsocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
            clientsocket.Connect(ServerHost, ServerPort);
            clientsocket.ReceiveTimeout = 5000;
            //首先接收5个字节头检测连接状态
            byte[] tmphead = new byte[5];
            int rennum = 0;
            while (rennum < 5)
            {
                int outnum = clientsocket.Receive(tmphead, rennum, 5 - rennum, SocketFlags.None);
                rennum += outnum;
                if (outnum <= 0)
                    throw new Exception("连接时远程主机积极拒绝");
            }
            //加密返回的字节再发送
            byte[] tmpEncrypt = PeltaroEncode.ByteEncrypt(tmphead, DateTime.Now.Millisecond);
            //发送查询ip命令
            byte[] tmpdata = Encoding.UTF8.GetBytes(@"{""Request"":""QueryServerHost""}");
            byte[] tmpdatalen = BitConverter.GetBytes(tmpdata.Length);
            byte[] outdata = new byte[16 + tmpdata.Length];
            Array.Copy(tmpEncrypt, 0, outdata, 0, 10);
            outdata[11] = 0x01;
            Array.Copy(tmpdatalen, 0, outdata, 12, 4);
            Array.Copy(tmpdata, 0, outdata, 16, tmpdata.Length);
            clientsocket.Send(outdata);
            //开始接收数据
            byte[] outhead = new byte[6];
            rennum = 0;
            while (rennum < 6)
            {
                int outnum = clientsocket.Receive(outhead, rennum, 6 - rennum, SocketFlags.None);
                rennum += outnum;
                if (outnum <= 0)
                    throw new Exception("回复时远程主机积极拒绝");
            }
            int outlen = BitConverter.ToInt32(outhead, 2);
            outbuffer = ReceiveReply(clientsocket, outlen);
            }
            //解密输出
            byte[] outdncry = PeltaroEncode.ByteDecrypt(outbuffer);
            string jsonstr = Encoding.UTF8.GetString(outdncry);
            JObject jretobj = JsonConvert.DeserializeObject<JObject>(jsonstr);
            if (jretobj["Reply"].ToString() != "QueryServerHost")
                throw new Exception("回复信息命令错误！");
            adress = jretobj["ServerHost"]["Address"].ToString();
            appid = jretobj["ServerHost"]["AppId"].ToString();
            appkey = jretobj["ServerHost"]["AppKey"].ToString();
        }

        /// <summary>
        /// Uses a 15-second receive timeout instead of 5 seconds, and type byte 0x02. Success
        /// returns normally, and any failure is reported by throwing.
        /// </summary>
        public static void ReviveIotCard(string cardnum)
        {
            //连接服务器发送命令
            if (string.IsNullOrEmpty(ServerHost))
                ServerHost = GlbObj.Init.GetXNetServerAddress();
            byte[] outbuffer;
            using (Socket clientsocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
            clientsocket.Connect(ServerHost, ServerPort);
            clientsocket.ReceiveTimeout = 15000;
            //首先接收5个字节头检测连接状态
            byte[] tmphead = new byte[5];
            int rennum = 0;
            while (rennum < 5)
            {
                int outnum = clientsocket.Receive(tmphead, rennum, 5 - rennum, SocketFlags.None);
                rennum += outnum;
                if (outnum <= 0)
                    throw new Exception("连接时远程主机积极拒绝");
            }


            //加密返回的字节再发送
            byte[] tmpEncrypt = PeltaroEncode.ByteEncrypt(tmphead, DateTime.Now.Millisecond);
            //发送数据
            string reqstr = @"{""Request"":""ReviveNet"",""CardNumber"":" + JsonConvert.ToString(cardnum ?? "") + @"}";
            byte[] tmpdata = Encoding.UTF8.GetBytes(reqstr);
            byte[] tmpdatalen = BitConverter.GetBytes(tmpdata.Length);
            byte[] outdata = new byte[16 + tmpdata.Length];
            Array.Copy(tmpEncrypt, 0, outdata, 0, 10);
            outdata[11] = 0x02;
            Array.Copy(tmpdatalen, 0, outdata, 12, 4);
            Array.Copy(tmpdata, 0, outdata, 16, tmpdata.Length);
            clientsocket.Send(outdata);
            //开始接收数据
            byte[] outhead = new byte[6];
            rennum = 0;
            while (rennum < 6)
            {
                int outnum = clientsocket.Receive(outhead, rennum, 6 - rennum, SocketFlags.None);
                rennum += outnum;
                if (outnum <= 0)
                    throw new Exception("回复时远程主机积极拒绝");
            }
            int outlen = BitConverter.ToInt32(outhead, 2);
            outbuffer = ReceiveReply(clientsocket, outlen);
            }
            string jsonstr = Encoding.UTF8.GetString(outbuffer);
            JObject jretobj = JsonConvert.DeserializeObject<JObject>(jsonstr);
            if (jretobj["Reply"].ToString() != "ReviveNet")
                throw new Exception("回复信息命令错误！");
            // Success is detected only by the msg text containing "成功" ("success"). Any other msg
            // produces an exception carrying code, msg and detail.
            if (jretobj["Data"]["msg"].ToString().Contains("成功"))
                return;

            StringBuilder errmsg = new StringBuilder("复机命令执行失败！");
            errmsg.Append("\r\n错误码：" + jretobj["Data"]["code"].ToString());
            errmsg.Append("\r\n错误类型：" + jretobj["Data"]["msg"].ToString());
            // Detail is appended only when non-empty. A missing detail key makes ToString on null
            // throw here instead.
            if (!string.IsNullOrEmpty(jretobj["Data"]["detail"].ToString()))
                errmsg.Append("\r\n错误描述：" + jretobj["Data"]["detail"].ToString());
            throw new Exception(errmsg.ToString());
        }
    }
}
