/*
 * Dialog that sets one coil of the monitored object on or off and writes it to the controller over
 * the serial link; the Loaded handler preselects a button from the current value, and OK sends the
 * chosen value.
 */
using System;
using System.Windows;
using BasePublicLib.Comm;
using SolvoTec.Business.ConfigDoc;
using static SolvoTec.Business.DevComm;

namespace SolvoTec.UI.DevConfig.DevSetUI.N02DATAMonit
{
    /// <summary>
    /// WriteCoil.xaml 的交互逻辑
    /// </summary>
    public partial class WriteCoil : Window
    {
        private FMObject FreeObj;
        public WriteCoil(FMObject fmobj)
        {
            InitializeComponent();
            FreeObj = fmobj;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the exact text "ON" selects ON, and any other value, null included,
                // preselects OFF, so one button is always checked once loading succeeds.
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
                // The value starts as 1 and becomes 0 only when OFF is checked.
                UInt16[] tempvalue = new UInt16[] { 1 };
                if (rdoOff.IsChecked == true)
                {
                    tempvalue[0] = 0;
                }
                // A failed write throws into the catch below, which shows the message and leaves
                // the dialog open.
                Init.WriteCoils(XNetType.XNetCOM, FreeObj.ObjOffAddr, tempvalue);
                MsgHint.Show(MLanguage.Switch("写入成功", "Succeed'"),500);
                Close();
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }


}
