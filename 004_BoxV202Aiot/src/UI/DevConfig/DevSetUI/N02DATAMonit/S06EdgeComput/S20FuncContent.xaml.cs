/*
 * Source page: edits the function's C code in an AvalonEdit editor with brace folding and compiles
 * it on demand. The text starts from the working function's Content and is read back by the dialog
 * on OK; compiling sends the text together with the name saved by the basic-info page and prints
 * the result below.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AvalonEditControl.Folding;
using AvalonEditControl.Indentation;
using AvalonEditControl;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02DATAMonit.S06EdgeComput
{
    /// <summary>
    /// S20FuncContent.xaml 的交互逻辑
    /// </summary>
    public partial class S20FuncContent : Page
    {
        private FoldingManager foldingManagerC = null;
        /// <summary>
        /// Held as object, so each use casts it to BraceFoldingStrategy.
        /// </summary>
        private object foldingStrategyC = null;
        public S20FuncContent()
        {
            InitializeComponent();
            LanguangeHint();

            tbxCLanguage.TextArea.IndentationStrategy = new DefaultIndentationStrategy();
            foldingStrategyC = new BraceFoldingStrategy();
            // The manager and strategy exist before Text is assigned, so the TextChanged handler
            // can fold the loaded source.
            foldingManagerC = FoldingManager.Install(tbxCLanguage.TextArea);

            tbxCLanguage.Text = AddFunction.WinSelf.FunctionObj.Content;
        }
        void UpdateFoldingsXml()
        {
            if (foldingStrategyC is BraceFoldingStrategy)
            {
                ((BraceFoldingStrategy)foldingStrategyC).UpdateFoldings(foldingManagerC, tbxCLanguage.Document);
            }
        }
        private void tbxCLanguage_TextChanged(object sender, EventArgs e)
        {
            // Folding is recomputed on every edit; failures are ignored so typing never raises a
            // message.
            try
            {
                ((BraceFoldingStrategy)foldingStrategyC).UpdateFoldings(foldingManagerC, tbxCLanguage.Document);
            }
            catch (Exception)
            {
            }
        }
        private void btnCompile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                tbxOutInfo.Clear();
                // FuncBase.FuncName is the name captured when the basic-info page last changed
                // visibility, not necessarily its live text.
                string Info = Business.ConfigDoc.EdgeCompute.CrossCompile.CompileFunction(
                    tbxCLanguage.Text,
                    AddFunction.WinSelf.FuncBase.FuncName);
                // Each run replaces earlier output and starts with the local time and a dashed
                // line.
                tbxOutInfo.Text = System.DateTime.Now.ToString() + "---------\r\n" + Info;
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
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
                this.btnCompile.Content = "compile";
                this.tbxOutlab.Text = "Output message";
            }
        }
        #endregion
    }
}
