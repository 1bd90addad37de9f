/*
 * Borderless modal dialog that lists conflicting ExcelTopic21 entries and returns the user's
 * choice as a MsgResult. The static Show and ShowReName build the window on the UI thread through
 * the dispatcher and wait for it to close. They then read the result that the buttons stored
 * before closing. Show hides Override so only Ignore or Cancel can come back, while ShowReName
 * offers all three.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using BoxV2_02.Business.ConfigDoc;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit.S03TotalTopic
{
    /// <summary>
    /// ErrorMsgGrid.xaml 的交互逻辑
    /// </summary>
    public partial class ErrorMsgGrid : Window
    {
        public ErrorMsgGrid()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Stays CanCel unless a button changes it, so closing with the gray rectangle or in any
        /// other way reports CanCel.
        /// </summary>
        MsgResult MsgReturn = MsgResult.CanCel;
        private void RecCloseWin_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Lets the title-less window be dragged by any press on its grid; exceptions from DragMove
        /// are ignored.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            { this.DragMove(); }
            catch { }
        }

        private void btnOverride_Click(object sender, RoutedEventArgs e)
        {
            MsgReturn = MsgResult.Override;
            this.Close();
        }

        private void btnIgnore_Click(object sender, RoutedEventArgs e)
        {
            MsgReturn = MsgResult.Ignore;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            MsgReturn = MsgResult.CanCel;
            this.Close();
        }

        public static MsgResult Show(List<ExcelTopic21> topiclist)
        {
            MsgResult result = MsgResult.CanCel;
            try
            {
                // Invoke runs synchronously, so the caller may be a background thread and still
                // gets the result after ShowDialog returns. Any exception yields CanCel.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ErrorMsgGrid win = new ErrorMsgGrid();
                    win.btnOverride.Visibility = Visibility.Hidden;
                    win.dgridGather.ItemsSource = topiclist;
                    win.btnCancel.Focus();
                    win.ShowDialog();
                    result = win.MsgReturn;
                });
            }
            catch (Exception) { }
            return result;
        }

        public static MsgResult ShowReName(List<ExcelTopic21> topiclist)
        {
            MsgResult result = MsgResult.CanCel;
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ErrorMsgGrid win = new ErrorMsgGrid();
                    win.dgridGather.ItemsSource = topiclist;
                    win.btnCancel.Focus();
                    win.ShowDialog();
                    result = win.MsgReturn;
                });
            }
            catch { }
            return result;
        }

    }
}
