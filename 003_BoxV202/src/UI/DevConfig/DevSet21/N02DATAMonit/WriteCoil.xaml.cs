/*
 * Dialog that writes a single on/off coil for the given FMObject. On load it preselects ON or OFF
 * from the object's current monitored value. OK sends 1 or 0 to the object's offset address over
 * XNetType.COM and closes on success. Any failure is shown as a message and leaves the dialog
 * open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BasePublicLib.Comm;
using BoxV2_02.Business.ConfigDoc;
using static BoxV2_02.Business.DevComm21;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit
{
    /// <summary>
    /// WriteCoil.xaml 的交互逻辑
    /// </summary>
    public partial class WriteCoil : Window
    {
        FMObject FreeObj;
        public WriteCoil(FMObject fmobj)
        {
            InitializeComponent();
            FreeObj = fmobj;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the exact text "ON" selects ON; any other value, null included, preselects
                // OFF.
                if (FreeObj.MonitValue == "ON")
                {
                    rdoOn.IsChecked = true;
                }
                else
                {
                    rdoOff.IsChecked = true;
                }

            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
            if (!MLanguage.IsChinese)
            {
                btnCancel.Content = "Cancel";
                btnOK.Content = "OK";
            }
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ushort[] usw = new ushort[1] { 1 };
                // The value starts as 1 for ON and becomes 0 only when OFF is checked.
                if (rdoOff.IsChecked == true)
                {
                    usw[0] = 0;
                }
                Init.WriteCoils(XNetType.COM, FreeObj.ObjOffAddr, usw);
                MsgHint.Show(MLanguage.Switch("写入成功", "Succeed'"), 500);
                this.Close();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
