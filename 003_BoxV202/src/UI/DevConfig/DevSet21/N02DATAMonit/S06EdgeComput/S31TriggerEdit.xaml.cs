/*
 * Lets the user add a new trigger or edit an existing one, choosing periodic, timed or
 * register-conditional triggering, and writes the result into a TriggerMode object. The
 * constructor stores the object, and InitShow fills the combo boxes. Their selection handlers
 * enable or disable the interval box and the condition grid, and refill the data type and
 * condition lists for the chosen data object. On OK, CheckValueRange validates the input by
 * throwing, SetValueToObj copies the controls into the object, and the object is then added to or
 * refreshed in the trigger list on S30FuncTrigger.WinSelf. Cancel returns the frame to the last
 * shown trigger page.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit.S06EdgeComput
{
    /// <summary>
    /// S31TriggerEdit.xaml 的交互逻辑
    /// </summary>
    public partial class S31TriggerEdit : Page
    {
        /// <summary>
        /// A null trigger puts the page in add mode; otherwise the given object is edited in place.
        /// </summary>
        public S31TriggerEdit(Business.ConfigDoc.Config21.TriggerMode trigger)
        {
            InitializeComponent();

            TgInitObj = trigger;

            // If filling the controls throws, the error is shown as a hint and the page is still
            // created.
            try
            {
                InitShow();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Object that SetValueToObj writes into; in add mode InitShow replaces the null value with
        /// a new TriggerMode.
        /// </summary>
        private Business.ConfigDoc.Config21.TriggerMode TgInitObj;

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Display texts of the three trigger types. The combo box holds these same strings and
        /// every type test compares SelectedItem text with them, so items and comparisons must both
        /// come from these fields.
        /// </summary>
        string TgType0Cycle = MLanguage.Switch("循环", "Cycle");
        string TgType1Clock = MLanguage.Switch("定时", "Clock");
        string TgType2Condition = MLanguage.Switch("条件", "Condition");
        /// <summary>
        /// Enables the interval box only for Clock and the condition grid only for Condition;
        /// disabled controls keep their values, which SetValueToObj then ignores for the other
        /// types.
        /// </summary>
        private void cmbxTriggerType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (cmbxTriggerType.SelectedItem.ToString() == TgType1Clock)
                {
                    nbxTimeSpace.IsEnabled = true;
                }
                else
                {
                    nbxTimeSpace.IsEnabled = false;
                }

                if (cmbxTriggerType.SelectedItem.ToString() == TgType2Condition)
                {
                    gridCondition.IsEnabled = true;
                }
                else
                {
                    gridCondition.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Condition texts in code order 1 to 9: the first four apply to M and the last five to D
        /// and SD; SelectTriggerCondition and SetValueToObj rely on this numbering.
        /// </summary>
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
        /// Rebuilds the data type and condition lists for the chosen data object and selects the
        /// first entry of each. M offers only BOOL with the four edge and on/off conditions and
        /// disables the type and min/max grid. D offers seven value types and SD three, both with
        /// the five compare conditions. Items are added in code order, so an item's index plus 1
        /// (M) or plus 5 (D, SD) gives its stored code.
        /// </summary>
        private void cmbxDataObj_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Clearing first keeps items from the previous data object out of the lists; a
                // data object other than M, D or SD leaves both lists empty.
                cmbxDataType.Items.Clear();
                cmbxCondition.Items.Clear();

                if (cmbxDataObj.SelectedItem.ToString() == "M")
                {
                    cmbxDataType.Items.Add("BOOL");

                    cmbxCondition.Items.Add(TgCdtion1RisingEg);
                    cmbxCondition.Items.Add(TgCdtion2FailEg);
                    cmbxCondition.Items.Add(TgCdtion3SetON);
                    cmbxCondition.Items.Add(TgCdtion4SetOFF);

                    cmbxDataType.SelectedIndex = 0;
                    cmbxCondition.SelectedIndex = 0;
                    gridRegEdit.IsEnabled = false;
                }

                if (cmbxDataObj.SelectedItem.ToString() == "D")
                {
                    cmbxDataType.Items.Add("INT16U");
                    cmbxDataType.Items.Add("INT16S");
                    cmbxDataType.Items.Add("INT32U");
                    cmbxDataType.Items.Add("INT32S");
                    cmbxDataType.Items.Add("Float");
                    cmbxDataType.Items.Add("Double");
                    cmbxDataType.Items.Add("INT64S");

                    cmbxCondition.Items.Add(TgCdtion5Less);
                    cmbxCondition.Items.Add(TgCdtion6InRange);
                    cmbxCondition.Items.Add(TgCdtion7Greater);
                    cmbxCondition.Items.Add(TgCdtion8NoEqual);
                    cmbxCondition.Items.Add(TgCdtion9OutRange);

                    cmbxDataType.SelectedIndex = 0;
                    cmbxCondition.SelectedIndex = 0;
                    gridRegEdit.IsEnabled = true;
                }

                if (cmbxDataObj.SelectedItem.ToString() == "SD")
                {
                    cmbxDataType.Items.Add("INT16U");
                    cmbxDataType.Items.Add("INT32U");
                    cmbxDataType.Items.Add("Float");

                    cmbxCondition.Items.Add(TgCdtion5Less);
                    cmbxCondition.Items.Add(TgCdtion6InRange);
                    cmbxCondition.Items.Add(TgCdtion7Greater);
                    cmbxCondition.Items.Add(TgCdtion8NoEqual);
                    cmbxCondition.Items.Add(TgCdtion9OutRange);

                    cmbxDataType.SelectedIndex = 0;
                    cmbxCondition.SelectedIndex = 0;
                    gridRegEdit.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Validation runs before the object is written, so a thrown range error leaves TgInitObj
        /// untouched and is shown by the catch below.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                CheckValueRange();

                SetValueToObj();

                // In add mode the new object is appended to the list and selected.
                if (IsModify == false)
                {
                    S30FuncTrigger.WinSelf.TriggerList.Add(TgInitObj);

                    S30FuncTrigger.WinSelf.lbxList.SelectedItem = TgInitObj;
                }
                else
                {
                    // In edit mode the object was already changed in place, so the list is rebound
                    // to regenerate its items with the new values, and then the previous selection
                    // is restored.
                    var oldCmd = S30FuncTrigger.WinSelf.lbxList.SelectedItem;
                    S30FuncTrigger.WinSelf.lbxList.ItemsSource = null;
                    S30FuncTrigger.WinSelf.lbxList.ItemsSource = S30FuncTrigger.WinSelf.TriggerList;

                    // A null previous selection is treated as the trigger having been deleted
                    // during editing; the user is told and returned to the last shown page.
                    if (oldCmd != null)
                    {
                        S30FuncTrigger.WinSelf.lbxList.SelectedItem = oldCmd;
                    }
                    else
                    {
                        MsgHint.Show(MLanguage.Switch("当前触发条件已被删除，请重新添加！", "The current trigger condition has been deleted, please add again!"));
                        if (S30FuncTrigger.WinSelf.LastTgSHowPage != null)
                        {
                            S30FuncTrigger.WinSelf.framPage.Content = S30FuncTrigger.WinSelf.LastTgSHowPage;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Leaves the object unchanged and returns to the last shown trigger page; with no such
        /// page the button does nothing.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (S30FuncTrigger.WinSelf.LastTgSHowPage != null)
                {
                    S30FuncTrigger.WinSelf.framPage.Content = S30FuncTrigger.WinSelf.LastTgSHowPage;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// True when an existing trigger was passed in; BtnOK_Click uses it to choose between
        /// adding and refreshing.
        /// </summary>
        public bool IsModify { get; set; }

        /// <summary>
        /// Adds the items and default values first, then selects items. Each selection raises the
        /// handlers above, which enable the controls and fill the type and condition lists. The
        /// defaults are an interval of 5, an offset of 0 and limits of 0 to 9999.
        /// </summary>
        private void InitShow()
        {
            lbTitle.Content = MLanguage.Switch("添加触发方式", "Add Trigger Object");
            cmbxTriggerType.Items.Add(TgType0Cycle);
            cmbxTriggerType.Items.Add(TgType1Clock);
            cmbxTriggerType.Items.Add(TgType2Condition);
            cmbxDataObj.Items.Add("M");
            cmbxDataObj.Items.Add("D");
            cmbxDataObj.Items.Add("SD");

            nbxTimeSpace.Text = "5";
            nbxDataOff.Text = "0";
            dbxMinValue.Text = "0";
            dbxMaxValue.Text = "9999";

            cmbxTriggerType.SelectedIndex = 0;
            cmbxDataObj.SelectedIndex = 0;
            cmbxDataType.SelectedIndex = 0;
            cmbxCondition.SelectedIndex = 0;

            if (TgInitObj != null)
            {
                IsModify = true;
                lbTitle.Content = MLanguage.Switch("修改触发方式", "Modify Trigger Object");
                // The stored type is one of the fixed words Cycle, Clock or Condition, independent
                // of the display text.
                if (TgInitObj.Type == "Cycle") cmbxTriggerType.SelectedIndex = 0;
                else if (TgInitObj.Type == "Clock")
                {
                    cmbxTriggerType.SelectedIndex = 1;
                    nbxTimeSpace.Number = TgInitObj.Time;
                }
                else if (TgInitObj.Type == "Condition")
                {
                    // Selecting the data object first refills the type and condition lists, so
                    // ValueType and Condition can be found among their items only after this line.
                    cmbxTriggerType.SelectedIndex = 2;
                    cmbxDataObj.SelectedItem = TgInitObj.ObjType;
                    nbxDataOff.Number = TgInitObj.ObjOffest;
                    cmbxDataType.SelectedItem = TgInitObj.ValueType;
                    dbxMinValue.Text = TgInitObj.MinValue;
                    dbxMaxValue.Text = TgInitObj.MaxValue;

                    SelectTriggerCondition(TgInitObj.Condition);
                }
            }
            else
            {
                // Cancel is disabled while the function has no triggers, so the first trigger
                // cannot be cancelled from this page.
                TgInitObj = new Business.ConfigDoc.Config21.TriggerMode();
                IsModify = false;
                if (AddFunction.WinSelf.FunctionObj.Triggers.Count < 1)
                {
                    BtnCancel.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Maps a stored code 1 to 9 back to its condition text and selects it; an unknown code
        /// leaves the current selection in place.
        /// </summary>
        private void SelectTriggerCondition(string condition)
        {
            switch (condition)
            {
                case "1": cmbxCondition.SelectedItem = TgCdtion1RisingEg; break;

                case "2": cmbxCondition.SelectedItem = TgCdtion2FailEg; break;

                case "3": cmbxCondition.SelectedItem = TgCdtion3SetON; break;

                case "4": cmbxCondition.SelectedItem = TgCdtion4SetOFF; break;

                case "5": cmbxCondition.SelectedItem = TgCdtion5Less; break;

                case "6": cmbxCondition.SelectedItem = TgCdtion6InRange; break;

                case "7": cmbxCondition.SelectedItem = TgCdtion7Greater; break;

                case "8": cmbxCondition.SelectedItem = TgCdtion8NoEqual; break;

                case "9": cmbxCondition.SelectedItem = TgCdtion9OutRange; break;


            }
        }

        /// <summary>
        /// Throws a message for the first invalid input; Cycle triggers need no checks. For Clock
        /// the interval must lie in 1 to 65535, and for Condition the offset must lie in 0 to
        /// 99900.
        /// </summary>
        private void CheckValueRange()
        {
            if (cmbxTriggerType.SelectedItem.ToString() == TgType1Clock)
            {
                if (nbxTimeSpace.Number < 1 || nbxTimeSpace.Number > 65535)
                {
                    throw new Exception("时间间隔取值不在正常范围内！");
                }

            }
            else if (cmbxTriggerType.SelectedItem.ToString() == TgType2Condition)
            {
                if (nbxDataOff.Number < 0 || nbxDataOff.Number > 99900)
                {
                    throw new Exception("数据对象地址偏移不在正常范围内！");
                }

                // Min and max are parsed as the chosen value type and must satisfy min <= max; any
                // parse error, overflow or reversed range is rethrown as one message. For example,
                // INT16U with min -1 fails in Convert.ToUInt16, and Float with min 10 and max 5
                // fails the comparison. BOOL has no case, so limits for M are not checked.
                try
                {
                    switch (cmbxDataType.SelectedItem.ToString())
                    {
                        case "INT16U":
                            UInt16 val1 = System.Convert.ToUInt16(dbxMinValue.Text);
                            UInt16 val2 = System.Convert.ToUInt16(dbxMaxValue.Text);
                            if (val1 > val2) throw new Exception();
                            break;

                        case "INT16S":
                            Int16 val3 = System.Convert.ToInt16(dbxMinValue.Text);
                            Int16 val4 = System.Convert.ToInt16(dbxMaxValue.Text);
                            if (val3 > val4) throw new Exception();
                            break;

                        case "INT32U":
                            UInt32 val5 = System.Convert.ToUInt32(dbxMinValue.Text);
                            UInt32 val6 = System.Convert.ToUInt32(dbxMaxValue.Text);
                            if (val5 > val6) throw new Exception();
                            break;

                        case "INT32S":
                            Int32 val7 = System.Convert.ToInt32(dbxMinValue.Text);
                            Int32 val8 = System.Convert.ToInt32(dbxMaxValue.Text);
                            if (val7 > val8) throw new Exception();
                            break;

                        case "Float":
                            float val9 = System.Convert.ToSingle(dbxMinValue.Text);
                            float val10 = System.Convert.ToSingle(dbxMaxValue.Text);
                            if (val9 > val10) throw new Exception();
                            break;

                        case "Double":
                            double val11 = System.Convert.ToDouble(dbxMinValue.Text);
                            double val12 = System.Convert.ToDouble(dbxMaxValue.Text);
                            if (val11 > val12) throw new Exception();
                            break;

                        case "INT64S":
                            Int64 val13 = System.Convert.ToInt64(dbxMinValue.Text);
                            Int64 val14 = System.Convert.ToInt64(dbxMaxValue.Text);
                            if (val13 > val14) throw new Exception();
                            break;

                    }
                }
                catch (Exception)
                {
                    throw new Exception("最大最小值取值不符合规范！");
                }


                if (cmbxTriggerType.SelectedIndex < 0) throw new Exception("触发方式没有选择！");
                if (cmbxDataObj.SelectedIndex < 0) throw new Exception("数据对象没有选择！");
                if (cmbxDataType.SelectedIndex < 0) throw new Exception("数据类型没有选择！");
                if (cmbxCondition.SelectedIndex < 0) throw new Exception("触发条件没有选择！");
            }
        }

        /// <summary>
        /// Resets every field to its default first, so fields that the chosen type does not use are
        /// stored as defaults rather than stale values; a Cycle trigger is saved with Time 5,
        /// ObjType M and condition 1.
        /// </summary>
        private void SetValueToObj()
        {
            TgInitObj.Time = 5;
            TgInitObj.ObjType = "M";
            TgInitObj.ObjOffest = 0;
            TgInitObj.ValueType = "BOOL";
            TgInitObj.Condition = "1";
            TgInitObj.MinValue = "0";
            TgInitObj.MaxValue = "9999";

            if (cmbxTriggerType.SelectedItem.ToString() == TgType0Cycle)
            {
                TgInitObj.Type = "Cycle";

            }
            else if (cmbxTriggerType.SelectedItem.ToString() == TgType1Clock)
            {
                TgInitObj.Type = "Clock";
                TgInitObj.Time = (int)nbxTimeSpace.Number;


            }
            else if (cmbxTriggerType.SelectedItem.ToString() == TgType2Condition)
            {
                TgInitObj.Type = "Condition";
                // The Text of a non-editable ComboBox is the selected item's text, so ObjType and
                // ValueType receive item strings such as D and INT32S.
                TgInitObj.ObjType = cmbxDataObj.Text;
                TgInitObj.ObjOffest = (int)nbxDataOff.Number;
                TgInitObj.ValueType = cmbxDataType.Text;

                // The code is the condition index offset by the start of its group: for M, index 2
                // (Set ON) gives 3; for D or SD, index 1 (InRange) gives 6. Limits are stored only
                // for D and SD; M keeps 0 and 9999.
                if (TgInitObj.ObjType == "M")
                {
                    TgInitObj.Condition = (cmbxCondition.SelectedIndex + 1).ToString();
                }
                else
                {
                    TgInitObj.Condition = (cmbxCondition.SelectedIndex + 5).ToString();

                    TgInitObj.MinValue = dbxMinValue.Text;
                    TgInitObj.MaxValue = dbxMaxValue.Text;
                }
            }
        }
    }
}
