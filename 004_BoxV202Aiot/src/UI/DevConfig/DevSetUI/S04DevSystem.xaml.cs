/*
 * Drives the device system page, which renames the box, sends restart, factory-reset and
 * upgrade-restart commands, validates and uploads firmware packages, and shows SIM card details.
 * Each device command goes through DevComm.Init and is followed by ExitDeviceConfiig. That method
 * resets the shared AboxInfo, disposes the connection and closes the config window, so nothing on
 * this page is usable afterwards. A firmware upload first checks a zip package against DeviceType.
 * It then runs the transfer on one thread while a second thread polls FileTransfer.Init's
 * PackageNow and PackageTotal to drive a progress window.
 */
using BoxV2_02_Aiot.Business;
using static BoxV2_02_Aiot.Business.GlbObj;
using System;
using ConfigDoc = BoxV2_02_Aiot.Business.ConfigDoc;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using BoxV2_02_Aiot.Business.VirtualTrans;
using MsgHint = BoxV2_02_Aiot.MsgHint;
using BoxV2_02_Aiot.UI.MsgWin;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI
{
    /// <summary>
    /// S04DevSystem.xaml 的交互逻辑
    /// </summary>
    public partial class S04DevSystem : Page
    {
        /// <summary>
        /// Created the first time the SIM tab becomes visible, then reused on later visits.
        /// </summary>
        private DevIotCardShow cardShow;
        private LogShow logShow;
        /// <summary>
        /// The path picked in the file dialog, which is passed to UpgradeFile as the thread
        /// argument.
        /// </summary>
        private String updataFilePath;
        /// <summary>
        /// Backing field for IsModify. Set it only through the property so the button text and the
        /// textbox styling stay in step with it.
        /// </summary>
        private bool _ismodify;
        private void LanguangeHint()
        {
            // In Chinese the XAML text is kept as is. The rename button's text is not set here
            // because IsModify sets it in either language.
            if(MLanguage.IsChinese)return;
            tbRestart.Header = "Restart";
            lbRestart.Content = "Box restart";
            btnRestDev.Content = "Restart";
            tbInit.Header = "Iinitialize";
            lbInit.Content = "Box Iinitialize";
            btnInitDev.Content = "Iinitialize";
            tbIotCard.Header = "SIM Info";

            lbDevName.Content = "Device Name：";
            lbDevVersion.Content = "Box Version：";
            lbCustomIdHint.Content = "CustomerID：";
            lbCustomVerHint.Content = "CustomerVersion：";
        }
        /// <summary>
        /// 初始化共有参数
        /// </summary>
        System.Net.Sockets.TcpClient aboxClient = new System.Net.Sockets.TcpClient();
        Frp FrpServer = new Frp("", "");
        public bool UpdataIsSucess = false;
        /// <summary>
        /// True when the chosen file name ends in ".bin"; such files skip the zip package check
        /// before upload.
        /// </summary>
        private bool isbin = false;
        private volatile bool uploadEnded = false;

       
        public S04DevSystem()
        {
            InitializeComponent();
            LanguangeHint();
            #region 设备属性
            // The customer ID and version rows are hidden for one particular CustomerID value, but
            // their labels are still filled below.
            if (ConfigDoc.AboxInfo.Init.Basinfo.CustomerID == "PELTARO")
                gridCustom.Visibility = Visibility.Collapsed;
            #region 固件信息
            lbversions.Content = ConfigDoc.AboxInfo.Init.Basinfo.VersionInfo;
            lbCustomId.Content = ConfigDoc.AboxInfo.Init.Basinfo.CustomerID;
            lbCustomVersion.Content = ConfigDoc.AboxInfo.Init.Basinfo.CustomerVersion;
            #endregion
            tbxDevName.Text = ConfigDoc.AboxInfo.Init.LocalName;
            // Starts in view mode: the name box is read-only, borderless and transparent, and the
            // button reads Modify.
            IsModify = false;
            #endregion

        }
        /// <summary>
        /// Runs only after a command was sent without throwing. The shared AboxInfo is replaced
        /// with a new empty instance before the connection is disposed and the window is closed.
        /// </summary>
        private void ExitDeviceConfiig()
        {
            //关闭保存文件
            ConfigDoc.AboxInfo.Init = new ConfigDoc.AboxInfo();
            DevComm.Init.Dispose();
            ConfigView.Winself.Close();
        }

        private void BtnRestDev_Click(object sender, RoutedEventArgs e)
        {
            #region 复位设备
            // Nothing is sent unless the confirmation returns true.
            if (MsgHint.Show(MLanguage.Switch("重启后设备配置信息会生效，\r\n请确认是否重启设备", "Device configuration information will take effect after restart, \r\n please confirm whether to restart the device"), "", MessageBoxButton.YesNo))
            {
                try
                {
                    DevComm.Init.SendCommand(ABoxCmdName.ConfigEnable);
                    MsgHint.Show(MLanguage.Switch("Box重启命令发送成功！", "Box restart command sent successfully!"));
                    // If SendCommand throws, this is skipped and the window and connection stay
                    // open, so the user can retry.
                    ExitDeviceConfiig();
                }
                catch (Exception ex)
                {
                    MsgHint.Show(MLanguage.Switch("Box重启命令发送失败：\r\n", "Box restart command sending failed: \r\n") + ex.Message);
                }
            }
            #endregion
        }
        private void BtnInitDev_Click(object sender, RoutedEventArgs e)
        {
            #region 复位设备
            if (MsgHint.Show(MLanguage.Switch("初始化后会清空所有配置信息，请确认是否执行初始化操作。", "All configuration information will be cleared after initialization. Please confirm if the initialization is performed."), "", MessageBoxButton.YesNo))
            {
                try
                {
                    // Same flow as restart, but it sends ABoxInitial. The confirmation text warns
                    // that this clears all configuration on the device.
                    DevComm.Init.SendCommand(ABoxCmdName.ABoxInitial);
                    MsgHint.Show(MLanguage.Switch("Box初始化命令发送成功！", "Box initialization command sent successfully!"));
                    ExitDeviceConfiig();

                }
                catch (Exception ex)
                {
                    MsgHint.Show(MLanguage.Switch("Box初始化命令发送失败：\r\n", "Box initialization command sending failed: \r\n") + ex.Message);
                }
            }
            #endregion
        }
        /// <summary>
        /// Recursively removes a folder: it resets attributes, deletes every file, recurses into
        /// each subfolder, then deletes the emptied folder. Every exception, including a missing
        /// path, is swallowed, so callers can run it on a folder that may not exist but get no sign
        /// of failure.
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
                    // GetFileSystemEntries returns both files and folders. File.Exists tells them
                    // apart, and any entry that is not a file is treated as a folder and recursed
                    // into.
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
            catch (Exception ex) // 异常处理
            { }

        }
        /// <summary>
        /// Validates a firmware zip by extracting it to the Temp\Update folder under PublicDocPath
        /// and reading updatefile\UpdateInfo.xml. It returns normally only when Device/Type matches
        /// DeviceType, as follows: "1" to ABox, "2" to ABox-4G, "3" to ABox-Wifi and "4" to
        /// ABox-5G. Every failure deletes the folder and throws a message meant for the user.
        /// </summary>
        private void UpdateZipCheck(string filepath)
        {
            try
            {
                // The folder is cleared first so that files from an earlier package cannot be read
                // as this package's UpdateInfo.xml.
                DeleteDir(GlbObj.Init.PublicDocPath + "\\PELTARO\\BoxManager\\Temp\\Update");
                if (Directory.Exists(GlbObj.Init.PublicDocPath + "\\PELTARO\\BoxManager\\Temp\\Update"))
                    throw new Exception(MLanguage.Switch("无法清除旧的升级文件", "Old update files could not be removed"));
                FastZip fastZip = new FastZip();
                fastZip.ExtractZip(filepath, GlbObj.Init.PublicDocPath + "\\PELTARO\\BoxManager\\Temp\\Update", "");
                XmlDataDocument xml = new XmlDataDocument();
                // With no resolver, Load does not fetch external DTDs or entities that the
                // package's XML refers to.
                xml.XmlResolver = null;
                xml.Load(GlbObj.Init.PublicDocPath + "\\PELTARO\\BoxManager\\Temp\\Update\\updatefile\\UpdateInfo.xml");
                // If either node is missing, SelectSingleNode returns null. The resulting
                // NullReferenceException reaches the catch below and is reported as a parse error.
                String filever = xml.SelectSingleNode("/UpdateInfo/Device/Version").InnerXml;
                string fileDevType = xml.SelectSingleNode("/UpdateInfo/Device/Type").InnerXml;
                bool isok = false;
                // Example: DeviceType "3" with Type "ABox-Wifi" sets isok. DeviceType "3" with
                // Type "ABox" leaves it false, and so does any DeviceType outside 1 to 4.
                if (ConfigDoc.AboxInfo.Init.Basinfo.DeviceType == "1" && fileDevType == "ABox")
                    isok = true;
                if (ConfigDoc.AboxInfo.Init.Basinfo.DeviceType == "2" && fileDevType == "ABox-4G")
                    isok = true;
                if (ConfigDoc.AboxInfo.Init.Basinfo.DeviceType == "3" && fileDevType == "ABox-Wifi")
                    isok = true;
                if (ConfigDoc.AboxInfo.Init.Basinfo.DeviceType == "4" && fileDevType == "ABox-5G")
                    isok = true;
                if (isok)
                {
                    // On a match, the extracted files are left in place in Temp\Update.
                    return;
                }
                else
                {
                    DeleteDir(GlbObj.Init.PublicDocPath + "\\PELTARO\\BoxManager\\Temp\\Update");
                    // This throw lands in the catch below, which deletes the folder again. The
                    // caller therefore sees "Update package parsing error:" followed by the
                    // model-mismatch text.
                    throw new Exception(MLanguage.Switch("设备型号不匹配", "Device model does not match"));
                }
            }
            catch (Exception ex)
            {
                DeleteDir(GlbObj.Init.PublicDocPath + "\\PELTARO\\BoxManager\\Temp\\Update");
                // The match is on message text in the current UI language. Only when the exception
                // text contains that phrase is the detail dropped; every other failure appends the
                // original message.
                if (ex.Message.Contains(MLanguage.Switch("未能找到路径", "Unable to find path")))
                {
                    throw new Exception(MLanguage.Switch("升级包解析出错", "Update package parsing error"));
                }
                else
                {
                    throw new Exception(MLanguage.Switch("升级包解析出错:\r\n", "Update package parsing error:\r\n") + ex.Message);
                }
            }

        }
        /// <summary>
        /// Lets the user pick a package and confirm, runs UpdateZipCheck on non-.bin files, then
        /// starts the progress thread, disables the config window and starts UpgradeFile. A failed
        /// check is caught by the inner catch before any thread starts or the window is disabled.
        /// </summary>
        private void BtnUpdata_Click(object sender, RoutedEventArgs e)
        {
            #region 固件更新
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "Box升级文件|*.abinm";
                if (openFileDialog.ShowDialog() == true)
                {
                    updataFilePath = openFileDialog.FileName;
                    if (openFileDialog.FileName.EndsWith(".bin"))
                        isbin = true;
                    else
                        isbin = false;
                    try
                    {
                        if (MsgHint.Show(MLanguage.Switch("Box升级过程中请确保网络通信正常，过程中请不要从此电脑或其他电脑对其配置。", "Make sure your network is communicating properly during the Box upgrade and do not configure it from this computer or any other computer during the upgrade."), "Box Update", MessageBoxButton.OKCancel))
                        {
                            if (!isbin)
                            {
                                UpdateZipCheck(updataFilePath);
                            }
                            uploadEnded = false;
                            // WPF windows need an STA thread, so the progress window gets its own
                            // thread apart from the UI thread.
                            Thread TDhandleErrMsg = new Thread(Thread_ShowMsgWinProcess);
                            TDhandleErrMsg.SetApartmentState(ApartmentState.STA);
                            TDhandleErrMsg.Start();
                            // Disabled here on the UI thread. Only the finally block in
                            // UpgradeFile turns it back on, through the Dispatcher.
                            ConfigView.Winself.IsEnabled = false;

                            Thread thread = new Thread(UpgradeFile);
                            thread.SetApartmentState(ApartmentState.STA);
                            thread.Start(updataFilePath);
                        }
                        else
                        {                            
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        MsgHint.Show(MLanguage.Switch("文件上传失败:","File uploading failed:") + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
            #endregion
        }

        /// <summary>
        /// Runs on a worker thread. It reads the whole file into memory, writes it to
        /// peltaro/updatefile.zip through FileTransfer.Init, then reports the result. Because it
        /// does not run on the UI thread, touching the window needs the Dispatcher.
        /// </summary>
        private void UpgradeFile(object UpdataFilePath_object)
        {
            try
            {
                String UpdataFilePath = (String)UpdataFilePath_object;
                byte[] data = File.ReadAllBytes(UpdataFilePath);
                BoxV2_02_Aiot.Business.Communication.DevCom.FileTransfer.Init.WriteFile(@"peltaro/updatefile.zip", data);
                // Setting PackageNow equal to a non-zero PackageTotal is the condition that ends
                // the loop in Thread_ShowMsgWinProcess.
                BoxV2_02_Aiot.Business.Communication.DevCom.FileTransfer.Init.PackageNow = BoxV2_02_Aiot.Business.Communication.DevCom.FileTransfer.Init.PackageTotal;

                MsgHint.Show(MLanguage.Switch("文件上传成功，请升级并重启ABox", "If the file is uploaded successfully, upgrade and restart ABox"));//文件上传成功，请升级并重启ABox
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("文件上传失败:","File uploading failed:") + ex.Message);
            }
            finally
            {
                uploadEnded = true;
                // The finally block re-enables the config window after both success and failure.
                // Invoke marshals the change to the thread that owns the window.
                this.Dispatcher.Invoke(() =>
                {
                    ConfigView.Winself.IsEnabled = true;
                });
            }
        }

        #region 显示升级进度
        /// <summary>
        /// Polls the shared counters. While PackageTotal is 0 it sleeps 500 ms. Otherwise it sets
        /// ProScale to PackageNow/PackageTotal*100, truncated (37 of 120 packages gives 30), and
        /// sleeps 1 s. It closes the window and returns when both counters are equal and
        /// non-zero, or when the upload has ended.
        /// </summary>
        private void Thread_ShowMsgWinProcess()
        {
            MsgWin.MsgWinProcess processbar = new MsgWinProcess();
            processbar.ProScale = 0;
            processbar.Show();
            Thread.Sleep(500);
            while (true)
            {
                processbar.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
                if (BoxV2_02_Aiot.Business.Communication.DevCom.FileTransfer.Init.PackageTotal != 0)
                {
                    processbar.ProScale = (int)((double)BoxV2_02_Aiot.Business.Communication.DevCom.FileTransfer.Init.PackageNow / (double)BoxV2_02_Aiot.Business.Communication.DevCom.FileTransfer.Init.PackageTotal * 100);
                    Thread.Sleep(1000);
                }
                else
                {
                    Thread.Sleep(500);
                }
                if ((BoxV2_02_Aiot.Business.Communication.DevCom.FileTransfer.Init.PackageTotal == BoxV2_02_Aiot.Business.Communication.DevCom.FileTransfer.Init.PackageNow && BoxV2_02_Aiot.Business.Communication.DevCom.FileTransfer.Init.PackageTotal != 0) || uploadEnded)
                {
                    processbar.Close();
                    return;
                }
            }
        }
        #endregion
        /// <summary>
        /// Sends SysupgradeApp and then exits like the restart does, but shows no success message.
        /// The upload's success message tells the user to upgrade and restart next.
        /// </summary>
        private void btnUpgradeRestart_Click(object sender, RoutedEventArgs e)
        {
            #region 复位设备
            if (MsgHint.Show(MLanguage.Switch("请确认是否升级并重启设备", "Confirm whether to upgrade and restart the device"), "", MessageBoxButton.YesNo))
            {
                try
                {
                    DevComm.Init.SendCommand(ABoxCmdName.SysupgradeApp);
                    ExitDeviceConfiig();
                   
                }
                catch (Exception ex)
                {
                    MsgHint.Show(MLanguage.Switch("升级并重启设备命令发送失败：\r\n", "Failed to send the command to upgrade and restart the device: \r\n") + ex.Message);
                }
            }
            #endregion
        }
         /// <summary>
         /// True puts the name box into edit mode: editable, a 1-pixel border, a white background,
         /// and the button reads Yes. False makes it read-only, borderless and transparent (alpha
         /// 00), and the button reads Modify.
         /// </summary>
         public bool IsModify
        {
            get
            {
                return _ismodify;
            }
            set
            {
                if (value == true)
                {
                    btnDevName.Content = MLanguage.Switch("确定","Yes");
                    tbxDevName.IsReadOnly = false;
                    tbxDevName.BorderThickness=new Thickness(1);//边框
                    tbxDevName.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));//在此为背景色设定，也可自定义背景颜色

                }
                else
                {
                    btnDevName.Content = MLanguage.Switch("修改", " Modify");
                    tbxDevName.IsReadOnly = true;
                    tbxDevName.BorderThickness = new Thickness(0);//边框
                    tbxDevName.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00FFFFFF"));//在此为背景色设定，也可自定义背景颜色
                }
                _ismodify = value;
            }

        }

        /// <summary>
        /// Works in two clicks. The first click enters edit mode. The second writes the name only
        /// if it changed and passes validation, then leaves edit mode. If a throw happens, IsModify
        /// stays true, so the text can be corrected and sent again.
        /// </summary>
        private void btnDevName_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsModify)
                {
                    if (tbxDevName.Text != ConfigDoc.AboxInfo.Init.LocalName)
                    {
                        // A rejected name throws, and the catch below shows the rule text.
                        if (!StringFormat.IsChineseName02(tbxDevName.Text))throw new Exception(MLanguage.Switch("设备名只允许为数字和英文字母以及中文", "The device name can contain only letters, digits, and Chinese characters"));
                        string oldName = ConfigDoc.AboxInfo.Init.LocalName;
                        ConfigDoc.AboxInfo.Init.LocalName = tbxDevName.Text;
                        // LocalName is set on the shared AboxInfo first because WriteConfig
                        // receives the whole object, with ConfigType.LocalName selecting what to
                        // write. A failed write puts the old name back.
                        try
                        {
                            DevComm.Init.WriteConfig(ConfigDoc.ConfigType.LocalName, ConfigDoc.AboxInfo.Init);
                        }
                        catch
                        {
                            ConfigDoc.AboxInfo.Init.LocalName = oldName;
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
        /// Iot卡参数显示界面改变
        /// </summary>
        private void gdIotCard_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;
                // IsVisibleChanged fires both when the tab is shown and when it is hidden, and
                // only becoming visible does anything. Every time the tab is shown the card info
                // is refreshed, while the sub-page itself is built only once.
                if (grid.IsVisible)
                {
                    if (cardShow == null)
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

       
    }
}
