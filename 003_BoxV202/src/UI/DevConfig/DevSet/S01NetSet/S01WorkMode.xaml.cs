/*
 * Shows the device's working mode as three radio buttons and, on firmware version 14 or later, a
 * clickable link naming the current fallback order. Page_Loaded calls InintParamShow, which checks
 * the button for the stored WorkMode, hides the buttons that the device type or the order rules
 * out, and moves the rest into three fixed vertical slots so they follow the order. Checking a
 * button, whether the user or that code does it, runs RadioButton_Checked, which shows the
 * matching icon and writes WorkMode to the shared ConfigDoc object. Clicking the link opens
 * S11NetPriority modally and then runs InintParamShow again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using ConfigDoc = BoxV2_02.Business.ConfigDoc.DevConfig;
using static BoxV2_02.Business.GlbObj;

namespace BoxV2_02.UI.DevConfig.DevSet.S01NetSet
{
    /// <summary>
    /// S01WorkMode.xaml 的交互逻辑
    /// </summary>
    public partial class S01WorkMode : Page
    {
        /// <summary>
        /// The Chinese branch keeps lbhint as set in XAML; the link text is not set here because
        /// InintParamShow sets it whenever the link is shown.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                lbtitle.Content = "工作模式";
                rdio4GMSBtn.Content = "4G模式: 通过4G上网 ";
                rdioWifiBtn.Content = "WiFi模式: 通过WiFi上网 ";
                rdioRj45Btn.Content = "有线模式: 通过有线网口上网 ";
            }
            else
            {
                lbtitle.Content = "Working Mode";
                lbhint.Content = "Priority Internet access order：";
                rdio4GMSBtn.Content = "4G Mode: Internet access via 4G";
                rdioWifiBtn.Content = "WiFi Mode: Internet access via WiFi ";
                rdioRj45Btn.Content = "Wired Mode: Internet access via wired network port";
            }
        }

        /// <summary>
        /// Runs on load and again each time the priority window closes. The stored WorkMode is
        /// matched against three tokens, and any other value checks the wired button. Setting
        /// IsChecked raises Checked only when the button was not already checked, and in that case
        /// RadioButton_Checked runs as well.
        /// </summary>
        private void InintParamShow()
        {
            switch (ConfigDoc.Configdoc.Init.WorkMode)
            {
                case "LLLAP4G":
                    rdio4GMSBtn.IsChecked = true;
                    break;
                case "LLLSta":
                    rdioWifiBtn.IsChecked = true;
                    break;
                case "LLWAP":
                    rdioRj45Btn.IsChecked = true;
                    break;
                default:
                    rdioRj45Btn.IsChecked = true;
                    break;
            }

            // These are the only positions the buttons move between: y 200 at the top, 253 in the
            // middle and 304 at the bottom, the same as in the XAML.
            Thickness thk4G00 = new Thickness(269, 200, 0, 0);
            Thickness thk4G09 = new Thickness(269, 253, 0, 0);
            Thickness thk4G10 = new Thickness(269, 304, 0, 0);

            // All three buttons are made visible first because this method runs again after the
            // priority window; otherwise a button hidden by an earlier two-way order would stay
            // hidden.
            rdio4GMSBtn.Visibility = Visibility.Visible;
            rdioWifiBtn.Visibility = Visibility.Visible;
            rdioRj45Btn.Visibility = Visibility.Visible;

            // On a 4G device the WiFi button is hidden and the 4G button moves to the middle slot;
            // a priority case below can still move it.
            if (Init.DevType == 2)//4G
            {
                rdioWifiBtn.Visibility = Visibility.Hidden;
                rdio4GMSBtn.Margin = thk4G09;
            }

            if (Init.DevType == 3)//WiFi
            {
                rdio4GMSBtn.Visibility = Visibility.Hidden;
            }

            // Below version 14 the link is hidden and the buttons keep the positions set above.
            if (Init.VersionInfo >= Business.ABoxVersion.MQTT2_2_0)//版本号14之前不支持
            {
                tbkNetMode.Visibility = Visibility.Visible;

                string strPriority = MLanguage.Switch("固定上网方式", "Fixed Internet access method");

                // Each order puts its first link in the top slot, its second in the middle and its
                // third at the bottom. For example, "3" Wired→4G→WIFI places rdioRj45Btn at 200,
                // rdio4GMSBtn at 253 and rdioWifiBtn at 304. Two-way orders ("7" to "12") use only
                // the middle and bottom slots and hide the button of the type left out.
                switch (ConfigDoc.Configdoc.Init.Priority)
                {
                    case "1":
                        {
                            strPriority = MLanguage.Switch("4G→有线→WIFI", "4G→Wired→WIFI");
                            rdio4GMSBtn.Margin = thk4G00;
                            rdioRj45Btn.Margin = thk4G09;
                            rdioWifiBtn.Margin = thk4G10;
                            break;
                        }
                    case "2":
                        {
                            strPriority = MLanguage.Switch("4G→WIFI→有线", "4G→WIFI→Wired");
                            rdio4GMSBtn.Margin = thk4G00;
                            rdioRj45Btn.Margin = thk4G10;
                            rdioWifiBtn.Margin = thk4G09;
                            break;
                        }
                    case "3":
                        {
                            strPriority = MLanguage.Switch("有线→4G→WIFI", "Wired→4G→WIFI");
                            rdio4GMSBtn.Margin = thk4G09;
                            rdioRj45Btn.Margin = thk4G00;
                            rdioWifiBtn.Margin = thk4G10;
                            break;
                        }
                    case "4":
                        {
                            strPriority = MLanguage.Switch("有线→WIFI→4G", "Wired→WIFI→4G");
                            rdio4GMSBtn.Margin = thk4G10;
                            rdioRj45Btn.Margin = thk4G00;
                            rdioWifiBtn.Margin = thk4G09;
                            break;
                        }
                    case "5":
                        {
                            strPriority = MLanguage.Switch("WIFI→4G→有线", "WIFI→4G→Wired");
                            rdio4GMSBtn.Margin = thk4G09;
                            rdioRj45Btn.Margin = thk4G10;
                            rdioWifiBtn.Margin = thk4G00;
                            break;
                        }
                    case "6":
                        {
                            strPriority = MLanguage.Switch("WIFI→有线→4G", "WIFI→Wired→4G");
                            rdio4GMSBtn.Margin = thk4G10;
                            rdioRj45Btn.Margin = thk4G09;
                            rdioWifiBtn.Margin = thk4G00;
                            break;
                        }
                    case "7":
                        {
                            strPriority = MLanguage.Switch("4G→WIFI", "4G→WIFI");
                            rdio4GMSBtn.Margin = thk4G09;
                            rdioWifiBtn.Margin = thk4G10;
                            rdioRj45Btn.Visibility = Visibility.Hidden;
                            break;
                        }
                    case "8":
                        {
                            strPriority = MLanguage.Switch("WIFI→4G", "WIFI→4G");
                            rdio4GMSBtn.Margin = thk4G10;
                            rdioWifiBtn.Margin = thk4G09;
                            rdioRj45Btn.Visibility = Visibility.Hidden;
                            break;
                        }
                    case "9":
                        {
                            strPriority = MLanguage.Switch("4G→有线", "4G→Wired");
                            rdio4GMSBtn.Margin = thk4G09;
                            rdioRj45Btn.Margin = thk4G10;
                            rdioWifiBtn.Visibility = Visibility.Hidden;
                            break;
                        }
                    case "10":
                        {
                            strPriority = MLanguage.Switch("有线→4G", "Wired→4G");
                            rdio4GMSBtn.Margin = thk4G10;
                            rdioRj45Btn.Margin = thk4G09;
                            rdioWifiBtn.Visibility = Visibility.Hidden;
                            break;
                        }
                    case "11":
                        {
                            strPriority = MLanguage.Switch("WIFI→有线", "WIFI→Wired");
                            rdioRj45Btn.Margin = thk4G10;
                            rdioWifiBtn.Margin = thk4G09;
                            rdio4GMSBtn.Visibility = Visibility.Hidden;
                            break;
                        }
                    case "12":
                        {
                            strPriority = MLanguage.Switch("有线→WIFI", "Wired→WIFI");
                            rdioRj45Btn.Margin = thk4G09;
                            rdioWifiBtn.Margin = thk4G10;
                            rdio4GMSBtn.Visibility = Visibility.Hidden;
                            break;
                        }
                    // For "0" and any unlisted code, the link keeps the fixed-method text and no
                    // button moves.
                    default:
                        {
                            break;
                        }
                }
                tbkNetMode.Text = strPriority;
            }
            else
            {
                tbkNetMode.Visibility = Visibility.Hidden;
            }
        }

        public S01WorkMode()
        {
            InitializeComponent();
            LanguangeHint();
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            InintParamShow();
        }

        /// <summary>
        /// One Checked handler serves all three buttons and tells them apart by control name, so
        /// renaming a button in XAML needs the matching case here. It writes "4G", "WIFI" or
        /// "Cable", the same values S11NetPriority writes for WorkMode.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            string varName;
            varName = ((RadioButton)sender).Name;
            switch (varName)
            {
                case "rdio4GMSBtn":
                    RecIcoRefrsh(rec4GIco);
                    ConfigDoc.Configdoc.Init.WorkMode = "4G";
                    break;
                case "rdioWifiBtn":
                    RecIcoRefrsh(recWiFiIco);
                    ConfigDoc.Configdoc.Init.WorkMode = "WIFI";
                    break;
                case "rdioRj45Btn":
                    RecIcoRefrsh(recRJ45Ico);
                    ConfigDoc.Configdoc.Init.WorkMode = "Cable";
                    break;
            }
        }

        /// <summary>
        /// Walks the grid's children and, among the three mode icons only, shows the given
        /// rectangle and hides the other two. recInternetIco is never touched, and passing any
        /// other rectangle hides all three.
        /// </summary>
        private void RecIcoRefrsh(Rectangle rectang)
        {
            foreach (var varItem in uiGrid.Children)
            {
                if (varItem is Rectangle)
                {
                    Rectangle varRec = (Rectangle)varItem;
                    if (varRec == recRJ45Ico || varRec == rec4GIco || varRec == recWiFiIco)
                    {
                        if (varRec == rectang)
                        {
                            varRec.Visibility = Visibility.Visible;
                        }
                        else
                            varRec.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        /// <summary>
        /// ShowDialog blocks until the priority window closes by Save or Cancel; InintParamShow
        /// then re-reads Priority to update the link text and the button order. Any exception from
        /// opening the window or from the refresh is shown in a message box.
        /// </summary>
        private void tbkNetMode_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                S11NetPriority varView = new S11NetPriority();
                varView.ShowDialog();

                InintParamShow();
            }
            catch (System.Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }
    }
}
