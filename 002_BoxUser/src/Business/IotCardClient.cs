/*
 * Queries IoT SIM card records from a TCP service and prepares card data for display.
 * EmqQueryIccid.QueryDeviceList opens one socket to QueryHost:QueryPort and sends the identifiers
 * in batches of at most 1,000,000 through QueryDeviceListOnce. Each batch is one framed request
 * and response, scrambled by EncryptBytes and DecryptBytes, and the reply becomes DevIccidInfo
 * pairs. SimCardShow wraps an Iotcard: LoadCardInfo copies its fields into display strings and
 * sets CardObj. The numeric flow values, the UseStata status code, the Visibility flags and the
 * sort keys are all recomputed from these on each read.
 */
using System.ComponentModel;

namespace BoxUser.Business
{
    using System.Data;
    using System.IO;
    using System.Text;
    using System.Net.Sockets;
    using System.Security.Cryptography;
    using System;
    using System.Net.NetworkInformation;
    using System.Windows;
    using System.Collections.Generic;
    using System.Windows.Documents;

    /// <summary>
    /// 物联网卡操作-用于查询物联网卡当月流量、使用状态、归属地、SIM卡信息等
    /// </summary>
    public class EmqQueryIccid
    {
        /// <summary>
        /// Port paired with QueryHost; a value of 0 makes QueryDeviceList throw before connecting.
        /// </summary>
        public static int QueryPort = 1801;
        /// <summary>
        /// Cache behind QueryHost; it is public, so an assigned non-blank host is used instead of
        /// the configured one.
        /// </summary>
        public static string _queryhost;

        /// <summary>
        /// Reverses EncryptBytes: the last byte is the key, and each other byte is XORed with it
        /// and then bit-inverted, so the result is one byte shorter. Example: 0xAE with key 0x10
        /// gives 0xBE, then 0x41. An empty input asks for a negative array size and throws.
        /// </summary>
        static byte[] DecryptBytes(byte[] sourcebyt)
        {
            byte[] destbyt = new byte[sourcebyt.Length - 1];
            byte sendByt = sourcebyt[destbyt.Length];
            for (int i = 0; i < destbyt.Length; i++)
            {
                byte tmpByt = (byte)(sourcebyt[i] ^ sendByt);//先异或操作再反码
                destbyt[i] = (byte)~tmpByt;
            }
            return destbyt;
        }

        /// <summary>
        /// Inverts each byte and then XORs it with one random key byte, which is appended at the
        /// end. Next's upper bound is exclusive, so the key is 0 to 254. Example: 0x41 becomes 0xBE
        /// after inversion, and XOR with key 0x10 gives 0xAE.
        /// </summary>
        static byte[] EncryptBytes(byte[] sourcebyt)
        {
            byte[] destbyt = new byte[sourcebyt.Length + 1];
            Random rd = new Random();
            byte sendByt = (byte)rd.Next(0, 255);
            destbyt[sourcebyt.Length] = sendByt;
            for (int i = 0; i < sourcebyt.Length; i++)
            {
                byte tmpByt = (byte)~sourcebyt[i];//原始数据先反码
                destbyt[i] = (byte)(tmpByt ^ sendByt);
            }
            return destbyt;
        }

        /// <summary>
        /// Reads the host from BasePublicLib.Data.ParamLoad.Init.MqttHost the first time it is
        /// needed and caches it. While the value stays null or whitespace, it is re-read on every
        /// access.
        /// </summary>
        public static string QueryHost
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_queryhost))
                {
                    _queryhost = BasePublicLib.Data.ParamLoad.Init.MqttHost;
                }
                return _queryhost;
            }
        }

        /// <summary>
        /// 查询制定ICCID或IMSI列表的物联网卡
        /// </summary>
        /// <param name="devlist">IOT卡ICCID列表</param>
        /// <returns>设备列表</returns>
        public static List<DevIccidInfo> QueryDeviceList(string[] devlist)
        {
            List<DevIccidInfo> list = new List<DevIccidInfo>();
            // Null or empty input returns an empty list without opening a connection.
            if (devlist == null || devlist.Length == 0)
                return list;
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // The finally closes the socket on every path, including the early return for small
            // lists and any exception raised by a batch.
            try
            {
            if (string.IsNullOrEmpty(QueryHost) || QueryPort == 0)
                throw new Exception( MLanguage.Switch( "查询ICCID信息前，需要先对服务器连接信息赋值", "Before querying ICCID information, you need to assign a value to the server connection information"));
            // The receive timeout of 600,000 ms (ten minutes) is set after connecting and applies
            // to each Receive call of every batch.
            socket.Connect(QueryHost, QueryPort);
            socket.ReceiveTimeout = 600000;
            int pagesize = 10000;
            // Up to 1,000,000 identifiers go in one request. Example: 2,500,000 gives flag 2 full
            // batches starting at 0 and 1,000,000, then a 500,000 remainder starting at 2,000,000.
            // All batches are sent in order over the same socket.
            if (devlist.Length <= 1000000)
            {
                return QueryDeviceListOnce(devlist, socket);
            }
            int flag = devlist.Length / 1000000;
            int tmpFreeNum = devlist.Length % 1000000;
            for (int j = 0; j < flag; j++)
            {
                string[] tempdevice = new string[1000000];
                Array.Copy(devlist, j * 1000000, tempdevice, 0, tempdevice.Length);
                List<DevIccidInfo> tmpList = QueryDeviceListOnce(tempdevice, socket);
                list.AddRange(tmpList);
            }
            if (tmpFreeNum > 0)
            {
                string[] tempdevice = new string[tmpFreeNum];
                Array.Copy(devlist, flag * 1000000, tempdevice, 0, tempdevice.Length);
                List<DevIccidInfo> tmpList = QueryDeviceListOnce(tempdevice, socket);
                list.AddRange(tmpList);
            }
            return list;
            }
            finally
            {
                socket.Close();
            }
        }

        /// <summary>
        /// Sends one request and reads its whole response before returning, so successive calls on
        /// a shared socket stay paired. Identifiers are joined with ';', and devlist must not be
        /// empty, because removing the trailing separator from an empty builder throws.
        /// </summary>
        static List<DevIccidInfo> QueryDeviceListOnce(string[] devlist, Socket socket)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string dev in devlist)
            {
                sb.Append(dev + ";");
            }
            sb.Remove(sb.Length - 1, 1);//移除最后一个;号
            byte[] b = EncryptBytes(Encoding.UTF8.GetBytes(sb.ToString()));
            // Frame: byte 0 is 1, bytes 1 to 4 hold the payload length plus 1 in BitConverter
            // (machine) byte order, byte 5 is 1, then the scrambled payload. Example: "a;b;c" is 5
            // UTF-8 bytes and 6 after EncryptBytes, so the field holds 7 and the frame is 12
            // bytes.
            byte[] byt_len = BitConverter.GetBytes(b.Length + 1);
            byte[] tcpData = new byte[b.Length + 6];
            tcpData[0] = 1;
            Array.Copy(byt_len, 0, tcpData, 1, 4);
            tcpData[5] = 1;
            Array.Copy(b, 0, tcpData, 6, b.Length);
            socket.Send(tcpData);

            // Receive may return fewer bytes than requested, so the loop reads until all 5 header
            // bytes arrive. A return of 0 means the peer closed the connection and raises an
            // error.
            byte[] headdata = new byte[5];
            int accepted = 0;
            while (accepted < 5)
            {
                int tmp = socket.Receive(headdata, accepted, 5 - accepted, SocketFlags.None);
                accepted += tmp;
                if (!(tmp > 0))
                    throw new Exception( MLanguage.Switch("查询ICCID信息时发生TCP连接断开错误！", "A TCP connection disconnection error occurred when ICCID information was queried. Procedure") );
            }
            // Header byte 4 is a status code; any non-zero value aborts, with the code appended to
            // the message.
            if (headdata[4] != 0)
                throw new Exception( MLanguage.Switch( "查询ICCID信息时返回错误码", "An error code is displayed when ICCID information is queried") + headdata[4].ToString());
            // The length field counts the status byte, so the body is one byte shorter. Example: a
            // field of 101 means 100 body bytes, the last of which is the key used by
            // DecryptBytes.
            int flag = BitConverter.ToInt32(headdata, 0) - 1;
            byte[] bodydata = new byte[flag];
            accepted = 0;
            while (accepted < flag)
            {
                int tmp = socket.Receive(bodydata, accepted, flag - accepted, SocketFlags.None);
                accepted += tmp;
                if (!(tmp > 0))
                    throw new Exception( MLanguage.Switch( "查询ICCID信息时发生TCP连接断开错误！", "A TCP connection disconnection error occurred when ICCID information was queried. Procedure") );
            }
            byte[] destbyts = DecryptBytes(bodydata);
            string devInfo = null;
            devInfo = Encoding.UTF8.GetString(destbyts);
            // The reply holds ';'-separated "first:second" entries. Entries that do not split into
            // exactly two parts, including an empty reply or extra colons, are skipped, so the
            // list can be shorter than the request.
            string[] info = devInfo.Split(';');
            List<DevIccidInfo> list = new List<DevIccidInfo>();
            foreach (string s in info)
            {
                var temp = s.Split(':');
                if (temp.Length != 2)
                    continue;
                DevIccidInfo dii = new DevIccidInfo();
                dii.IdPassword = temp[0];
                dii.ICCID = temp[1];
                list.Add(dii);
            }
            return list;
        }
    }

    //物联网信息
    public class DevIccidInfo
    {
        /// <summary>
        /// 密码标记
        /// </summary>
        public string IdPassword { get; set; }
        /// <summary>
        /// 物联网卡编号
        /// </summary>
        public string ICCID { get; set; }
    }

    /// <summary>
    /// 流量显示类
    /// </summary>
    public class SimCardShow: INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for IsSelected, the only property here whose setter raises
        /// PropertyChanged.
        /// </summary>
        bool selected;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name only when a handler is attached.
        /// </summary>
        public void Notify(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string BoxId
        {
            get;
            set;
        }

        public string BoxName
        {
            get;
            set;
        }

        public bool IsSelected
        {
            get { return selected; }
            set { selected = value; Notify("IsSelected"); }
        }

        //0:非本厂卡  1：正常   2：到期  3：流量已耗尽  4：即将到期 5:即将耗尽
        public int UseStata {
            // Checks run in order and the first match wins: expired, then flow used up, then under
            // 7 days to expiry, then under 20% flow left. Only own cards get codes 1 to 5, and the
            // rest get 0. An unparseable ExpiredDate becomes DateTime's default, which is in the
            // past, so the card reports 2. Example: 100 of 500 left with 30 days to go gives 0.2,
            // not below 0.2, so the code is 1.
            get
            {
                if (PeltaroCard == "是")
                {
                    if ((DateTime.Now - ExpiredDateTime).TotalSeconds >= 0)
                    {
                        return 2;
                    }
                    else if (PkgUsedFlowNum >= PkgTotalFlowNum)
                    {
                        return 3;
                    }
                    else if ((ExpiredDateTime - DateTime.Now).TotalDays < 7)
                    {
                        return 4;
                    }
                    else if ((PkgLeftFlowNum / PkgTotalFlowNum) < 0.2)
                    {
                        return 5;
                    }
                    else
                    {
                        return 1;
                    }
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Each of these six Visibility properties is Visible for exactly one UseStata code, so
        /// exactly one status indicator shows. Hidden still reserves layout space, and every read
        /// recomputes UseStata.
        /// </summary>
        public Visibility NoPeltaroVisiable
        {
            get
            {
                if (UseStata == 0)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
        }

        public Visibility NormalVisiable
        {
            get
            {
                if (UseStata == 1)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
        }

        public Visibility IsDueVisiable
        {
            get
            {
                if (UseStata == 2)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
        }

        public Visibility IsExcelVisiable
        {
            get
            {
                if (UseStata == 3)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
        }

        public Visibility BeDueVisiable
        {
            get
            {
                if (UseStata == 4)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
        }

        public Visibility BeExcelVisiable
        {
            get
            {
                if (UseStata == 5)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
        }

        /// <summary>
        /// True only for own cards, the same condition UseStata uses to leave code 0.
        /// </summary>
        public bool IsEnableEdit
        {
            get
            {
                if (!string.IsNullOrEmpty(PeltaroCard) && PeltaroCard == "是")
                    return true;
                else
                    return false;
            }
        }

        public string PeltaroCard { get; set; }
        /// <summary>
        /// 物联网卡编号
        /// </summary>
        public string ICCID { get; set; }
        /// <summary>
        /// 物联网卡卡号
        /// </summary>
        public string CardNumber { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Statue { get; set; }
        /// <summary>
        /// 日流量
        /// </summary>
        public string FlowUsage { get; set; }
        /// <summary>
        /// 累计使用流量
        /// </summary>
        public string PkgUsedFlow { get; set; }
        /// <summary>
        /// 获取已用流量值
        /// </summary>
        public double PkgUsedFlowNum {
            // Converts CardObj's used-flow text to a double; a null CardObj or text that Convert
            // cannot parse gives 0.
            get
            {
                try
                {
                    if (CardObj == null) return 0;
                    return Convert.ToDouble(CardObj.ShowPkgUsedFlow);
                }
                catch
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// 总量
        /// </summary>
        public string PkgTotalFlow { get; set; }
        /// <summary>
        /// 获取总流量值
        /// </summary>
        public double PkgTotalFlowNum {
            // Same rule as PkgUsedFlowNum, applied to the total flow; 0 also keeps UseStata's
            // ratio check from being reached, since used >= total matches first.
            get
            {
                try
                {
                    if (CardObj == null) return 0;
                    return Convert.ToDouble(CardObj.ShowPkgTotalFlow);
                }
                catch
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// 剩余
        /// </summary>
        public string PkgLeftFlow { get; set; }
        /// <summary>
        /// 获取剩余流量值
        /// </summary>
        public double PkgLeftFlowNum {
            // Same rule as PkgUsedFlowNum, applied to the remaining flow.
            get
            {
                try
                {
                    if (CardObj == null) return 0;
                    return Convert.ToDouble(CardObj.ShowPkgLeftFlow);
                }
                catch
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// 生命周期
        /// </summary>
        public string LifeCycle { get; set; }
        /// <summary>
        /// 激活日期
        /// </summary>
        public string ActiveDate { get; set; }
        /// <summary>
        /// 到期日期
        /// </summary>
        public string ExpiredDate { get; set; }
        /// <summary>
        /// 到期日期_日期格式
        /// </summary>
        public DateTime ExpiredDateTime {
            get
            {
                try
                {
                    // DateTime.Parse uses the current culture. The "--" placeholder, null and any
                    // unparseable text return new DateTime() (the minimum value) instead of
                    // throwing.
                    return DateTime.Parse(ExpiredDate);
                }
                catch
                {
                    return new DateTime();
                }
            }
        }
        /// <summary>
        /// APN状态
        /// </summary>
        public string ApnStatus { get; set; }
        /// <summary>
        /// 运营商
        /// </summary>
        public string Operators { get; set; }
        /// <summary>
        /// 物联网数据对象
        /// </summary>
        public Iotcard CardObj { get; set; }
        /// <summary>
        /// 添加排序
        /// </summary>
        public int AddSort { get; set; }
        /// <summary>
        /// 默认排序
        /// </summary>
        public int DefaultSort {
            // Puts each status in its own band, so an ascending sort orders codes 0, 1, 5, 4, 3,
            // 2. Expiry bands add whole days since expiry, truncated toward zero; flow bands add
            // the negated remaining flow. Example: AddSort 5 and expiry in 2.6 days give 5 +
            // 30,000,000 + (-2) = 30,000,003. Bands stay apart only while these additions stay
            // below 10,000,000.
            get
            {
                switch (UseStata)
                {
                    case 0:
                        return AddSort;
                    case 1:
                        return AddSort + 10000000;
                    case 2:
                        return AddSort + 50000000 + (int)(DateTime.Now - ExpiredDateTime).TotalDays;
                    case 3:
                        return AddSort + 40000000 + (int)(-PkgLeftFlowNum);
                    case 4:
                        return AddSort + 30000000 + (int)(DateTime.Now - ExpiredDateTime).TotalDays;
                    case 5:
                        return AddSort + 20000000 + (int)(-PkgLeftFlowNum);
                    default:
                        return AddSort;
                }
            }
        }
        /// <summary>
        /// 流量使用量上升排序
        /// </summary>
        public int FlowUpSort {
            // Uses the same bands as DefaultSort, but AddSort is ignored outside code 0.
            // Subtracting the remaining flow puts cards with more flow left first. Example: a
            // normal card with 250.7 left gives 10,000,000 - 250 = 9,999,750.
            get
            {
                switch (UseStata)
                {
                    case 0:
                        return AddSort;
                    case 1:
                        return 10000000 - (int)PkgLeftFlowNum;
                    case 2:
                        return 50000000 - (int)PkgLeftFlowNum;
                    case 3:
                        return 40000000 - (int)PkgLeftFlowNum;
                    case 4:
                        return 30000000 - (int)PkgLeftFlowNum;
                    case 5:
                        return 20000000 - (int)PkgLeftFlowNum;
                    default:
                        return AddSort;
                }
            }
        }
        /// <summary>
        /// 流量使用量下降排序
        /// </summary>
        public int FlowDownSort {
            // Mirror of FlowUpSort: adding the remaining flow puts cards with less flow left first
            // within each band.
            get
            {
                switch (UseStata)
                {
                    case 0:
                        return AddSort;
                    case 1:
                        return 10000000 + (int)PkgLeftFlowNum;
                    case 2:
                        return 50000000 + (int)PkgLeftFlowNum;
                    case 3:
                        return 40000000 + (int)PkgLeftFlowNum;
                    case 4:
                        return 30000000 + (int)PkgLeftFlowNum;
                    case 5:
                        return 20000000 + (int)PkgLeftFlowNum;
                    default:
                        return AddSort;
                }
            }
        }
        /// <summary>
        /// 过期时间上升排序
        /// </summary>
        public int ExpireUpSort {
            get
            {
                // Days are counted from today's midnight, so a card expired 3 days ago gets band +
                // 3 and one expiring in 3 days gets band - 3, with fractions truncated.
                int TotalDays = (int)(DateTime.Now.Date - ExpiredDateTime).TotalDays;
                switch (UseStata)
                {
                    case 0:
                        return AddSort;
                    case 1:
                        return 10000000 + TotalDays;
                    case 2:
                        return 50000000 + TotalDays;
                    case 3:
                        return 40000000 + TotalDays;
                    case 4:
                        return 30000000 + TotalDays;
                    case 5:
                        return 20000000 + TotalDays;
                    default:
                        return AddSort;
                }
            }
        }
        /// <summary>
        /// 过期时间下降排序
        /// </summary>
        public int ExpireDownSort {
            get
            {
                // The subtraction is reversed from ExpireUpSort, so within a band the cards
                // expiring furthest in the future sort last.
                int TotalDays = (int)(ExpiredDateTime - DateTime.Now.Date).TotalDays;
                switch (UseStata)
                {
                    case 0:
                        return AddSort;
                    case 1:
                        return 10000000 + TotalDays;
                    case 2:
                        return 50000000 + TotalDays;
                    case 3:
                        return 40000000 + TotalDays;
                    case 4:
                        return 30000000 + TotalDays;
                    case 5:
                        return 20000000 + TotalDays;
                    default:
                        return AddSort;
                }
            }
        }

        /// <summary>
        /// Sets the box identity first, then fills the card fields through the single-argument
        /// overload.
        /// </summary>
        public void LoadCardInfo(Iotcard iotcard, string boxid, string boxname)
        {
            BoxId = boxid;
            BoxName = boxname;
            LoadCardInfo(iotcard);
        }

        public void LoadCardInfo(Iotcard iotcard)
        {
            // Own cards copy the card's display texts with a " M" unit suffix. LifeCycle codes 1
            // to 3 and operator codes CM, CT and UN map to labels, with a fallback label for any
            // other value.
            if (iotcard != null && iotcard.IsPeltaro)
            {
                PeltaroCard = "是";
                ICCID = iotcard.ICCID;
                CardNumber = iotcard.CardNumber;
                Statue = iotcard.ShowState;
                FlowUsage = iotcard.ShowFlowUsage + " M";
                PkgUsedFlow = iotcard.ShowPkgUsedFlow + " M";
                PkgTotalFlow = iotcard.ShowPkgTotalFlow + " M";
                PkgLeftFlow = iotcard.ShowPkgLeftFlow + " M";
                if (iotcard.LifeCycle == "1") LifeCycle = "测试期";
                else if (iotcard.LifeCycle == "2") LifeCycle = "沉默期";
                else if (iotcard.LifeCycle == "3") LifeCycle = "正式期";
                else LifeCycle = "其它期";
                ActiveDate = iotcard.ActiveDate;
                ExpiredDate = iotcard.ExpiredDate;
                ApnStatus = iotcard.ApnStatus;
                if (iotcard.Operators == "CM") Operators = "移动";
                else if (iotcard.Operators == "CT") Operators = "电信";
                else if (iotcard.Operators == "UN") Operators = "联通";
                else Operators = "其它";
            }
            else
            {
                // Other cards, and a null iotcard, get the "--" placeholder in every display
                // field.
                PeltaroCard = "否";
                ICCID = "--";
                CardNumber = "--";
                if (iotcard != null)
                {
                    // QueryID length decides where it shows: 19 or 20 characters go to ICCID, 17
                    // leaves both fields as "--", and any other length goes to CardNumber.
                    if (iotcard.QueryID.Length == 19 || iotcard.QueryID.Length == 20)
                        ICCID = iotcard.QueryID;
                    else if (iotcard.QueryID.Length == 17)
                        ;
                    else
                        CardNumber = iotcard.QueryID;
                }
                Statue = "--";
                FlowUsage = "--";
                PkgUsedFlow = "--";
                PkgTotalFlow = "--";
                PkgLeftFlow = "--";
                LifeCycle = "--";
                ActiveDate = "--";
                ExpiredDate = "--";
                ApnStatus = "--";
                Operators = "--";
            }
            // CardObj is assigned last on both paths. The numeric flow properties, and everything
            // derived from them, read it; a null card leaves them at 0.
            CardObj = iotcard;
        }
    }
}
