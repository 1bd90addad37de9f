/*
 * Maintenance page for the connected box. Restart and initialization each send one command through
 * DevComm.Init and then end the configuration session. Firmware upload first validates the
 * package, then starts two STA threads: one writes the file through FileTransfer.Init, and the
 * other polls its PackageNow and PackageTotal counters to drive a progress window. Those counters
 * and an end flag link the threads, so every exit path of the upload forces PackageNow to
 * PackageTotal and sets the flag to let the window close. The SIM and log tabs build their child pages the first
 * time they are shown.
 */
using SolvoTec.Business;
using SolvoTec.Business.Communication.DevCom;
using SolvoTec.Business.ConfigDoc;
using SolvoTec.UI.MsgWin;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;

namespace SolvoTec.UI.DevConfig.DevSetUI
{
    /// <summary>
    /// S04DevSystem.xaml 的交互逻辑
    /// </summary>
    public partial class S04DevSystem : Page
    {
        private TcpClient aboxClient = new TcpClient();
        private DevIotCardShow cardShow;
        private LogShow logShow;
        private SolvoTec.Business.VirtualTrans.Frp FrpServer = new SolvoTec.Business.VirtualTrans.Frp("", "");
        /// <summary>
        /// Path chosen in the file dialog, passed to the upload thread as its start argument.
        /// </summary>
        private string updataFilePath;
        public bool UpdataIsSucess = false;
        /// <summary>
        /// True when the chosen file ends in .bin; such files skip the package check and are
        /// uploaded unchanged.
        /// </summary>
        private bool isbin = false;
        private volatile bool uploadEnded = false;

        /// <summary>
        /// Replaces the Chinese XAML captions with English ones when the UI language is not
        /// Chinese. Captions set at runtime, such as the device-name button, go through
        /// MLanguage.Switch instead.
        /// </summary>
        private void LanguangeHint()
        {
            if (MLanguage.IsChinese)
                return;
            tbRestart.Header = "Restart";
            lbRestart.Content = "Box restart";
            btnRestDev.Content = "Restart";
            tbInit.Header = "Iinitialize";
            lbInit.Content = "Box Iinitialize";
            btnInitDev.Content = "Iinitialize";
            tbIotCard.Header = "SIM Info";
            lbDevName.Content = "Device Name：";
            tbUpdate.Header = "Update";
            lbUpdata.Content = "Box firmware update";
            lbDevVersion.Content = "Box Version：";
            lbCustomIdHint.Content = "CustomerID：";
            lbCustomVerHint.Content = "CustomerVersion：";
            btnUpdata.Content = "upload files";
            btnUpgradeRestart.Content = "Upgrade";
            tbLog.Header = "Log";
        }

        /// <summary>
        /// Reads version, customer fields and the device name from the shared AboxInfo.Init, so
        /// that object must be filled before this page is built. Setting IsModify to false at the
        /// end gives the name box its read-only look.
        /// </summary>
        public S04DevSystem()
        {
            InitializeComponent();
            LanguangeHint();
            // The customer ID and customer version rows are shown only for this one CustomerID
            // value.
            if (AboxInfo.Init.Basinfo.CustomerID == "PELTARO")
                gridCustom.Visibility = Visibility.Visible;
            lbversions.Content = AboxInfo.Init.Basinfo.VersionInfo;
            lbCustomId.Content = AboxInfo.Init.Basinfo.CustomerID;
            lbCustomVersion.Content = AboxInfo.Init.Basinfo.CustomerVersion;
            tbxDevName.Text = AboxInfo.Init.LocalName;
            IsModify = false;
        }

        /// <summary>
        /// Ends the configuration session after a command that takes the box out of service. It
        /// replaces the shared device info with a fresh AboxInfo, disposes the device connection
        /// and closes the main configuration window. Callers run it only after SendCommand returned
        /// without throwing.
        /// </summary>
        private void ExitDeviceConfiig()
        {

            AboxInfo.Init = new AboxInfo();
            DevComm.Init.Dispose();
            ConfigView.Winself.Close();
        }
        private void BtnRestDev_Click(object sender, RoutedEventArgs e)
        {
            if (!MsgHint.Show(MLanguage.Switch("重启后设备配置信息会生效，\r\n请确认是否重启设备", "Device configuration information will take effect after restart, \r\n please confirm whether to restart the device"), "", MessageBoxButton.YesNo))
            {
                return;
            }
            try
            {
                DevComm.Init.SendCommand(ABoxCmdName.ConfigEnable);
                MsgHint.Show(MLanguage.Switch("Box重启命令发送成功！", "Box restart command sent successfully!"));
                ExitDeviceConfiig();

            }
            catch (Exception ex)
            {

                MsgHint.Show(MLanguage.Switch("Box重启命令发送失败：\r\n", "Box restart command sending failed: \r\n") + ex.Message);
            }
        }

        private void BtnInitDev_Click(object sender, RoutedEventArgs e)
        {
            if (!MsgHint.Show(MLanguage.Switch("初始化后会清空所有配置信息，请确认是否执行初始化操作。", "All configuration information will be cleared after initialization. Please confirm if the initialization is performed."), "", MessageBoxButton.YesNo))
            {
                return;
            }

            try
            {
                // Per the confirmation text, ABoxInitial clears all configuration on the box, and
                // the session is then closed the same way as for a restart.
                DevComm.Init.SendCommand(ABoxCmdName.ABoxInitial);
                MsgHint.Show(MLanguage.Switch("Box初始化命令发送成功！", "Box initialization command sent successfully!"));
                ExitDeviceConfiig();

            }
            catch (Exception ex)
            {

                MsgHint.Show(MLanguage.Switch("Box初始化命令发送失败：\r\n", "Box initialization command sending failed: \r\n") + ex.Message);
            }

        }

        /// <summary>
        /// Deletes a directory recursively: files directly, subdirectories by recursion, and then
        /// the emptied directory itself. Any exception, including one for a missing path, is
        /// swallowed and the method just returns. Callers can therefore use it to clear a folder
        /// that may not exist, but a failure part-way leaves the remaining entries in place.
        /// </summary>
        public static void DeleteDir(string file)
        {
            try
            {
                //去除文件夹和子文件的只读属性 
                //去除文件夹的只读属性 
                System.IO.DirectoryInfo fileInfo = new DirectoryInfo(file);
                fileInfo.Attributes = FileAttributes.Normal & FileAttributes.Directory;

                //去除文件的只读属性 
                System.IO.File.SetAttributes(file, System.IO.FileAttributes.Normal);

                //判断文件夹是否还存在 
                if (Directory.Exists(file))
                {
                    // GetFileSystemEntries returns both files and subdirectories, and File.Exists
                    // tells them apart because it is false for a directory path.
                    foreach (string f in Directory.GetFileSystemEntries(file))
                    {
                        if (File.Exists(f))
                        {
                            //如果有子文件删除文件 
                            File.Delete(f);
                            Console.WriteLine(f);
                        }
                        else
                        {
                            //循环递归删除子文件夹 
                            DeleteDir(f);
                        }
                    }
                    //删除空文件夹 
                    Directory.Delete(file);
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Validates an update package before upload. It clears the temporary Update folder,
        /// extracts the zip there, reads updatefile/UpdateInfo.xml and compares its Device/Type
        /// with the connected box's DeviceType. It returns normally on a match and throws
        /// otherwise; every failure path deletes the temporary folder first.
        /// </summary>
        private void UpdateZipCheck(string filepath)
        {
            try
            {
                DeleteDir(GlbObj.Init.PublicDocPath + @"\PELTARO\BoxManager\Temp\Update");
                if (Directory.Exists(GlbObj.Init.PublicDocPath + @"\PELTARO\BoxManager\Temp\Update"))
                    throw new Exception(MLanguage.Switch("无法清除旧的升级文件", "Old update files could not be removed"));
                FastZip fast = new FastZip();
                fast.ExtractZip(filepath, GlbObj.Init.PublicDocPath + @"\PELTARO\BoxManager\Temp\Update", "");
                XmlDataDocument xdd = new XmlDataDocument();
                xdd.Load(GlbObj.Init.PublicDocPath + @"\PELTARO\BoxManager\Temp\Update\updatefile\UpdateInfo.xml");
                string ver_old = xdd.SelectSingleNode("/UpdateInfo/Device/Version").InnerXml;
                string devtype = xdd.SelectSingleNode("/UpdateInfo/Device/Type").InnerXml;
                bool vercompare = false;


                // Each device type code maps to one package type: 1 to ABox, 2 to ABox-4G, 3 to
                // ABox-Wifi. For example, a box with DeviceType 2 accepts only a package whose
                // Type node reads ABox-4G, and any other code rejects every package.
                if (AboxInfo.Init.Basinfo.DeviceType == "1" && devtype == "ABox")
                    vercompare = true;
                else if (AboxInfo.Init.Basinfo.DeviceType == "2" && devtype == "ABox-4G")
                    vercompare = true;
                else if (AboxInfo.Init.Basinfo.DeviceType == "3" && devtype == "ABox-Wifi")
                    vercompare = true;
                // On a match the extracted files stay in the temporary folder; the upload reads
                // the original zip, not these files.
                if (vercompare)
                {
                    return;
                }
                else
                {
                    DeleteDir(GlbObj.Init.PublicDocPath + @"\PELTARO\BoxManager\Temp\Update");
                    throw new Exception(MLanguage.Switch("设备型号不匹配","Device model does not match"));
                }
            }
            catch (Exception ex)
            {
                DeleteDir(GlbObj.Init.PublicDocPath + @"\PELTARO\BoxManager\Temp\Update");
                // If the message contains the path-not-found text for the current language, only
                // the short parsing-error text is shown. Every other error, including the model
                // mismatch thrown above, is rewrapped with its original message appended.
                if (ex.Message.Contains(MLanguage.Switch("未能找到路径", "Unable to find path")))
                {
                    throw new Exception(MLanguage.Switch("升级包解析出错", "Update package parsing error"));
                }
                else
                    throw new Exception(MLanguage.Switch("升级包解析出错:\r\n","Update package parsing error:\r\n")+ex.Message);
            }

        }
        /// <summary>
        /// The order matters: confirm, validate the package on the UI thread, start the progress
        /// thread, disable the main window, then start the upload thread. Validation errors are
        /// thrown before any thread starts, so the window stays enabled in that case.
        /// </summary>
        private void BtnUpdata_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "Box升级文件|*.abinm";

                // 选择升级文件
                if (openFileDialog.ShowDialog() == true)
                {
                    this.updataFilePath = openFileDialog.FileName;
                    if (openFileDialog.FileName.EndsWith(".bin"))
                        isbin = true;
                    else
                        isbin = false;
                    try
                    {
                        if (!MsgHint.Show(MLanguage.Switch("Box升级过程中请确保网络通信正常，过程中请不要从此电脑或其他电脑对其配置。","Make sure your network is communicating properly during the Box upgrade and do not configure it from this computer or any other computer during the upgrade."), "Box Update", MessageBoxButton.OKCancel))
                        {
                            return;
                        }

                        if (!isbin)
                        {
                            UpdateZipCheck(updataFilePath);
                        }

                        // WPF windows need an STA thread. The progress window gets its own thread
                        // so the UI thread stays free, and it decides when to close by polling the
                        // FileTransfer.Init counters.
                        uploadEnded = false;
                        Thread threadUpdate = new Thread(new ThreadStart(Thread_ShowMsgWinProcess));
                        threadUpdate.SetApartmentState(ApartmentState.STA);
                        threadUpdate.Start();
                        // Re-enabled only in the finally block of UpgradeFile, which marshals the
                        // change back through the Dispatcher.
                        ConfigView.Winself.IsEnabled = false;
                        Thread thread = new Thread(new ParameterizedThreadStart(UpgradeFile));
                        thread.SetApartmentState(ApartmentState.STA);
                        thread.Start(updataFilePath);
                    }
                    catch (Exception ex)
                    {
                        // Making PackageNow equal PackageTotal is the signal the polling loop
                        // waits for, so a progress window that has already started still closes.
                        FileTransfer.Init.PackageNow = FileTransfer.Init.PackageTotal;
                        MsgHint.Show(MLanguage.Switch("文件上传失败:","File uploading failed:")+ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {

                MsgHint.Show(ex.Message);
            }

        }
        /// <summary>
        /// Runs on a worker thread and receives the path boxed as object, as
        /// ParameterizedThreadStart requires. The whole file is read into memory and written to the
        /// box under a fixed zip name, whatever its local extension.
        /// </summary>
        private void UpgradeFile(object UpdataFilePath_object)
        {
            try
            {
                string UpdataFilePath = (string)UpdataFilePath_object;
                byte[] packageBuffer = System.IO.File.ReadAllBytes(UpdataFilePath);
                FileTransfer.Init.WriteFile(@"peltaro/updatefile.zip", packageBuffer);
                // The counters are made equal here instead of relying on the values WriteFile
                // leaves, so the progress loop always ends.
                FileTransfer.Init.PackageNow = FileTransfer.Init.PackageTotal;
                MsgHint.Show(MLanguage.Switch("文件上传成功，请升级并重启ABox","If the file is uploaded successfully, upgrade and restart ABox"));
            }
            catch (Exception ex)
            {
                FileTransfer.Init.PackageNow = FileTransfer.Init.PackageTotal;
                MsgHint.Show(MLanguage.Switch("文件上传失败:", "File uploading failed:") + ex.Message);
            }
            finally
            {
                uploadEnded = true;
                // Dispatcher.Invoke is needed because ConfigView.Winself belongs to the UI thread.
                // This runs on success and failure alike.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ConfigView.Winself.IsEnabled = true;
                }));
            }
        }
        /// <summary>
        /// Owns the progress window on its own thread. Progress is PackageNow divided by
        /// PackageTotal as a percentage; for example, 250 of 1000 packages gives 25. While
        /// PackageTotal is 0 no size has been reported, so the loop only waits. It exits once both
        /// counters are equal and nonzero, or once the upload has ended.
        /// </summary>
        private void Thread_ShowMsgWinProcess()
        {
            MsgWinProcess winProcess = new MsgWinProcess();
            winProcess.ProScale = 0;
            winProcess.Show();
            Thread.Sleep(500);
            while (true)
            {
                winProcess.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
                if (FileTransfer.Init.PackageTotal != 0)
                {
                    winProcess.ProScale = (int)(((double)FileTransfer.Init.PackageNow) / ((double)FileTransfer.Init.PackageTotal) * 100);
                    Thread.Sleep(1000);
                }
                else
                {
                    Thread.Sleep(500);
                }
                if ((FileTransfer.Init.PackageTotal == FileTransfer.Init.PackageNow && FileTransfer.Init.PackageTotal != 0) || uploadEnded)
                {
                    winProcess.Close();
                    break;
                }

            }
        }
        /// <summary>
        /// SysupgradeApp applies the package uploaded earlier. Per the confirmation text the box
        /// upgrades and restarts, so the session is closed right after the command is sent.
        /// </summary>
        private void btnUpgradeRestart_Click(object sender, RoutedEventArgs e)
        {
            if (!MsgHint.Show(MLanguage.Switch("请确认是否升级并重启设备","Confirm whether to upgrade and restart the device"), "", MessageBoxButton.YesNo))
            {
                return;
            }
            try
            {
                DevComm.Init.SendCommand(ABoxCmdName.SysupgradeApp);
                ExitDeviceConfiig();
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("升级并重启设备命令发送失败：\r\n","Failed to send the command to upgrade and restart the device: \r\n")+ex.Message);
            }
        }

        private bool _ismodify;
        /// <summary>
        /// Switches the device-name row between edit mode and view mode. Edit mode shows a Yes/确定
        /// button and an editable box with a border and a white background. View mode shows a
        /// Modify button and a read-only, borderless box; #00FFFFFF has zero alpha, so the
        /// background is transparent. The setter restyles every time, even when the value is
        /// unchanged.
        /// </summary>
        public bool IsModify
        {
            get { return _ismodify; }
            set
            {
                if (value)
                {
                    btnDevName.Content = MLanguage.Switch("确定", "Yes");
                    tbxDevName.IsReadOnly = false;
                    tbxDevName.BorderThickness = new Thickness(1);
                    tbxDevName.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));

                }
                else
                {
                    btnDevName.Content = MLanguage.Switch("修改"," Modify");
                    tbxDevName.IsReadOnly = true;
                    tbxDevName.BorderThickness = new Thickness(0);
                    tbxDevName.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00FFFFFF"));
                }
                _ismodify = value;
            }
        }

        /// <summary>
        /// One button toggles the mode: the first click enters edit mode, and the second validates
        /// and saves. An unchanged name just leaves edit mode without writing. If validation
        /// throws, the error is shown and edit mode stays on, because IsModify is not reset on that
        /// path.
        /// </summary>
        private void btnDevName_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsModify)
                {
                    if (tbxDevName.Text != AboxInfo.Init.LocalName)
                    {
                        if (!StringFormat.IsChineseName02(tbxDevName.Text))
                            throw new Exception(MLanguage.Switch("设备名只允许为数字和英文字母以及中文", "The device name can contain only letters, digits, and Chinese characters"));

                        // Length counts UTF-16 chars, so 32 Chinese characters pass and 33 are
                        // rejected.
                        if (tbxDevName.Text.Length > 32)
                            throw new Exception(MLanguage.Switch("设备名不能超过32个字符", "The device name contains a maximum of 32 characters"));

                        // The local info is updated before WriteConfig, which is given that
                        // whole object; if the write throws, the old name is put back.
                        string oldName = AboxInfo.Init.LocalName;
                        AboxInfo.Init.LocalName = tbxDevName.Text;
                        try
                        {
                            DevComm.Init.WriteConfig(ConfigType.LocalName, AboxInfo.Init);
                        }
                        catch
                        {
                            AboxInfo.Init.LocalName = oldName;
                            throw;
                        }
                    }
                    IsModify = false;
                }
                else
                {
                    IsModify = true;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fires on both show and hide, and only showing matters here. The child page is built once
        /// and reused, but its card info is refreshed on every show.
        /// </summary>
        private void gdIotCard_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;
                if (grid.IsVisible)
                {
                    if (cardShow==null)
                    {
                        cardShow = new DevIotCardShow();
                        fmIotCard.Content = cardShow;
                    }
                    cardShow.RefreshCardInfo();
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds the log page once, the same way as the SIM tab but without a refresh call, so the
        /// log page keeps its own state between visits.
        /// </summary>
        private void tbLog_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;
                if (grid.IsVisible)
                {
                    if (logShow==null)
                    {
                        logShow = new LogShow();
                        fmLog.Content = logShow;
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
    }
}
