/*
 * Basic-info page: shows and checks the name, description and author of the dialog's working
 * function. It binds to AddFunction.WinSelf.FunctionObj at construction, so it can only be built
 * after that window has set both; the dialog reads the text boxes directly on OK and calls
 * CheckPageValue before Next and before OK.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02DATAMonit.S06EdgeComput
{
    /// <summary>
    /// S10FuncBase.xaml 的交互逻辑
    /// </summary>
    public partial class S10FuncBase : Page
    {
        /// <summary>
        /// Name as of the page's last visibility change, not the live text; the compile page passes
        /// this value to the compiler.
        /// </summary>
        public string FuncName = string.Empty;
        public Business.ConfigDoc.EdgeFunction FunctionObj;
        public S10FuncBase()
        {
            InitializeComponent();
            LanguangeHint();
            this.FunctionObj = AddFunction.WinSelf.FunctionObj;
            InitShow();
        }
        /// <summary>
        /// 初始化显示
        /// </summary>
        private void InitShow()
        {
            try
            {
                this.tbxName.Text = FunctionObj.FuncName;
                this.tbxRemake.Text = FunctionObj.Remake;
                this.tbxAuthor.Text = FunctionObj.Author;
                // Shows the date only; the full time is in the tooltip.
                this.tbxMdTime.Text = FunctionObj.ModifyTime.ToString("yyyy-MM-dd");
                this.tbxMdTime.ToolTip = FunctionObj.ModifyTime.ToString("yyyy-MM-dd HH:mm:ss");
            }
            catch (Exception)
            {
                MsgHint.Show(MLanguage.Switch("函数基本信息页面初始化失败！", "Initialization of function basic information page failed!"));
            }
        }
        /// <summary>
        /// 检查页面输入数据
        /// </summary>
        public void CheckPageValue()
        {
            try
            {
                // Checks run in order and the first failure throws, so only one message is
                // reported: name empty, longer than 100 characters, or refused by
                // StringFormat.IsEnglishName01.
                if (string.IsNullOrEmpty(this.tbxName.Text))
                    throw new Exception("函数名称不允许为空！");
                else if (this.tbxName.Text.Length > 100)
                    throw new Exception("函数名称过长！");
                else if (!StringFormat.IsEnglishName01(this.tbxName.Text))
                    throw new Exception("函数名称只允许数字和英文字母！");

                // Compared with the working copy's current name, so keeping the name unchanged
                // during an edit skips the search, which would otherwise find the function itself.
                // Example: renaming to a name already in ParentList throws; leaving the name as it
                // was does not.
                if (this.tbxName.Text != AddFunction.WinSelf.FunctionObj.FuncName)
                {
                    foreach (var item in AddFunction.WinSelf.FunctionObj.ParentList)
                    {
                        if (item.FuncName == this.tbxName.Text)
                        {
                            throw new Exception("该函数名称已经存在，请重新命名！");
                        }
                    }
                }

                if (this.tbxRemake.Text.Length > 1000)
                    throw new Exception("描述信息过长！");

                if (this.tbxAuthor.Text.Length > 100)
                    throw new Exception("作者名称过长！");
            }
            catch (Exception err)
            {
                // Every message gets the page prefix, so the dialog's MsgHint shows where the
                // check failed.
                throw new Exception("基本信息页面检查出错：\r\n" + err.Message);
            }
        }
        /// <summary>
        /// 页面可视状态改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Runs when the page is shown and when it is swapped out of the frame, so leaving
                // the page stores the name typed so far.
                FuncName = this.tbxName.Text;
            }
            catch (Exception)
            {
            }
        }
        #region UI相关
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                return;
            }
            else
            {
                this.lbTitle.Content = "Basic info";
                this.lbName.Content = "Fun name:";
                this.lbRemake.Content = "Descriptor:";
                this.lbAuthor.Content = "Created by:";
                this.lbMdTime.Content = "Date changed:";
            }
        }
        #endregion
    }
}
