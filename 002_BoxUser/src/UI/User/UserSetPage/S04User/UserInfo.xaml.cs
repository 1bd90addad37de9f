/*
 * Shows the logged-in user's name, contact and remark from UserDoc.Init and writes remark edits
 * back to it. It also imports and exports the user's project as a .xudl file holding AES-encrypted
 * XML. Export encrypts the XML from ObjectSaveExport with AESHelper.AesEncrypt, and import
 * reverses this with AESHelper.Decrypt before handing the document to UserDoc.Init. A successful
 * import is saved at once and then clears the OPC device list and the MQTT task and topic
 * collections.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Concurrent;
using BoxUser.Business;

namespace BoxUser.UI.User.UserSetPage.S04User
{
    /// <summary>
    /// UserInfo.xaml 的交互逻辑
    /// </summary>
    public partial class UserInfo : Page
    {
        public UserInfo()
        {
            InitializeComponent();
            LanguangeHint();
        }
        /// <summary>
        /// 根据当前所使用的语言类型刷新界面UI的各个组件
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                this.lbTitle.Content = "用户信息";
                this.lbhintName.Content = "用户名称：";
                this.lbhintPhone.Content = "联系方式：";
                this.lbhintRemark.Content = "用户备注：";
                this.lbImport.Content = "导入工程";
                this.lbExport.Content = "导出工程";
                this.btnBack.Content = "返回";
            }
            else
            {
                this.lbTitle.Content = "User Info";
                this.lbhintName.Content = "User name：";
                this.lbhintPhone.Content = "Contract：";
                this.lbhintRemark.Content = "User comments：";
                this.lbImport.Content = "Import";
                this.lbExport.Content = "Export";
                this.btnBack.Content = "Back";
            }
        }

        /// <summary>
        /// 页面打开再次打开或者第一打开执行的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Values are read again on every Loaded event, so returning to the page shows any
            // changes made elsewhere.
            lbUserName.Content = UserDoc.Init.LoginName;
            lbUserMobilPhone.Content = UserDoc.Init.Contract;
            tbxRemark.Text = UserDoc.Init.UserRemark;
        }


        /// <summary>
        /// 修改用户备注
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbxRemark_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                // Runs only when the mouse leaves the box, not on each keystroke. Angle brackets
                // are removed, so typing "a<b>c" stores "abc".
                UserDoc.Init.UserRemark = tbxRemark.Text.Replace("<", "").Replace(">", "");
            }
            catch (Exception ep)
            {
                MsgHint.Show(ep.Message);
            }
        }

        /// <summary>
        /// 页面返回按钮点击时发生的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            S04UserInfo.WinSelf.RefreshPageContent();
        }

        /// <summary>
        /// 导入用户工程界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecImport_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Nothing is read unless the user confirms the overwrite warning with OK.
            if (MsgHint.Show(MLanguage.Switch("导入用户工程会覆盖原有的设备列表信息，\r\n请确认是否导入新的用户工程文件?", "Importing a user project will overwrite the original device list information,\r\nPlease confirm whether to import a new user project file?"), MLanguage.Switch("警告","Warn"), MessageBoxButton.OKCancel) == true)
            {
                Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog();
                fileDialog.Filter = "工程文件|*.xudl";
                if (fileDialog.ShowDialog() == true)
                {
                    try
                    {
                        XmlDocument xmlUserDoc = new XmlDocument();
                        // With XmlResolver set to null, LoadXml does not fetch external resources
                        // that the document refers to.
                        xmlUserDoc.XmlResolver = null;

                        // Any failure while reading, decrypting, parsing or importing falls
                        // through to the outer catch and is reported as a damaged project file.
                        xmlUserDoc.LoadXml(AESHelper.Decrypt(File.ReadAllText(fileDialog.FileName)));


                        UserDoc.Init.DevlistByImPort(xmlUserDoc);
                        try
                        {
                            // If saving fails, the translated message is shown and the method
                            // returns before the device and MQTT collections are cleared, so they
                            // keep their old contents.
                            UserDoc.Init.SaveUserInfoXml();
                        }
                        catch (Exception ep)
                        {
                            MsgHint.Show(MLanguage.FileCloudInfoTranslate(ep.Message));
                            return;
                        }



                        try
                        {
                            // Errors while clearing the OPC device list are ignored, so the MQTT
                            // collections are still cleared.
                            UserDoc.Init.OpcDevList.Clear();
                        }
                        catch
                        { }


                        // Both MQTT collections are emptied only after the imported project has
                        // been saved.
                        MqttBaseInfo.Init.TaskGroup.Clear();
                        MqttBaseInfo.Init.subtopiclist.Clear();


                        //完成界面提示
                        MsgHint.Show(MLanguage.Switch("导入配置文件成功","Imported configuration file successfully"));
                    }
                    catch (Exception)
                    {
                        MsgHint.Show(MLanguage.Switch("用户工程文件损坏", "Customer project file damaged"));
                    }
                }
            }
        }
        private void RecExport_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dialogSave = new Microsoft.Win32.SaveFileDialog();
            dialogSave.Filter = "工程文件|*.xudl";
            if (dialogSave.ShowDialog() == true)
            {
                try
                {
                    // WriteAllText replaces any existing file at the chosen path, and the text
                    // written is what RecImport_MouseDown expects to decrypt.
                    XmlDocument xmlUserDoc = UserDoc.Init.ObjectSaveExport();
                    File.WriteAllText(dialogSave.FileName, AESHelper.AesEncrypt(xmlUserDoc.InnerXml));
                    MsgHint.Show(MLanguage.Switch("导出用户工程文件成功","Exported user project file successfully"));
                }
                catch (Exception ep)
                {
                    MsgHint.Show(ep.Message);
                }
            }
        }
    }
}
