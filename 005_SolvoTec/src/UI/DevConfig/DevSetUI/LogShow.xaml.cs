/*
 * Shows one of five log files from the box in a grid, one row per entry, coloured by severity tag,
 * and lets the user export the rows and change the box's logging level. The constructor renames
 * the placeholder tab headers to log file names. On every tab change or refresh, GetLogInfo maps
 * the selected header back to a file path and calls RefreshLog. RefreshLog reads the bytes through
 * FileTransfer, cuts the text at the severity tags with SplitAndKeep and builds ErrInfoShow rows.
 * Export works from those rows, so it writes whatever was last displayed.
 */
using SolvoTec.Business.Communication;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace SolvoTec.UI.DevConfig.DevSetUI
{
    /// <summary>
    /// LogShow.xaml 的交互逻辑
    /// </summary>
    public partial class LogShow : Page
    {
        /// <summary>
        /// Sets the captions and column headers from MLanguage.IsChinese; tab headers are file
        /// names and are not translated here.
        /// </summary>
        private void LanguangeHint()
        {
            #region     界面
            
            if (MLanguage.IsChinese)
            {
                lbLogShow.Content = "日志显示";
                butClearShow.Content = "清空显示";
                butRefreshShow.Content = "刷新显示";
                butExportLog.Content = "导出日志";

                butLV_OK.Content = "确定";
                Label_Lv.Content = "请设定日志等级：";


                Column_Time.Header = "时间";
                Column_ErrorLv.Header = "错误等级";
                Column_ErrorInfo.Header = "错误信息";
            }
            else
            {
                lbLogShow.Content = "Show log";
                butClearShow.Content = "Clear display";
                butRefreshShow.Content = "Refresh display";
                butExportLog.Content = "Export logs";

                butLV_OK.Content = "OK";
                Label_Lv.Content = "Set the log level:";

                Column_Time.Header = "Time";
                Column_ErrorLv.Header = "Error level";
                Column_ErrorInfo.Header = "Error message";

            }
            #endregion
        }

        public LogShow()
        {
            InitializeComponent();

            // Must run before GetLogInfo can match a tab, because GetLogInfo compares headers with
            // the FileInfo names, which appear only after the placeholders are replaced.
            TabControlHeaderNameShow();

            // Seeds the combo box with the level currently held in the shared config, so
            // butLV_OK_Click can tell whether the user changed it.
            cmbxLevel.Text = Business.ConfigDoc.AboxInfo.Init.LogLevel;

            LanguangeHint();
        }
        /// <summary>
        /// 日志名称配置
        /// </summary>
        private void TabControlHeaderNameShow()
        {
            // FileInfo here resolves to this namespace's own static class, not System.IO.FileInfo,
            // because types in the enclosing namespace take precedence over those imported by
            // using directives. A tab whose header is none of the five placeholders keeps its
            // header and never loads a file.
            foreach (TabItem item in this.TabControlShowLog.Items)
            {
                if ((string)item.Header == "ABoxLog1")
                {
                    item.Header = FileInfo.ABoxLogName1;
                }

                else if ((string)item.Header == "ABoxLog2")
                {
                    item.Header = FileInfo.ABoxLogName2;
                }

                else if ((string)item.Header == "ABoxLog3")
                {
                    item.Header = FileInfo.ABoxLogName3;
                }

                else if ((string)item.Header == "ABoxLog4")
                {
                    item.Header = FileInfo.ABoxLogName4;
                }

                else if ((string)item.Header == "ABoxLog5")
                {
                    item.Header = FileInfo.ABoxLogName5;
                }
            }
        }
        /// <summary>
        /// 刷新日志
        /// </summary>
        private void butRefreshShow_Click(object sender, RoutedEventArgs e)
        {
            GetLogInfo();
        }
        /// <summary>
        /// 改变页面
        /// </summary>
        private void TabControlShowLog_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GetLogInfo();
        }
        private void GetLogInfo()
        {
            // The header, not the index, picks the file, so tabs can be reordered as long as each
            // header is one of the five names.
            int selectedIndex = TabControlShowLog.SelectedIndex;
            TabItem tabItem = (TabItem)this.TabControlShowLog.Items[selectedIndex];
            // Clearing first means a header that matches no file name, or a failed read, leaves
            // the grid empty rather than showing the previous tab's rows.
            DataGridLog.ItemsSource = null;

            if (tabItem.Header.ToString() == FileInfo.ABoxLogName1)
            {
                RefreshLog(FileInfo.ABoxLogPath1);
            }
            else if (tabItem.Header.ToString() == FileInfo.ABoxLogName2)
            {
                RefreshLog(FileInfo.ABoxLogPath2);
            }
            else if (tabItem.Header.ToString() == FileInfo.ABoxLogName3)
            {
                RefreshLog(FileInfo.ABoxLogPath3);
            }
            else if (tabItem.Header.ToString() == FileInfo.ABoxLogName4)
            {
                RefreshLog(FileInfo.ABoxLogPath4);
            }
            else if (tabItem.Header.ToString() == FileInfo.ABoxLogName5)
            {
                RefreshLog(FileInfo.ABoxLogPath5);
            }
            else
            {
                ;
            }
        }
        /// <summary>
        /// 显示日志读取
        /// </summary>
        public void RefreshLog(string path)
        {
            try
            {
                //设备文件读取
                byte[] buffer = Business.Communication.DevCom.FileTransfer.Init.ReadFile(path);
                // The whole file is decoded as UTF-8 and parsed in memory.
                string LogInfo = System.Text.Encoding.UTF8.GetString(buffer);
                
                // Each entry is taken to be a 19-character timestamp, one more character and a
                // four-character tag from this list (24 characters in all), followed by the
                // message. The parsing below depends on those exact lengths.
                string[] separator = { "[错误]", "[重要]", "[警告]", "[普通]", "[调试]" };
                List<ErrInfoShow> infoShows = new List<ErrInfoShow>();

                // Each tag ends a piece, so two entries A and B give three pieces: A's header
                // through its tag; A's message followed by B's 24-character header; and B's
                // message. A file with no tag yields one piece and no rows.
                List<string> info = SplitAndKeep(LogInfo, separator);
                string Time_String = "";
                string Lv_Ago = "";
                string Error_String = "";
                // The loop runs one piece behind: Time_String and Lv_Ago hold the header and tag
                // of the entry whose message is the current piece, and they are replaced with the
                // next entry's values only after the row is added.
                for (int i = 0; i < info.Count; i++)
                {
                    // The first piece is only a header, so no row is produced for it.
                    if (i == 0)
                    {
                        Time_String = info[i];
                    }
                    else if (i != info.Count - 1)
                    {
                        //分割错误信息
                        Error_String = info[i].Substring(0, info[i].Length - 24);
                        //分割时间
                        Time_String = Time_String.Substring(0, 19);
                        // Cutting the trailing 24 characters leaves this entry's message, from
                        // which the first two characters are dropped. Substring(0, 19) keeps only
                        // the timestamp, and the newlines appended to Time and ErrLevel are
                        // stripped again on export.
                        infoShows.Add(new ErrInfoShow { Time = Time_String + "\n", ErrLevel = Lv_Ago + "\n", ErrInfo = Error_String.Substring(2, Error_String.Length - 2), ColorLevel = GetColorLevel(Lv_Ago) });

                        //保留下一条日志的时间和等级
                        Time_String = info[i].Substring(info[i].Length - 24);
                    }
                    else
                    {
                        // The last piece has no following header, so it is taken whole as the
                        // message.
                        Error_String = info[i];
                        //分割时间
                        Time_String = Time_String.Substring(0, 19);
                        infoShows.Add(new ErrInfoShow { Time = Time_String + "\n", ErrLevel = Lv_Ago + "\n", ErrInfo = Error_String.Substring(2, Error_String.Length - 2), ColorLevel = GetColorLevel(Lv_Ago) });
                    }

                    // Skipped for the last piece, which carries no next tag. For every other
                    // piece, Time_String now ends with the next entry's tag, which is read as its
                    // last four characters.
                    if (i != info.Count - 1)
                    {
                        Lv_Ago = Time_String.Substring(Time_String.Length - 4, 4);
                    }                   
                }

                DataGridLog.ItemsSource = infoShows;
            }
            catch (Exception ex)
            {
                DataGridLog.ItemsSource = null;
                // A piece shorter than the expected layout makes Substring throw, so such a file
                // ends here with an empty grid and the exception text.
                MsgHint.Show(MLanguage.Switch("日志读取失败 ","Log reading failure ") + ex.Message);
            }
        }
        /// <summary>
        /// 确定显示颜色
        /// </summary>
        /// <param name="ErrLevelStr">错误等级</param>
        /// <returns>显示颜色</returns>
        private string GetColorLevel(string ErrLevelStr)
        {
            // Returns a colour name for the row's ColorLevel. The tag must match exactly, which
            // works because Lv_Ago is passed before the row's newline is added. Any other text,
            // including an empty level, gets Gray, the same as the debug tag.
            if (ErrLevelStr == "[错误]")
            {
                return "Red";
            }
            else if (ErrLevelStr == "[重要]")
            {
                return "Blue";
            }
            else if (ErrLevelStr == "[警告]")
            {
                return "Orange";
            }
            else if (ErrLevelStr == "[普通]")
            {
                return "Black";
            }
            else if (ErrLevelStr == "[调试]")
            {
                return "Gray";
            }
            else
            {
                return "Gray";
            }

        }

        /// <summary>
        /// 保留分割符分割
        /// </summary>
        /// <param name="s">需要分割的字符串</param>
        /// <param name="delims">分割符</param>
        /// <returns>分割后的字符集合</returns>
        public static List<string> SplitAndKeep(string s, params string[] delims)
        {
            // Splits after every occurrence of each delimiter, keeping the delimiter at the end of
            // the left piece and preserving order. The remainder is inserted right after the
            // current piece and is visited next, so repeated tags are all split. Example:
            // "x[A]y[A]z" with "[A]" becomes "x[A]", "y[A]", "z".
            List<string> result = new List<string> { s };
            foreach (var item in delims)
            {
                for (int i = 0; i < result.Count; i++)
                {
                    int index = result[i].IndexOf(item);
                    // When a delimiter longer than one character is found, this length test always
                    // holds. A delimiter at the very end of a piece leaves an empty piece after
                    // it.
                    if (index > -1 && result[i].Length > index + 1)
                    {
                        string _suffix = result[i].Substring(0, index + item.Length);
                        string _preffix = result[i].Substring(index + item.Length);
                        result[i] = _suffix;
                        result.Insert(i + 1, _preffix);
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// 清空日志
        /// </summary>
        private void butClearShow_Click(object sender, RoutedEventArgs e)
        {
            // Only detaches the rows from the grid; the file on the box is untouched.
            DataGridLog.ItemsSource = null;
        }

        private void butExportLog_Click(object sender, RoutedEventArgs e)
        {
            try
            {              
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.Title = "日志-另存为";
                saveFileDialog.DefaultExt = "txt";
                saveFileDialog.Filter = "Text files (*.txt)|*.txt|All files|*.*";               

                if (saveFileDialog.ShowDialog() == true)
                {
                    
                    List<ErrInfoShow> list = new List<ErrInfoShow>();
                    // The grid's source is the list RefreshLog built, so the export reflects the
                    // last refresh, not the current file on the box.
                    list = (List<ErrInfoShow>)this.DataGridLog.ItemsSource;

                    string logInfo="";
                    
                    foreach (ErrInfoShow item in list)
                    {                       
                        // Each row becomes timestamp, tag and message with no separator added
                        // between them or between rows; line breaks come only from the message
                        // text.
                        logInfo =logInfo+ item.Time.Substring(0, item.Time.Length - 1) +item.ErrLevel.Substring(0, item.ErrLevel.Length - 1) +item.ErrInfo;
                    }
                    File.WriteAllText(saveFileDialog.FileName, logInfo);
                    MsgHint.Show(MLanguage.Switch("导出成功", "succeed"));

                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("导出失败 ", "failed ") +ex.Message);
            }
        }
        /// <summary>
        /// 设定日志保存等级
        /// </summary>
        private void butLV_OK_Click(object sender, RoutedEventArgs e)
        {
            string oldLevel = Business.ConfigDoc.AboxInfo.Init.LogLevel;
            try
            {
                if (cmbxLevel.Text != Business.ConfigDoc.AboxInfo.Init.LogLevel)
                {
                    // The shared config is updated first and then sent whole with the Log config
                    // type. When the level is unchanged, nothing is written and no message is
                    // shown.
                    Business.ConfigDoc.AboxInfo.Init.LogLevel = cmbxLevel.Text;
                    Business.DevComm.Init.WriteConfig(Business.ConfigDoc.ConfigType.Log, Business.ConfigDoc.AboxInfo.Init);
                    MsgHint.Show(MLanguage.Switch("设定成功","Set success"));                
                }
            }
            catch (Exception ex)
            {
                Business.ConfigDoc.AboxInfo.Init.LogLevel = oldLevel;
                MsgHint.Show(ex.Message);
            }
        }
    }
}
