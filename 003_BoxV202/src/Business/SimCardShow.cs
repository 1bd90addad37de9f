/*
 * Holds one gateway's SIM card details as display strings for a bindable row, filled from an
 * Iotcard by LoadCardInfo. A card that is null or not flagged IsPeltaro gets "--" placeholders.
 * IsEnableEdit follows from the PeltaroCard text that LoadCardInfo writes. Only IsSelected raises
 * PropertyChanged, so the other values must be set before the row is bound or the view is re-read.
 */
using System.ComponentModel;

namespace BoxV2_02.Business
{
    public class SimCardShow : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name and does nothing when no handler is attached.
        /// </summary>
        public void Notify(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string BoxId { get; set; }
        public string BoxName { get; set; }

        private bool selected = false;
        public bool IsSelected
        {
            get
            {
                return selected;
            }
            set
            {
                selected = value;
                Notify("IsSelected");
            }
        }
        /// <summary>
        /// Computed on each get, and true only when LoadCardInfo has set PeltaroCard to "是". It
        /// changes only when the card is reloaded, and no change notification is raised for it.
        /// </summary>
        public bool IsEnableEdit
        {
            get
            {
                if (!string.IsNullOrEmpty(this.PeltaroCard) && this.PeltaroCard == "是")
                    return true;
                else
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
        public void LoadCardInfo(Iotcard iotcard,string boxid, string boxname)
        {
            this.BoxId = boxid;
            this.BoxName = boxname;
            LoadCardInfo(iotcard);
        }

       /// <summary>
       /// Every branch overwrites all display fields, so reloading a row never leaves values from
       /// an earlier card.
       /// </summary>
       public void LoadCardInfo(Iotcard iotcard)
        {
            if (iotcard != null && iotcard.IsPeltaro)
            {
             
                this.PeltaroCard = "是";
                this.ICCID = iotcard.ICCID;
                this.CardNumber = iotcard.CardNumber;
                this.Statue = iotcard.ShowState;
                // Each of the four flow values is the Show* text with " M" appended and no other
                // change.
                this.FlowUsage = iotcard.ShowFlowUsage + " M";
                this.PkgUsedFlow = iotcard.ShowPkgUsedFlow + " M";
                this.PkgTotalFlow = iotcard.ShowPkgTotalFlow + " M";
                this.PkgLeftFlow = iotcard.ShowPkgLeftFlow + " M";
                // LifeCycle codes "1", "2" and "3" map to fixed labels, and any other value, null
                // included, falls to the last label.
                if (iotcard.LifeCycle == "1") this.LifeCycle = "测试期";
                else if (iotcard.LifeCycle == "2") this.LifeCycle = "沉默期";
                else if (iotcard.LifeCycle == "3") this.LifeCycle = "正式期";
                else this.LifeCycle = "其它期";
                this.ActiveDate = iotcard.ActiveDate;
                this.ExpiredDate = iotcard.ExpiredDate;
                this.ApnStatus = iotcard.ApnStatus;
                // Operator codes are compared exactly, so "cm" in lower case lands in the fallback
                // label.
                if (iotcard.Operators == "CM")this.Operators = "移动";
                else if (iotcard.Operators == "CT") this.Operators = "电信";
                else if (iotcard.Operators == "UN") this.Operators = "联通";
                else this.Operators = "其它";
            }
            else
            {
                this.PeltaroCard = "否";
                this.ICCID = "--";
                this.CardNumber = "--";
                if (iotcard!=null)
                {
                    // QueryID must be non-null here. A 19- or 20-character id is shown as the
                    // ICCID, and a 17-character id leaves CardNumber at "--". Any other length
                    // goes to CardNumber, so an 11-character id is shown as the card number while
                    // ICCID stays "--".
                    if (iotcard.QueryID.Length == 19 || iotcard.QueryID.Length == 20)
                        this.ICCID = iotcard.QueryID;
                      else if (iotcard.QueryID.Length == 17)
                        this.CardNumber = "--";
                      else
                        this.CardNumber = iotcard.QueryID;
                }        
                this.Statue = "--";
                this.FlowUsage = "--";
                this.PkgUsedFlow = "--";
                this.PkgTotalFlow = "--";
                this.PkgLeftFlow = "--";
                this.LifeCycle = "--";
                this.ActiveDate = "--";
                this.ExpiredDate = "--";
                this.ApnStatus = "--";
                this.Operators = "--";
            }
        }
    }

}
