/*
 * Asks a TCP card server for IoT SIM card status, reads its server info, and reactivates suspended
 * cards, then maps the results onto the user's devices. Each IotCardClient request connects, reads
 * a 5-byte handshake, and encrypts it with PeltaroEncode to form a 10-byte header. It sends 16
 * header bytes, where byte 11 is the request type and bytes 12–15 hold the JSON length, followed
 * by the UTF-8 JSON body. It then reads a 6-byte reply tag whose bytes 2–5 give the body length.
 * IotCardRead first gets each device's ICCID through EmqQueryIccid and queries those ICCIDs in one
 * batch. It caches the results by device ID, ICCID and card number for later lookups by team or by
 * ID.
 */
using BasePublicLib.Data;
using BoxUser.Resource.Style;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OnlineCheckClient;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using BoxUser.Business.ConfigDoc;
using BoxUser.Resource.Style.TreeViewStyle;

namespace BoxUser.Business {
    /// <summary>
    /// 物联网卡信息
    /// </summary>
    public class Iotcard {
        public string QueryID { get; set; }
        public bool IsPeltaro { get; set; }
        public string ICCID { get; set; }
        public string CardNumber { get; set; }
        public string State { get; set; }
        /// <summary>
        /// Maps the state codes "0" to "6" to fixed display labels; any other value, including
        /// null, gives an empty string.
        /// </summary>
        public string ShowState
        {
            get
            {
                switch (State) {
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
        /// <summary>
        /// Divides the raw figure by 1024 and formats it to two decimals; for example, 2048 gives
        /// "2.00" and 1536 gives "1.50". The other Show* properties work the same way.
        /// </summary>
        public string ShowPkgTotalFlow => (PkgTotalFlow / 1024d).ToString("0.00");
        public double PkgUsedFlow { get; set; }
        public string ShowPkgUsedFlow => (PkgUsedFlow / 1024d).ToString("0.00");
        public double PkgLeftFlow { get; set; }
        public string ShowPkgLeftFlow => (PkgLeftFlow / 1024d).ToString("0.00");
        public double FlowUsage { get; set; }
        public string ShowFlowUsage => (FlowUsage / 1024d).ToString("0.00");

        public static Iotcard ParseJsonInfo(JObject cardjobj)
        {
            Iotcard iotcard = new Iotcard();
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
            iotcard.IsPeltaro = true;
            return iotcard;
        }
    }
    /// <summary>
    /// 物联网卡查询客户端
    /// </summary>
    public class IotCardClient {
        /// <summary>
        /// When empty or whitespace, the ServerHost getter loads both host and port from ParamLoad.
        /// Setting a non-empty host first keeps ServerPort at its current value, so 15000 applies
        /// only in that case.
        /// </summary>
        static string _serverhost;
        public static string ServerHost
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_serverhost)) {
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
        public static int ServerPort = 15000;
        private static string JsonHead = "{\"Request\":\"QueryCard\",\"Data\":{\"CardList\":[";
        private static string JsonTrail = "]}}";

        /// <summary>
        /// Reads exactly length bytes in chunks of at most 8192. For example, 20000 bytes arrive as
        /// 8192 + 8192 + 3616. A length of 0 returns an empty array, and a receive of 0 bytes means
        /// the peer closed the connection, which throws.
        /// </summary>
        private static byte[] ReceiveReplyBody(Socket socket, int length)
        {
            if (length < 0) throw new Exception(MLanguage.Switch("回复信息命令错误！", "The reply message command is incorrect!"));
            using (MemoryStream ms = new MemoryStream()) {
                byte[] buffer = new byte[8192];
                int remaining = length;
                while (remaining > 0) {
                    int receiveTime = socket.Receive(buffer, 0, Math.Min(buffer.Length, remaining), SocketFlags.None);
                    if (receiveTime <= 0) throw new Exception(MLanguage.Switch("回复时远程主机积极拒绝", "The remote host actively rejects the reply"));
                    ms.Write(buffer, 0, receiveTime);
                    remaining -= receiveTime;
                }
                return ms.ToArray();
            }
        }
        /// <summary>
        /// Returns true only when the string has no character outside ASCII letters and digits; the
        /// empty string therefore passes. For example, "898601A" gives true and "8986-01" gives
        /// false.
        /// </summary>
        public static bool IsEnglishChar(string checkstr)
        {
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("[^a-zA-Z0-9]");
            return !reg.IsMatch(checkstr);
        }
        /// <summary>
        /// The IDs are spliced into the JSON text without escaping, so each one must be non-empty
        /// and alphanumeric. Each ID is added with a trailing comma and the last comma is removed:
        /// {"a1","b2"} becomes {"Request":"QueryCard","Data":{"CardList":["a1","b2"]}}. IDs appear
        /// in the HashSet's enumeration order.
        /// </summary>
        private static byte[] CreateRequestData(HashSet<string> cardlist)
        {
            if (cardlist.Count < 1) throw new Exception(MLanguage.Switch("查询列表为空！", "The query list is empty!"));
            StringBuilder sb = new StringBuilder();
            sb.Append(JsonHead);
            for (int i = 0; i < cardlist.Count; i++) {
                string number = cardlist.ElementAt(i);
                if (string.IsNullOrEmpty(number)) throw new Exception(MLanguage.Switch("查询ID为空！", "The query ID is null!"));
                if (!IsEnglishChar(number)) throw new Exception(MLanguage.Switch("查询ID有非法字符：", "The query ID has invalid characters!") + number);
                sb.Append($"\"{number}\"" + ",");
            }
            sb.Remove(sb.Length - 1, 1);
            sb.Append(JsonTrail);
            return Encoding.UTF8.GetBytes(sb.ToString());
        }
        /// <summary>
        /// Returns an empty dictionary without any network traffic when the list is empty. The
        /// result is keyed by the reply's QueryId, so callers look cards up by the ID they sent.
        /// </summary>
        public static Dictionary<string, Iotcard> QueryCardInfo(HashSet<string> cardlist)
        {
            Dictionary<string, Iotcard> result = new Dictionary<string, Iotcard>();
            if (cardlist.Count < 1) return result;
            //发送请求查询服务器信息
            Socket sendSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            byte[] recData;
            try {
            sendSocket.Connect(ServerHost, ServerPort);
            //设置五秒超时
            sendSocket.ReceiveTimeout = 5000;
            // The 5-byte handshake is read fully before anything is sent. The count is added
            // before the zero check, and a receive timeout after 5 s throws a SocketException.
            byte[] linkdata = new byte[5];
            int receiveLength = 0;
            //先接收五个长度的连接数据作为标志
            while (receiveLength < 5) {
                int receiveTime = sendSocket.Receive(linkdata, receiveLength, 5 - receiveLength, SocketFlags.None);
                receiveLength += receiveTime;
                if (receiveTime <= 0) throw new Exception(MLanguage.Switch("连接时远程主机积极拒绝", "The remote host actively rejects the connection"));
            }
            // Takes the current millisecond (0–999) as its second argument, so the header differs
            // from call to call. The first 10 bytes of the result are copied, so it must be at
            // least that long.
            byte[] linkHead = PeltaroEncode.ByteEncrypt(linkdata, DateTime.Now.Millisecond);
            //发送请求，使用UTF8编码
            byte[] jsonData = CreateRequestData(cardlist);
            byte[] lengthArray = BitConverter.GetBytes(jsonData.Length);
            // Header layout: bytes 0–9 come from linkHead, and bytes 10–11 stay zero, which marks
            // type 0 (QueryCard). Bytes 12–15 hold the body length in machine byte order, which is
            // little-endian on x86/x64. A 40-byte body gives a 56-byte packet with 28 00 00 00 at
            // offset 12.
            byte[] sendData = new byte[16 + jsonData.Length];
            Array.Copy(linkHead, 0, sendData, 0, 10);
            Array.Copy(lengthArray, 0, sendData, 12, 4);
            Array.Copy(jsonData, 0, sendData, 16, jsonData.Length);
            sendSocket.Send(sendData);
            //先接收六个长度的回复数据作为标志
            byte[] recTag = new byte[6];
            receiveLength = 0;
            while (receiveLength < 6) {
                int receiveTime = sendSocket.Receive(recTag, receiveLength, 6 - receiveLength, SocketFlags.None);
                receiveLength += receiveTime;
                if (receiveTime <= 0) throw new Exception(MLanguage.Switch("回复时远程主机积极拒绝", "The remote host actively rejects the reply"));
            }
            //最后接收数据
            int recJsonLen = BitConverter.ToInt32(recTag, 2);
            recData = ReceiveReplyBody(sendSocket, recJsonLen);
            } finally {
            sendSocket.Dispose();   //关闭连接
            }
            string json = Encoding.UTF8.GetString(recData);
            //采用json解析回复
            JObject jsonobj = JsonConvert.DeserializeObject<JObject>(json);
            if (jsonobj["Reply"].ToString() != "QueryCard") throw new Exception(MLanguage.Switch("回复信息命令错误！", "The reply message command is incorrect!"));
            JArray valuearry = (jsonobj["Data"]["CardInfo"]) as JArray;
            // Card details are filled only when IsPeltaro is true; otherwise the entry carries
            // just QueryID. A repeated QueryId makes Add throw.
            foreach (JObject item in valuearry) {
                Iotcard card = new Iotcard();
                card.QueryID = item["QueryId"].ToString();
                card.IsPeltaro = Convert.ToBoolean(item["IsPeltaro"]);
                if (card.IsPeltaro) {
                    card.ICCID = item["iccid"].ToString();
                    card.CardNumber = item["msisdn"].ToString();
                    card.State = item["msStatus"].ToString();
                    card.LifeCycle = item["cycle"].ToString();
                    card.ActiveDate = item["activedate"].ToString();
                    card.ExpiredDate = item["expiredate"].ToString();
                    card.ApnStatus = item["apnstatus"].ToString();
                    card.Operators = item["yys"].ToString();
                    card.PkgTotalFlow = Convert.ToDouble(item["pkgtotalflow"]);
                    card.PkgUsedFlow = Convert.ToDouble(item["pkgusedflow"]);
                    card.PkgLeftFlow = Convert.ToDouble(item["pkgleftflow"]);
                    card.FlowUsage = Convert.ToDouble(item["flowusage"]);
                }
                result.Add(card.QueryID, card);
            }
            return result;
        }
        /// <summary>
        /// Returns the address, app ID and app key through the ref parameters, read from the
        /// reply's ServerHost object.
        /// </summary>
        public static void QueryServerInfo(ref string adress, ref string appid, ref string appkey)
        {
            //发送请求查询服务器信息
            Socket sendSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            byte[] recData;
            try {
            sendSocket.Connect(ServerHost, ServerPort);
            //设置五秒超时
            sendSocket.ReceiveTimeout = 5000;
            byte[] linkdata = new byte[5];
            int receiveLength = 0;
            //先接收五个长度的连接数据作为标志
            while (receiveLength < 5) {
                int receiveTime = sendSocket.Receive(linkdata, receiveLength, 5 - receiveLength, SocketFlags.None);
                receiveLength += receiveTime;
                if (receiveTime <= 0) throw new Exception(MLanguage.Switch("连接时远程主机积极拒绝", "The remote host actively rejects the connection"));
            }
            byte[] linkHead = PeltaroEncode.ByteEncrypt(linkdata, DateTime.Now.Millisecond);
            //发送请求，使用UTF8编码
            byte[] jsonData = System.Text.Encoding.UTF8.GetBytes("{\"Request\":\"QueryServerHost\"}");
            byte[] lengthArray = BitConverter.GetBytes(jsonData.Length);
            byte[] sendData = new byte[16 + jsonData.Length];
            Array.Copy(linkHead, 0, sendData, 0, 10);
            // Type byte 0x01 marks the server-info request; byte 10 stays zero.
            sendData[11] = 0x01;
            Array.Copy(lengthArray, 0, sendData, 12, 4);
            Array.Copy(jsonData, 0, sendData, 16, jsonData.Length);
            sendSocket.Send(sendData);
            //先接收六个长度的回复数据作为标志
            byte[] recTag = new byte[6];
            receiveLength = 0;
            while (receiveLength < 6) {
                int receiveTime = sendSocket.Receive(recTag, receiveLength, 6 - receiveLength, SocketFlags.None);
                receiveLength += receiveTime;
                if (receiveTime <= 0) throw new Exception(MLanguage.Switch("回复时远程主机积极拒绝", "The remote host actively rejects the reply"));
            }
            //最后接收数据
            int recJsonLen = BitConverter.ToInt32(recTag, 2);
            recData = ReceiveReplyBody(sendSocket, recJsonLen);
            } finally {
            sendSocket.Dispose();   //关闭连接
            }
            // Unlike the other two replies, this body is decrypted with PeltaroEncode before it
            // is decoded as UTF-8.
            byte[] recDecode = PeltaroEncode.ByteDecrypt(recData);
            string json = Encoding.UTF8.GetString(recDecode);
            //采用json解析回复
            JObject jsonobj = JsonConvert.DeserializeObject<JObject>(json);
            if (jsonobj["Reply"].ToString() != "QueryServerHost") throw new Exception(MLanguage.Switch("回复信息命令错误！", "The reply message command is incorrect!"));
            adress = jsonobj["ServerHost"]["Address"].ToString();
            appid = jsonobj["ServerHost"]["AppId"].ToString();
            appkey = jsonobj["ServerHost"]["AppKey"].ToString();
        }
        /// <summary>
        /// Returns normally on success and throws with a built message otherwise. It waits up to 15
        /// s, longer than the other requests.
        /// </summary>
        public static void ReviveIotCard(string cardnum)
        {
            Socket sendSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            byte[] recData;
            try {
            sendSocket.Connect(ServerHost, ServerPort);
            //设置15秒超时
            sendSocket.ReceiveTimeout = 15000;
            byte[] linkdata = new byte[5];
            int receiveLength = 0;
            //先接收五个长度的连接数据作为标志
            while (receiveLength < 5) {
                int receiveTime = sendSocket.Receive(linkdata, receiveLength, 5 - receiveLength, SocketFlags.None);
                receiveLength += receiveTime;
                if (receiveTime <= 0) throw new Exception(MLanguage.Switch("连接时远程主机积极拒绝", "The remote host actively rejects the connection"));
            }
            byte[] linkHead = PeltaroEncode.ByteEncrypt(linkdata, DateTime.Now.Millisecond);

            //发送请求，使用UTF8编码
            string requestStr = "{\"Request\":\"ReviveNet\",\"CardNumber\":\"" + cardnum + "\"}";
            byte[] jsonData = Encoding.UTF8.GetBytes(requestStr);
            byte[] lengthArray = BitConverter.GetBytes(jsonData.Length);
            byte[] sendData = new byte[16 + jsonData.Length];
            Array.Copy(linkHead, 0, sendData, 0, 10);
            // Type byte 0x02 marks the reactivation request.
            sendData[11] = 0x02;
            Array.Copy(lengthArray, 0, sendData, 12, 4);
            Array.Copy(jsonData, 0, sendData, 16, jsonData.Length);
            sendSocket.Send(sendData);
            //先接收六个长度的回复数据作为标志
            byte[] recTag = new byte[6];
            receiveLength = 0;
            while (receiveLength < 6) {
                int receiveTime = sendSocket.Receive(recTag, receiveLength, 6 - receiveLength, SocketFlags.None);
                receiveLength += receiveTime;
                if (receiveTime <= 0) throw new Exception(MLanguage.Switch("回复时远程主机积极拒绝", "The remote host actively rejects the reply"));
            }
            //最后接收数据
            int recJsonLen = BitConverter.ToInt32(recTag, 2);
            recData = ReceiveReplyBody(sendSocket, recJsonLen);
            } finally {
            sendSocket.Dispose();
            }
            //不需要解密..
            string json = Encoding.UTF8.GetString(recData);
            JObject jsonobj = JsonConvert.DeserializeObject<JObject>(json);
            if (jsonobj["Reply"].ToString() != "ReviveNet") throw new Exception(MLanguage.Switch("回复信息命令错误！", "The reply message command is incorrect!"));
            // Success is recognized only by the marker text inside Data.msg. On any other reply,
            // the code and msg, plus detail when it is non-empty, are joined into the exception
            // message.
            if (jsonobj["Data"]["msg"].ToString().Contains("成功")) return;
            StringBuilder builderEr = new StringBuilder("复机命令执行失败！");
            builderEr.Append("\r\n错误码：" + jsonobj["Data"]["code"].ToString());
            builderEr.Append("\r\n错误类型：" + jsonobj["Data"]["msg"].ToString());
            if (!string.IsNullOrEmpty(jsonobj["Data"]["detail"].ToString())) builderEr.Append("\r\n错误描述：" + jsonobj["Data"]["detail"].ToString());
            throw new Exception(builderEr.ToString());
        }
    }
    /// <summary>
    /// 读取物联网卡信息
    /// </summary>
    public class IotCardRead {
        /// <summary>
        /// Lazily created shared instance; the setter can replace it.
        /// </summary>
        private static IotCardRead _init;
        public static IotCardRead Init
        {
            get
            {
                if (_init == null) {
                    _init = new IotCardRead();
                }
                return _init;
            }
            set
            {
                _init = value;
            }
        }
        private string _mqtthost;
        public string MqttHost
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_mqtthost)) {
                    _mqtthost = ParamLoad.Init.MqttHost;
                }
                return _mqtthost;
            }
        }
        public int MqttPort = 1801;
        /// <summary>
        /// Device ID to card info, rebuilt as a whole by RefreshCardInfo; QueryCardInfoByTeam reads
        /// it.
        /// </summary>
        public Dictionary<string, SimCardShow> UserDevCardInfo = new Dictionary<string, SimCardShow>();
        /// <summary>
        /// Holds the same SimCardShow objects under three kinds of key: device ID, ICCID and card
        /// number. It lets QueryCardInfoById resolve any of them.
        /// </summary>
        private Dictionary<string, SimCardShow> CardInfoMap = new Dictionary<string, SimCardShow>();
        private Dictionary<string, string> DevIdWithName = new Dictionary<string, string>();
        /// <summary>
        /// 刷新设备列表对应的物联网卡信息
        /// </summary>
        public void RefreshCardInfo()
        {
            // Only device IDs exactly 17 characters long are included. The query key is ID plus
            // password, so an ID and password of "123" form a 20-character key, and Substring(0,
            // 17) later recovers the ID. A device ID that appears twice across teams makes
            // DevIdWithName.Add throw.
            DevIdWithName.Clear();
            List<string> alldevlist = new List<string>();
            foreach (var team in UserDoc.Init.DefaultList) {
                foreach (var dev in team.DeviceList) {
                    if (dev.DevID.Length != 17) {
                        continue;
                    }
                    alldevlist.Add(dev.DevID + dev.DevPassWord);
                    DevIdWithName.Add(dev.DevID, dev.DevName);
                }
            }
            List<DevIccidInfo> ediccids = EmqQueryIccid.QueryDeviceList(alldevlist.ToArray());
            Dictionary<string, string> idpwToIccid = new Dictionary<string, string>();
            // If the lookup returns the same ID+password more than once, the first ICCID is kept.
            foreach (var item in ediccids) {
                if (!idpwToIccid.ContainsKey(item.IdPassword)) {
                    idpwToIccid.Add(item.IdPassword, item.ICCID);
                }
            }

            // Empty or non-alphanumeric ICCIDs are dropped here because CreateRequestData would
            // throw on them. If none remain, QueryCardInfo returns an empty dictionary without
            // connecting.
            HashSet<string> postioticcids = new HashSet<string>();
            foreach (var item in ediccids) {
                if (string.IsNullOrEmpty(item.ICCID)) {
                    continue;
                }
                if (!IotCardClient.IsEnglishChar(item.ICCID))
                    continue;
                postioticcids.Add(item.ICCID);
            }
            //发送请求查询信息
            Dictionary<string, Iotcard> iotcardinfo = IotCardClient.QueryCardInfo(postioticcids);
            //填写本次查询的信息
            Dictionary<string, SimCardShow> newdevinfo = new Dictionary<string, SimCardShow>();
            // Three cases: with no linked ICCID, the device gets empty card info. When the server
            // returned the ICCID, the device gets the full card info. When the ICCID is linked but
            // missing from the reply, the device gets empty info that still shows the ICCID.
            foreach (var item in alldevlist) {
                string devid = item.Substring(0, 17);
                string iccid = "";
                if (idpwToIccid.ContainsKey(item)) iccid = idpwToIccid[item];
                //与数据库中关联的ICCID不存在
                if (string.IsNullOrWhiteSpace(iccid)) {
                    SimCardShow simcardinfo = new SimCardShow();
                    simcardinfo.LoadCardInfo(null, devid, DevIdWithName[devid]);
                    newdevinfo.Add(devid, simcardinfo);
                    continue;
                }
                //与数据库中关联的ICCID存在
                if (iotcardinfo.ContainsKey(iccid)) {
                    Iotcard iotcard = iotcardinfo[iccid];
                    SimCardShow simcardinfo = new SimCardShow();
                    simcardinfo.LoadCardInfo(iotcard, devid, DevIdWithName[devid]);
                    newdevinfo.Add(devid, simcardinfo);
                }
                else {
                    SimCardShow simcardinfo = new SimCardShow();
                    simcardinfo.LoadCardInfo(null, devid, DevIdWithName[devid]);
                    simcardinfo.ICCID = iccid;
                    newdevinfo.Add(devid, simcardinfo);
                }
            }
            // UserDevCardInfo is replaced as a whole rather than updated. CardInfoMap is then
            // rebuilt from it.
            UserDevCardInfo = newdevinfo;
            CardInfoMap.Clear();
            foreach (var item in UserDevCardInfo) {
                CardInfoMap.Add(item.Key, item.Value);
                var simcard = item.Value;
                // An ICCID longer than 1 character and a card number longer than 10 are added as
                // extra keys only if not already present, so the earlier device keeps a shared
                // alias.
                if (simcard.ICCID.Length > 1 && !CardInfoMap.ContainsKey(simcard.ICCID)) {
                    CardInfoMap.Add(simcard.ICCID, item.Value);
                }
                if (simcard.CardNumber.Length > 10 && !CardInfoMap.ContainsKey(simcard.CardNumber)) {
                    CardInfoMap.Add(simcard.CardNumber, item.Value);
                }
            }
        }
        /// <summary>
        /// 根据设备队列组查询信息
        /// </summary>
        public List<SimCardShow> QueryCardInfoByTeam(List<string> teaminfo)
        {
            List<SimCardShow> cardlist = new List<SimCardShow>();
            foreach (var tm in UserDoc.Init.DefaultList) {
                if (teaminfo.Contains(tm.TeamName)) {
                    foreach (var dm in tm.DeviceList) {
                        string devid = dm.DevID;
                        if (UserDevCardInfo.ContainsKey(devid)) {
                            cardlist.Add(UserDevCardInfo[devid]);
                        }
                    }
                }
            }
            return cardlist;
        }

        /// <summary>
        /// 根据队列ID查询ICCID
        /// </summary>
        public List<SimCardShow> QueryCardInfoById(List<string> teaminfo)
        {
            HashSet<string> postioticcids = new HashSet<string>();
            Dictionary<string, SimCardShow> postinfomap = new Dictionary<string, SimCardShow>();
            foreach (string item in teaminfo) {
                //关联过的话，取出该设备对应的物联网卡关联信息
                SimCardShow dmCardInfo = new SimCardShow();
                // The cached SimCardShow itself is reused, so the LoadCardInfo call below also
                // updates the entry held in UserDevCardInfo and CardInfoMap.
                if (CardInfoMap.ContainsKey(item)) {
                    dmCardInfo = CardInfoMap[item];
                    bool linked = !string.IsNullOrEmpty(dmCardInfo.ICCID) && IotCardClient.IsEnglishChar(dmCardInfo.ICCID);
                    if (linked) postioticcids.Add(dmCardInfo.ICCID);
                    // A cached entry with no linked ICCID (shown as "--") stays out of the batch
                    // query and is keyed by the input. Two inputs that resolve to the same key,
                    // such as a device ID and that device's ICCID, share one entry.
                    postinfomap[linked ? dmCardInfo.ICCID : item] = dmCardInfo;
                }
                else if (item.Length > 17) {
                    dmCardInfo.LoadCardInfo(null, "--", "--");
                    dmCardInfo.ICCID = item;
                    postioticcids.Add(item);
                    postinfomap[item] = dmCardInfo;
                }
                else {
                    dmCardInfo.LoadCardInfo(null, "--", "--");
                    dmCardInfo.CardNumber = item;
                    postioticcids.Add(item);
                    postinfomap[item] = dmCardInfo;
                }
            }
            //发送请求查询信息
            Dictionary<string, Iotcard> iotcardinfo = IotCardClient.QueryCardInfo(postioticcids);
            // Only replies with IsPeltaro true update their entry. Inputs with no reply, or with
            // IsPeltaro false, are still returned with the placeholder info set above.
            foreach (var item in iotcardinfo) {
                if (postinfomap.ContainsKey(item.Key)) {
                    Iotcard iotcard = item.Value;
                    //假如是未开户的卡片IsXinje为Flase
                    if (iotcard != null && iotcard.IsPeltaro) {
                        postinfomap[item.Key].LoadCardInfo(iotcard);
                    }
                }
            }
            List<SimCardShow> ret = new List<SimCardShow>();
            foreach (var item in postinfomap) {
                ret.Add(item.Value);
            }
            return ret;
        }
    }
}
