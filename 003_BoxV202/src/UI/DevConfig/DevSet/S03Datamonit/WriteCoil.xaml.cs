/*
 * Dialog that writes one coil, at the FMObject's offset address, as on or off through the XNet
 * connection it is given. On load it preselects the radio button that matches the object's current
 * monitored value. OK sends 1 or 0, locally or through the device ID when remote, and closes only
 * if the write does not throw.
 */
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using System;
using System.Windows;
using System.Windows.Controls;
using XNetClient;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// WriteCoil.xaml 的交互逻辑
    /// </summary>
    public partial class WriteCoil : Window
    {
        private FMObject FreeObj;
        private XNetClient.XNet ComXNetObj;
        public WriteCoil(FMObject fmobj, XNetClient.XNet xnetobj)
        {
            InitializeComponent();
            FreeObj = fmobj;
            ComXNetObj = xnetobj;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any value other than exactly "ON", including null, selects OFF.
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
                // The value starts at 1 (ON) and becomes 0 only when OFF is checked. If neither
                // button is checked, 1 is sent.
                ushort[] bit = new ushort[1] { 1 };
                if (rdoOff.IsChecked == true)
                {
                    bit[0] = 0;
                }
                XNetCoils type = XNetCoils.SingleWrHR;
                if (GlbObj.Init.IsRemote)
                {
                    ComXNetObj.WriteCoils_Remote(GlbObj.Init.DeviceID, type, (uint)FreeObj.ObjOffAddr, bit);
                }
                else
                {
                    ComXNetObj.WriteCoils(type, (uint)FreeObj.ObjOffAddr, bit);
                }
                // The dialog closes only after a write that did not throw. On an exception it
                // stays open, so the user can retry.
                MsgHint.Show(MLanguage.Switch("写入成功", "Succeed'"), 500);
                Close();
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
