/*
 * Borderless advanced-settings window with two tabs, remote login parameters and firmware upgrade.
 * Each tab's page is created the first time its grid becomes visible and is then kept for the
 * window's lifetime. The constructor sets the captions in Chinese or English and publishes the
 * instance through the static Winself. The title bar drags the window, and the close rectangle
 * closes it and clears Winself.
 */
using System;
using SolvoTec.Business.ConfigDoc;
using SolvoTec.UI.DevConfig.DevSetUI.N01NETWork.S00AdvancedSetup;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace SolvoTec.UI.DevConfig.DevSetUI.N01NETWork
{
    /// <summary>
    /// S00AdvancedSetupWin.xaml 的交互逻辑
    /// </summary>
    public partial class S00AdvancedSetupWin : Window
    {
        /// <summary>
        /// Holds the most recently constructed window. Only the close rectangle resets it to null;
        /// closing the window any other way leaves it set.
        /// </summary>
        public static S00AdvancedSetupWin Winself;
        /// <summary>
        /// Stays null until the login tab's grid first becomes visible. The page is then reused, so
        /// its entries survive switches between tabs.
        /// </summary>
        S00LoginParam LoginParamWin;
        S00FirmwareUpdate FirmwareUpdateWin;
        public S00AdvancedSetupWin()
        {
            InitializeComponent();
            LanguangeHint();
            Winself = this;
        }
        

        private void LanguangeHint()
        {
            if(MLanguage.IsChinese)
            {
                lbDevInfo.Content = "高级设置";
                tabLoginParam.Header = "远程参数";
                tabFirmwareUpdate.Header = "固件升级";
            }
            else
            {
                lbDevInfo.Content = "advanced setup";
                tabLoginParam.Header = "Remote parameter";
                tabFirmwareUpdate.Header = "Firmware upgrade";
            }
        }

        /// <summary>
        /// 移动窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Titlegrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is not held down; the empty catch swallows
                // that.
                DragMove();
            }
            catch { }
        }
        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecWinIco_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                this.Close();
                // Cleared after Close so that Winself no longer points at the closed window.
                Winself = null;
            }
            catch { }
        }

        private void gbLoginParam_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                Grid currGrid = sender as Grid;
                // IsVisibleChanged fires on both show and hide, and only the show path acts. For
                // example, showing, leaving and returning to this tab creates the page once and
                // reuses it on the return.
                if (currGrid.IsVisible)
                {
                    if (LoginParamWin == null)
                    {
                        LoginParamWin = new S00LoginParam();
                        fmLoginParam.Content = LoginParamWin;
                    }
                }

            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void gbFirmwareUpdate_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                Grid currGrid = sender as Grid;
                if (currGrid.IsVisible)
                {
                    // The firmware page is never built until its tab is first shown, and is not
                    // rebuilt when the tab is shown again.
                    if (FirmwareUpdateWin == null)
                    {
                        FirmwareUpdateWin = new S00FirmwareUpdate();
                        fmFirmwareUpdate.Content = FirmwareUpdateWin;
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
    }
}
