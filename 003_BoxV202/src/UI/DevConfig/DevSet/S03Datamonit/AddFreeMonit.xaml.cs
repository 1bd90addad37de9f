/*
 * Builds a batch of monitored items and appends them to FreeMonitDoc.Init.FMObjList. The register
 * type index, start address and count are restored from S04FreeMonitor.WinSelf when the window
 * loads and saved back there on OK, so each batch add starts from the last input. The checked
 * handlers keep the radix buttons consistent with the chosen width. OK turns that width into a
 * per-item address step and length, and stores width and radix as fixed Chinese strings whatever
 * language the captions use.
 */
using BoxV2_02.Business.ConfigDoc;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// AddFreeMonit.xaml 的交互逻辑
    /// </summary>
    public partial class AddFreeMonit : Window
    {
        /// <summary>
        /// The XAML captions are Chinese, so nothing changes when the language is Chinese;
        /// otherwise captions switch to English, and the stored values stay Chinese.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
                return;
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
            btnCancel.Content = "Cancel";
            btnOK.Content = "OK";
        }

        public AddFreeMonit()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // These are the values saved by the previous OK in either dialog; ModifyFMObj saves
            // the type and address, and only this dialog saves the count.
            cmbxObjType.SelectedIndex = S04FreeMonitor.WinSelf.FMCbxIndex;
            nbxObjAdd.Number = S04FreeMonitor.WinSelf.FMNbxAddr;
            nbxObjNum.Number = S04FreeMonitor.WinSelf.FMNbxNum;
            LanguangeHint();
        }

        private void CmbxObjType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Selection changes raised before the window has loaded are ignored, so initial
            // filling does not reset the width buttons.
            if (!IsLoaded)
                return;

            // Index 0 is the bit-only register type. rdoBit has no Checked handler, so the radix
            // buttons are disabled here explicitly.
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
                // Checking word also fires RdoInt_Checked, which re-enables the radix buttons.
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
        private void RdoInt_Checked(object sender, RoutedEventArgs e)
        {
            // Integer widths can be shown in any radix, so every radix button is enabled and the
            // current choice is kept.
            rdoDec.IsEnabled = true;
            rdoBin.IsEnabled = true;
            rdoHex.IsEnabled = true;
            rdoOtc.IsEnabled = true;
            rdoUns.IsEnabled = true;
        }

        private void RdoFloat_Checked(object sender, RoutedEventArgs e)
        {
            // Decimal is checked before all radix buttons, itself included, are disabled, so float
            // and double items always store 10进制.
            rdoDec.IsChecked = true;
            rdoDec.IsEnabled = false;
            rdoBin.IsEnabled = false;
            rdoHex.IsEnabled = false;
            rdoOtc.IsEnabled = false;
            rdoUns.IsEnabled = false;
        }

        private void NbxObjAdd_LostFocus(object sender, RoutedEventArgs e)
        {
            // Start addresses outside 0 to 99999 are reset to 0 with a message in the current
            // language.
            if (nbxObjAdd.Number < 0 || nbxObjAdd.Number > 99999)
            {
                nbxObjAdd.Number = 0;
                MsgHint.Show(MLanguage.Switch("监控对象起始地址超过正常范围", "The starting address of the monitoring object exceeds the normal range"));
            }
        }

        private void NbxObjNum_LostFocus(object sender, RoutedEventArgs e)
        {
            // Counts outside 0 to 100 are reset to 1 with a message; a count of 0 is accepted and
            // makes OK add nothing.
            if (nbxObjNum.Number < 0 || nbxObjNum.Number > 100)
            {
                nbxObjNum.Number = 1;
                MsgHint.Show(MLanguage.Switch("批量监控数量不能超过100个", "Batch monitoring quantity shall not exceed 100"));
            }
        }

        private string GetObjtype()
        {
            if (rdoBit.IsChecked == true)
                return "位";
            else if (rdoWord.IsChecked == true)
                return "单字";
            else if (rdoDWord.IsChecked == true)
                return "双字";
            else if (rdoDDWord.IsChecked == true)
                return "四字";
            else if (rdoFloat.IsChecked == true)
                return "浮点";
            else if (rdoDouble.IsChecked == true)
                return "双精度";
            // A single space, not an empty string, is returned when no width is checked.
            return " ";
        }

        private string GetShowScale()
        {
            if (rdoDec.IsChecked == true)
                return "10进制";
            else if (rdoBin.IsChecked == true)
                return "2进制";
            else if (rdoHex.IsChecked == true)
                return "16进制";
            else if (rdoOtc.IsChecked == true)
                return "8进制";
            else if (rdoUns.IsChecked == true)
                return "无符号";
            return " ";
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) => Hide();

        // 确认添加
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // One item is made per count; for example, start 100, count 3 and DWord give addresses
            // 100, 102 and 104, named T100, T102 and T104 for type text T, each with length 2.
            for (int i = 0; i < nbxObjNum.Number; i++)
            {
                FMObject fMOb = new FMObject();
                fMOb.ObjNameType = cmbxObjType.Text;
                // The address step equals the item length, so consecutive items do not overlap:
                // bit and word step by 1, DWord and float by 2, QWord and double by 4.
                if (rdoBit.IsChecked == true || rdoWord.IsChecked == true)
                {
                    fMOb.ObjName = cmbxObjType.Text + (nbxObjAdd.Number + i).ToString();
                    fMOb.ObjOffAddr = (int)nbxObjAdd.Number + i;
                    fMOb.ObjLength = 1;
                }
                else if (rdoDWord.IsChecked == true || rdoFloat.IsChecked == true)
                {
                    fMOb.ObjName = cmbxObjType.Text + (nbxObjAdd.Number + i * 2).ToString();
                    fMOb.ObjOffAddr = (int)nbxObjAdd.Number + i * 2;
                    fMOb.ObjLength = 2;
                }
                else if (rdoDDWord.IsChecked == true || rdoDouble.IsChecked == true)
                {
                    fMOb.ObjName = cmbxObjType.Text + (nbxObjAdd.Number + i * 4).ToString();
                    fMOb.ObjOffAddr = (int)nbxObjAdd.Number + i * 4;
                    fMOb.ObjLength = 4;
                }

                // Width and radix cannot change during the loop, so every item in the batch gets
                // the same strings.
                fMOb.ObjType = GetObjtype();
                fMOb.ShowScale = GetShowScale();

                // Items are appended to the end of the shared list in increasing address order.
                FreeMonitDoc.Init.FMObjList.Add(fMOb);
            }
            // These are saved so the next open of this dialog starts from this type, address and
            // count.
            S04FreeMonitor.WinSelf.FMCbxIndex = cmbxObjType.SelectedIndex;
            S04FreeMonitor.WinSelf.FMNbxAddr = nbxObjAdd.Number;
            S04FreeMonitor.WinSelf.FMNbxNum = nbxObjNum.Number;
            Close();
        }
    }
}
