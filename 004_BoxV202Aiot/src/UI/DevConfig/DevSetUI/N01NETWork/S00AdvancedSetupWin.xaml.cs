/*
 * Code-behind for the advanced setup window. The constructor sets Chinese or English labels and
 * stores the instance in the static Winself. The title bar drags the window, and the close
 * rectangle closes it and clears Winself. The remote-parameter page is built the first time its
 * grid becomes visible and is then reused.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N01NETWork.S00AdvancedSetup;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N01NETWork
{
    /// <summary>
    /// 高级功能界面
    /// </summary>
    public partial class S00AdvancedSetupWin : Window
    {
        /// <summary>
        /// Null until the tab's grid first becomes visible; after that the same page stays in the
        /// frame.
        /// </summary>
        S00LoginParam LoginParamWin;
        public static S00AdvancedSetupWin Winself;
        void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                lbDevInfo.Content = "高级设置";
                tabLoginParam.Header = "远程参数";

            }
            else
            {
                lbDevInfo.Content = "advanced setup";
                tabLoginParam.Header = "Remote parameter";
            }
        }

        public S00AdvancedSetupWin()
        {
            InitializeComponent();
            LanguangeHint();
            // Holds the latest instance; only the close rectangle sets it back to null.
            Winself = this;


        }

        private void Titlegrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws if the left button is not down, and the empty catch ignores
                // that.
                this.DragMove();

            }
            catch
            {

            }
        }

        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.Close();
                Winself = null;
            }
            catch
            {

            }
        }

        private void gbLoginParam_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                Grid gbLogin = sender as Grid;

                // Also fires when the grid is hidden; only becoming visible creates the page.
                if (gbLogin.IsVisible)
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
    }
}
