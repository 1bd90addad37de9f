/*
 * Edits one existing FMObject: the constructor stores it, Window_Loaded copies its fields into the
 * controls, and OK writes the controls back into that same object. The width and display-format
 * buttons follow the same enabling rules as the add dialog. The stored type and scale strings are
 * matched against exactly the strings that GetObjtype and GetShowScale produce. Cancel only hides
 * the window and leaves the object as it was.
 */
using System.Windows;
using System.Windows.Controls;
using BoxV2_02_Aiot.Business.ConfigDoc;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02DATAMonit
{
    /// <summary>
    /// 修改监控对象
    /// </summary>
    public partial class ModifyFMObj : Window
    {

        #region 多语言-------------------------------------
        /// <summary>
        /// 多语言设置
        /// </summary>
        void LanguangeHint()
        {

            // Only a non-Chinese setting replaces the XAML captions; this dialog has no count
            // field, so there is no count label to translate.
            if (MLanguage.IsChinese) { return; }
            Title = "Monitor object modify";
            lbtitle.Content = "MonitObject：  ";
            lbMoshi.Content = "Monitor Mode";
            rdoBit.Content = "Bit";
            rdoWord.Content = "Word";
            rdoDWord.Content = "DWord";
            rdoDDWord.Content = "QWord";
            rdoFloat.Content = "Float";
            rdoDouble.Content = "Double";
            lbShowMoshi.Content = "Show Mode";
            rdoDec.Content = "Decimal";
            rdoBin.Content = "Binary";
            rdoHex.Content = "Hex";
            rdoOtc.Content = "Octal";
            rdoUns.Content = "Unsigned";
            btnCancel.Content="Cancel";
            btnOK.Content="OK";
        }
        #endregion ----------------------------------------
        /// <summary>
        /// The object being edited; Window_Loaded reads from it and BtnOK_Click writes into it.
        /// </summary>
        public FMObject FMObjModfy;
        public ModifyFMObj(FMObject fMOb)
        {
            InitializeComponent();
            FMObjModfy = fMOb;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Captions are switched first, and then the combo box text and address are restored.
            // The type switch runs before the scale switch, so the decimal selection that
            // RdoFloat_Checked forces comes first and the stored scale is applied after it.
            LanguangeHint();
            cmbxObjType.Text = FMObjModfy.ObjNameType;
            nbxObjAdd.Number = FMObjModfy.ObjOffAddr;
            // A string not in this list, such as the single space GetObjtype returns when nothing
            // was checked, leaves every width button unchecked.
            switch (FMObjModfy.ObjType)
            {
                case "位":
                    rdoBit.IsChecked = true;
                    break;
                case "单字":
                    rdoWord.IsChecked = true;
                    break;
                case "双字":
                    rdoDWord.IsChecked = true;
                    break;
                case "浮点":
                    rdoFloat.IsChecked = true;
                    break;
                case "四字":
                    rdoDDWord.IsChecked = true;
                    break;
                case "双精度":
                    rdoDouble.IsChecked = true;
                    break;
                default:
                    break;
            }
            // Likewise, an unmatched scale string leaves whatever format button is currently
            // checked.
            switch (FMObjModfy.ShowScale)
            {
                case "10进制":
                    rdoDec.IsChecked = true;
                    break;
                case "2进制":
                    rdoBin.IsChecked = true;
                    break;
                case "16进制":
                    rdoHex.IsChecked = true;
                    break;
                case "8进制":
                    rdoOtc.IsChecked = true;
                    break;
                case "无符号":
                    rdoUns.IsChecked = true;
                    break;
                default:
                    break;
            }
        }

        // 类型改变
        private void CmbxObjType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes raised before loading are ignored. Afterwards index 0 locks the object to
            // bit width with no display formats, and any other index resets it to single word with
            // every format enabled.
            if (IsLoaded)
            {
                if (cmbxObjType.SelectedIndex == 0)
                {
                    rdoBit.IsChecked = true;
                    rdoBit.IsEnabled = true;
                    rdoWord.IsEnabled = false;
                    rdoDWord.IsEnabled = false;
                    rdoDDWord.IsEnabled = false;
                    rdoFloat.IsEnabled = false;
                    rdoDouble.IsEnabled = false;

                    rdoDec.IsEnabled = false;
                    rdoBin.IsEnabled = false;
                    rdoHex.IsEnabled = false;
                    rdoOtc.IsEnabled = false;
                    rdoUns.IsEnabled = false;
                }
                else
                {
                    rdoWord.IsChecked = true;
                    rdoBit.IsEnabled = false;
                    rdoWord.IsEnabled = true;
                    rdoDWord.IsEnabled = true;
                    rdoDDWord.IsEnabled = true;
                    rdoFloat.IsEnabled = true;
                    rdoDouble.IsEnabled = true;

                    rdoDec.IsEnabled = true;
                    rdoBin.IsEnabled = true;
                    rdoHex.IsEnabled = true;
                    rdoOtc.IsEnabled = true;
                    rdoUns.IsEnabled = true;
                }
            }
        }
        /// <summary>
        /// Integer widths allow every display format.
        /// </summary>
        private void RdoInt_Checked(object sender, RoutedEventArgs e)
        {
            rdoDec.IsEnabled = true;
            rdoBin.IsEnabled = true;
            rdoHex.IsEnabled = true;
            rdoOtc.IsEnabled = true;
            rdoUns.IsEnabled = true;
        }

        /// <summary>
        /// Float and double are shown only in decimal, so decimal is checked before the other
        /// formats are disabled.
        /// </summary>
        private void RdoFloat_Checked(object sender, RoutedEventArgs e)
        {
            rdoDec.IsChecked = true;
            rdoDec.IsEnabled = false;
            rdoBin.IsEnabled = false;
            rdoHex.IsEnabled = false;
            rdoOtc.IsEnabled = false;
            rdoUns.IsEnabled = false;
        }

        // 对象偏移地址
        private void NbxObjAdd_LostFocus(object sender, RoutedEventArgs e)
        {
            // Accepts 0 to 99999; a value outside that range is reset to 0 and a hint is shown.
            if (nbxObjAdd.Number < 0 || nbxObjAdd.Number > 99999)
            {
                nbxObjAdd.Number = 0;
                MsgHint.Show(MLanguage.Switch("监控对象起始地址超过正常范围", "The starting address of the monitoring object exceeds the normal range"));
            }
        }
        // 获取对象类型
        private string GetObjtype()
        {
            // First checked width button wins; a single space is returned if none is checked.
            if (rdoBit.IsChecked == true) return "位";
            else if (rdoWord.IsChecked == true) return "单字";
            else if (rdoDWord.IsChecked == true) return "双字";
            else if (rdoDDWord.IsChecked == true) return "四字";
            else if (rdoFloat.IsChecked == true) return "浮点";
            else if (rdoDouble.IsChecked == true) return "双精度";
            else return " ";
        }
        // 获取显示模式
        private string GetShowScale()
        {
            if (rdoDec.IsChecked == true) return "10进制";
            else if (rdoBin.IsChecked == true) return "2进制";
            else if (rdoHex.IsChecked == true) return "16进制";
            else if (rdoOtc.IsChecked == true) return "8进制";
            else if (rdoUns.IsChecked == true) return "无符号";
            else return " ";
        }

        /// <summary>
        /// Hides without writing to FMObjModfy, so changes made in the controls are discarded.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        // 修改监控对象
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            FMObjModfy.ObjNameType = cmbxObjType.Text;
            // The name is rebuilt from the combo box text plus the address, so changing the
            // address also renames the object: text T with address 200 gives T200.
            FMObjModfy.ObjName = cmbxObjType.Text + nbxObjAdd.Number.ToString();
            FMObjModfy.ObjOffAddr = (int)nbxObjAdd.Number;
            // Length follows width: 1 for bit or word, 2 for double word or float, 4 for quad word
            // or double. With no width button checked, the previous length is kept.
            if (rdoBit.IsChecked == true ||
                rdoWord.IsChecked == true)
            {
                FMObjModfy.ObjLength = 1;
            }
            else if (rdoDWord.IsChecked == true ||
                rdoFloat.IsChecked == true)
            {
                FMObjModfy.ObjLength = 2;
            }
            else if (rdoDDWord.IsChecked == true||
                rdoDouble.IsChecked == true)
            {
                FMObjModfy.ObjLength = 4;
            }
            // Type and scale come from the same helpers as the add path, so Window_Loaded can
            // match the strings the next time this object is edited.
            FMObjModfy.ObjType = GetObjtype();
            FMObjModfy.ShowScale = GetShowScale();
           
            Close();
        }
    }
}
