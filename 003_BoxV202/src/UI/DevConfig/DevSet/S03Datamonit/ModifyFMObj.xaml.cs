/*
 * Edits one monitored item in place. The constructor keeps the caller's FMObject, and
 * Window_Loaded copies its register type, address, width and radix into the controls. OK writes
 * the control states back into that same object. The checked handlers keep the radix choices
 * consistent with the width: the first register type allows only bit width with no radix, and
 * float or double locks the radix to decimal. Width and radix are stored as fixed Chinese strings
 * whatever language the captions show, and OK also records the register type index and address in
 * S04FreeMonitor.WinSelf.
 */
using BoxV2_02.Business.ConfigDoc;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// ModifyFMObj.xaml 的交互逻辑
    /// </summary>
    public partial class ModifyFMObj : Window
    {
        /// <summary>
        /// Same reference the caller passed in, so OK changes the caller's item directly, while
        /// Cancel only hides the window and leaves the item untouched.
        /// </summary>
        public FMObject FMObjModfy;

        /// <summary>
        /// The XAML captions are Chinese, so nothing changes when the language is Chinese;
        /// otherwise each caption is replaced with English text, while the stored strings stay
        /// Chinese.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
                return;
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
            btnCancel.Content = "Cancel";
            btnOK.Content = "OK";
        }

        public ModifyFMObj(FMObject fMOb)
        {
            InitializeComponent();
            FMObjModfy = fMOb;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LanguangeHint();
            // Width and radix below are matched against the Chinese strings that GetObjtype and
            // GetShowScale write; a value matching no case leaves every button in that group
            // unchecked.
            cmbxObjType.Text = FMObjModfy.ObjNameType;
            nbxObjAdd.Number = FMObjModfy.ObjOffAddr;
            switch (FMObjModfy.ObjType)
            {
                case "位":
                    rdoBit.IsChecked = true; break;
                case "单字":
                    rdoWord.IsChecked = true; break;
                case "双字":
                    rdoDWord.IsChecked = true; break;
                case "浮点":
                    rdoFloat.IsChecked = true; break;
                case "四字":
                    rdoDDWord.IsChecked = true; break;
                case "双精度":
                    rdoDouble.IsChecked = true; break;
            }
            switch (FMObjModfy.ShowScale)
            {
                case "10进制":
                    rdoDec.IsChecked = true; break;
                case "2进制":
                    rdoBin.IsChecked = true; break;
                case "16进制":
                    rdoHex.IsChecked = true; break;
                case "8进制":
                    rdoOtc.IsChecked = true; break;
                case "无符号":
                    rdoUns.IsChecked = true; break;
            }
        }

        private void CmbxObjType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Selection changes raised before the window has loaded are ignored, so filling the
            // controls does not force the width back to bit or word.
            if (!IsLoaded)
                return;

            // Index 0 is the bit-only register type: bit is checked and every other width and all
            // radix buttons are disabled. rdoBit has no Checked handler, so the radix buttons must
            // be disabled here explicitly.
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
                // Checking word also fires RdoInt_Checked, which re-enables the radix buttons as
                // well.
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
            // Integer widths can be shown in any radix, so all radix buttons are enabled and the
            // current radix choice is kept.
            rdoDec.IsEnabled = true;
            rdoBin.IsEnabled = true;
            rdoHex.IsEnabled = true;
            rdoOtc.IsEnabled = true;
            rdoUns.IsEnabled = true;
        }

        private void RdoFloat_Checked(object sender, RoutedEventArgs e)
        {
            // Decimal is checked before every radix button, itself included, is disabled, so float
            // and double always store 10进制.
            rdoDec.IsChecked = true;
            rdoDec.IsEnabled = false;
            rdoBin.IsEnabled = false;
            rdoHex.IsEnabled = false;
            rdoOtc.IsEnabled = false;
            rdoUns.IsEnabled = false;
        }

        private void NbxObjAdd_LostFocus(object sender, RoutedEventArgs e)
        {
            // Addresses outside 0 to 99999 are reset to 0 with a message in the current language;
            // for example, 120000 becomes 0.
            if (nbxObjAdd.Number < 0 || nbxObjAdd.Number > 99999)
            {
                nbxObjAdd.Number = 0;
                MsgHint.Show(MLanguage.Switch("监控对象起始地址超过正常范围", "The starting address of the monitoring object exceeds the normal range"));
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

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            FMObjModfy.ObjNameType = cmbxObjType.Text;
            // The name is the register type text with the address appended; for example, type text
            // T and address 100 give T100.
            FMObjModfy.ObjName = cmbxObjType.Text + nbxObjAdd.Number.ToString();
            FMObjModfy.ObjOffAddr = (int)nbxObjAdd.Number;
            // Length is in word units: bit and word take 1, DWord and float 2, QWord and double 4.
            // If no width is checked, the item keeps its previous length.
            if (rdoBit.IsChecked == true || rdoWord.IsChecked == true)
                FMObjModfy.ObjLength = 1;
            else if (rdoDWord.IsChecked == true || rdoFloat.IsChecked == true)
                FMObjModfy.ObjLength = 2;
            else if (rdoDDWord.IsChecked == true || rdoDouble.IsChecked == true)
                FMObjModfy.ObjLength = 4;
            FMObjModfy.ObjType = GetObjtype();
            FMObjModfy.ShowScale = GetShowScale();

            // AddFreeMonit's Window_Loaded reads these back, so the next batch add opens at the
            // edited type and address.
            S04FreeMonitor.WinSelf.FMCbxIndex = cmbxObjType.SelectedIndex;
            S04FreeMonitor.WinSelf.FMNbxAddr = nbxObjAdd.Number;
            Close();
        }
    }
}
