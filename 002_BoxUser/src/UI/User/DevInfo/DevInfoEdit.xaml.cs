/*
 * Edits one entry from the user's device list. The constructor takes the selected device from
 * Init.SelectDev, Page_Loaded copies its name, ID, password and remark into the fields, and
 * BtnSave_Click checks them and writes them back. The checks run in order (name, ID, password,
 * remark) and stop at the first failure: the name and ID checks throw, while the password and
 * remark checks show a message and return. The device fields are overwritten and the list saved
 * only after every check and Init.CheckUserFileModify pass. Cancel hands the same device back to
 * the show page.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using BoxUser.Resource.Style.TreeViewStyle;
using static BoxUser.Business.UserDoc;

namespace BoxUser.UI.User.DevInfo
{
    /// <summary>
    /// DevInfoEdit.xaml 的交互逻辑
    /// </summary>
    public partial class DevInfoEdit : Page
    {
        /// <summary>
        /// Edited in place: BtnSave_Click writes the new values straight into this object before
        /// saving the list.
        /// </summary>
        public DevListMode selectdevice;
        /// <summary>
        /// Each constructor overwrites this, so it always points to the most recently created page.
        /// </summary>
        public static DevInfoEdit WinSelf;
        /// <summary>
        /// Replaces the XAML captions, so the English texts apply whenever MLanguage.IsChinese is
        /// false.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                this.lbDevName.Content = "设备名称：";
                this.lbDevTeam.Content = "设备ID：";
                this.lbDevPwd.Content = "设备密码：";
                this.lbRemark.Content = "备注信息：";
                this.btnEditID.Content = "编辑";
                this.btnCancel.Content = "取消";
                this.btnSave.Content = "保存";
            }
            else
            {
                this.lbDevName.Content = "Device Name：";
                this.lbDevTeam.Content = "Device ID：";
                this.lbDevPwd.Content = "Device password：";
                this.lbRemark.Content = "Remarks：";
                this.btnEditID.Content = "Edit";
                this.btnCancel.Content = "Cancel";
                this.btnSave.Content = "Save";
            }
        }

        public DevInfoEdit()
        {
            InitializeComponent();
            WinSelf = this;
            // Read once at construction, so a later change to Init.SelectDev does not affect this
            // page.
            selectdevice = Init.SelectDev;
            LanguangeHint();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // With no selected device, the fields stay as the XAML creates them.
            if (selectdevice != null)
            {
                tbxReName.Text = selectdevice.DevName;
                IdBox.DeviceID = selectdevice.DevID;
                tbxRemark.Text = selectdevice.DevRemark;
                ebxDevPwd.Text = selectdevice.DevPassWord;
            }
        }

        /// <summary>
        /// Shows a message and returns false instead of throwing, so BtnSave_Click must test the
        /// result. An empty password passes; "abc123" passes; "abc_12" fails on the underscore; a
        /// nine-character password fails on length.
        /// </summary>
        private Boolean DevPasswordChecked()
        {
            if (ebxDevPwd.Text.Length > 8)//限制密码长度
            {
                MsgHint.Show(MLanguage.Switch("设备密码不能超过8个字符，请重新编辑", "Device password cannot exceed 8 characters!"));
                return false;
            }
            else if (ebxDevPwd.Text.Length >= 1)
            {
                System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("[^A-Za-z0-9]");//判断是否含有除英文和数字外的其他字符
                if (reg.IsMatch(ebxDevPwd.Text))
                {
                    MsgHint.Show(MLanguage.Switch("设备密码只允许为字母和数字", "Device password only allowed for letters and Numbers"));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Never returns false: it either returns true or throws, and BtnSave_Click relies on the
        /// exception to stop the save. Empty names and names over 15 characters are refused.
        /// </summary>
        private Boolean DevNameChecked()
        {
            if (tbxReName.Text.Length > 15)//限制字符长度
            {
                throw new Exception(MLanguage.Switch("设备名称不能超过15个字符，请重新编辑", "Device name cannot exceed 15 characters"));
            }
            else if (tbxReName.Text.Length >= 1)
            {
                //过滤特殊字符
                char[] list = tbxReName.Text.ToCharArray();
                foreach (char c in list)
                {
                    int asc = (int)c;
                    // Accepts only '_' (95), ASCII digits (48–57), upper-case letters (65–90),
                    // lower-case letters (97–122) and the CJK Unified Ideographs range
                    // U+4E00–U+9FA5 (19968–40869). For example, "Box_1" passes and "Box-1" fails
                    // on the hyphen.
                    if (asc != 95 && (48 > asc || asc > 57) && (65 > asc || asc > 90) && (97 > asc || asc > 122) && (19968 > asc || asc > 40869))
                    {
                        throw new Exception(MLanguage.Switch("设备名称只允许为字母、数字、汉字及下划线_，请重新编辑",
                            "Device name is only allowed to be letters, Numbers, Chinese characters and underline _ ."));
                    }
                }
                return true;
            }
            else
            {
                throw new Exception(MLanguage.Switch("设备名称不允许为空", "The device name cannot be empty."));
            }
        }

        /// <summary>
        /// Throws unless the ID is exactly 17 letters or digits and no other entry in the device
        /// list already uses it.
        /// </summary>
        private void ChecckDevId()
        {
            //检查输入的设备ID
            if (IdBox.DeviceID.Length == 17)
            {
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^A-Za-z0-9]");//判断是否含有除英文和数字外的其他字符
                if (regex.IsMatch(IdBox.DeviceID))
                {
                    throw new Exception(MLanguage.Switch("设备ID输入字符不合法", "Device ID input character invalid"));
                }
                DevListMode dev = Init.LocatedItem(IdBox.DeviceID);
                // The device being edited is exempt, so saving with an unchanged ID is not
                // reported as a duplicate of itself.
                if (dev != null && dev != this.selectdevice)
                    throw new Exception(MLanguage.Switch("设备列表中已存在该设备ID，请重新编辑", "The device ID already exists in the device list, please edit it again"));

            }
            else
            {
                throw new Exception(MLanguage.Switch("请输入完整的设备ID", "Please enter the complete device ID"));
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // An exception from a check, the file check or the save ends up here and its message
            // is shown, so no step after the failing one runs.
            try
            {
                DevNameChecked();
                ChecckDevId();
                if (!DevPasswordChecked())
                    return;

                // Only angle brackets are refused in the remark; line breaks and other characters
                // are kept.
                if (tbxRemark.Text.Contains("<") || tbxRemark.Text.Contains(">"))
                {
                    MsgHint.Show(MLanguage.Switch("备注中包含非法字符“<”或“>”，请重新编辑", "Note contains illegal character\" < \"or\" > \", please edit again"));
                    return;
                }

                //检查文件用户信息文件是否修改过修改过的重新加载
                if (!Init.CheckUserFileModify())
                    return;

                // Worked out before the fields are overwritten below, because afterwards the old
                // and new values would always compare equal.
                Boolean changeline = false;
                //密码或者ID如果修改重置为不在线
                if (this.selectdevice.DevPassWord != ebxDevPwd.Text
                    || this.selectdevice.DevID != IdBox.DeviceID)
                {
                    changeline = true;
                }

                // A new ID clears the stored version and MQTT settings and sets the port back to
                // the standard MQTT port 1883.
                if (this.selectdevice.DevID != IdBox.DeviceID)
                {//ID修改mqtt清空，防止加载数据错误
                    selectdevice.Version = "";
                    selectdevice.IsOpenMqtt = false;
                    selectdevice.IsPeltaroMqtt = false;
                    selectdevice.MqttAddr = "";
                    selectdevice.MqttPort = "1883";
                    selectdevice.MqttName = "";
                    selectdevice.MqttPassword = "";
                }

                selectdevice.DevName = tbxReName.Text;
                selectdevice.DevID = IdBox.DeviceID;
                selectdevice.DevPassWord = ebxDevPwd.Text;
                selectdevice.DevRemark = tbxRemark.Text;
                Init.SaveUserInfoXml();

                if (changeline)
                {
                    this.selectdevice.IsLine = false;
                }
                MsgHint.Show(MLanguage.Switch("操作成功", "Success"));
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.FileCloudInfoTranslate(ex.Message));
            }
        }

        private void btnEditID_Click(object sender, RoutedEventArgs e)
        {
            // The ID box starts disabled in the XAML, and this is the only place that enables it.
            IdBox.IsEnabled = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Hands the same device object, with any fields already saved here, back to
                // Init.SelectDev before showing a new show page in the menu area.
                Init.SelectDev = selectdevice;
                DevInfoShow devinfo = new DevInfoShow();
                UserMainWin.WinSelf.setMenuPage.Content = devinfo;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }


    }
}
