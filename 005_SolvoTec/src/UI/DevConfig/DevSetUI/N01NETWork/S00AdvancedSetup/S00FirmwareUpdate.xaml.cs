/*
 * Lets the user pick a firmware .bin file, upload it to the device and start the upgrade, with
 * progress shown in windows owned by worker threads. The click handler starts one STA thread that
 * polls the PackageNow and PackageTotal counters of FileTransfer.Init to drive an upload window.
 * It starts a second STA thread that uploads the file, sends the upgrade command and runs a fixed
 * 180-second countdown window. The two threads share those counters and a flag: once PackageNow
 * equals a non-zero PackageTotal, or the upload has ended in a failure, the upload window closes.
 * On success ExitDeviceConfiig tears down the connection and closes the config windows.
 */
using SolvoTec.Business;
using SolvoTec.Business.ConfigDoc;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Net.Security;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace SolvoTec.UI.DevConfig.DevSetUI.N01NETWork.S00AdvancedSetup
{
    /// <summary>
    /// S00FirmwareUpdate.xaml 的交互逻辑
    /// </summary>
    public partial class S00FirmwareUpdate : Page
    {
        private volatile bool uploadEnded = false;
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
            {
                this.lbTitle2.Content = "固件升级";
                this.btnSysupgradeBin.Content = "固件升级";
            }
            else
            {
                this.lbTitle2.Content = "Firmware upgrade";
                this.btnSysupgradeBin.Content = "upgrade";
            }
        }
        public S00FirmwareUpdate()
        {
            InitializeComponent();
            LanguangeHint();
        }
        private void btnSysupgradeBin_Click(object sender, RoutedEventArgs e)
        {
            // The polling thread is created here but started only after a file is chosen and the
            // warning is confirmed, so cancelling either dialog leaves it unstarted.
            Thread th = new Thread(new ThreadStart(Thread_ShowMsgWinProcess));
            try
            {
                OpenFileDialog openFileDlg = new OpenFileDialog();
                openFileDlg.Filter = "固件升级文件|*.bin";
                if (openFileDlg.ShowDialog() == true)
                {
                    if (MsgHint.Show(MLanguage.Switch("升级过程设备不可断电，需要维持网络稳定，升级完成后设备将自动重启，是否升级程序？",
                        "Do not power off the device during the upgrade. Ensure that the network is stable. After the upgrade, the device automatically restarts."), "Firmware Update", MessageBoxButton.OKCancel) == false)
                    {
                        return;
                    }
                    string FirmwareUpdataFilePath = openFileDlg.FileName;
                    // Both threads are STA because each creates a WPF window (S00MsgWinProcess),
                    // and WPF needs an STA thread to create UI objects.
                    th.SetApartmentState(ApartmentState.STA);
                    uploadEnded = false;
                    th.Start();
                    // Disabling the grid blocks input in the advanced-setup window while the
                    // upgrade runs; it is re-enabled only in the failure paths.
                    S00AdvancedSetupWin.Winself.gridroot.IsEnabled = false;
                    Thread UpgradeThread = new Thread(new ParameterizedThreadStart(UpgradeBinFile));
                    UpgradeThread.SetApartmentState(ApartmentState.STA);
                    UpgradeThread.Start(FirmwareUpdataFilePath);
                }
            }
            catch (Exception ev)
            {
                // Setting PackageNow equal to PackageTotal, or uploadEnded, meets the exit test in
                // Thread_ShowMsgWinProcess, so a started upload window closes.
                SolvoTec.Business.Communication.DevCom.FileTransfer.Init.PackageNow = SolvoTec.Business.Communication.DevCom.FileTransfer.Init.PackageTotal;
                uploadEnded = true;
                S00AdvancedSetupWin.Winself.gridroot.IsEnabled = true;
                MsgHint.Show(ev.Message);
            }
        }
        /// <summary>
        /// Runs on the worker thread and takes the chosen path as its object argument. The whole
        /// file is read into memory and written to a fixed path on the device, and the upgrade
        /// command is sent only after WriteFile returns. An exception from the read, the upload or
        /// the command send ends up in the outer catch.
        /// </summary>
        private void UpgradeBinFile(object FirmwareUpdataFilePath_object)
        {
            try
            {
                string FirmwareUpdataFilePath = (string)FirmwareUpdataFilePath_object;
                // ReadFile
                byte[] WriteFileData = System.IO.File.ReadAllBytes(FirmwareUpdataFilePath);
                // 固件文件上传
                SolvoTec.Business.Communication.DevCom.FileTransfer.Init.WriteFile("peltaro/openwrt.bin", WriteFileData);
                // Forces the counters equal so that the upload window's exit test is met once the
                // transfer has returned.
                SolvoTec.Business.Communication.DevCom.FileTransfer.Init.PackageNow = SolvoTec.Business.Communication.DevCom.FileTransfer.Init.PackageTotal;
                // 发送升级命令
                try
                {
                    SolvoTec.Business.DevComm.Init.SendCommand(ABoxCmdName.SysupgradeBin);
                }
                catch (Exception ev)
                {
                    // The send failure is wrapped with a localized prefix so the message names
                    // this step.
                    throw new Exception(MLanguage.Switch("Box固件升级命令发送失败：\r\n", "Failed to send the Box firmware upgrade command: \r\n") + ev.Message);
                }
                // 显示进度条
                int WaitSecConut = 180;
                S00MsgWinProcess msgWinProcess01 = new S00MsgWinProcess(MLanguage.Switch("升级进度", "Upgrade Progress"));
                msgWinProcess01.ProScale = 0;
                msgWinProcess01.Show();
                // Progress here is timed, not reported: 180 × 1000 = 180000 ms is slept in 100
                // steps of 1800 ms, so the bar gains 1 % every 1.8 s and the window closes at 100.
                int Timestep = WaitSecConut * 1000;
                int i = 0;
                while (true)
                {
                    Thread.Sleep(Timestep / 100);
                    msgWinProcess01.ProScale = ++i;
                    if (i >= 100)
                    {
                        msgWinProcess01.Close();
                        break;
                    }
                }
                MsgHint.Show(MLanguage.Switch("设备正在重启，稍后请重新连接设备", "The device is restarting. Please reconnect the device later"));
                // 主线程信息更新
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // ExitDeviceConfiig closes windows, so it runs on the page's UI thread.
                    ExitDeviceConfiig();
                }));
            }
            catch (Exception ev)
            {
                SolvoTec.Business.Communication.DevCom.FileTransfer.Init.PackageNow = SolvoTec.Business.Communication.DevCom.FileTransfer.Init.PackageTotal;
                uploadEnded = true;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    S00AdvancedSetupWin.Winself.gridroot.IsEnabled = true;
                }));
                MsgHint.Show(ev.Message);
            }
        }
        /// <summary>
        /// Drops all device state after an upgrade: AboxInfo.Init is replaced by a fresh instance,
        /// the DevComm connection is disposed, and both config windows are closed if they are open.
        /// </summary>
        private void ExitDeviceConfiig() 
        {
            AboxInfo.Init = new AboxInfo();
            Business.DevComm.Init.Dispose();
            if (ConfigView.Winself != null) 
            {
                ConfigView.Winself.Close();
            }
            if (S00AdvancedSetupWin.Winself != null) 
            {
                S00AdvancedSetupWin.Winself.Close();
            }
        }

        /// <summary>
        /// Owns the upload window on its own STA thread and waits 500 ms before the first check.
        /// While PackageTotal is non-zero, the bar is set to PackageNow / PackageTotal × 100,
        /// truncated, and checked again a second later; for example, 37 of 120 packages gives 30.
        /// While PackageTotal is 0 it rechecks every 500 ms. The loop ends when PackageNow
        /// equals a non-zero PackageTotal, or when the upload has failed.
        /// </summary>
        private void Thread_ShowMsgWinProcess()
        {
            S00MsgWinProcess msgWinProcess01 = new S00MsgWinProcess(MLanguage.Switch("上传进度","Uploading Progress"));
            msgWinProcess01.ProScale = 0;
            msgWinProcess01.Show();
            Thread.Sleep(500);
            while (true)
            {
                msgWinProcess01.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { }));
                if (SolvoTec.Business.Communication.DevCom.FileTransfer.Init.PackageTotal != 0)
                {
                    msgWinProcess01.ProScale = (int)((double)SolvoTec.Business.Communication.DevCom.FileTransfer.Init.PackageNow / (double)SolvoTec.Business.Communication.DevCom.FileTransfer.Init.PackageTotal * 100);
                    Thread.Sleep(1000);
                }
                else
                {
                    Thread.Sleep(500);
                }
                // 退出Win
                if (((SolvoTec.Business.Communication.DevCom.FileTransfer.Init.PackageTotal == SolvoTec.Business.Communication.DevCom.FileTransfer.Init.PackageNow) && SolvoTec.Business.Communication.DevCom.FileTransfer.Init.PackageTotal != 0) || uploadEnded)
                {
                    msgWinProcess01.Close();
                    break;
                }
            }
        }
    }
}
