/*
 * Lets the user pick a fallback order for connection types and writes it into the shared
 * configuration object ConfigDoc.Configdoc.Init. The constructor first builds the controls.
 * InitWinShow then shows the one list of radio buttons that fits Init.DevType and checks the entry
 * matching the stored Priority, and LanguangeHint relabels everything. On Save, RefreshSetParam
 * reads the checked button of that same list back into Priority, and for the full list into
 * WorkMode as well, then the window closes; Cancel and the close box close without writing.
 * S01WorkMode opens this window with ShowDialog and re-reads the configuration once it returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ConfigDoc = BoxV2_02.Business.ConfigDoc.DevConfig;
using static BoxV2_02.Business.GlbObj;

namespace BoxV2_02.UI.DevConfig.DevSet.S01NetSet
{
    /// <summary>
    /// S11NetPriority.xaml 的交互逻辑
    /// </summary>
    public partial class S11NetPriority : Window
    {
        /// <summary>
        /// Shows only one of the three Borders that share grid row 2, so the lists overlap in the
        /// same place. DevType 2 gets the 4G list (codes 0, 9, 10), 3 gets the WiFi list (0, 11,
        /// 12), and any other value gets the full list (0 to 12). Priority is matched as a string.
        /// A code the shown list lacks falls back to its fixed-method button 00, for example "5" on
        /// a 4G device.
        /// </summary>
        public void InitWinShow()
        {
            if (Init.DevType == 2)//4G
            {
                gridAbox.Visibility = Visibility.Hidden;
                grid4G.Visibility = Visibility.Visible;
                gridWifi.Visibility = Visibility.Hidden;

                // Each list sits in its own StackPanel, so WPF groups its radio buttons
                // separately; checking one here unchecks only its siblings in the same list.
                switch (ConfigDoc.Configdoc.Init.Priority)
                {
                    case "0":
                        {
                            rdo4GP00.IsChecked = true;
                            break;
                        }
                    case "9":
                        {
                            rdo4GP09.IsChecked = true;
                            break;
                        }
                    case "10":
                        {
                            rdo4GP10.IsChecked = true;
                            break;
                        }
                    default:
                        {
                            rdo4GP00.IsChecked = true;
                            break;
                        }
                }
            }
            else if (Init.DevType == 3)//WiFi
            {
                gridAbox.Visibility = Visibility.Hidden;
                grid4G.Visibility = Visibility.Hidden;
                gridWifi.Visibility = Visibility.Visible;

                switch (ConfigDoc.Configdoc.Init.Priority)
                {
                    case "0":
                        {
                            rdoWP00.IsChecked = true;
                            break;
                        }
                    case "11":
                        {
                            rdoWP11.IsChecked = true;
                            break;
                        }
                    case "12":
                        {
                            rdoWP12.IsChecked = true;
                            break;
                        }
                    default:
                        {
                            rdoWP00.IsChecked = true;
                            break;
                        }
                }
            }
            else//上网盒子
            {
                gridAbox.Visibility = Visibility.Visible;
                grid4G.Visibility = Visibility.Hidden;
                gridWifi.Visibility = Visibility.Hidden;

                switch (ConfigDoc.Configdoc.Init.Priority)
                {
                    case "0":
                        {
                            rdoAP00.IsChecked = true;
                            break;
                        }
                    case "1":
                        {
                            rdoAP01.IsChecked = true;
                            break;
                        }
                    case "2":
                        {
                            rdoAP02.IsChecked = true;
                            break;
                        }
                    case "3":
                        {
                            rdoAP03.IsChecked = true;
                            break;
                        }
                    case "4":
                        {
                            rdoAP04.IsChecked = true;
                            break;
                        }
                    case "5":
                        {
                            rdoAP05.IsChecked = true;
                            break;
                        }
                    case "6":
                        {
                            rdoAP06.IsChecked = true;
                            break;
                        }
                    case "7":
                        {
                            rdoAP07.IsChecked = true;
                            break;
                        }
                    case "8":
                        {
                            rdoAP08.IsChecked = true;
                            break;
                        }
                    case "9":
                        {
                            rdoAP09.IsChecked = true;
                            break;
                        }
                    case "10":
                        {
                            rdoAP10.IsChecked = true;
                            break;
                        }
                    case "11":
                        {
                            rdoAP11.IsChecked = true;
                            break;
                        }
                    case "12":
                        {
                            rdoAP12.IsChecked = true;
                            break;
                        }
                    default:
                        {
                            rdoAP00.IsChecked = true;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Works as the reverse of InitWinShow: it reads only the list that DevType made visible
        /// and writes the code of its checked button as Priority, so rdo4GP10 gives "10". The
        /// checks run top to bottom and stop at the first checked button; if none is checked,
        /// nothing is written. The result goes only into the shared ConfigDoc object, and nothing
        /// here sends it anywhere else.
        /// </summary>
        public void RefreshSetParam()
        {
            // For the 4G and WiFi lists only Priority is written, and WorkMode keeps whatever
            // value it had.
            if (Init.DevType == 2)//4G
            {
                if (rdo4GP00.IsChecked == true)
                {
                    ConfigDoc.Configdoc.Init.Priority = "0";
                }
                else if (rdo4GP09.IsChecked == true)
                {
                    ConfigDoc.Configdoc.Init.Priority = "9";
                }
                else if (rdo4GP10.IsChecked == true)
                {
                    ConfigDoc.Configdoc.Init.Priority = "10";
                }
            }
            else if (Init.DevType == 3)//WiFi
            {
                if (rdoWP00.IsChecked == true)
                {
                    ConfigDoc.Configdoc.Init.Priority = "0";
                }
                else if (rdoWP11.IsChecked == true)
                {
                    ConfigDoc.Configdoc.Init.Priority = "11";
                }
                else if (rdoWP12.IsChecked == true)
                {
                    ConfigDoc.Configdoc.Init.Priority = "12";
                }
            }
            else//上网盒子
            {
                // The fixed method "0" leaves WorkMode untouched, so the mode picked with the
                // radio buttons on S01WorkMode stands.
                if (rdoAP00.IsChecked == true)
                {
                    ConfigDoc.Configdoc.Init.Priority = "0";
                }
                else if (rdoAP01.IsChecked == true)
                {
                    // In the full list, WorkMode is set to the first link of the chosen order. For
                    // example, "1" 4G→Wired→WIFI gives "4G", "3" Wired→4G→WIFI gives "Cable", and
                    // "5" WIFI→4G→Wired gives "WIFI".
                    ConfigDoc.Configdoc.Init.Priority = "1";
                    ConfigDoc.Configdoc.Init.WorkMode = "4G";
                }
                else if (rdoAP02.IsChecked == true)
                {
                    ConfigDoc.Configdoc.Init.Priority = "2";
                    ConfigDoc.Configdoc.Init.WorkMode = "4G";
                }
                else if (rdoAP03.IsChecked == true)
                {
                    ConfigDoc.Configdoc.Init.Priority = "3";
                    ConfigDoc.Configdoc.Init.WorkMode = "Cable";
                }
                else if (rdoAP04.IsChecked == true)
                {
                    ConfigDoc.Configdoc.Init.Priority = "4";
                    ConfigDoc.Configdoc.Init.WorkMode = "Cable";
                }
                else if (rdoAP05.IsChecked == true)
                {
                    ConfigDoc.Configdoc.Init.Priority = "5";
                    ConfigDoc.Configdoc.Init.WorkMode = "WIFI";
                }
                else if (rdoAP06.IsChecked == true)
                {
                    ConfigDoc.Configdoc.Init.Priority = "6";
                    ConfigDoc.Configdoc.Init.WorkMode = "WIFI";
                }
                else if (rdoAP07.IsChecked == true)
                {
                    ConfigDoc.Configdoc.Init.Priority = "7";
                    ConfigDoc.Configdoc.Init.WorkMode = "4G";
                }
                else if (rdoAP08.IsChecked == true)
                {
                    ConfigDoc.Configdoc.Init.Priority = "8";
                    ConfigDoc.Configdoc.Init.WorkMode = "WIFI";
                }
                else if (rdoAP09.IsChecked == true)
                {
                    ConfigDoc.Configdoc.Init.Priority = "9";
                    ConfigDoc.Configdoc.Init.WorkMode = "4G";
                }
                else if (rdoAP10.IsChecked == true)
                {
                    ConfigDoc.Configdoc.Init.Priority = "10";
                    ConfigDoc.Configdoc.Init.WorkMode = "Cable";
                }
                else if (rdoAP11.IsChecked == true)
                {
                    ConfigDoc.Configdoc.Init.Priority = "11";
                    ConfigDoc.Configdoc.Init.WorkMode = "WIFI";
                }
                else if (rdoAP12.IsChecked == true)
                {
                    ConfigDoc.Configdoc.Init.Priority = "12";
                    ConfigDoc.Configdoc.Init.WorkMode = "Cable";
                }
            }
        }

        /// <summary>
        /// Sets the text for the current language. The Chinese branch leaves the title bar, both
        /// buttons and the note with the Chinese text already set in XAML, while the English branch
        /// replaces those too. Buttons on hidden lists are relabelled as well, so whichever list
        /// InitWinShow showed is covered.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                lbtitle.Content = "优先上网顺序设定";
                rdoAP00.Content = "固定上网方式";
                rdoAP01.Content = "4G→有线→WIFI";
                rdoAP02.Content = "4G→WIFI→有线";
                rdoAP03.Content = "有线→4G→WIFI";
                rdoAP04.Content = "有线→WIFI→4G";
                rdoAP05.Content = "WIFI→4G→有线";
                rdoAP06.Content = "WIFI→有线→4G";
                rdoAP07.Content = "4G→WIFI";
                rdoAP08.Content = "WIFI→4G";
                rdoAP09.Content = "4G→有线";
                rdoAP10.Content = "有线→4G";
                rdoAP11.Content = "WIFI→有线";
                rdoAP12.Content = "有线→WIFI";

                rdo4GP00.Content = "固定上网方式";
                rdo4GP09.Content = "4G→有线";
                rdo4GP10.Content = "有线→4G";

                rdoWP00.Content = "固定上网方式";
                rdoWP11.Content = "WIFI→有线";
                rdoWP12.Content = "有线→WIFI";
            }
            else
            {
                lbtitle.Content = "Priority Internet access order";
                lbDevInfo.Content = "Priority Internet access order";
                rdoAP00.Content = "Fixed Internet access method";
                rdoAP01.Content = "4G→Wired→WIFI";
                rdoAP02.Content = "4G→WIFI→Wired";
                rdoAP03.Content = "Wired→4G→WIFI";
                rdoAP04.Content = "Wired→WIFI→4G";
                rdoAP05.Content = "WIFI→4G→Wired";
                rdoAP06.Content = "WIFI→Wired→4G";
                rdoAP07.Content = "4G→WIFI";
                rdoAP08.Content = "WIFI→4G";
                rdoAP09.Content = "4G→Wired";
                rdoAP10.Content = "Wired→4G";
                rdoAP11.Content = "WIFI→Wired";
                rdoAP12.Content = "Wired→WIFI";

                rdo4GP00.Content = "Fixed Internet access method";
                rdo4GP09.Content = "4G→Wired";
                rdo4GP10.Content = "Wired→4G";

                rdoWP00.Content = "Fixed Internet access method";
                rdoWP11.Content = "WIFI→Wired";
                rdoWP12.Content = "Wired→WIFI";

                btnCancel.Content = "Cancel";
                btnSave.Content = "Save";
                lbNote.Content = "(Device restart takes effect)";
            }
        }

        /// <summary>
        /// InitializeComponent must run first because it creates the named controls that
        /// InitWinShow and LanguangeHint write to. InitWinShow only sets IsChecked and Visibility,
        /// so running LanguangeHint after it still relabels every button.
        /// </summary>
        public S11NetPriority()
        {
            InitializeComponent();
            InitWinShow();
            LanguangeHint();
        }

        /// <summary>
        /// With WindowStyle None the window has no system title bar, so dragging the coloured grid
        /// moves it instead. DragMove throws when the left button is no longer pressed, and that
        /// exception is ignored here.
        /// </summary>
        private void Titlegrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The white rectangle in the title bar serves as the close box. Closing this way writes
        /// nothing to the configuration.
        /// </summary>
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the choice into the shared configuration before closing, so the caller sees it as
        /// soon as ShowDialog returns. If RefreshSetParam throws, the message is shown and the
        /// window stays open.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshSetParam();
                Close();
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }

        /// <summary>
        /// Closes without calling RefreshSetParam, so Priority and WorkMode keep the values they
        /// had before the window opened.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
