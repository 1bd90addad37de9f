/*
 * Borderless modal window that lists conflicting imported entries by name and device and returns
 * the user's choice. Each button stores its result in MsgReturn and then closes the window. The
 * static Show and ShowReName calls build the window on the UI thread, wait for it to close and
 * return that result.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using BoxV2_02_Aiot.Business.ConfigDoc;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI.N02DATAMonit.S03TotalTopic
{
    /// <summary>
    /// ErrorMsgGrid.xaml 的交互逻辑
    /// </summary>
    public partial class ErrorMsgGrid : Window
    {
        /// <summary>
        /// Starts as CanCel, so closing with the red square returns cancel.
        /// </summary>
        private MsgResult MsgReturn = MsgResult.CanCel;

        public ErrorMsgGrid()
        {
            InitializeComponent();
        }
        private void RecCloseWin_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button isn't pressed; the exception is swallowed,
                // so the click does nothing.
                DragMove();
            }
            catch
            {

            }
        }

        private void btnOverride_Click(object sender, RoutedEventArgs e)
        {
            MsgReturn = MsgResult.Override;
            Close();
        }

        private void btnIgnore_Click(object sender, RoutedEventArgs e)
        {
            MsgReturn = MsgResult.Ignore;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            MsgReturn = MsgResult.CanCel;
            Close();
        }

        public static MsgResult Show(List<ExcelTopic> topiclist)
        {
            MsgResult tempresult = MsgResult.CanCel;
            try
            {
                // Invoke runs the block on the UI thread and blocks until the dialog closes, so
                // this can be called from a worker thread and still return the choice.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    ErrorMsgGrid msggrid = new ErrorMsgGrid();
                    // Override is hidden here, leaving only ignore and cancel, while ShowReName
                    // below keeps all three buttons.
                    msggrid.btnOverride.Visibility = Visibility.Hidden;
                    msggrid.dgridGather.ItemsSource = topiclist;
                    msggrid.btnCancel.Focus();
                    msggrid.ShowDialog();
                    tempresult = msggrid.MsgReturn;
                });
            }
            catch (Exception)
            {

            }
            // Any exception, including one raised inside the dialog, leaves the result at CanCel.
            return tempresult;
        }


        public static MsgResult ShowReName(List<ExcelTopic> topiclist)
        {
            MsgResult tempresult = MsgResult.CanCel;
            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    ErrorMsgGrid msggrid = new ErrorMsgGrid();
                    msggrid.dgridGather.ItemsSource = topiclist;
                    msggrid.btnCancel.Focus();
                    msggrid.ShowDialog();
                    tempresult = msggrid.MsgReturn;
                });
            }
            catch
            {

            }
            return tempresult;
        }
    }
}
