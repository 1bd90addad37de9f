/*
 * A dialog that polls the USB-sharing licence on a background thread and lets a new one be
 * written. Window_Loaded starts ResultRcive. Each pass of that loop reads the licence through
 * VirtualUsb32 or VirtualUsb, chosen by Sysx86, and copies it to tbxRead through the dispatcher
 * when it has changed. Every way of closing clears IsUpdata so the loop ends. TbxRead_TextChanged
 * enables input only for a licence read that is longer than five characters and does not contain
 * "unlimite".
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace SolvoTec.UI.DevConfig.DevSetUI.N03REMOTETrans
{
    public partial class UsbLicenseInput : Window
    {
        /// <summary>
        /// Static and shared by all instances. The read loop runs while it is true and stops after
        /// its current pass once it is cleared.
        /// </summary>
        static bool IsUpdata = false;

        //读取的授权字符串
        static string LicenseInfostr = "";

        /// <summary>
        /// 读取线程
        /// </summary>
        private void ResultRcive()
        {
            while (IsUpdata)
            {
                //读取授权信息
                string lincesin = "";
                if (Business.GlbObj.Init.Sysx86)
                {
                    lincesin = Business.VirtualTrans.VirtualUsb32.LicenseInfo();
                }
                else
                {
                    lincesin = Business.VirtualTrans.VirtualUsb.LicenseInfo();
                }

                System.Threading.Thread.Sleep(400);

                //写入读取信息
                if (lincesin != LicenseInfostr)
                {
                    tbxRead.Dispatcher.Invoke(new Action(() =>
                    {
                        tbxRead.Text = lincesin;
                        LicenseInfostr = lincesin;
                    }));
                }
                System.Threading.Thread.Sleep(50);
            }
            // Resetting the last shown value makes the next dialog display the licence again even
            // if it has not changed.
            LicenseInfostr = "";

        }

        public UsbLicenseInput()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IsUpdata = true; //更新线程对位

            System.Threading.ThreadStart ts = new System.Threading.ThreadStart(ResultRcive);
            System.Threading.Thread th01 = new System.Threading.Thread(ts);
            // As a background thread it does not keep the process alive after the windows close.
            th01.IsBackground = true;
            th01.Start();
            tbxInput.IsEnabled = false;

        }

        private void RecCloseWin_MouseDown(object sender, MouseButtonEventArgs e)
        {
            IsUpdata = false;
            LicenseInfostr = "";
            Close();
        }

        private void BtnWrite_Click(object sender, RoutedEventArgs e)
        {
            string output = tbxInput.Text;       
            //线程关闭
            IsUpdata = false;
            // The input text is read before Close, and the licence is written after the window has
            // closed.
            Close();
            //写入授权信息
            if (Business.GlbObj.Init.Sysx86)
            {
                Business.VirtualTrans.VirtualUsb32.LicenseWrite(output);
            }
            else
            {
                Business.VirtualTrans.VirtualUsb.LicenseWrite(output);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            IsUpdata = false;
            LicenseInfostr = "";
            Close();
        }

        private void TbxRead_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The check is case-insensitive through ToLower. A read like "abc" (3 characters) or
            // one containing "Unlimited" clears and locks the input box.
            if (!tbxRead.Text.ToLower().Contains("unlimite") && tbxRead.Text.Length > 5)//读取信息写入时长型授权（大小写屏蔽）
            {
                tbxInput.IsEnabled = true;

            }

            else
            {
                tbxInput.Text = "";
                tbxInput.IsEnabled = false;
            }


        }
    }
}
