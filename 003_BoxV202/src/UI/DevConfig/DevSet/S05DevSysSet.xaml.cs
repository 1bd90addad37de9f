/*
 * Backs the device system page, which restarts the ABox, restores its factory settings, or sends
 * it a firmware update over TCP port 1201. Restart and initialize go through XNetComm and
 * AboxCmd20, then replace XNetComm.Init.MainCom with a fresh XNet and close the configuration
 * window. An update starts in BtnUpdata_Click, which picks the file and sets updataIP: loopback
 * through an FRP tunnel when remote, otherwise the LAN IP. It validates 2.x packages with
 * UpdateZipCheck and runs ABoxUpdataThread or ABoxUpdataThread10 in the background. The worker
 * streams fixed-size packets and waits for a 4-byte OK_ after each. It drives winProcess's
 * progress and sets UpdataIsSucess before closing winProcess, so the blocked ShowDialog call can
 * report the result.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using XNetClient;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Cryptography;
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using BoxV2_02.UI.MsgWin;
using BoxV2_02.Business.VirtualTrans;

namespace BoxV2_02.UI.DevConfig.DevSet
{
    public class DeviceListTable
    {
        public string DeviceName { get; set; }
        public int ListNo { get; set; }
        public Brush StatueBrush { get; set; }
    }
    /// <summary>
    /// S05DevSysSet.xaml 的交互逻辑
    /// </summary>
    public partial class S05DevSysSet : Page
    {
        #region 语种自适应
        private void LanguangeHint()
        {
            // The Chinese branch is empty, so in Chinese mode the captions stay as the XAML
            // defines them; only English overwrites headers, labels and buttons.
            if (MLanguage.IsChinese == true)//中文
            {

            }
            else//英语
            {
                tbRestart.Header = "Restart";
                lbRestart.Content = "ABox restart";
                btnRestDev.Content = "Restart";

                tbInit.Header = "Iinitialize";
                lbInit.Content = "ABox Iinitialize";
                btnInitDev.Content = "Iinitialize";

                tbUpdate.Header = "Update";
                lbUpdata.Content = "ABox firmware update";
                lbDevVersion.Content = "ABox Version：";
                btnUpdata.Content = "Update";

            }
        }
        #endregion
        #region 变量区域
        /// <summary>
        /// The update worker opens this and closes it again on both success and failure.
        /// </summary>
        FileStream _File;
        /// <summary>
        /// The worker writes this inside a dispatcher call just before closing winProcess;
        /// BtnUpdata_Click reads it once winProcess.ShowDialog returns.
        /// </summary>
        public bool UpdataIsSucess = false;
        /// <summary>
        /// BtnUpdata_Click sets both the path and the IP before the worker thread starts; the
        /// worker only reads them.
        /// </summary>
        private string updataFilePath;
        private string updataIP;
        /// <summary>
        /// The progress dialog belongs to the UI thread; the worker touches it only through its
        /// Dispatcher.
        /// </summary>
        BoxV2_02.UI.MsgWin.MsgWinProcess winProcess;
        /// <summary>
        /// TCP Socket客户端
        /// </summary>
        private TcpClient aboxClient = new TcpClient();

        /// <summary>
        /// FRP服务器对象
        /// </summary>
        Frp FrpServer = new Frp(Configdoc.Init.FrpServerName, Configdoc.Init.FrpToken);
        #endregion

        #region 构造函数
        public S05DevSysSet()
        {
            InitializeComponent();
            LanguangeHint();
            string r4g = "";
            if (MqttDoc.Init.ServiceType == "2")
            {
                r4g = " （TM）";
            }
            // Example: hardware 2, software 2.1.5 and service type "2" give "H2 / v2.1.5 （TM）".
            lbversions.Content = "H" + GlbObj.Init.HardVersion.ToString() + " / v" + GlbObj.Init.SoftVersion1.ToString() + "." + GlbObj.Init.SoftVersion2.ToString() + "." + GlbObj.Init.SoftVersion3.ToString() + r4g;
        }
        #endregion
        //重启ABOX
        private void BtnRestDev_Click(object sender, RoutedEventArgs e)
        {
            if (MsgHint.Show(MLanguage.Switch("重启后设备配置信息会生效，\r\n请确认是否重启设备", "Device configuration information will take effect after restart, \r\n please confirm whether to restart the device"), "", MessageBoxButton.YesNo))
            {
                try//重启设备
                {
                    #region 在重启前根据系统版本先确认写配置文件的标准位

                    // On 2.x systems the ABoxCommSta register is read first, remotely by device ID
                    // or locally; a value of 1 means the box is still writing its configuration
                    // file, so the restart is refused with that message.
                    if (GlbObj.Init.SoftVersion1 == 2)//2.0.0系统
                    {
                        ushort[] XChangeValue = new ushort[1];
                        if (GlbObj.Init.IsRemote)
                        {
                            XNetComm.Init.MainCom.ReadRegs_Remote(GlbObj.Init.DeviceID, XNetRegs.ABoxCommSta, 30, XChangeValue);
                            if (XChangeValue[0] == 1)
                                throw new Exception("ABox正在写配置文件，请稍后操作！");
                        }
                        else
                        {
                            XNetComm.Init.MainCom.ReadRegs(XNetRegs.ABoxCommSta, 30, XChangeValue);
                            if (XChangeValue[0] == 1)
                                throw new Exception("ABox正在写配置文件，请稍后操作！");
                        }
                    }
                    // The configuration is pushed before the restart command so it applies on
                    // reboot; only 1.x systems below patch 23 skip this, e.g. 1.0.22 skips and
                    // 1.0.23 sends.
                    if ((GlbObj.Init.SoftVersion1 != 1) || (GlbObj.Init.SoftVersion3 >= 23))
                    {
                        Configdoc.Init.SendJsonObject();
                    }

                    #endregion

                    #region 写完配置文件在发出重启命令
                    // A false result rebuilds the XNet connection and reports failure without
                    // closing the window.
                    if (AboxCmd20.Init.RestartAbox(1500) != true)
                    {
                        XNetComm.Init.ReCreatXnet();
                        MsgHint.Show(MLanguage.Switch("指令执行失败", "Command failed"));
                        return;
                    }

                    #endregion
                }
                catch (Exception r)
                {
                    // Any thrown error, including the busy-register message, also rebuilds the
                    // connection and shows its text; the window stays open.
                    XNetComm.Init.ReCreatXnet();
                    MsgHint.Show(r.Message);
                    return;
                }
                try
                {
                    // After a successful restart command the old link is closed and a fresh XNet
                    // assigned, ignoring errors in both steps, and only then is the configuration
                    // window closed.
                    if (XNetComm.Init.MainCom != null)
                        XNetComm.Init.MainCom.CloseXNet();      //断开连接
                }
                catch
                {
                }
                try
                {
                    XNetComm.Init.MainCom = new XNet();
                }
                catch
                {
                }
                ConfigView.Winself.Close();                       //关闭本窗口
            }
            return;
        }
        //恢复出厂设置
        private void BtnInitDev_Click(object sender, RoutedEventArgs e)
        {
            if (MsgHint.Show(MLanguage.Switch("初始化后会清空所有配置信息，请确认是否执行初始化操作。", "All configuration information will be cleared after initialization. Please confirm if the initialization is performed."), "", MessageBoxButton.YesNo))
            {
                try
                {
                    // Command 5 is sent. If it returns normally, the connection is rebuilt, a
                    // failure is reported and nothing else happens. An exception whose message
                    // contains Error[501] passes silently, and any other exception is shown; both
                    // exception paths then disconnect and close the window.
                    AboxCmd20.Init.SendCmdToAbox(5);
                    //关闭当前连接 
                    XNetComm.Init.ReCreatXnet();
                    MsgHint.Show(MLanguage.Switch("指令失败", "Command failed"));
                    return;
                }
                catch (Exception r)
                {
                    if (r.Message.Contains("Error[501]"))
                    {

                    }
                    else
                    {
                        MsgHint.Show(r.Message);
                    }
                }
                //关闭当前连接 
                try
                {
                    if (XNetComm.Init.MainCom != null)
                        XNetComm.Init.MainCom.CloseXNet();      //断开连接
                }
                catch
                {
                }
                try
                {
                    XNetComm.Init.MainCom = new XNet();
                }
                catch
                {
                }
                ConfigView.Winself.Close();                       //关闭本窗口
            }
            return;
        }
        /// <summary>
        /// ABox升级处理线程
        /// </summary>
        private void ABoxUpdataThread()
        {
            try
            {
                // Waits five seconds before opening the TCP connection on port 1201.
                Thread.Sleep(5000);
                aboxClient = new TcpClient();
                if (updataFilePath != null)
                {
                    aboxClient.Connect(updataIP, 1201);
                    _File = new FileStream(updataFilePath, FileMode.Open);
                    // Example: a 2500-byte file gives 2 + 1 = 3 packets of 1000, 1000 and 500
                    // bytes; a 2000-byte file gives exactly 2.
                    long totalPackages = _File.Length / 1000 + ((_File.Length % 1000) == 0 ? 0 : 1);
                    long finishPackages = 0;
                    string fileName = "";
                    string[] pathParts = updataFilePath.Split('\\');
                    // Example: C:\fw\box_v3.abin yields box_v3, because only the text before the
                    // first dot of the last path part is kept.
                    fileName = pathParts[pathParts.Length - 1].Split('.')[0];

                    // Every packet sent is the full 1024 bytes: a tag from byte 0, a big-endian
                    // payload length in bytes 4–7, and up to 1000 payload bytes from byte 24.
                    byte[] buff = new byte[1024];
                    byte[] receivebuff = new byte[1024];
                    #region 先发链接包
                    //先发链接包
                    Array.Clear(buff, 0, buff.Length);
                    Array.Copy(Encoding.Default.GetBytes("U2"), buff, Encoding.Default.GetBytes("U2").Length);
                    aboxClient.Client.Send(buff, buff.Length, SocketFlags.None);
                    //发送升级文件名包
                    Array.Clear(buff, 0, buff.Length);
                    // The name packet carries the tag NME and then the file name from byte 4; the
                    // box must answer it with OK_ before any data is sent.
                    Array.Copy(Encoding.Default.GetBytes("NME"), buff, Encoding.Default.GetBytes("NME").Length);
                    Array.Copy(Encoding.Default.GetBytes(fileName), 0, buff, 4, Encoding.Default.GetBytes(fileName).Length);
                    aboxClient.Client.Send(buff, buff.Length, SocketFlags.None);
                    int Result = 0;
                    #region 接收返回信号
                    do
                    {

                        // Receive can return fewer bytes than asked, so it loops until 4 have
                        // arrived; a return of 0 means the peer closed the connection.
                        Result += aboxClient.Client.Receive(receivebuff, Result, 4 - Result, SocketFlags.None);
                        if (Result == 0)
                        {
                            aboxClient.Close();
                            throw new Exception(MLanguage.Switch("远程主机积极拒绝！", "Target machine actively refused."));
                        }
                    } while (Result < 4);
                    // The whole buffer is decoded and trailing NULs trimmed, so the reply matches
                    // only when it is OK_ followed by zero bytes.
                    string revstr = Encoding.UTF8.GetString(receivebuff).TrimEnd('\0');
                    if (revstr != "OK_")
                    {
                        aboxClient.Close();
                        throw new Exception("Recver:MD5 fail");
                    }
                    #endregion
                    #endregion

                    //发送文件包
                    _File.Seek(0, SeekOrigin.Begin);
                    long sendBytes = 0;
                    do
                    {
                        long bufflen = 0;
                        Array.Clear(buff, 0, buff.Length);
                        // Payload goes straight to offset 24, behind the header area that the
                        // Clear above zeroed.
                        bufflen = _File.Read(buff, 24, 1000);
                        sendBytes += bufflen;
                        // Only the packet that completes the file carries the END tag; earlier
                        // data packets leave bytes 0–3 zero.
                        if (sendBytes == _File.Length)
                        {
                            Array.Copy(Encoding.Default.GetBytes("END"), buff, Encoding.Default.GetBytes("END").Length);
                        }
                        // Example: a 500-byte payload (0x1F4) sets bytes 4–7 to 00 00 01 F4.
                        buff[4] = (byte)(bufflen >> 24);
                        buff[5] = (byte)(bufflen >> 16);
                        buff[6] = (byte)(bufflen >> 8);
                        buff[7] = (byte)(bufflen);
                        aboxClient.Client.Send(buff, buff.Length, SocketFlags.None);
                        #region 接收返回信号
                        Result = 0;
                        do
                        {

                            Result += aboxClient.Client.Receive(receivebuff, Result, 4 - Result, SocketFlags.None);
                            if (Result == 0)
                            {
                                aboxClient.Close();
                                throw new Exception(MLanguage.Switch("远程主机积极拒绝！", "Target machine actively refused."));
                            }
                        } while (Result < 4);
                        revstr = Encoding.UTF8.GetString(receivebuff).TrimEnd('\0');
                        if (revstr != "OK_")
                        {
                            aboxClient.Close();
                            throw new Exception("Recver:data fail");
                        }
                        finishPackages++;
                        winProcess.Dispatcher.Invoke(() =>
                        {
                            // Example: after packet 2 of 3 the bar shows (int)(2 / 3.0 * 100) =
                            // 66, and after the last one 100.
                            winProcess.ProScale = (int)((double)finishPackages / totalPackages * 100);
                        });

                        #endregion

                    } while (sendBytes < _File.Length);

                    //结束包回复
                    Result = 0;
                    do
                    {

                        // After the last packet the reply is read until the whole 1024-byte buffer
                        // is filled; its text is decoded but not checked.
                        Result += aboxClient.Client.Receive(receivebuff, Result, 1024 - Result, SocketFlags.None);
                        if (Result == 0)
                        {
                            throw new Exception(MLanguage.Switch("远程主机积极拒绝！", "Target machine actively refused."));
                        }
                    } while (Result < 1024);
                    revstr = Encoding.UTF8.GetString(receivebuff).TrimEnd('\0');
                    aboxClient.Close();
                }
                // UpdataIsSucess is set on the UI thread as the dialog closes, so BtnUpdata_Click
                // sees it when its ShowDialog returns.
                winProcess.Dispatcher.Invoke(() =>
                {
                    winProcess.Close();
                    UpdataIsSucess = true;
                });
                _File.Close();
            }
            catch (Exception r)
            {
                // On any failure the file and dialog are closed with errors ignored,
                // UpdataIsSucess ends false, and the message is shown from this worker thread.
                try
                {
                    if (_File != null)
                        _File.Close();
                    winProcess.Dispatcher.Invoke(() =>
                    {
                        winProcess.Close();
                        UpdataIsSucess = false;
                    });
                }
                catch (Exception)
                {
                }
                aboxClient.Close();
                MsgHint.Show(MLanguage.Switch("升级出错：\r\n", "Update error: \r\n") + r.Message);
                return;
            }
        }

        /// <summary>
        /// ABox升级处理线程
        /// </summary>
        private void ABoxUpdataThread10()
        {
            // Follows the same protocol as ABoxUpdataThread, but with 10024-byte packets carrying
            // up to 10000 payload bytes from byte 24 and a fixed file name.
            try
            {
                Thread.Sleep(5000);
                aboxClient = new TcpClient();
                if (updataFilePath != null)
                {
                    aboxClient.Connect(updataIP, 1201);
                    _File = new FileStream(updataFilePath, FileMode.Open);
                    // Example: a 25000-byte file gives 2 + 1 = 3 packets of 10000, 10000 and 5000
                    // bytes.
                    long totalPackages = _File.Length / 10000 + ((_File.Length % 10000) == 0 ? 0 : 1);
                    long finishPackages = 0;
                    string fileName = "";
                    string[] pathParts = updataFilePath.Split('\\');
                    fileName = pathParts[pathParts.Length - 1].Split('.')[0];
                    // The name derived above is replaced, so the box always receives
                    // updatefile.zip in the NME packet.
                    fileName = "updatefile.zip";
                    byte[] buff = new byte[10024];
                    byte[] receivebuff = new byte[10024];
                    #region 先发链接包
                    //先发链接包
                    Array.Clear(buff, 0, buff.Length);
                    Array.Copy(Encoding.Default.GetBytes("U2"), buff, Encoding.Default.GetBytes("U2").Length);
                    aboxClient.Client.Send(buff, buff.Length, SocketFlags.None);
                    //发送升级文件名包
                    Array.Clear(buff, 0, buff.Length);
                    Array.Copy(Encoding.Default.GetBytes("NME"), buff, Encoding.Default.GetBytes("NME").Length);
                    Array.Copy(Encoding.Default.GetBytes(fileName), 0, buff, 4, Encoding.Default.GetBytes(fileName).Length);
                    aboxClient.Client.Send(buff, buff.Length, SocketFlags.None);
                    int Result = 0;
                    #region 接收返回信号
                    do
                    {

                        Result += aboxClient.Client.Receive(receivebuff, Result, 4 - Result, SocketFlags.None);
                        if (Result == 0)
                        {
                            aboxClient.Close();
                            throw new Exception(MLanguage.Switch("远程主机积极拒绝！", "Target machine actively refused."));
                        }
                    } while (Result < 4);
                    string revstr = Encoding.UTF8.GetString(receivebuff).TrimEnd('\0');
                    if (revstr != "OK_")
                    {
                        aboxClient.Close();
                        throw new Exception("Recver:MD5 fail");
                    }
                    #endregion
                    #endregion

                    //发送文件包
                    _File.Seek(0, SeekOrigin.Begin);
                    long sendBytes = 0;
                    do
                    {
                        long bufflen = 0;
                        Array.Clear(buff, 0, buff.Length);
                        bufflen = _File.Read(buff, 24, 10000);
                        sendBytes += bufflen;
                        if (sendBytes == _File.Length)
                        {
                            Array.Copy(Encoding.Default.GetBytes("END"), buff, Encoding.Default.GetBytes("END").Length);
                        }
                        buff[4] = (byte)(bufflen >> 24);
                        buff[5] = (byte)(bufflen >> 16);
                        buff[6] = (byte)(bufflen >> 8);
                        buff[7] = (byte)(bufflen);
                        aboxClient.Client.Send(buff, buff.Length, SocketFlags.None);
                        #region 接收返回信号
                        Result = 0;
                        do
                        {

                            Result += aboxClient.Client.Receive(receivebuff, Result, 4 - Result, SocketFlags.None);
                            if (Result == 0)
                            {
                                aboxClient.Close();
                                throw new Exception(MLanguage.Switch("远程主机积极拒绝！", "Target machine actively refused."));
                            }
                        } while (Result < 4);
                        revstr = Encoding.UTF8.GetString(receivebuff).TrimEnd('\0');
                        if (revstr != "OK_")
                        {
                            aboxClient.Close();
                            throw new Exception("Recver:data fail");
                        }
                        finishPackages++;
                        winProcess.Dispatcher.Invoke(() =>
                        {
                            winProcess.ProScale = (int)((double)finishPackages / totalPackages * 100);
                        });

                        #endregion

                    } while (sendBytes < _File.Length);

                    //结束包回复
                    Result = 0;
                    do
                    {

                        // The final reply is read until all 10024 bytes of the buffer have
                        // arrived.
                        Result += aboxClient.Client.Receive(receivebuff, Result, 10024 - Result, SocketFlags.None);
                        if (Result == 0)
                        {
                            throw new Exception(MLanguage.Switch("远程主机积极拒绝！", "Target machine actively refused."));
                        }
                    } while (Result < 10024);
                    revstr = Encoding.UTF8.GetString(receivebuff).TrimEnd('\0');
                    aboxClient.Close();
                }
                winProcess.Dispatcher.Invoke(() =>
                {
                    winProcess.Close();
                    UpdataIsSucess = true;
                });
                _File.Close();

            }
            catch (Exception r)
            {
                // A failure while cleaning up is shown first; the file close and dialog close are
                // then attempted again before the update error is shown.
                try
                {
                    if (_File != null)
                        _File.Close();
                    winProcess.Dispatcher.Invoke(() =>
                    {
                        winProcess.Close();
                        UpdataIsSucess = false;
                    });
                }
                catch (Exception r1)
                {
                    MsgHint.Show("升级异常退出：" + r1.Message);
                }
                if (_File != null)
                    _File.Close();
                winProcess.Dispatcher.Invoke(() =>
                {
                    winProcess.Close();
                    UpdataIsSucess = false;
                });
                MsgHint.Show(MLanguage.Switch("升级出错：\r\n", "Update error: \r\n") + r.Message);
                return;
            }
        }
        /// <summary>
        /// 删除文件夹函数
        /// </summary>
        /// <param name="file"></param>
        public static void DeleteDir(string file)
        {
            // Works depth-first: files are deleted, subdirectories emptied by recursive calls,
            // then the emptied directory removed. Any exception is swallowed, so callers check
            // Directory.Exists afterwards.
            try
            {
                DirectoryInfo fileInfo = new DirectoryInfo(file);
                fileInfo.Attributes = FileAttributes.Normal & FileAttributes.Directory;
                File.SetAttributes(file, FileAttributes.Normal);
                if (Directory.Exists(file))
                {
                    foreach (string f in Directory.GetFileSystemEntries(file))
                    {
                        if (File.Exists(f))
                        {
                            File.Delete(f);
                            Console.WriteLine(f);
                        }
                        else
                        {
                            DeleteDir(f);
                        }
                    }
                    Directory.Delete(file);
                }
            }
            catch (Exception r)
            {

            }
        }
        /// <summary>
        /// 解压升级包到指定目录，条目只能写入该目录之内
        /// </summary>
        private static void ExtractZipInto(string zipPath, string targetDir)
        {
            // The trailing separator stops a sibling such as ...\UpdateX from passing the prefix
            // test meant for ...\Update.
            string baseDir = Path.GetFullPath(targetDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using (ZipFile zip = new ZipFile(zipPath))
            {
                foreach (ZipEntry entry in zip)
                {
                    // Each entry name is resolved to an absolute path; e.g. ../x.bin under
                    // C:\T\Update\ becomes C:\T\x.bin, fails the prefix test and aborts the whole
                    // extraction as a corrupt file.
                    string dest = Path.GetFullPath(Path.Combine(baseDir, entry.Name));
                    if (!dest.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                        throw new Exception(MLanguage.Switch("升级文件损坏", "Update file corruption"));
                    // Directory entries pass the check but are not written; folders are created
                    // from the parent path of each file entry instead.
                    if (!entry.IsFile)
                        continue;
                    Directory.CreateDirectory(Path.GetDirectoryName(dest));
                    using (Stream input = zip.GetInputStream(entry))
                    using (FileStream output = File.Create(dest))
                    {
                        input.CopyTo(output);
                    }
                }
            }
        }
        //文件升级过程
        private void UpdateZipCheck(string filepath)
        {
            try
            {
                // The temp folder is cleared first, and because DeleteDir hides its errors, its
                // absence is checked before extracting.
                DeleteDir(GlbObj.Init.PublicDocPath + @"\PELTARO\BoxManager\Temp\Update");
                if (Directory.Exists(GlbObj.Init.PublicDocPath + @"\PELTARO\BoxManager\Temp\Update"))
                    throw new Exception(MLanguage.Switch("无法清除旧的升级文件", "Old update files could not be removed"));
                ExtractZipInto(filepath, GlbObj.Init.PublicDocPath + @"\PELTARO\BoxManager\Temp\Update");
                XmlDataDocument Doc = new XmlDataDocument();
                // With no resolver, loading the XML fetches no external resources such as a DTD.
                Doc.XmlResolver = null;
                Doc.Load(GlbObj.Init.PublicDocPath + @"\PELTARO\BoxManager\Temp\Update\updatefile\UpdateInfo.xml");
                string Version = Doc.SelectSingleNode(@"/UpdateInfo/Device/Version").InnerXml;
                string Type = Doc.SelectSingleNode(@"/UpdateInfo/Device/Type").InnerXml;
                // The package is accepted when its Type matches DevType (1 ABox, 2 ABox-4G, 3
                // ABox-Wifi), or for any Type when the box runs 2.1 or later in the 2.x line.
                bool issub = false;
                if ((GlbObj.Init.DevType == 1) && (Type == "ABox"))
                    issub = true;
                if ((GlbObj.Init.DevType == 2) && (Type == "ABox-4G"))
                    issub = true;
                if ((GlbObj.Init.DevType == 3) && (Type == "ABox-Wifi"))
                    issub = true;
                if ((GlbObj.Init.SoftVersion1 == 2) && (GlbObj.Init.SoftVersion2 >= 1))
                    issub = true;
                if (issub)
                {
                    FileStream xnetStream = null;
                    try
                    {
                        #region MD5 校验
                        string xnetFilePath = GlbObj.Init.PublicDocPath + @"\PELTARO\BoxManager\Temp\Update\updatefile\XnetNew";
                        xnetStream = new FileStream(xnetFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                        // The MD5 of XnetNew is formatted as lowercase hex without dashes and
                        // compared to the trimmed text of XnetNew.md5. A match deletes the
                        // extracted files and returns, since only the zip itself is sent.
                        MD5CryptoServiceProvider get_md5 = new MD5CryptoServiceProvider();
                        Byte[] result1 = get_md5.ComputeHash(xnetStream);
                        string CheckSub = BitConverter.ToString(result1);
                        CheckSub = CheckSub.Replace("-", "").ToLower();   //结果string

                        string md5 = File.ReadAllText(GlbObj.Init.PublicDocPath + @"\PELTARO\BoxManager\Temp\Update\updatefile\XnetNew.md5").Trim();
                        xnetStream.Close();
                        if (CheckSub == md5)
                        {
                            DeleteDir(GlbObj.Init.PublicDocPath + @"\PELTARO\BoxManager\Temp\Update");
                            return;
                        }
                        else
                        {
                            throw new Exception(MLanguage.Switch("升级文件损坏", "Update file corruption"));
                        }

                        #endregion
                    }
                    catch (Exception r3)
                    {
                        // Clears the temp folder and closes the stream before rethrowing; the
                        // outer catch wraps this message again.
                        DeleteDir(GlbObj.Init.PublicDocPath + @"\PELTARO\BoxManager\Temp\Update");
                        if (xnetStream != null)
                            xnetStream.Close();
                        throw r3;
                    }
                }
                else
                {
                    DeleteDir(GlbObj.Init.PublicDocPath + @"\PELTARO\BoxManager\Temp\Update");
                    throw new Exception(MLanguage.Switch("设备型号不匹配", "Device model does not match"));
                }
            }
            catch (Exception r2)
            {
                // Every failure clears the temp folder. A message containing the path-not-found
                // text is replaced by a generic parse error; any other message is appended to it.
                DeleteDir(GlbObj.Init.PublicDocPath + @"\PELTARO\BoxManager\Temp\Update");
                if (r2.Message.Contains(MLanguage.Switch("未能找到路径", "Unable to find path")))
                {
                    throw new Exception(MLanguage.Switch("升级包解析出错", "Update package parsing error"));
                }
                else
                {
                    throw new Exception(MLanguage.Switch("升级包解析出错:\r\n", "Update package parsing error:\r\n") + r2.Message);
                }
            }
        }
        //ABOX升级
        private void BtnUpdata_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog ofdFile = new OpenFileDialog();
                // The file filter follows the version. 2.x or above 1000 uses *.abinm, and 1.0
                // picks by hardware version, overridden to *.abinx4g for device types 2 and 3. Any
                // other version sets no filter.
                if ((GlbObj.Init.SoftVersion1 == 2) || (GlbObj.Init.SoftVersion1 > 1000))
                {
                    ofdFile.Filter = "工程文件|*.abinm";
                }
                if ((GlbObj.Init.SoftVersion1 == 1) && (GlbObj.Init.SoftVersion2 == 0))
                {
                    switch (GlbObj.Init.HardVersion)
                    {
                        case 1:
                            ofdFile.Filter = "ABox升级文件|*.abin";
                            break;
                        case 2:
                            ofdFile.Filter = "ABox升级文件|*.abinx";
                            break;
                        default:
                            MsgHint.Show(MLanguage.Switch("版本信息异常", "Version information exception"));
                            return;
                    }
                    if ((GlbObj.Init.DevType == (UInt16)2) || (GlbObj.Init.DevType == (UInt16)3))
                    {
                        ofdFile.Filter = "ABox升级文件|*.abinx4g";
                    }

                }
                if (ofdFile.ShowDialog() == true)
                {
                    updataFilePath = ofdFile.FileName;
                    winProcess = new MsgWin.MsgWinProcess();
                    winProcess.ProScale = 0;
                    try
                    {
                        #region 远程创建UDP链接
                        // Remote boxes are reached through FRP: any running tunnel is closed,
                        // rscc.ini is downloaded for this device and the tunnel started, after
                        // which port 1201 is addressed on 127.0.0.1.
                        if (GlbObj.Init.IsRemote)
                        {
                            updataIP = "127.0.0.1";
                            FrpServer = new Frp(Configdoc.Init.FrpServerName, Configdoc.Init.FrpToken);
                            Frp.FrpClose();
                            FrpServer.FrpConfigDownLoad(GlbObj.Init.DeviceID, GlbObj.Init.DevPassWord, "rscc.ini");
                            Frp.FrpStart("rscc.ini");
                        }
                        else
                        {
                            updataIP = Configdoc.Init.LanIP;
                        }
                        #endregion
                        if (MsgHint.Show(MLanguage.Switch("ABox升级过程中请确保网络通信正常，过程中请不要从此电脑或其他电脑对其配置。", "Make sure your network is communicating properly during the ABox upgrade and do not configure it from this computer or any other computer during the upgrade."), "ABox Update", MessageBoxButton.OKCancel))
                        {
                            ThreadStart updataThread = ABoxUpdataThread;
                            // For 2.x or above 1000 the package is validated on this thread first;
                            // if validation throws, no worker starts and the catch below shows the
                            // message.
                            if ((GlbObj.Init.SoftVersion1 == 2)
                                || (GlbObj.Init.SoftVersion1 > 1000))
                            {
                                UpdateZipCheck(updataFilePath);
                                updataThread = ABoxUpdataThread10;
                            }
                            Thread thread = new Thread(updataThread);
                            thread.IsBackground = true;
                            thread.Start();
                            // ShowDialog blocks until the worker closes the dialog through its
                            // Dispatcher.
                            winProcess.ShowDialog();
                            if (UpdataIsSucess == true)
                            {
                                MsgHint.Show(MLanguage.Switch("升级成功，请重启ABOX", "Successful upgrade, please restart ABOX"));
                            }
                        }
                        else
                        {
                            Frp.FrpClose();
                            return;
                        }
                    }
                    catch (Exception r)
                    {
                        MsgHint.Show(r.Message);
                    }
                    // The tunnel is closed after success and after a caught error; the cancel
                    // branch closes it itself and returns early.
                    Frp.FrpClose();
                }
            }
            catch (Exception r)
            {
                MsgHint.Show(r.Message);
            }
        }
    }
}
