/*
 * Keeps the settings of two serial ports, COM0 and COM1, in step between the page's combo boxes
 * and the shared Configdoc.Init document. The constructor fills the boxes from the document and
 * hides COM0 for some device types. The set button copies all eight boxes back, sends the document
 * with SendJsonObject and then AboxCmd20.Init.SendCmdToAbox(2), and reports either the exception
 * message or success.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using BoxV2_02.Business;

namespace BoxV2_02.UI.DevConfig.DevSet.S03Datamonit
{
    /// <summary>
    /// S03SerialPortSet.xaml 的交互逻辑
    /// </summary>
    public partial class S03SerialPortSet : Page
    {
        /// <summary>
        /// Static handle to the most recently built page, assigned only after the boxes have been
        /// filled.
        /// </summary>
        public static S03SerialPortSet WinSelf;

        /// <summary>
        /// Stored strings go straight into each box's Text; nothing here checks them against the
        /// listed items.
        /// </summary>
        public void InitWinShow()
        {
            this.cmbxC0Baud.Text = Configdoc.Init.Com0BaudRate;
            this.cmbxC0DataBit.Text = Configdoc.Init.Com0DataBit;
            this.cmbxC0CheckBit.Text = Configdoc.Init.Com0CheckBit;
            this.cmbxC0StopBit.Text = Configdoc.Init.Com0StopBit;

            this.cmbxC1Baud.Text = Configdoc.Init.Com1BaudRate;
            this.cmbxC1DataBit.Text = Configdoc.Init.Com1DataBit;
            this.cmbxC1CheckBit.Text = Configdoc.Init.Com1CheckBit;
            this.cmbxC1StopBit.Text = Configdoc.Init.Com1StopBit;

            // For DevType 2 or 3 the COM0 panel is hidden and the COM1 panel moves left from 380
            // to 200; the hidden COM0 boxes keep their loaded values, and RefreshSetParam writes
            // them back unchanged.
            if (GlbObj.Init.DevType == 2 || GlbObj.Init.DevType == 3)
            {
                this.bordSCom0.Visibility = Visibility.Hidden;
                this.bordSCom1.Margin = new Thickness(200, 100, 0, 0);


            }

        }

        /// <summary>
        /// Writes all eight box texts into the document, hidden boxes included, so it must run
        /// before SendJsonObject for the sent document to carry the user's choices.
        /// </summary>
        public void RefreshSetParam()
        {
            Configdoc.Init.Com0BaudRate = this.cmbxC0Baud.Text;
            Configdoc.Init.Com0DataBit = this.cmbxC0DataBit.Text;
            Configdoc.Init.Com0CheckBit = this.cmbxC0CheckBit.Text;
            Configdoc.Init.Com0StopBit = this.cmbxC0StopBit.Text;

            Configdoc.Init.Com1BaudRate = this.cmbxC1Baud.Text;
            Configdoc.Init.Com1DataBit = this.cmbxC1DataBit.Text;
            Configdoc.Init.Com1CheckBit = this.cmbxC1CheckBit.Text;
            Configdoc.Init.Com1StopBit = this.cmbxC1StopBit.Text;

        }

        private void LanguangeHint()
        {
            // The Chinese texts already come from the XAML, so only the English case rewrites
            // labels and the button.
            if (MLanguage.IsChinese)
            {
            }
            else
            {
                this.lbTitle.Content = "Serial port parameter configuration";
                this.lbC0Name.Content = "COM0";
                this.lbC0Baud.Content = "Baud rate：";
                this.lbC0DataBit.Content = "Data bit：  ";
                this.lbC0CheckBit.Content = "Check bit：";
                this.lbC0StopBit.Content = "Stop bit：";

                this.lbC1Name.Content = "COM1";
                this.lbC1Baud.Content = "Baud rate：";
                this.lbC1DataBit.Content = "Data bit：  ";
                this.lbC1CheckBit.Content = "Check bit：";
                this.lbC1StopBit.Content = "Stop bit：";

                this.btnOK.Content = "Setting";
            }
        }
        public S03SerialPortSet()
        {
            InitializeComponent();
            InitWinShow();
            WinSelf = this;
            this.LanguangeHint();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Runs before the try block, so even when sending fails the in-memory document keeps
            // the user's choices.
            RefreshSetParam();
            try
            {
                // If SendJsonObject throws, SendCmdToAbox is never called and the early return
                // skips the success hint.
                Configdoc.Init.SendJsonObject();
                AboxCmd20.Init.SendCmdToAbox(2);
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
                return;
            }

            MsgHint.Show(MLanguage.Switch("串口参数设置成功", "Serial port parameters set successfully"), 1000);

        }
    }
}
