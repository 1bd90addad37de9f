/*
 * Collects a new device's name, hex ID and password and adds the device to the chosen team in the
 * shared default list, then saves that list. Each field is checked when it loses keyboard focus
 * and checked again by the add button. The team combo box is filled from team entries at
 * construction and rebuilt from the same list each time its drop-down opens. Every check shows a
 * message in the current language and returns false on the first rule broken, so the add handler
 * stops at the first failing field.
 */
using BoxUser.Business;
using static BoxUser.Business.UserDoc;
using BoxUser.Resource.ControlSelf;
using BoxUser.Resource.Style.TreeViewStyle;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BoxUser.UI.User
{
    /// <summary>
    /// S02AddDevice.xaml 的交互逻辑
    /// </summary>
    public partial class S02AddDevice : Page
    {
        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed page.
        /// </summary>
        public static S02AddDevice WinSelf;
        /// <summary>
        /// 刷新语言显示
        /// </summary>
        private void LanguangeHint()
        {
            if(MLanguage.IsChinese)
            {
                lbDevName.Content = "输入设备名称";
                lbDevID.Content = "输入设备ID";
                lbDevPwd.Content = "输入设备密码";
                lbDevlist.Content = "选择设备分组";
                btnAddDevice.Content = "添加设备";
            }
            else
            {
                lbDevName.Content = "Enter device name";
                lbDevID.Content = "Enter device ID";
                lbDevPwd.Content = "Enter device password"; 
                lbDevlist.Content = "Select device group";
                btnAddDevice.Content = "Add Device";
            }
        }
        /// <summary>
        /// 初始化内容
        /// </summary>
        private void InitializaInfo()
        {
            try
            {
                foreach (DevListMode item in UserDoc.Init.DefaultList)
                {
                    if (item.IsTeam)
                    {
                        ComboBoxItem item2= new ComboBoxItem()
                        {
                            Content = item.TeamName
                        };
                        cmbxdevteam.Items.Add(item2);
                    }
                }
                // Only team entries become choices. When at least one exists, the first is
                // preselected; otherwise the box stays empty, which the add handler rejects.
                if (cmbxdevteam.Items.Count < 1)
                {

                }
                else
                {
                    cmbxdevteam.SelectedIndex = 0;
                }
            }
            catch
            {

            }
           
        }

        private void cmbxdevteam_DropDownOpened(object sender, EventArgs e)
        {
            try
            {
                // Clearing the items drops the current selection, so the shown text is saved first
                // and written back afterwards. Setting Text then reselects the item with that
                // content, if that team still exists after the rebuild.
                string Ssele = cmbxdevteam.Text;
                cmbxdevteam.Items.Clear();
                foreach (DevListMode item in UserDoc.Init.DefaultList)
                {
                    if (item.IsTeam)
                    {
                        ComboBoxItem item2 = new ComboBoxItem()
                        {
                            Content = item.TeamName
                        };
                        cmbxdevteam.Items.Add(item2);
                    }
                }
                cmbxdevteam.Text = Ssele;
            }
            catch(Exception ex) 
            {
                MsgHint.Show(ex.Message);
            }
           
        }

        /// <summary>
        /// 设备名称规则判断
        /// 长度不能大于15个字符
        /// 只允许字母、数字、汉字及下划线
        /// </summary>
        private bool DevNameChecked()
        {
            try
            {
                // A name over 15 characters fails with a message. An empty name fails without one,
                // since the add handler reports an empty name itself.
                if(tbxDevName.Text.Length > 15)
                {
                    MsgHint.Show(MLanguage.Switch("设备名称不能超过15个字符，请重新编辑", "Device name cannot exceed 15 characters"));
                    return false;
                }
                if(tbxDevName.Text.Length < 1)
                {
                    return false;
                }
                else
                {
                    char[] ckcheck = tbxDevName.Text.ToCharArray();
                    foreach (var item in ckcheck)
                    {
                        // Each UTF-16 char is tested by its code: 95 is underscore, 48–57 are
                        // digits, 65–90 and 97–122 are Latin letters, and 19968–40869 is the main
                        // CJK ideograph block. For example, "ab_1" passes, while "a-b" fails at
                        // '-' (45).
                        int iType = item;
                        if (iType == 95 || (48 <= iType && iType <= 57) || (65 <= iType && iType <= 90) || (97 <= iType && iType <= 122) || (19968 <= iType && iType <= 40869))
                        {
                         
                        }
                        else
                        {
                            MsgHint.Show(MLanguage.Switch("设备名称只允许为字母、数字、汉字及下划线_，请重新编辑", "Device name is only allowed to be letters, Numbers, Chinese characters and underline _ ."));
                            return false;
                        }  
                    }
                    return true;
                }
            }
            catch
            {
                MsgHint.Show(MLanguage.Switch("设备名称只允许为字母、数字、汉字及下划线_，请重新编辑", "Device name is only allowed to be letters, Numbers, Chinese characters and underline _ ."));
                return false;
            }
            
        }
        /// <summary>
        /// 设备Id规则验证
        /// </summary>
        private bool DevIdChecked()
        {
            try
            {
                // The pattern matches any single character outside 0–9, A–F and a–f, so one match
                // means the ID holds a non-hex character. An empty ID passes here; its length is
                // checked by the add handler.
                Regex check = new Regex("[^A-Fa-f0-9]");
                if (check.IsMatch(IDbox.DeviceID))
                {
                    MsgHint.Show(MLanguage.Switch("设备ID输入字符不合法", "Invalid device ID input character"));
                    return false;
                }
                return true;
            }
            catch
            {
                MsgHint.Show(MLanguage.Switch("设备ID输入字符不合法", "Invalid device ID input character"));
                return false;
            }
            
        }
        /// <summary>
        /// 设备密码规则判断
        /// 长度不能大于8个字符
        /// 名称只能为数字或字母
        /// 正则表达式 [^A - Za-z0-9]
        /// </summary>
        private bool DevPasswordChecked()
        {
            try
            {
                // A password over 8 characters fails. An empty password passes, so a device can be
                // added without one; any other password may hold only ASCII letters and digits.
                if(TbxPwd.Text.Length > 8)
                {
                    MsgHint.Show(MLanguage.Switch("设备密码不能超过8个字符，请重新编辑", "Device password cannot exceed 8 characters, please re-edit"));
                    return false;
                }
                if(TbxPwd.Text.Length < 1)
                {
                   
                }
                else
                {
                    Regex check = new Regex("[^A-Za-z0-9]");
                    if (check.IsMatch(TbxPwd.Text))
                    {
                        MsgHint.Show(MLanguage.Switch("设备密码只允许为字母和数字", "Device passwords are allowed to be letters and Numbers only"));
                        return false;
                    }
                }
                return true;
            }
            catch
            {
                MsgHint.Show(MLanguage.Switch("设备密码只允许为字母和数字", "Device passwords are allowed to be letters and Numbers only"));
                return false;
            }
        }
        public S02AddDevice()
        {
            InitializeComponent();
            // The team list is built after InitializeComponent, because the combo box exists only
            // from then on.
            InitializaInfo();
            WinSelf = this;
            LanguangeHint();
        }

        private void TbxDevName_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(!tbxDevName.IsKeyboardFocused)
            {
                // The result is ignored here; the check runs only so the user sees its message
                // right after leaving the field.
                DevNameChecked();
            }
        }

        private void IDbox_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(!IDbox.IsKeyboardFocusWithin)
            {
                DevIdChecked();
            }
        }

        private void IDbox_KeyDown(object sender, KeyEventArgs e)
        {
            // In the WPF Key enum, D0–D9 are followed by A–Z, so the range D0 through F admits the
            // digit keys and A–F, and the numpad digits are allowed too. Every other key is marked
            // handled.
            if (Key.D0 <= e.Key && e.Key <= Key.F || Key.NumPad0 <= e.Key && e.Key <= Key.NumPad9)
            {

            }
            else
            {
                e.Handled = true;
            }
        }

        private void TbxPwd_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(!TbxPwd.IsKeyboardFocused)
            {
                DevPasswordChecked();
            }
        }

        private void BtnAddDevice_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The checks run in field order and stop at the first failure: team, a name that
                // is not blank, the name rules, an ID of exactly 17 characters, a hex ID, the
                // password, and finally an ID already found anywhere by LocatedItem.
                if (cmbxdevteam.Text.Length == 0)
                {
                    MsgHint.Show(MLanguage.Switch("请先选择设备所在的设备分组，若不存在设备分组请先创建设备分组", "Please select the device group where the device is located. If there is no device group, please create the device group first."));
                    return;
                }
                if (tbxDevName.Text.Trim().Length <= 0)
                {
                    MsgHint.Show(MLanguage.Switch("设备名称不允许为空", "Device name not allowed to be empty"));
                    return;
                }
                if(!DevNameChecked())
                {
                    return;
                }
                if (IDbox.DeviceID.Length != 17)
                {
                    MsgHint.Show(MLanguage.Switch("请输入完整的设备ID", "Please enter the complete device ID"));
                    return;
                }
                if(!DevIdChecked())
                {
                    return;
                }
                if(!DevPasswordChecked())
                {
                    return;
                }
                if(UserDoc.Init.LocatedItem(IDbox.DeviceID)!= null)
                {
                    MsgHint.Show(MLanguage.Switch("设备列表中已存在该设备ID，请重新编辑", "The device ID already exists in the device list, please edit it again"));
                    return;
                }
                foreach(DevListMode item in UserDoc.Init.DefaultList)
                {
                    if(item.IsTeam && item.TeamName == cmbxdevteam.Text)
                    {
                        DevListMode info = new DevListMode()
                        {
                            IsTeam = false,
                            IsCollect = false,
                            IsSelect = false,
                            IsLine = false,
                            DevName = tbxDevName.Text,
                            DevID = IDbox.DeviceID,
                            DevPassWord = TbxPwd.Text
                        };
                        // CheckUserFileModify runs before the device is added. When it returns
                        // false, the in-memory list is left unchanged and nothing is saved.
                        if(!UserDoc.Init.CheckUserFileModify())
                        {
                            return;
                        }
                        // The device goes into the first team whose name equals the combo text.
                        // The list is then written by SaveUserInfoXml and the handler returns, so
                        // one click adds at most one device.
                        item.DeviceList.Add(info);
                        UserDoc.Init.SaveUserInfoXml();
                        MsgHint.Show(MLanguage.Switch("添加设备成功", "Device added successfully"));
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the checks or the save is shown as a message, after passing
                // through FileCloudInfoTranslate.
                MsgHint.Show(MLanguage.
                            FileCloudInfoTranslate(ex.Message));
                return;
            }


        }
    }
}
