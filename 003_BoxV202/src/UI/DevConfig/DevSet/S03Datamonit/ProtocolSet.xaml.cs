/*
 * Lets the user choose a serial protocol for the selected port from the protocol files whose "S"
 * interface type and version range fit Init.VersionInfo. Window_Loaded fills the filtered
 * filenames list and the brand box, then restores the port's current choice. Each brand change
 * rebuilds the protocol box from the same list through RefrushPtolContent. BtnOK_Click joins the
 * brand and protocol into an "S-brand-protocol" string and writes it to ProtocolCom0 or
 * ProtocolCom1 of S03DataMonit.Winself, chosen by its InterfaceSelect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

using HmiCommunication;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using static BoxV2_02.Business.GlbObj;


namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// Logique d'interaction pour ProtocolSet.xaml
    /// </summary>
    public partial class ProtocolSet : Window
    {
        /// <summary>
        /// Full names of the usable protocol files, filled once in Window_Loaded and read again on
        /// every brand change.
        /// </summary>
        private List<string> filenames = new List<string>();
        public ProtocolSet()
        {
            InitializeComponent();

            // When MLanguage.IsChinese is true, the title, labels and buttons take the strings
            // below in place of the XAML text.
            if (MLanguage.IsChinese)
            {
                lbtitle.Content = "协议设置";
                lbDevBrand.Content = "设备品牌：";
                lbDevProtocl.Content = "机型协议：";
                btnCancel.Content = "取消";
                btnOK.Content = "确定";
            }
        }
 
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (ProtocolInfo ff in DevComProtocol.ProtocolFiles)
            {
                // Both version bounds are inclusive, so a file whose MinVersion and MaxVersion
                // both equal Init.VersionInfo is kept.
                if (ff.FileIFType == "S" && ff.MinVersion <= Init.VersionInfo && ff.MaxVersion >= Init.VersionInfo)
                {
                    filenames.Add(ff.FileName);
                }
            }
            // With no matching file the brand box stays empty and no previous choice is restored.
            if (filenames.Count < 1)
            {
                return;
            }
            foreach (string fileitem in filenames)
            {
                if (fileitem.Substring(0, 1) == "S")
                {
                    string brand = DevComProtocol.SplitProtocolName(fileitem, 2);
                    // Part 2 of the name is used as the brand; the loop over existing items keeps
                    // each brand once, in first-seen order.
                    bool newbrand = true;
                    foreach (object item in cmbxBrand.Items)
                    {
                        if (brand == item.ToString())
                        {
                            newbrand = false;
                            break;
                        }
                    }
                    if (newbrand)
                    {
                        cmbxBrand.Items.Add(brand);
                    }
                }
            }
            // Restores the current choice, with part 2 selecting the brand and part 3 the model.
            // The protocol box must hold the brand's entries before its value can be set, hence
            // the rebuild between the two steps.
            if (S03DataMonit.Winself.ProtocolSelect.Length >= 2)
            {
                cmbxBrand.SelectedValue = DevComProtocol.SplitProtocolName(S03DataMonit.Winself.ProtocolSelect, 2);
                RefrushPtolContent();
                string model = DevComProtocol.SplitProtocolName(S03DataMonit.Winself.ProtocolSelect, 3);
                cmbxProtocol.SelectedValue = model == "FX" ? "FX_3U/3G" : model;
            }
        }


        private void RefrushPtolContent()
        {
            cmbxProtocol.Items.Clear();
            foreach (string fileitem in filenames)
            {
                // Keeps only the text after the last backslash; with none, LastIndexOf gives -1
                // and the whole name is kept.
                string filename = fileitem.Substring(fileitem.LastIndexOf("\\") + 1);
                //品牌型号文件串
                if (cmbxBrand.SelectedValue != null)
                {
                    // The brand must equal part 2 of the file name.
                    if (DevComProtocol.SplitProtocolName(filename, 2) == cmbxBrand.SelectedValue.ToString())
                    {
                        if (filename.Substring(0, 1) == "S")
                        {
                            string str = DevComProtocol.SplitProtocolName(filename, 3);
                            // "FX" is shown as "FX_3U/3G"; BtnOK_Click maps it back to "FX" before
                            // storing.
                            if (str == "FX")
                                str = "FX_3U/3G";
                            cmbxProtocol.Items.Add(str);
                        }
                    }
                }
            }
            // Preselects the first model listed for the brand.
            cmbxProtocol.SelectedIndex = 0;
        }


        private void CmbxBrand_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefrushPtolContent();
        }


        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rec = sender as Rectangle;
            // The rectangle's Name picks the action; any other name does nothing.
            switch (rec.Name)
            {
                case "recMinWin":
                    this.WindowState = WindowState.Minimized;
                    return;
                case "recMaxWin":
                    if (this.WindowState == WindowState.Maximized)
                    {
                        this.WindowState = WindowState.Normal;
                    }
                    else
                    {
                        this.WindowState = WindowState.Maximized;
                    }
                    return;
                case "recCloseWin":
                    this.Close();
                    return;
                default:
                    return;
            }
        }


        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            
        }


        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // The hint appears only when models are listed but none is selected.
            if (cmbxProtocol.Items.Count >= 1)
            {
                if (cmbxProtocol.SelectedValue == null)
                {
                    MsgHint.Show(MLanguage.Switch("请选择通信协议再点确定", "Please select the communication protocol and click ok"));
                    return;
                }
            }
            if (cmbxProtocol.SelectedValue == null)
                return;
            string protocol = cmbxProtocol.SelectedValue.ToString();
            if (protocol == "FX_3U/3G")
                protocol = "FX";
            // InterfaceSelect 10 writes ProtocolCom0 and 11 writes ProtocolCom1; for example,
            // brand "X" with "FX_3U/3G" gives "S-X-FX". Any other value stores nothing, and the
            // dialog still closes.
            switch (S03DataMonit.Winself.InterfaceSelect)
            {
                case 10:
                    S03DataMonit.Winself.ProtocolCom0 = "S-" + cmbxBrand.SelectedValue.ToString() + "-" + protocol;
                    break;
                case 11:
                    S03DataMonit.Winself.ProtocolCom1 = "S-" + cmbxBrand.SelectedValue.ToString() + "-" + protocol;
                    break;
            }

            Close();
        }
    }
}
