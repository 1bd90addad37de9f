/*
 * Lets the user create or edit one TriggerMode. The constructor fills the controls either from the
 * given trigger or, when it is null, from defaults with a fresh object. The selection handlers
 * switch which inputs are live and which data types and conditions are offered. On OK,
 * CheckValueRange validates the inputs and throws a message on bad values, then SetValueToObj
 * writes them into the trigger. The trigger is then appended to
 * S30FuncTrigger.WinSelf.TriggerList, or, in modify mode, the list box is rebound to show the
 * in-place changes. Combo items are compared by their localized text, while the saved Type and
 * Condition use fixed codes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SolvoTec.Resource.ControlSelf;
using SolvoTec.Resource;
using SolvoTec.Business.ConfigDoc;
using SolvoTec.Business;

namespace SolvoTec.UI.DevConfig.DevSetUI.N02DATAMonit.S06EdgeComput
{
    /// <summary>
    /// S31TriggerEdit.xaml 的交互逻辑
    /// </summary>
    public partial class S31TriggerEdit : Page
    {
        /// <summary>
        /// The trigger being edited. A null from the caller means add mode, and InitShow then
        /// replaces it with a new TriggerMode that OK fills and inserts.
        /// </summary>
        private TriggerMode TgInitObj = null;
        /// <summary>
        /// Each localized text serves both as a combo item and as the key the handlers compare
        /// SelectedItem against. Both sides come from the same field, so they match in either
        /// language.
        /// </summary>
        private string TgType0Cycle = MLanguage.Switch("循环", "Cycle");
        private string TgType1Clock = MLanguage.Switch("定时", "Clock");
        private string TgType2Condition = MLanguage.Switch("条件", "Condition");
        /// <summary>
        /// Condition texts are numbered in code order: 1 to 4 are offered for M, and 5 to 9 for D
        /// and SD. The saved Condition code is the position within this sequence.
        /// </summary>
        private string TgCdtion1RisingEg = MLanguage.Switch("上升沿", "RisingEdge");
        private string TgCdtion2FailEg = MLanguage.Switch("下降沿", "FailingEdge");
        private string TgCdtion3SetON = MLanguage.Switch("置ON","Set ON");
        private string TgCdtion4SetOFF = MLanguage.Switch("置OFF","Set OFF");
        private string TgCdtion5Less = MLanguage.Switch("小于", "Less");
        private string TgCdtion6InRange = MLanguage.Switch("在范围内","InRange");
        private string TgCdtion7Greater = MLanguage.Switch("大于","Greater");
        private string TgCdtion8NoEqual = MLanguage.Switch("不等于","NoEqual");
        private string TgCdtion9OutRange = MLanguage.Switch("超出范围","OutRange");
        /// <summary>
        /// InitializeComponent must run before InitShow, which touches the named controls. Any
        /// error while filling them is shown as a message and the page still opens.
        /// </summary>
        public S31TriggerEdit(TriggerMode trigger)
        {
            InitializeComponent();
            TgInitObj = trigger;
            try
            {          
                InitShow();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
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
        /// Enables the interval box only for Clock and the condition grid only for Condition, so a
        /// Cycle trigger has both disabled. This also runs when InitShow sets SelectedIndex, which
        /// keeps the enabled state in step on load.
        /// </summary>
        private void cmbxTriggerType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (cmbxTriggerType.SelectedItem.ToString() == TgType0Cycle)
                {

                }
                else
                {

                }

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
        /// Rebuilds the data type and condition lists for the chosen object; clearing first keeps
        /// items from piling up across changes. InitShow relies on this running when it sets
        /// cmbxDataObj, so the saved type and condition exist in the lists before it selects them.
        /// </summary>
        private void cmbxDataObj_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                cmbxDataType.Items.Clear();
                cmbxCondition.Items.Clear();
                // M takes only BOOL and the four edge or on/off conditions, and gridRegEdit (type,
                // min, max) is disabled because no range applies.
                if (cmbxDataObj.SelectedItem.ToString() == "M")
                {
                    cmbxDataType.Items.Add("BOOL");

                    cmbxCondition.Items.Add(TgCdtion1RisingEg);
                    cmbxCondition.Items.Add(TgCdtion2FailEg);
                    cmbxCondition.Items.Add(TgCdtion3SetON);
                    cmbxCondition.Items.Add(TgCdtion4SetOFF);

                    cmbxDataType.SelectedIndex= 0;
                    cmbxCondition.SelectedIndex= 0;


                    gridRegEdit.IsEnabled = false;
                }
                // D offers seven numeric types and the five comparison conditions; SD offers three
                // types with the same conditions.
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
                    cmbxCondition.SelectedIndex= 0;

                    gridRegEdit.IsEnabled = true;
                }
                if(cmbxDataObj.SelectedItem.ToString() == "SD")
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
                    cmbxCondition.SelectedIndex= 0;

                    gridRegEdit.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Validation runs first and throws before SetValueToObj, so invalid input leaves the
        /// trigger unchanged and only shows the message from the catch below.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //检查数据有效性
                CheckValueRange();
                //写入变量
                SetValueToObj();
                //插入数据
                if (!IsModify)
                {
                    // Add mode appends the new object to the shared list and selects it in
                    // lbxList.
                    S30FuncTrigger.WinSelf.TriggerList.Add(TgInitObj);

                    //更新选择
                    S30FuncTrigger.WinSelf.lbxList.SelectedItem = TgInitObj;
                }
                else
                {
                    //记录之前选择
                    object SelectTemp = S30FuncTrigger.WinSelf.lbxList.SelectedItem;

                    //更新显示数据
                    S30FuncTrigger.WinSelf.lbxList.ItemsSource = null;
                    // Setting ItemsSource to null and back makes lbxList regenerate its items, so
                    // fields changed in place on the existing object appear. This also drops the
                    // selection, which is why SelectTemp is saved first.
                    S30FuncTrigger.WinSelf.lbxList.ItemsSource = S30FuncTrigger.WinSelf.TriggerList;

                    //恢复之前选择
                    if (SelectTemp != null)
                    {
                        S30FuncTrigger.WinSelf.lbxList.SelectedItem = SelectTemp;
                    }
                    else
                    {
                        // A null previous selection is taken to mean the edited trigger was
                        // removed from the list. The user is told, and the frame returns to the
                        // last shown page if one is recorded.
                        MsgHint.Show(MLanguage.Switch("当前触发条件已被删除，请重新添加！", "The current trigger condition has been deleted, please add again!"));

                        //返回之前跳转的页面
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
        /// Returns the frame to the last shown page; when none is recorded, the click does nothing.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //返回之前跳转的页面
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
        /// Set by InitShow to true when a trigger was passed in. This makes BtnOK refresh the list
        /// instead of appending.
        /// </summary>
        public bool IsModify { get; set; }
        //Method function
        private void InitShow()
        {
            // Fills labels in the current language, then combo items and defaults, then overlays
            // an existing trigger's values. The overlay must come last because it selects from
            // those items and overwrites those defaults.
            lbTitle.Content = MLanguage.Switch("添加触发方式", "Add Trigger Object");
            lbTriggerType.Content = MLanguage.Switch("触发方式：", "mode：");
            lbTimeSpace.Content = MLanguage.Switch("时间间隔：", "interval：");
            lbCondition.Content = MLanguage.Switch("触发条件配置", "Trigger condition configuration");
            lbDataObj.Content = MLanguage.Switch("数据对象：", "data object：");
            lbDataObj_Copy.Content = MLanguage.Switch("（对象地址偏移0-99900）", "（addr offset0-99900）");
            lbDataType.Content = MLanguage.Switch("数据类型：", "data type：");
            label_Copy4.Content = MLanguage.Switch("触发条件：", "condition：");
            label_Copy6.Content = MLanguage.Switch("最小值：", "Min Val：");
            label_Copy7.Content = MLanguage.Switch("最大值：", "Max Val：");
            BtnOK.Content = MLanguage.Switch("确定", "OK");
            BtnCancel.Content = MLanguage.Switch("取消", "cancel");

            cmbxTriggerType.Items.Add(TgType0Cycle);
            cmbxTriggerType.Items.Add(TgType1Clock);
            cmbxTriggerType.Items.Add(TgType2Condition);

            cmbxDataObj.Items.Add("M");
            cmbxDataObj.Items.Add("D");
            cmbxDataObj.Items.Add("SD");

            // Defaults for a new trigger are interval 5, offset 0 and range 0 to 9999. These match
            // the values SetValueToObj writes for unused fields.
            nbxTimeSpace.Text = "5";
            nbxDataOff.Text = "0";
            dbxMinValue.Text = "0";
            dbxMaxValue.Text = "9999";

            // Selecting index 0 runs both SelectionChanged handlers: Cycle disables the interval
            // and condition inputs, and M fills the type and condition lists.
            cmbxTriggerType.SelectedIndex = 0;
            cmbxDataObj.SelectedIndex= 0;
            cmbxDataType.SelectedIndex= 0;
            cmbxCondition.SelectedIndex = 0;

            if (TgInitObj != null)
            {
                IsModify = true;

                lbTitle.Content = MLanguage.Switch("修改触发方式", "Modify Trigger Object");

                // Only the inputs of the saved type are loaded; Cycle needs nothing beyond the
                // selection.
                if (TgInitObj.Type == "Cycle")
                    cmbxTriggerType.SelectedIndex = 0;
                else if (TgInitObj.Type == "Clock")
                {
                    cmbxTriggerType.SelectedIndex = 1;
                    nbxTimeSpace.Number = TgInitObj.Time;
                }
                else if (TgInitObj.Type == "Condition")
                {
                    cmbxTriggerType.SelectedIndex = 2;

                    // Order matters here: choosing the object first rebuilds the type and
                    // condition lists, so the saved type and condition can then be selected. For
                    // example, ObjType "D", ValueType "Float" and Condition "6" end with Float and
                    // InRange selected.
                    cmbxDataObj.SelectedItem = TgInitObj.ObjType;
                    nbxDataOff.Number = TgInitObj.ObjOffest;
                    cmbxDataType.SelectedItem = TgInitObj.ValueType;
                    SelectTriggerCondition(TgInitObj.Condition);
                    dbxMinValue.Text = TgInitObj.MinValue;
                    dbxMaxValue.Text = TgInitObj.MaxValue;
                }
            }
            else
            {
                // Add mode starts from a fresh TriggerMode, which SetValueToObj fills on OK.
                TgInitObj = new TriggerMode();

                IsModify = false;

                // When the function being edited has no triggers yet, Cancel is disabled, so it
                // cannot be used to leave this page.
                if(AddFunction.WinSelf.FunctionObj.Triggers.Count < 1)
                {
                    BtnCancel.IsEnabled=false;
                }
            }
        }
        //TriggerCondition
        private void SelectTriggerCondition(string condition)
        {
            // Reverses the code mapping in SetValueToObj, turning a saved code 1 to 9 into the
            // matching combo text. An unknown code leaves the current selection unchanged.
            switch (condition)
            {
                case "1":
                    cmbxCondition.SelectedItem = TgCdtion1RisingEg;
                    break;
                case "2":
                    cmbxCondition.SelectedItem = TgCdtion2FailEg;
                    break;
                case "3":
                    cmbxCondition.SelectedItem = TgCdtion3SetON;
                    break;
                case "4":
                    cmbxCondition.SelectedItem = TgCdtion4SetOFF;
                    break;
                case "5":
                    cmbxCondition.SelectedItem = TgCdtion5Less;
                    break;
                case "6":
                    cmbxCondition.SelectedItem = TgCdtion6InRange;
                    break;
                case "7":
                    cmbxCondition.SelectedItem = TgCdtion7Greater;
                    break;
                case "8":
                    cmbxCondition.SelectedItem = TgCdtion8NoEqual;
                    break;
                case "9":
                    cmbxCondition.SelectedItem = TgCdtion9OutRange;
                    break;
            }
        }
        private void CheckValueRange()
        {
            // Only the inputs of the selected trigger type are checked, and Cycle has nothing to
            // check. The interval must be 1 to 65535.
            if (cmbxTriggerType.SelectedItem.ToString() == TgType1Clock)
            {
                if (nbxTimeSpace.Number < 1 || nbxTimeSpace.Number > 65535)
                {
                    throw new Exception("时间间隔取值不在正常范围内！");
                }
            }
            else if (cmbxTriggerType.SelectedItem.ToString() == TgType2Condition)
            {
                // The offset range 0 to 99900 is the same range the hint label shows.
                if (nbxDataOff.Number < 0 || nbxDataOff.Number > 99900)
                {
                    throw new Exception("数据对象地址偏移不在正常范围内！");
                }

                //检查输入的最大最小值是否正确
                try
                {
                    // Min and max are parsed as the selected data type, so text outside that
                    // type's range or format throws, as does min above max. Every such failure is
                    // rethrown below as one message. For example, INT16U with min "-1" fails, and
                    // Float with min 10 and max 5 fails. BOOL has no case, so M skips this check.
                    switch (cmbxDataType.SelectedItem.ToString())
                    {
                        case "INT16U": { ushort MinValue = Convert.ToUInt16(dbxMinValue.Text); ushort MaxValue = Convert.ToUInt16(dbxMaxValue.Text); if (MinValue > MaxValue) throw new Exception(); }
                            break;
                        case "INT16S": { short MinValue = Convert.ToInt16(dbxMinValue.Text); short MaxValue = Convert.ToInt16(dbxMaxValue.Text); if (MinValue > MaxValue) throw new Exception(); }
                            break;
                        case "INT32U": { uint MinValue = Convert.ToUInt32(dbxMinValue.Text); uint MaxValue = Convert.ToUInt32(dbxMaxValue.Text); if (MinValue > MaxValue) throw new Exception(); }
                            break;
                        case "INT32S": { int MinValue = Convert.ToInt32(dbxMinValue.Text); int MaxValue = Convert.ToInt32(dbxMaxValue.Text); if (MinValue > MaxValue) throw new Exception(); }
                            break;
                        case "Float": { float MinValue = Convert.ToSingle(dbxMinValue.Text); float MaxValue = Convert.ToSingle(dbxMaxValue.Text); if (MinValue > MaxValue) throw new Exception(); }
                            break;
                        case "Double": { Double MinValue = Convert.ToDouble(dbxMinValue.Text); Double MaxValue = Convert.ToDouble(dbxMaxValue.Text); if (MinValue > MaxValue) throw new Exception(); }
                            break;
                        case "INT64S": { Int64 MinValue = Convert.ToInt64(dbxMinValue.Text); Int64 MaxValue = Convert.ToInt64(dbxMaxValue.Text); if (MinValue > MaxValue) throw new Exception(); }
                            break;
                    }
                }
                catch (Exception)
                {
                    throw new Exception("最大最小值取值不符合规范！");
                }
                if (cmbxTriggerType.SelectedIndex < 0)
                    throw new Exception("触发方式没有选择！");
                if (cmbxDataObj.SelectedIndex < 0)
                    throw new Exception("数据对象没有选择！");
                if (cmbxDataType.SelectedIndex < 0)
                    throw new Exception("数据类型没有选择！");
                if (cmbxCondition.SelectedIndex < 0)
                    throw new Exception("触发条件没有选择！");
            }
        }
        /// <summary>
        /// Every field is reset to its default first, so fields the chosen type does not use hold
        /// fixed values rather than leftovers from an earlier type. Only what the type needs is
        /// then written. Type is saved as a fixed English code whatever the UI language.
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

                // ObjType and ValueType take the combo display text. These are the same literal
                // strings InitShow selects when the trigger is reloaded.
                TgInitObj.ObjType = cmbxDataObj.Text;
                TgInitObj.ObjOffest = (int)nbxDataOff.Number;
                TgInitObj.ValueType = cmbxDataType.Text;
                // Condition is saved as a code. For M, list index 0 to 3 becomes 1 to 4; for other
                // objects, index 0 to 4 becomes 5 to 9, so D with Greater at index 2 gives "7".
                // Min and max are kept only for D and SD.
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
