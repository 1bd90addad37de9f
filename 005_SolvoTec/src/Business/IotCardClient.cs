/*
 * Runs one request per short-lived TCP connection: query card records, fetch server credentials,
 * or reactivate a card. Each call connects to ServerHost:ServerPort and reads a 5-byte ready
 * signal. It then sends a 16-byte header derived from that signal, followed by a JSON request.
 * Finally it reads a 6-byte reply header, whose bytes 2–5 give the body length, and fetches
 * exactly that body with ReceiveBody. ServerHost is shared static state: when empty, it is filled
 * from GlbObj.Init.GetXNetServerAddress and reused by later calls. A reply is accepted only if its
 * Reply field echoes the request name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace SolvoTec.Business
{
    /// <summary>
    /// 物联卡客户端
    /// </summary>
    public class IotCardClient
    {
        /// <summary>
        /// 物联卡网关服务器地址(需要GlbObj.Init.GetXNetServerAddress()或外部指定地址)
        /// </summary>
        public static string ServerHost = "";
        /// <summary>
        /// 服务器端口(Tcp端口 15000)
        /// </summary>
        public static int ServerPort = 15000;


        /// <summary>
        /// Returns true only when every character is an ASCII letter or digit, because the pattern
        /// matches any other character. So "89860A" passes and "8986-0A" fails. An empty string
        /// also passes, which is why callers test for empty first.
        /// </summary>
        private static bool IsEnglishChar(string checkstr)
        {
            System.Text.RegularExpressions.Regex regex =
                new System.Text.RegularExpressions.Regex("[^a-zA-Z0-9]");
            return (!regex.IsMatch(checkstr));
        }
        /// <summary>
        /// Reads exactly length bytes, looping because one Receive may return fewer bytes than
        /// asked for. A length of 0 returns an empty array without reading.
        /// </summary>
        private static byte[] ReceiveBody(Socket sck, int length)
        {
            if (length < 0)
                throw new Exception("回复数据长度错误！");
            using (System.IO.MemoryStream body = new System.IO.MemoryStream())
            {
                // The buffer is capped at 8192 bytes, and each Receive asks only for what is still
                // missing. For example, length 20000 takes at least three reads, of up to 8192,
                // 8192 and 3616 bytes.
                byte[] chunk = new byte[Math.Min(length, 8192)];
                while (body.Length < length)
                {
                    int len = sck.Receive(chunk, 0, (int)Math.Min(chunk.Length, length - body.Length), SocketFlags.None);
                    // A return of 0 means the peer closed the connection before the full body
                    // arrived. An expired ReceiveTimeout surfaces as a SocketException instead.
                    if (len <= 0)
                        throw new Exception("回复时远程主机积极拒绝");
                    body.Write(chunk, 0, len);
                }
                return body.ToArray();
            }
        }
        private static string JsonHead = "{\"Request\":\"QueryCard\",\"Data\":{\"CardList\":[";
        private static string JsonTrail = "]}}";
        /// <summary>
        /// Builds the QueryCard JSON by hand without escaping, so the letters-and-digits check is
        /// what keeps quotes and backslashes out of it. For {"A1","B2"} the UTF-8 text is
        /// {"Request":"QueryCard","Data":{"CardList":["A1","B2"]}}.
        /// </summary>
        private static byte[] CreateRequestData(HashSet<string> cardlist)
        {
            if (cardlist.Count < 1)
                throw new Exception("查询列表为空！");

            StringBuilder carddata = new StringBuilder();
            carddata.Append(JsonHead);
            for (int i = 0; i < cardlist.Count; i++)
            {
                // IDs go out in the set's enumeration order. Any empty or non-alphanumeric ID
                // aborts the whole request before anything is sent.
                string queryid = cardlist.ElementAt(i);

                if (string.IsNullOrEmpty(queryid))
                    throw new Exception("查询ID为空！");
                if (!IsEnglishChar(queryid))
                    throw new Exception("查询ID有非法字符：" + queryid);

                carddata.Append("\"" + queryid + "\",");
            }
            // Drops the comma after the last ID. The set is non-empty here, so there is always one
            // comma to remove.
            carddata.Remove(carddata.Length - 1, 1); //删除最后一个,号
            carddata.Append(JsonTrail);


            return Encoding.UTF8.GetBytes(carddata.ToString());
        }

        /// <summary>
        /// 连接服务器查询物联卡信息
        /// </summary>
        /// <param name="cardlist">需要查询的ID列表(可以为ICCID,手机号,QueryID)</param>
        /// <returns>物联卡信息列表</returns>
        public static Dictionary<string, Iotcard> QueryCardInfo(HashSet<string> cardlist)
        {
            System.Collections.Generic.Dictionary<string, Iotcard> result = new Dictionary<string, Iotcard>();
            // An empty set returns an empty dictionary without connecting.
            if (cardlist.Count < 1)
                return result;

            if (string.IsNullOrEmpty(ServerHost))
                ServerHost = GlbObj.Init.GetXNetServerAddress();

            //新建客户端套接字
            Socket sck = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            sck.Connect(ServerHost, ServerPort);
            // The timeout is set after Connect, so it governs only the reads below. A server that
            // stays silent for 5 s makes Receive throw SocketException.
            sck.ReceiveTimeout = 5000; //设置接收超时时间为5s

            //开始接收服务器准备好的信号(5个字节)
            byte[] readycmd = new byte[5];
            int readcount1 = 0;
            // Accumulates partial reads until all 5 bytes arrive. A return of 0 means the server
            // closed the connection, which aborts the call.
            while (readcount1 < 5)
            {
                int len = sck.Receive(readycmd, readcount1, 5 - readcount1, SocketFlags.None);
                readcount1 = readcount1 + len;
                if (len <= 0)
                    throw new Exception("连接时远程主机积极拒绝");
            }

            //发送查询请求数据包(10字节密钥,12起4字节长度,16起为数据)
            byte[] encryptkey = PeltaroEncode.ByteEncrypt(readycmd, DateTime.Now.Millisecond);
            byte[] requestdata = CreateRequestData(cardlist);
            // BitConverter uses the machine's byte order, which is little-endian on usual Windows
            // hosts, so a 300-byte body goes out as 2C 01 00 00.
            byte[] sendlength = System.BitConverter.GetBytes(requestdata.Length);
            byte[] sendData = new byte[16 + requestdata.Length];
            // Only the first 10 bytes of the encrypted value are used. Bytes 10 and 11 stay zero
            // in this request, while the other two methods set byte 11.
            Array.Copy(encryptkey, 0, sendData, 0, 10);
            Array.Copy(sendlength, 0, sendData, 12, 4);
            Array.Copy(requestdata, 0, sendData, 16, requestdata.Length);
            sck.Send(sendData);




            //开始接收服务器回复
            byte[] bodydata = new byte[0];
            byte[] headdata = new byte[6];
            int readcount = 0;
            while (readcount < 6)
            {
                int len = sck.Receive(headdata, readcount, 6 - readcount, SocketFlags.None);
                readcount = readcount + len;
                if (len <= 0)
                    throw new Exception("回复时远程主机积极拒绝");
            }
            // The body length is a 32-bit integer at offset 2 of the reply header, read in the
            // same machine byte order used for sending. The first two header bytes are not
            // inspected.
            int pks = BitConverter.ToInt32(headdata, 2);
            bodydata = ReceiveBody(sck, pks);
            sck.Dispose();

            string cardInfo = System.Text.Encoding.UTF8.GetString(bodydata);
            JObject jobj = JsonConvert.DeserializeObject<JObject>(cardInfo);
            if (jobj["Reply"].ToString() != "QueryCard")
                throw new Exception("回复信息命令错误！");

            JArray jarray = jobj["Data"]["CardInfo"] as JArray;
            foreach (JObject cardjobj in jarray)
            {
                Iotcard iotcard = new Iotcard();
                iotcard.QueryID = cardjobj["QueryId"].ToString();
                // IsPeltaro decides how much is read. When it is false, only QueryID and the flag
                // are set, and the other fields stay null or 0, which SimCardShow shows as "--".
                iotcard.IsPeltaro = Convert.ToBoolean(cardjobj["IsPeltaro"]);
                if (iotcard.IsPeltaro)
                {
                    iotcard.ICCID = cardjobj["iccid"].ToString();
                    iotcard.CardNumber = cardjobj["msisdn"].ToString();
                    iotcard.State = cardjobj["msStatus"].ToString();

                    iotcard.LifeCycle = cardjobj["cycle"].ToString();
                    iotcard.ActiveDate = cardjobj["activedate"].ToString();
                    iotcard.ExpiredDate = cardjobj["expiredate"].ToString();
                    iotcard.ApnStatus = cardjobj["apnstatus"].ToString();
                    iotcard.Operators = cardjobj["yys"].ToString();

                    iotcard.PkgTotalFlow = Convert.ToDouble(cardjobj["pkgtotalflow"]);
                    iotcard.PkgUsedFlow = Convert.ToDouble(cardjobj["pkgusedflow"]);
                    iotcard.PkgLeftFlow = Convert.ToDouble(cardjobj["pkgleftflow"]);
                    iotcard.FlowUsage = Convert.ToDouble(cardjobj["flowusage"]);
                }

                // Entries are keyed by the QueryId the server echoes, not by the caller's input. A
                // repeated QueryId in the reply makes Add throw ArgumentException.
                result.Add(iotcard.QueryID, iotcard);
            }
            return result;
        }

        /// <summary>
        /// 服务器信息提供器
        /// </summary>
        public static void QueryServerInfo(ref string adress, ref string appid, ref string appkey)
        {
            // Fetches the server's address, AppId and AppKey through the same handshake. The ref
            // arguments are written only after the reply passes the Reply check, so on any earlier
            // failure the caller's values are untouched.
            if (string.IsNullOrEmpty(ServerHost))
                ServerHost = GlbObj.Init.GetXNetServerAddress();
            //新建客户端套接字
            Socket sck = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            sck.Connect(ServerHost, ServerPort);
            sck.ReceiveTimeout = 5000; //设置接收超时时间为5s

            //开始接收服务器准备好的信号(5个字节)
            byte[] readycmd = new byte[5];
            int readcount1 = 0;
            while (readcount1 < 5)
            {
                int len = sck.Receive(readycmd, readcount1, 5 - readcount1, SocketFlags.None);
                readcount1 = readcount1 + len;
                if (len <= 0)
                    throw new Exception("连接时远程主机积极拒绝");
            }

            //发送查询请求数据包
            byte[] encryptkey = PeltaroEncode.ByteEncrypt(readycmd, DateTime.Now.Millisecond);
            string queryinfo = "{\"Request\":\"QueryServerHost\"}";
            byte[] requestdata = System.Text.Encoding.UTF8.GetBytes(queryinfo);
            byte[] sendlength = System.BitConverter.GetBytes(requestdata.Length);
            byte[] sendData = new byte[16 + requestdata.Length];
            Array.Copy(encryptkey, 0, sendData, 0, 10);
            sendData[11] = 1; //业务请求
            Array.Copy(sendlength, 0, sendData, 12, 4);
            Array.Copy(requestdata, 0, sendData, 16, requestdata.Length);
            sck.Send(sendData);

            //开始接收服务器回复
            byte[] bodydata = new byte[0];
            byte[] headdata = new byte[6];
            int readcount = 0;
            while (readcount < 6)
            {
                int len = sck.Receive(headdata, readcount, 6 - readcount, SocketFlags.None);
                readcount = readcount + len;
                if (len <= 0)
                    throw new Exception("回复时远程主机积极拒绝");
            }
            int pks = BitConverter.ToInt32(headdata, 2);
            bodydata = ReceiveBody(sck, pks);
            sck.Dispose();

            // This reply body goes through PeltaroEncode.ByteDecrypt before it is decoded as
            // UTF-8 JSON.
            byte[] packagebyte = PeltaroEncode.ByteDecrypt(bodydata);
            string cardInfo = System.Text.Encoding.UTF8.GetString(packagebyte);
            JObject jobj = JsonConvert.DeserializeObject<JObject>(cardInfo);
            if (jobj["Reply"].ToString() != "QueryServerHost")
                throw new Exception("回复信息命令错误！");

            // The values are assigned in order, so a missing field throws after the ones before it
            // have already been overwritten.
            adress = jobj["ServerHost"]["Address"].ToString();
            appid = jobj["ServerHost"]["AppId"].ToString();
            appkey = jobj["ServerHost"]["AppKey"].ToString();

        }

        /// <summary>
        /// 物联卡复机提供器
        /// </summary>
        public static void ReviveIotCard(string cardnum)
        {
            if (string.IsNullOrEmpty(ServerHost))
                ServerHost = GlbObj.Init.GetXNetServerAddress();
            //新建客户端套接字
            Socket sck = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            sck.Connect(ServerHost, ServerPort);
            sck.ReceiveTimeout = 15000; //复机命令等待时间较长(15秒)

            //开始接收服务器准备好的信号(5个字节)
            byte[] readycmd = new byte[5];
            int readcount1 = 0;
            while (readcount1 < 5)
            {
                int len = sck.Receive(readycmd, readcount1, 5 - readcount1, SocketFlags.None);
                readcount1 = readcount1 + len;
                if (len <= 0)
                    throw new Exception("连接时远程主机积极拒绝");
            }
            //发送复机请求数据包
            byte[] encryptkey = PeltaroEncode.ByteEncrypt(readycmd, DateTime.Now.Millisecond);
            // JsonConvert.ToString quotes and escapes the number, and null becomes "", so input
            // 1064 gives {"Request":"ReviveNet","CardNumber":"1064"}.
            string requestinfo = "{\"Request\":\"ReviveNet\",\"CardNumber\":" + JsonConvert.ToString(cardnum ?? "") + "}";
            byte[] requestdata = System.Text.Encoding.UTF8.GetBytes(requestinfo);
            byte[] sendlength = System.BitConverter.GetBytes(requestdata.Length);
            byte[] sendData = new byte[16 + requestdata.Length];
            Array.Copy(encryptkey, 0, sendData, 0, 10);
            sendData[11] = 2; //业务执行
            Array.Copy(sendlength, 0, sendData, 12, 4);
            Array.Copy(requestdata, 0, sendData, 16, requestdata.Length);
            sck.Send(sendData);

            //开始接收服务器回复
            byte[] bodydata = new byte[0];
            byte[] headdata = new byte[6];
            int readcount = 0;
            while (readcount < 6)
            {
                int len = sck.Receive(headdata, readcount, 6 - readcount, SocketFlags.None);
                readcount = readcount + len;
                if (len <= 0)
                    throw new Exception("回复时远程主机积极拒绝");
            }
            int pks = BitConverter.ToInt32(headdata, 2);
            bodydata = ReceiveBody(sck, pks);
            sck.Dispose();

            string retinfo = System.Text.Encoding.UTF8.GetString(bodydata);
            JObject jobj = JsonConvert.DeserializeObject<JObject>(retinfo);
            if (jobj["Reply"].ToString() != "ReviveNet")
                throw new Exception("回复信息命令错误！");

            string result = jobj["Data"]["msg"].ToString();
            // Success is recognized only by the substring "成功" in Data.msg. Any other message is
            // treated as failure, whatever Data.code holds.
            if (result.Contains("成功"))
                return;

            StringBuilder errmsg = new StringBuilder("复机命令执行失败！");
            errmsg.Append("\r\n错误码：" + jobj["Data"]["code"].ToString());
            errmsg.Append("\r\n错误类型：" + jobj["Data"]["msg"].ToString());
            // The description line is added only when Data.detail is non-empty. The assembled text
            // is thrown, so the caller gets code, type and detail in one message.
            if (!string.IsNullOrEmpty(jobj["Data"]["detail"].ToString()))
                errmsg.Append("\r\n错误描述：" + jobj["Data"]["detail"].ToString());

            throw new Exception(errmsg.ToString());
        }

    }
}
