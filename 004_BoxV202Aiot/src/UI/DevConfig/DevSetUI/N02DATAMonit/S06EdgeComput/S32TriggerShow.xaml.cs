/*
 * Shows one saved TriggerMode in read-only fields and offers a button that opens it for editing.
 * The constructor sets English labels when needed, keeps the trigger and fills the fields. It
 * turns the saved Type and Condition codes back into the same localized texts the edit page uses.
 * The Modify button then hands that same object to S31TriggerEdit in the shared frame.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BoxV2_02_Aiot.Resource.ControlSelf;
using BoxV2_02_Aiot.Business.ConfigDoc;


namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02DATAMonit.S06EdgeComput
{
    /// <summary>
    /// S32TriggerShow.xaml 的交互逻辑
    /// </summary>
    public partial class S32TriggerShow : Page
    {
        /// <summary>
        /// Kept so the Modify button can pass this exact object on, which opens the edit page in
        /// modify mode.
        /// </summary>
        public TriggerMode TriggerObj = null;
        private string TgType0Cycle = MLanguage.Switch("循环", "Cycle");
        private string TgType1Clock = MLanguage.Switch("定时", "Clock");
        private string TgType2Condition = MLanguage.Switch("条件", "Condition");
        private string TgCdtion1RisingEg = MLanguage.Switch("上升沿", "RisingEdge");
        private string TgCdtion2FailEg = MLanguage.Switch("下降沿", "FailingEdge");
        private string TgCdtion3SetON = MLanguage.Switch("置ON", "Set ON");
        private string TgCdtion4SetOFF = MLanguage.Switch("置OFF", "Set OFF");
        private string TgCdtion5Less = MLanguage.Switch("小于", "Less");
        private string TgCdtion6InRange = MLanguage.Switch("在范围内", "InRange");
        private string TgCdtion7Greater = MLanguage.Switch("大于", "Greater");
        private string TgCdtion8NoEqual = MLanguage.Switch("不等于", "NoEqual");
        private string TgCdtion9OutRange = MLanguage.Switch("超出范围", "OutRange");
        public S32TriggerShow(TriggerMode trigger)
        {
            InitializeComponent();
            LanguangeHint();

            TriggerObj = trigger;
            InitShow(trigger);
        }
        //语言切换
        private void LanguangeHint()
        {
            // The XAML already holds the Chinese texts, so only English needs to override the
            // labels.
            if (MLanguage.IsChinese)
            {

            }
            else
            {
                lbTitle.Content = "Trigger mode info";
                lbTriggerType.Content = "mode：";
                lbTimeSpace.Content = "interval：";
                lbCondition.Content = "Trigger condition configuration";
                lbDataObj.Content = "data object：";
                lbDataObj_Copy.Content = "（addr offset0 - 99900）";
                lbDataType.Content = "data type：";
                label_Copy4.Content = "condition：";
                label_Copy6.Content = "Min Val：";
                label_Copy7.Content = "Max Val：";
                BtnModify.Content = "amend";
            }
        }
        /// <summary>
        /// Maps a saved code to its text, for example "6" to InRange. An unknown or null code shows
        /// an empty box.
        /// </summary>
        private string ConvertTriggerCondition(string condition)
        {
            switch (condition)
            {
                case "1":
                    return TgCdtion1RisingEg;
                case "2":
                    return TgCdtion2FailEg;
                case "3":
                    return TgCdtion3SetON;
                case "4":
                    return TgCdtion4SetOFF;
                case "5":
                    return TgCdtion5Less;
                case "6":
                    return TgCdtion6InRange;
                case "7":
                    return TgCdtion7Greater;
                case "8":
                    return TgCdtion8NoEqual;
                case "9":
                    return TgCdtion9OutRange;
                default:
                    return "";
            }
        }
        private void InitShow(TriggerMode trigger)
        {
            try
            {
                // A null trigger leaves every field empty, and an unknown Type leaves the type box
                // empty. All other fields are filled whatever the type, so a Cycle trigger shows
                // the defaults written for unused fields, such as interval 5 and object M.
                if (trigger != null)
                {
                    if (trigger.Type == "Cycle")
                        tbxTriggerType.Text = TgType0Cycle;
                    else if (trigger.Type == "Clock")
                        tbxTriggerType.Text = TgType1Clock;
                    else if (trigger.Type == "Condition")
                        tbxTriggerType.Text = TgType2Condition;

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
        private void BtnModify_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passing the non-null trigger makes the edit page start in modify mode and change
                // this object in place.
                Page ModifyFunction = new S31TriggerEdit(TriggerObj);
                S30FuncTrigger.WinSelf.framPage.Content = ModifyFunction;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
    }
}
