/*
 * Shows one SimCardShow record in read-only text boxes inside a borderless window, with a button
 * that sends a restore command for a suspended card. The constructor localizes the labels and
 * copies each field across. It hides the restore button unless the APN status marks the card as
 * suspended. The window can be dragged from any point on its grid and is closed by the corner
 * rectangle or the OK button. Restoring sends the card number text through
 * IotCardClient.ReviveIotCard and reports success or the exception message.
 */
using BoxUser.Business;
using System;
using System.Windows;
using System.Windows.Input;

namespace BoxUser.UI.User.UserSetPage.S04User.IOTCard
{
    public partial class IotCardMsgShow : Window
    {
        private void LanguangeHint()
        {
            // The Chinese text already comes from the XAML, so only the English branch needs to
            // rewrite labels.
            if (MLanguage.IsChinese)
            {
            }
            else
            {
                this.Label1.Content = "Internet of Things card details";
                this.LabDevID.Content = "DeviceID：";
                this.LabBName.Content = "Name：";
                this.LabPeltaro.Content = "PELTARO card：";
                this.LabIccid.Content = "ICCID：";
                this.LabCarNo.Content = "CardNum：";
                this.LabState.Content = "UsageStatus：";
                this.LabFUasge.Content = "Monthly usage：";
                this.LabFTotal.Content = "Total data：";
                this.LabFUsedd.Content = "Plan used data：";
                this.LabFLeftt.Content = "Remaining data：";
                this.LabActive.Content = "Activation Date：";
                this.LabOperat.Content = "Operator：";
                this.LabApnSta.Content = "APN state：";
                this.LabExpird.Content = "Expiration date：";
                this.btnOK.Content = "OK";
                this.btnRevive.Content = "Recovery";
            }

        }
        /// <summary>
        /// simcard must not be null, and its ApnStatus must not be null either, because Contains is
        /// called on it below.
        /// </summary>
        public IotCardMsgShow(SimCardShow simcard)
        {
            InitializeComponent();
            LanguangeHint();


            tbxDevID.Text = simcard.BoxId;
            tbxBName.Text = simcard.BoxName;
            tbxPeltaro.Text = simcard.PeltaroCard;
            tbxIccid.Text = simcard.ICCID;
            tbxCarNo.Text = simcard.CardNumber;
            tbxState.Text = simcard.Statue;

            tbxFUasge.Text = simcard.FlowUsage;
            tbxFTotal.Text = simcard.PkgTotalFlow;
            tbxFUsedd.Text = simcard.PkgUsedFlow;
            tbxFLeftt.Text = simcard.PkgLeftFlow;

            tbxActive.Text = simcard.ActiveDate;
            tbxOperat.Text = simcard.Operators;
            tbxExpird.Text = simcard.ExpiredDate;
            tbxApnSta.Text = simcard.ApnStatus;
            // This is a substring test, so any APN status containing "暂停" keeps the restore
            // button, and every other status hides it.
            if (!simcard.ApnStatus.Contains("暂停"))
            {
                // Hidden still keeps the button's layout space, so the OK button does not shift
                // position in the centred StackPanel.
                btnRevive.Visibility = Visibility.Hidden;
            }

        }

        private void RecCloseWin_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed, and the empty catch
                // swallows that case.
                this.DragMove();
            }
            catch { }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnRevive_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The card number is taken from the read-only box filled from simcard.CardNumber.
                // If the call throws, the success hint is skipped and the error is shown instead.
                IotCardClient.ReviveIotCard(tbxCarNo.Text);
                // The button stays visible after success, so clicking it again sends the command
                // again, which is why the hint asks the user not to repeat it.
                MsgHint.Show(MLanguage.Switch("复机命令发送成功。\r\n网络恢复需要等待一段时间，请不要重复操作！", "The restart command was sent successfully. \r\n Network recovery needs to wait for a period of time, please do not repeat the operation!"));
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
    }
}
