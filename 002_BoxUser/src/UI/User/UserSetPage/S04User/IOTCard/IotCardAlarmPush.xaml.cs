/*
 * Shows the alarm contact and lets the user switch alarm pushing on or off, keeping the choice in
 * the shared static Init state. The constructor sets label text for the current language.
 * Page_Loaded fills the contact box and sets the check box as the inverse of Init.IsCancelAlarm.
 * The write button stores the inverted tick back into that flag and then persists it with
 * Init.SaveUserInfoXml.
 */
using static BoxUser.Business.UserDoc;
using System;
using System.Windows;
using System.Windows.Controls;


namespace BoxUser.UI.User.UserSetPage.S04User.IOTCard
{
    public partial class IotCardAlarmPush : Page
    {
        public IotCardAlarmPush()
        {
            this.InitializeComponent();
            LanguangeHint();
        }

        /// <summary>
        /// 界面语言转换
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                this.tbxTitle.Text = "消息报警推送设置";
                this.hlbcontact.Content = "报警联系方式：";
                this.hlbalarmpush.Content = "开启报警推送：";
                this.btnWrite.Content = "写入配置";
            }
            else
            {
                this.tbxTitle.Text = " Message Alarm Push Setting ";
                this.hlbcontact.Content = " Contact for alarm: ";
                this.hlbalarmpush.Content = " Enable alarmpush: ";
                this.btnWrite.Content = " Write config";
            }

        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            tbxContact.Text = Init.Contract;
            // The flag means alarms are cancelled, so a cancelled state shows as unchecked and a
            // non-cancelled state shows as ticked.
            if (Init.IsCancelAlarm)
            {
                checkBox.IsChecked = false;
            }
            else
            {
                checkBox.IsChecked = true;
            }
        }
        private void btnWrite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsChecked is a nullable bool, and only an explicit false cancels alarms; null
                // would count as enabled.
                if (checkBox.IsChecked == false)
                    Init.IsCancelAlarm = true;
                else
                    Init.IsCancelAlarm = false;

                // The flag is changed in memory before saving, so if saving throws, the in-memory
                // value keeps the new choice while the catch shows the error.
                Init.SaveUserInfoXml();
                MsgHint.Show(MLanguage.Switch("写入配置成功", "Write configuration successfully"));
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
    }
}
