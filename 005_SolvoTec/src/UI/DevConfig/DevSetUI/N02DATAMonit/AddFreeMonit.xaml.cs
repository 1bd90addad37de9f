/*
 * Builds one or more FMObject entries from the dialog's inputs and appends them to
 * FreeMonitDoc.Init.FMObjList when OK is pressed, spacing consecutive objects by their width in
 * registers. A static reference to the most recently constructed dialog lets each new instance
 * start from the type index, start address and count last confirmed with OK. The combo box and the
 * width radio buttons decide which width and display-format buttons are enabled, and the two Get
 * helpers turn the checked buttons into the strings that are stored. Cancel only hides the window,
 * so nothing is added and the remembered values stay as they were.
 */
using System.Windows;
using System.Windows.Controls;
using SolvoTec.Business.ConfigDoc;

namespace SolvoTec.UI.DevConfig.DevSetUI.N02DATAMonit
{
    /// <summary>
    /// 监控对象添加
    /// </summary>
    public partial class AddFreeMonit : Window
    {
        /// <summary>
        /// Number of objects to add; starts at 1 so a first-time dialog adds a single object.
        /// </summary>
        private long lastobjnumber = 1;
        /// <summary>
        /// Most recently constructed dialog, shared by all instances; the constructor reads it to
        /// carry over the last confirmed inputs before replacing it with itself.
        /// </summary>
        private static AddFreeMonit Winself;
        private int lasttypeindex;
        private long lastobjoffest;
        public AddFreeMonit()
        {
            InitializeComponent();
            if (Winself!=null)
            {

                // Copy before Winself is overwritten below; the previous instance holds what its
                // BtnOK_Click saved, or what it inherited itself if OK was never pressed there.
                lasttypeindex = Winself.lasttypeindex;
                lastobjoffest = Winself.lastobjoffest;
                lastobjnumber = Winself.lastobjnumber;
            }
            Winself=this;
        }

        #region 多语言-------------------------------------
        /// <summary>
        /// 多语言设置
        /// </summary>
        void LanguangeHint()
        {
            // The Chinese captions come from the XAML, so only the non-Chinese case rewrites them.
            if (MLanguage.IsChinese) { return; }
            Title = "Monitor object input";
            lbtitle.Content = "MonitObject：  ";
            lbJiank.Content = "MonitNum： ";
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
        // 加载界面
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The remembered inputs are applied on Loaded, after InitializeComponent has created
            // the controls.
            cmbxObjType.SelectedIndex = lasttypeindex;
            nbxObjAdd.Number = lastobjoffest;
            nbxObjNum.Number = lastobjnumber;
            LanguangeHint();
        }
        // 类型改变
        private void CmbxObjType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes raised before the window has loaded are ignored. After that, index 0 forces
            // bit width and disables every other width and all display formats, while any other
            // index forces single word, disables bit and enables all formats.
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
        /// Shared by the word, double-word and quad-word buttons: integer widths allow every
        /// display format.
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
        /// Float and double can only be shown in decimal, so decimal is checked before the other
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
            // Accepts 0 to 99999; any value outside that range is reset to 0 and a hint is shown.
            if (nbxObjAdd.Number < 0 || nbxObjAdd.Number > 99999)
            {
                nbxObjAdd.Number = 0;
                MsgHint.Show(MLanguage.Switch("监控对象起始地址超过正常范围", "The starting address of the monitoring object exceeds the normal range"));
            }
        }
        //批量对象数量
        private void NbxObjNum_LostFocus(object sender, RoutedEventArgs e)
        {
            // An out-of-range count is reset to 1, not 0, so the batch still adds one object.
            if (nbxObjNum.Number < 0 || nbxObjNum.Number > 100)
            {
                nbxObjNum.Number = 1;
                MsgHint.Show(MLanguage.Switch("批量监控数量不能超过100个", "Batch monitoring quantity shall not exceed 100"));
            }
        }

        // 获取对象类型
        private string GetObjtype()
        {
            // Returns the type string of the first checked width button, or a single space if none
            // is checked; ModifyFMObj's Window_Loaded matches these exact strings.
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
            // Same first-match order for the display format, with a single space when no format
            // button is checked.
            if (rdoDec.IsChecked == true) return "10进制";
            else if (rdoBin.IsChecked == true) return "2进制";
            else if (rdoHex.IsChecked == true) return "16进制";
            else if (rdoOtc.IsChecked == true) return "8进制";
            else if (rdoUns.IsChecked == true) return "无符号";
            else return " ";
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        // 添加监控对象
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // The count is used as entered, so a count of 0 adds nothing. Each object's address is
            // the start plus i times its width: for example, a double-word start of 100 with count
            // 3 gives offsets 100, 102 and 104, names ending in those numbers, and length 2.
            for (int i = 0; i < nbxObjNum.Number; i++)
            {
                FMObject fMObj = new FMObject();
                fMObj.ObjNameType = cmbxObjType.Text;
                // Bit and word objects take one register each, so consecutive objects step by 1.
                if (rdoBit.IsChecked == true ||
                    rdoWord.IsChecked == true)
                {
                    fMObj.ObjName = cmbxObjType.Text + (nbxObjAdd.Number + i).ToString();
                    fMObj.ObjOffAddr = (int)nbxObjAdd.Number + i;
                    fMObj.ObjLength = 1;
                }
                else if (rdoDWord.IsChecked == true ||
                    rdoFloat.IsChecked == true)
                {
                    fMObj.ObjName = cmbxObjType.Text + (nbxObjAdd.Number + i * 2).ToString();
                    fMObj.ObjOffAddr = (int)nbxObjAdd.Number + i * 2;
                    fMObj.ObjLength = 2;
                }
                else if (rdoDDWord.IsChecked == true||
                    rdoDouble.IsChecked == true)
                {
                    // Quad words and doubles take four registers. If no width button is checked,
                    // none of the three branches runs and name, offset and length are not
                    // assigned.
                    fMObj.ObjName = cmbxObjType.Text + (nbxObjAdd.Number + i * 4).ToString();
                    fMObj.ObjOffAddr = (int)nbxObjAdd.Number + i * 4;
                    fMObj.ObjLength = 4;
                }
                fMObj.ObjType = GetObjtype();
                fMObj.ShowScale = GetShowScale();
                // Objects go straight into the shared document list, one per iteration.
                FreeMonitDoc.Init.FMObjList.Add(fMObj);
            }
            // The confirmed inputs are remembered here, so the next instance picks them up through
            // Winself.
            lasttypeindex = cmbxObjType.SelectedIndex;
            lastobjoffest = nbxObjAdd.Number;
            lastobjnumber = nbxObjNum.Number;
            Close();
        }
    }
}
