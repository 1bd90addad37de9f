/*
 * Takes a device model as JSON, either from a chosen file or from the text box, and replaces the
 * box's topic configuration with it. Both import paths follow the same steps: parse, ask for
 * confirmation, clear the monitored topics, store the parsed topics in TopicParam.ALiIotTopic,
 * refresh the opening home page through InitWinShow, then close. Any exception along the way is
 * reported as a JSON format error.
 */
using BoxV2_02.Business.ConfigDoc;
using static BoxV2_02.Business.ConfigDoc.AboxInfo21;
using BoxV2_02.Business.ConfigDoc.Config21;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02ALiIotMonit
{
    /// <summary>
    /// S20ImportAliModle.xaml 的交互逻辑
    /// </summary>
    public partial class S20ImportAliModle : Window
    {
        /// <summary>
        /// Home page that opened the dialog; its counts are refreshed after an import.
        /// </summary>
        S10ALiIotHome ALiIotHome;
        public S20ImportAliModle(S10ALiIotHome alihome)
        {
            InitializeComponent();
            this.ALiIotHome = alihome;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var rec = (sender as System.Windows.Shapes.Rectangle);
            // Dispatches on the clicked rectangle's Name so one handler can serve several
            // title-bar shapes; any other name does nothing.
            switch (rec.Name)
            {
                case "recMinWin":
                    {
                        this.WindowState = WindowState.Minimized;
                    }
                    break;
                case "recMaxWin":
                    {
                        if (WindowState == WindowState.Maximized)
                        {
                            WindowState = WindowState.Normal;
                        }
                        else
                        {
                            WindowState = WindowState.Maximized;
                        }
                    }
                    break;
                case "recCloseWin":
                    {
                        this.Close();
                    }
                    break;
                default:
                    return;
            }
        }

        private void GridTitle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Lets the borderless window be dragged by its title bar; DragMove throws when the
                // left button is not down, and the empty catch absorbs that.
                DragMove();
            }
            catch { }
        }

        private void btnInportFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog fileDialog = new OpenFileDialog();
                fileDialog.Filter = "物模型文件|*.json";
                if (fileDialog.ShowDialog() == true)
                {
                    string text = System.IO.File.ReadAllText(fileDialog.FileName);
                    // Parsing comes before the confirmation, so malformed JSON reaches the catch
                    // before anything in the current configuration is touched.
                    var topicObjs = Business.ConfigDoc.Config21.AliModeParse.ParseAliModleString(text);
                    if (MsgHint.Show("导入新的物模型数据会删除原有的配置指令，请确认是否继续？", "警告",MessageBoxButton.YesNo))
                    {
                        // The old monitored topics are cleared before the new topic set is
                        // assigned. Declining the warning returns with the current configuration
                        // kept and the dialog still open.
                        Business.ConfigDoc.AboxInfo21.Init.TopicParam.ClearMonitTopic();
                        Business.ConfigDoc.AboxInfo21.Init.TopicParam.ALiIotTopic = topicObjs;
                    }
                    else
                        return;
                    ALiIotHome.InitWinShow();
                    MsgHint.Show(MLanguage.Switch("导入成功！", "Import succeeded!"));
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("物模型Json文件格式不正确","Object model Json file is incorrect") + "\n" + ex.Message);
            }
        }

        private void btnInportText_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var text = tbxModleInfo.Text;
                // The same order as the file import: parse first, then confirm, then clear and
                // replace.
                var topicObjs = Business.ConfigDoc.Config21.AliModeParse.ParseAliModleString(text);
                if (MsgHint.Show("导入新的物模型数据会删除原有的配置指令，请确认是否继续？", "警告", MessageBoxButton.YesNo))
                {
                    Business.ConfigDoc.AboxInfo21.Init.TopicParam.ClearMonitTopic();
                    Business.ConfigDoc.AboxInfo21.Init.TopicParam.ALiIotTopic = topicObjs;
                }
                else
                    return;
                ALiIotHome.InitWinShow();
                MsgHint.Show(MLanguage.Switch("导入成功！","Import succeeded!"));
                this.Close();
            }
            catch (Exception ex)
            {
                // Any exception in the block, from parsing through the refresh, shows this format
                // message with the exception's own.
                MsgHint.Show(MLanguage.Switch("物模型Json文本格式不正确","Object model Json file is incorrect") + "\n" + ex.Message);
            }
        }
    }
}
