/*
 * Shows and checks the basic details of the function being edited. The constructor takes
 * FunctionObj from AddFunction.WinSelf, so the page must be built after that window has set
 * FunctionObj. The wizard calls CheckPageValue before leaving this page and again on confirm, and
 * the method reports failures by throwing. FuncName keeps the last name seen when the page's
 * visibility changed, and the code page uses it when compiling.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.Config21;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit.S06EdgeComput
{
    ///
    /// S10FuncBase.xaml 的交互逻辑
    ///
    public partial class S10FuncBase : Page
    {
        public EdgeFunction FunctionObj;

        /// <summary>
        /// Starts empty and is refreshed whenever the page is shown or hidden. After the user moves
        /// to page 2, it holds the name typed on page 1.
        /// </summary>
        public string FuncName = "";

        public S10FuncBase()
        {
            InitializeComponent();
            FunctionObj = AddFunction.WinSelf.FunctionObj;
            InitShow();
        }

        private void InitShow()
        {
            try
            {
                tbxName.Text = FunctionObj.FuncName;
                tbxRemake.Text = FunctionObj.Remake;
                 tbxAuthor.Text = FunctionObj.Author;
                 // The box shows only the date; the tooltip carries the full time.
                 tbxMdTime.Text = FunctionObj.ModifyTime.ToString("yyyy-MM-dd");
                 tbxMdTime.ToolTip = FunctionObj.ModifyTime.ToString("yyyy-MM-dd HH:mm:ss");

            }
            catch (Exception)
            {
                MsgHint.Show(MLanguage.Switch("函数基本信息页面初始化失败！", "Initialization of function basic information page failed!"));
            }
        }

        ///
        ///检查页面值是否正确
        /// 
        public void CheckPageValue()
        {
            try
            {
                // The rules are checked in this order: name not empty, at most 100 characters,
                // passes StringFormat.IsEnglishName01, unique in ParentList; then description at
                // most 1000 and author at most 100 characters. The first failure throws.
                if (string.IsNullOrEmpty(this.tbxName.Text)) { throw new Exception("函数名称不允许为空！"); }
                if (this.tbxName.Text.Length > 100) { throw new Exception("函数名称过长！"); }
                if (!StringFormat.IsEnglishName01(this.tbxName.Text)) { throw new Exception("函数名称只允许数字和英文字母！"); }

                // FunctionObj.FuncName is written only in BtnOK_Click, so here it is still the
                // name from before editing. An unchanged name skips the scan, which in modify mode
                // could otherwise match the function's own entry. Example: renaming f0 to f1
                // throws if the list already holds f1.
                if (this.tbxName.Text != AddFunction.WinSelf.FunctionObj.FuncName) //修改前的函数名称
                {
                    foreach (EdgeFunction func in AddFunction.WinSelf.FunctionObj.ParentList)
                    {
                        if (func.FuncName == this.tbxName.Text) { throw new Exception("该函数名称已经存在，请重新命名！"); }
                    }
                }

                if (this.tbxRemake.Text.Length > 1000) { throw new Exception("描述信息过长！"); }
                if (this.tbxAuthor.Text.Length > 100) { throw new Exception("作者名称过长！"); }
            }
            catch (Exception err)
            {
                // Rethrown with a page prefix so the wizard's handler shows which step failed.
                throw new Exception("基本信息页面检查出错：\r\n" + err.Message);
            }
        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Fires both when the page is shown and when it is hidden, so leaving the page
                // captures the current name.
                FuncName = this.tbxName.Text;
            }
            catch (Exception) { }
        }
    }
}
