/*
 * Provides the C source editor with brace folding and compiles its text on demand. The constructor
 * sets up indentation and folding on the editor and loads FunctionObj.Content from
 * AddFunction.WinSelf, so it must run after that window has set FunctionObj. Foldings are
 * recomputed on every text change. Compiling passes the editor text and the name captured by the
 * base page, and the result is shown under a timestamp. Only AddFunction.BtnOK_Click writes the
 * text back to FunctionObj.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AvalonEditControl.Folding;
using AvalonEditControl.Indentation;
using BoxV2_02.Business.ConfigDoc.Config21.EdgeCompute;
using BoxV2_02.Business.ConfigDoc.Config21;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit.S06EdgeComput
{
    ///
    /// S20FuncContent.xaml 的交互逻辑
    ///
    public partial class S20FuncContent : Page
    {
        FoldingManager foldingManagerC;
        /// <summary>
        /// Held as object, so every use casts it to BraceFoldingStrategy.
        /// </summary>
        object foldingStrategyC;

        public S20FuncContent()
        {
            InitializeComponent();
            tbxCLanguage.TextArea.IndentationStrategy = new DefaultIndentationStrategy();
            foldingStrategyC = new BraceFoldingStrategy();
            // The manager exists before the text is set, so any TextChanged raised by loading
            // finds it ready.
            this.foldingManagerC = FoldingManager.Install(tbxCLanguage.TextArea);
            tbxCLanguage.Text = AddFunction.WinSelf.FunctionObj.Content; 
        }

        private void UpdateFoldingsXml()
        {
            if (this.foldingStrategyC is BraceFoldingStrategy)
            {
                ((BraceFoldingStrategy)this.foldingStrategyC).UpdateFoldings(this.foldingManagerC, this.tbxCLanguage.Document);
            }
        }

        private void tbxCLanguage_TextChanged(object sender, EventArgs e)
        {
            // Folding exceptions are ignored, so a folding failure never interrupts typing.
            try
            {
                ((BraceFoldingStrategy)this.foldingStrategyC).UpdateFoldings(this.foldingManagerC, this.tbxCLanguage.Document);
            }
            catch (Exception) { }
        }



        ///
        ///编译函数
        ///
        private void  btnCompile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                tbxOutInfo.Clear();

                // Compiles the current editor text, which may differ from the stored content. The
                // name comes from S10FuncBase.FuncName, which is the name as of the last page
                // switch.
                string outmsg = CrossCompile.CompileFunction(tbxCLanguage.Text, AddFunction.WinSelf.FuncBase.FuncName);
                this.tbxOutInfo.Text = DateTime.Now.ToString() + "---------\r\n" + outmsg;
            }
            catch (Exception err)
            {
                MsgHint.Show(err.Message);
            }
        }
    }
}
