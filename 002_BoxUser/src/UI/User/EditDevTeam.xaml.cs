/*
 * Edits a device group name: the one-argument constructor adds a new group, and the two-argument
 * constructor renames one and pre-fills the text box. OK validates the name, sets IsEnter and
 * hides the window; Cancel clears the name and hides it. Because the window is only hidden, the
 * caller reads IsEnter and DevTeamName from the still-existing instance afterward.
 */
using BoxUser.Resource.Style.TreeViewStyle;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BoxUser.UI.User
{
    /// <summary>
    /// EditDevTeam.xaml 的交互逻辑
    /// </summary>
    public partial class EditDevTeam : Window
    {
        /// <summary>
        /// 名称修改窗口-初始化
        /// </summary>
        public bool IsModify = false;
        /// <summary>
        /// Empty in add mode; an empty name already fails the length check, so the unchanged-name
        /// shortcut in BtnEnter_Click can fire only in rename mode.
        /// </summary>
        public string OldTeamName = "";
        public EditDevTeam(string noteinfo)
        {
            InitializeComponent();
            lbNoteInfo.Content = noteinfo;
            lbtopHint.Content = MLanguage.Switch("添加分组", "Add group");
            LanguangeHint();
        }
        public EditDevTeam(string noteinfo, string oldTeamName)
        {
            InitializeComponent();
            lbNoteInfo.Content = noteinfo;
            OldTeamName = oldTeamName;
            txtboxDeviceName.Text = oldTeamName;
            lbtopHint.Content = MLanguage.Switch("修改分组名称", "Edit group name");
            LanguangeHint();
        }
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                btnEnter.Content = "确定";
                btnCancel.Content = "取消";
            }
            else
            {
                btnEnter.Content = "OK";
                btnCancel.Content = "Cancel";
            }
        }
        /// <summary>
        /// Reads and writes the text box directly, so the value is always whatever is currently
        /// typed.
        /// </summary>
        public string DevTeamName
        {
            get
            {
                return txtboxDeviceName.Text;
            }
            set
            {
                txtboxDeviceName.Text = value;
            }
        }
        private bool _isenter;
        public bool IsEnter
        {
            get { return _isenter; }
            set { _isenter = value; }
        }

        private void BtnEnter_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in order and stop at the first failure: length from 1 to 20, allowed
            // characters, unchanged name, duplicate group, reserved name.
            if (DevTeamName.Length > 20)
            {
                MsgHint.Show(MLanguage.Switch("设备分组名称不能超过20个字符，请重新编辑", "Device group name cannot exceed 20 characters!"));
                return;
            }
            if (DevTeamName.Length < 1)
            {
                MsgHint.Show(MLanguage.Switch("设备分组名称不允许为空", "Device group names are not allowed to be empty"));
                return;
            }
            char[] tmpchar = DevTeamName.ToCharArray();
            foreach (char chs in tmpchar)
            {
                int asc = (int)chs;
                // Allowed characters are the underscore, ASCII digits and letters, and CJK
                // ideographs U+4E00 to U+9FA5. For example, "Line_01" passes, while "Line-01"
                // fails on the hyphen, and a space also fails.
                if (!(asc == '_' || (48 <= asc && asc <= 57) || (65 <= asc && asc <= 90) || (97 <= asc && asc <= 122) || (0x4e00 <= asc && asc <= 0x9fa5)))
                {
                    MsgHint.Show(MLanguage.Switch("设备分组名称只允许为字母、数字、汉字及下划线_，请重新编辑", "Device group names are only allowed to be letters, Numbers, Chinese characters and underline _ ."));
                    return;
                }
            }
            if (DevTeamName == OldTeamName)
            {
                // Keeping the same name hides the window without setting IsEnter, so the caller
                // sees no change.
                Hide();
                return;
            }
            // Only the group entries of the shared list are compared, and == is case-sensitive, so
            // "line1" and "Line1" can both exist.
            foreach (DevListMode devTem in BoxUser.Business.UserDoc.Init.DefaultList)
            {
                if (devTem.IsTeam && devTem.TeamName == DevTeamName)
                {
                    MsgHint.Show(MLanguage.Switch("设备分组名称不允许重复", "Device group names are not allowed to be repeated"));
                    return;
                }
            }
            // Both language forms of the default group name are refused, whichever language is
            // active.
            if (DevTeamName == "我的设备" || DevTeamName == "My Device")
            {
                MsgHint.Show(MLanguage.Switch("设备分组名称不符合规范", "The device group name does not conform to the specification"));
                return;
            }
            IsEnter = true;
            this.Hide();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            IsEnter = false;
            DevTeamName = null;
            this.Hide();
        }

        private void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch
            { }
        }
    }
}
