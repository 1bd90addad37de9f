/*
 * Shows one TriggerMode read-only. The constructor keeps the object, and InitShow copies its
 * fields into disabled or read-only boxes, turning the stored type word and condition code into
 * display text. The Modify button opens S31TriggerEdit on the same object in the shared frame.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit.S06EdgeComput
{
    /// <summary>
    /// S32TriggerShow.xaml 的交互逻辑
    /// </summary>
    public partial class S32TriggerShow : Page
    {
        public S32TriggerShow(Business.ConfigDoc.Config21.TriggerMode trigger)
        {
            InitializeComponent();

            TriggerObj = trigger;

            InitShow(trigger);
        }

        /// <summary>
        /// Object shown here and handed to the edit page, which writes its changes into it.
        /// </summary>
        public Business.ConfigDoc.Config21.TriggerMode TriggerObj;

        string TgType0Cycle = MLanguage.Switch("循环", "Cycle");
        string TgType1Clock = MLanguage.Switch("定时", "Clock");
        string TgType2Condition = MLanguage.Switch("条件", "Condition");
        string TgCdtion1RisingEg = MLanguage.Switch("上升沿", "RisingEdge");
        string TgCdtion2FailEg = MLanguage.Switch("下降沿", "FailingEdge");
        string TgCdtion3SetON = MLanguage.Switch("置ON", "Set ON");
        string TgCdtion4SetOFF = MLanguage.Switch("置OFF", "Set OFF");
        string TgCdtion5Less = MLanguage.Switch("小于", "Less");
        string TgCdtion6InRange = MLanguage.Switch("在范围内", "InRange");
        string TgCdtion7Greater = MLanguage.Switch("大于", "Greater");
        string TgCdtion8NoEqual = MLanguage.Switch("不等于", "NoEqual");
        string TgCdtion9OutRange = MLanguage.Switch("超出范围", "OutRange");

        /// <summary>
        /// Inverse of the numbering used when saving: codes 1 to 4 are the M conditions and 5 to 9
        /// are the register comparisons; any other code, including null, shows as an empty string.
        /// </summary>
        private string ConvertTriggerCondition(string condition)
        {
            switch (condition)
            {
                case "1": return TgCdtion1RisingEg;
                case "2": return TgCdtion2FailEg;
                case "3": return TgCdtion3SetON;
                case "4": return TgCdtion4SetOFF;
                case "5": return TgCdtion5Less;
                case "6": return TgCdtion6InRange;
                case "7": return TgCdtion7Greater;
                case "8": return TgCdtion8NoEqual;
                case "9": return TgCdtion9OutRange;
                default: return "";

            }
        }


        /// <summary>
        /// Every field is shown whatever the type, so unused fields display whatever values the
        /// object holds for them. An unknown type word leaves the type box empty, and a null
        /// trigger leaves all boxes empty.
        /// </summary>
        private void InitShow(Business.ConfigDoc.Config21.TriggerMode trigger)
        {
            try
            {
                if (trigger != null)
                {
                    if (trigger.Type == "Cycle") tbxTriggerType.Text = TgType0Cycle;
                    else if (trigger.Type == "Clock") tbxTriggerType.Text = TgType1Clock;
                    else if (trigger.Type == "Condition") tbxTriggerType.Text = TgType2Condition;

                    tbxTimeSpace.Text = trigger.Time.ToString();

                    tbxDataObj.Text = trigger.ObjType;
                    tbxDataOff.Text = trigger.ObjOffest.ToString();
                    tbxDataType.Text = trigger.ValueType;
                    tbxCondition.Text = ConvertTriggerCondition(trigger.Condition);

                    tbxMinValue.Text = trigger.MinValue;
                    tbxMaxValue.Text = trigger.MaxValue;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }


        }

        /// <summary>
        /// Replaces the frame content with an edit page for this same object, so confirming there
        /// changes it in place.
        /// </summary>
        private void BtnModify_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                S31TriggerEdit winTrigger = new S31TriggerEdit(TriggerObj);
                S30FuncTrigger.WinSelf.framPage.Content = winTrigger;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }


    }
}
