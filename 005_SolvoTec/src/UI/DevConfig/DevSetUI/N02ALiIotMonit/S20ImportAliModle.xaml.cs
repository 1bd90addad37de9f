/*
 * Modal dialog that reads a thing-model JSON, either from a chosen .json file or from the text
 * box. It parses the text into ComTopic objects and, after confirmation, replaces the box's topic
 * list and refreshes the owning home page. Parsing runs before the prompt, so malformed input only
 * shows a format error and leaves the existing configuration as it was. Declining the prompt
 * returns with the dialog still open. Accepting clears the monitored topics, stores the new list,
 * updates the counts and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using SolvoTec.Business.ConfigDoc;
using Microsoft.Win32;
using System.IO;

namespace SolvoTec.UI.DevConfig.DevSetUI.N02ALiIotMonit
{
    /// <summary>
    /// S20ImportAliModle.xaml 的交互逻辑
    /// </summary>
    public partial class S20ImportAliModle : Window
    {
        /// <summary>
        /// The home page that opened this dialog, refreshed after a successful import.
        /// </summary>
        S10ALiIotHome ALiIotHome;
        public S20ImportAliModle(S10ALiIotHome alihome)
        {
            InitializeComponent();
            ALiIotHome = alihome;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
        //窗口图标
        private void RecWinIco_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dispatches on the clicked rectangle's Name; any name not listed does nothing.
            Rectangle RecIco = sender as Rectangle;
            switch (RecIco.Name)
            {
                case "recMinWin":
                    this.WindowState = WindowState.Minimized;
                    break;
                case "recMaxWin":
                    if (this.WindowState == WindowState.Maximized)
                        this.WindowState = WindowState.Normal;
                    else
                        this.WindowState = WindowState.Maximized;
                    break;
                case "recCloseWin":
                    this.Close();
                    break;
                default:
                    break;
            }
        }
        //顶部Panel鼠标按下
        private void GridTitle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed, so that exception is
                // ignored and the window simply stays put.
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
                // Cancelling the file picker leaves the dialog open and changes nothing.
                if (fileDialog.ShowDialog() == true)
                {
                    string modelString = File.ReadAllText(fileDialog.FileName);
                    // A parse failure jumps to the catch before anything is cleared.
                    List<ComTopic> TopicObjs = AliModeParse.ParseAliModleString(modelString);
                    if (MsgHint.Show("导入新的物模型数据会删除原有的配置指令，请确认是否继续？", "警告", MessageBoxButton.YesNo))
                    {
                        // Old monitored topics are cleared before the new list is assigned, so
                        // configuration made against the previous model is removed.
                        AboxInfo.Init.TopicParam.ClearMonitTopic();
                        AboxInfo.Init.TopicParam.ALiIotTopic = TopicObjs;
                    }
                    else
                        return;
                    // Recounts on the home page from the newly stored topics before the dialog
                    // closes.
                    ALiIotHome.InitWinShow();
                    MsgHint.Show("导入成功！");
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("物模型Json文件格式不正确", "Object model Json file is incorrect") + "\n" + ex.Message);
            }
        }

        private void btnInportText_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                {
                    // Pasted text goes through the same parse, confirm and replace sequence as the
                    // file import.
                    string modelString = tbxModleInfo.Text;
                    List<ComTopic> TopicObjs = AliModeParse.ParseAliModleString(modelString);
                    if (MsgHint.Show("导入新的物模型数据会删除原有的配置指令，请确认是否继续？", "警告", MessageBoxButton.YesNo))
                    {
                        AboxInfo.Init.TopicParam.ClearMonitTopic();
                        AboxInfo.Init.TopicParam.ALiIotTopic = TopicObjs;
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
                MsgHint.Show(MLanguage.Switch("物模型Json文本格式不正确", "Object model Json file is incorrect") + "\n" + ex.Message);
            }
        }
    }
}
