/*
 * Holds one gateway's SIM card as display strings for a bindable list, filled from an Iotcard by
 * LoadCardInfo. A card with IsPeltaro set gets formatted values. Anything else, including a null
 * card, gets "--" placeholders, with the query ID placed in ICCID or CardNumber according to its
 * length.
 */
using System.ComponentModel;

namespace BoxV2_02_Aiot.Business
{
    public class SimCardShow : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void Notify(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string BoxId { get; set; }
        public string BoxName { get; set; }
        private bool selected;
        /// <summary>
        /// Only IsSelected raises PropertyChanged. The other properties change silently, so a bound
        /// view does not update by itself after LoadCardInfo.
        /// </summary>
        public bool IsSelected {
            get { return this.selected; }
            set {
                this.selected = value;
                this.Notify("IsSelected");
            }
        }
        /// <summary>
        /// Returns true only when the last LoadCardInfo used a card with IsPeltaro set, since only
        /// that branch writes "是". A fresh instance with no card loaded returns false.
        /// </summary>
        public bool IsEnableEdit
        {
            get
            {
                if (!string.IsNullOrEmpty(PeltaroCard) && PeltaroCard == "是")
                    return true;
                return false;
            }
        }

        public string PeltaroCard { get; set; }
        public string ICCID { get; set; }
        public string CardNumber { get; set; }
        public string Statue { get; set; }
        public string FlowUsage { get; set; }
        public string PkgUsedFlow { get; set; }
        public string PkgTotalFlow { get; set; }
        public string PkgLeftFlow { get; set; }
        public string LifeCycle { get; set; }
        public string ActiveDate { get; set; }
        public string ExpiredDate { get; set; }
        public string ApnStatus { get; set; }
        public string Operators { get; set; }


        /// <summary>
        /// Stores the box identity and then fills the card fields. The single-argument overload
        /// leaves BoxId and BoxName unchanged.
        /// </summary>
        public void LoadCardInfo(Iotcard iotcard, string boxid, string boxname)
        {
            this.BoxId = boxid;
            this.BoxName = boxname;
            this.LoadCardInfo(iotcard);
        }

        public void LoadCardInfo(Iotcard iotcard)
        {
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

                // Unknown or null cycle codes show as "其它期" rather than "--", so every card in
                // this branch gets a label.
                if (iotcard.LifeCycle == "1") LifeCycle = "测试期";
                else if (iotcard.LifeCycle == "2") LifeCycle = "沉默期";
                else if (iotcard.LifeCycle == "3") LifeCycle = "正式期";
                else LifeCycle = "其它期";

                ActiveDate = iotcard.ActiveDate;
                ExpiredDate = iotcard.ExpiredDate;
                ApnStatus = iotcard.ApnStatus;
                // Two-letter operator codes map to display names. Anything else, including null,
                // becomes "其它".
                if (iotcard.Operators == "CM") Operators = "移动";
                else if (iotcard.Operators == "CT") Operators = "电信";
                else if (iotcard.Operators == "UN") Operators = "联通";
                else Operators = "其它";
            }
            else
            {
                PeltaroCard = "否";
                ICCID = "--";
                CardNumber = "--";
                if (iotcard != null)
                {
                    // The query ID is placed by length alone. With 19 or 20 characters it fills
                    // ICCID, with 17 both fields stay "--", and any other length fills CardNumber,
                    // so "12345678901" (11 characters) shows as the card number.
                    if (iotcard.QueryID.Length == 19 || iotcard.QueryID.Length == 20)
                        ICCID = iotcard.QueryID;
                    else if (iotcard.QueryID.Length != 17)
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
        }


       
    }
}
