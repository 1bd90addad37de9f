/*
 * Holds one SIM card's status and data-usage record from the card server, along with display forms
 * of it. ParseJsonInfo builds a record from one JSON card object, using the same keys that
 * IotCardClient.QueryCardInfo reads. SimCardShow.LoadCardInfo later reads the Show* properties.
 * The flow display properties divide the raw value by 1024 and format it with two decimals, so a
 * PkgTotalFlow of 1536 shows as "1.50".
 */
using Newtonsoft.Json.Linq;
using System;

namespace SolvoTec.Business
{
    /// <summary>
    /// 查询到的物联卡信息
    /// </summary>
    public class Iotcard
    {
        /// <summary>
        /// 查询ID
        /// </summary>
        public string QueryID { get; set; }
        /// <summary>
        /// 查询ID是否为自有物联卡
        /// </summary>
        public bool IsPeltaro { get; set; }
        /// <summary>
        /// ICCID号
        /// </summary>
        public string ICCID { get; set; }
        /// <summary>
        /// 卡号码
        /// </summary>
        public string CardNumber { get; set; }
        /// <summary>
        /// 状态(0:库存,1:待激活,2:正常,3:停机,4:销号,5:其它,6:测试)
        /// </summary>
        public string State { get; set; }
        /// <summary>
        /// 库存-状态-显示为字符串
        /// </summary>
        public string ShowState
        {
            get
            {
                // Maps the numeric state code, held as a string, to its label, so State "3" gives
                // "停机". The comparison is exact, so " 3" or a null State falls to the default and
                // shows as an empty string.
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
        /// <summary>
        /// 卡片生命周期(1:测试期,2:沉默期,3:正式期)
        /// </summary>
        public string LifeCycle { get; set; }
        public string ActiveDate { get; set; }
        public string ExpiredDate { get; set; }
        public string ApnStatus { get; set; }
        /// <summary>
        /// 运营商
        /// </summary>
        public string Operators { get; set; }
        /// <summary>
        /// 套餐总流量
        /// </summary>
        public double PkgTotalFlow { get; set; }
        /// <summary>
        /// 套餐总流量MB
        /// </summary>
        public string ShowPkgTotalFlow { get { return (PkgTotalFlow / 1024.0).ToString("0.00"); } }
        /// <summary>
        /// 当月消耗总流量
        /// </summary>
        public double PkgUsedFlow { get; set; }
        /// <summary>
        /// 当月消耗总流量MB
        /// </summary>
        public string ShowPkgUsedFlow { get { return (PkgUsedFlow / 1024.0).ToString("0.00"); } }
        /// <summary>
        /// 当月剩余总流量
        /// </summary>
        public double PkgLeftFlow { get; set; }
        /// <summary>
        /// 当月剩余总流量MB
        /// </summary>
        public string ShowPkgLeftFlow { get { return (PkgLeftFlow / 1024.0).ToString("0.00"); } }
        /// <summary>
        /// 已使用总流量
        /// </summary>
        public double FlowUsage { get; set; }
        /// <summary>
        /// 已使用总流量MB
        /// </summary>
        public string ShowFlowUsage { get { return (FlowUsage / 1024.0).ToString("0.00"); } }


        /// <summary>
        /// Builds a record only from the server's key names. QueryID is never set here and stays
        /// null, so a caller that keys records by QueryID must fill it itself.
        /// </summary>
        public static Iotcard ParseJsonInfo(JObject cardjobj)
        {
            Iotcard iotcard = new Iotcard();
            // The indexer returns null for a missing key, so ToString on any absent text field
            // throws NullReferenceException and no partial record is returned.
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

            // This is always true here, which makes SimCardShow.LoadCardInfo show every field
            // instead of "--" placeholders.
            iotcard.IsPeltaro = true;
            return iotcard;
        }
    }
}
