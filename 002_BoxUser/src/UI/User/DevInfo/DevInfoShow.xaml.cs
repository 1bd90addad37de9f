/*
 * Shows one device's details and actions on a WPF page. The constructor captures the currently
 * selected device from the user document into SelectDevice, and every handler works on that
 * captured object. Page_Loaded fills the name, ID, remark, IoT card subpage, bookmark caption,
 * network mode, version and online state. Two change handlers on the hidden recGuangliangDevice
 * rectangle, whose DataContext is the device, repaint the mode, version and online fields later.
 * The buttons delete or bookmark the device and save the user document, open a remote
 * configuration session, reread version registers over XNet, or toggle OPC.
 */
using BoxUser.Business;
using static BoxUser.Business.GlbObj;
using static BoxUser.Business.RfhThread;
using static BoxUser.Business.UserDoc;
using static BoxUser.Business.XNetComm;
using BoxUser.Resource.Style.TreeViewStyle;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using XNetClient;

namespace BoxUser.UI.User.DevInfo
{
    /// <summary>
    /// DevInfoShow.xaml 的交互逻辑
    /// </summary>
    public partial class DevInfoShow : Page
    {
        /// <summary>
        /// The device this page shows, set once in the constructor. If it is null, Page_Loaded
        /// leaves the page blank and each click handler's catch reports the null dereference
        /// through MsgHint.
        /// </summary>
        public DevListMode SelectDevice = null;
        #region "语言资源"
        /// <summary>
        /// 切换语言
        /// </summary>
        private void LanguangeHint()
        {
            // Runs once from the constructor. The bookmark and OPC captions are set again by
            // Page_Loaded and Page_IsVisibleChanged, which overwrite anything written here.
            if (MLanguage.IsChinese)
            {
                //设备名称#18
                lbDevName.Content = "设备名称：";
                //设备ID #28
                lbDevID.Content = "设备   ID：";
                //连接状态
                lbLineState.Content = "连接状态：";
                //联网方式
                lbInternetMode.Content = "联网方式：";
                //版本信息#16
                lbVersionInfo.Content = "版本信息：";
                //备注信息
                lbRemark.Content = "备注信息：";
                this.btnDelete.Content = "删除设备";
                //into setting
                this.btnConnect.Content = "配置设备";
            }
            else
            {
                //设备名称#18
                lbDevName.Content = "Device Name：";
                //设备ID #28
                lbDevID.Content = "Device ID：";
                //连接状态
                lbLineState.Content = "Online status：";
                //联网方式
                lbInternetMode.Content = "Networking：";
                //版本信息#16
                lbVersionInfo.Content = "Version Info：";
                //备注信息
                lbRemark.Content = "Remarks：";
                this.btnDelete.Content = "Delete Device";
                //into setting
                this.btnConnect.Content = "Configuration";
                this.btnStartOpc.Content = "Enable OPC";


            }
        }
        #endregion

        /// <summary>
        /// 获取PLC芯片版本号
        /// </summary>
        /// <param name="devvesion">PLC版本</param>
        /// <returns></returns>
        private string GetPLCVersion(ushort[] devvesion)
        {
            // Any failure, such as a null array or one with fewer than three elements, lands in
            // the catch and yields the localized unknown-version text instead of an exception.
            try
            {
                // Each of the first three registers is split low byte first, giving six bytes read
                // as ASCII. For example {0x2E31, 0x2E32, 0x3033} gives 31 2E 32 2E 33 30, which is
                // "1.2.30". Elements past index 2 are ignored.
                List<byte> templist = new List<byte>();
                templist.Add((byte)(devvesion[0] % 256));
                templist.Add((byte)(devvesion[0] / 256));

                templist.Add((byte)(devvesion[1] % 256));
                templist.Add((byte)(devvesion[1] / 256));

                templist.Add((byte)(devvesion[2] % 256));
                templist.Add((byte)(devvesion[2] / 256));

                // Encoding.ASCII turns bytes above 0x7F into '?' and keeps zero bytes as NUL
                // characters in the result.
                return Encoding.ASCII.GetString(templist.ToArray());
            }
            catch
            {
                return MLanguage.Switch("未知版本", "Unknow Version");
            }
        }

        public DevInfoShow()
        {
            InitializeComponent();
            // The device is read from the shared selection at construction time only, so selecting
            // another device later does not change this page.
            SelectDevice = Business.UserDoc.Init.SelectDev;
            LanguangeHint();
            // The reread-version button starts hidden, and no code in this class makes it visible
            // again.
            btnRestart.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// 加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a selected device every field keeps its empty XAML value.
                if (SelectDevice != null)
                {
                    tbxDevName.Text = SelectDevice.DevName;
                    tbxDevID.Text = SelectDevice.DevID;
                    tbxDevRemark.Text = SelectDevice.DevRemark;
                    // The IoT card subpage gets the same device and starts its own read before it
                    // is put into the frame.
                    DevInfoIotCard dinc = new DevInfoIotCard();
                    dinc.StartReadIotcardInfo(SelectDevice);
                    iotPage.Content = dinc;
                    //显示页面数据
                    if (SelectDevice.IsCollect == true)
                    {
                        btnCollect.Content = MLanguage.Switch("取消收藏", "Cancel collect");
                    }
                    else
                    {
                        btnCollect.Content = MLanguage.Switch("添加收藏", "Add collect");
                    }
                    // Gives the hidden rectangle the device as DataContext. The rectangle's
                    // IsEnabled and IsHitTestVisible change events run the repaint handlers
                    // further down.
                    recGuangliangDevice.DataContext = SelectDevice;
                    // Mode and version are filled only for a device that is online and has been
                    // read. ErrorResult 1 shows the raw device type as the version, 0 continues
                    // below, and any other value leaves both boxes empty.
                    if (SelectDevice.IsLine == true && SelectDevice.IsRead == true)
                    {
                        if (SelectDevice.ErrorResult == 1)//密码错误
                        {
                            tbxInternetMode.Text = MLanguage.Switch("密码错误。", "Password error.");
                            tbxVersionInfo.Text = SelectDevice.DeviceType;
                        }
                        else if (SelectDevice.ErrorResult == 0)
                        {
                            //局域网方式登陆
                            if (SelectDevice.OnLineInfo.Type == 0)
                            {
                                // For an ABox, ModelReg[0] values 1, 2 and 3 become 4G, WiFi and
                                // wired, and any other value shows dashes. ModelReg[3] picks the
                                // model suffix, with A-Box as the fallback.
                                if (SelectDevice.DeviceType == "ABox")
                                {
                                    switch (SelectDevice.ModelReg[0])
                                    {
                                        case 1:
                                            tbxInternetMode.Text = MLanguage.Switch("4G上网", "4G");
                                            break;
                                        case 2:
                                            tbxInternetMode.Text = MLanguage.Switch("WiFi上网", "WiFi");
                                            break;
                                        case 3:
                                            tbxInternetMode.Text = MLanguage.Switch("有线上网", "Wired network");
                                            break;
                                        default:
                                            tbxInternetMode.Text = "----";
                                            break;
                                    }
                                    string strBoxType = "";
                                    switch (SelectDevice.ModelReg[3])
                                    {
                                        case 2:
                                            strBoxType = "A-Box-4G";
                                            break;
                                        case 3:
                                            strBoxType = "A-Box-W";
                                            break;
                                        default:
                                            strBoxType = "A-Box";
                                            break;
                                    }
                                    // Built from the first four versionRegs. For example {1, 2, 0,
                                    // 10} with ModelReg[3] = 2 gives "H1 / v2.0.10 (A-Box-4G)".
                                    // With fewer than four registers this throws, and the catch
                                    // shows the message, so the online state below is never set.
                                    string strDevVersion = "H" + SelectDevice.versionRegs[0].ToString()
                                        + " / v" + SelectDevice.versionRegs[1].ToString()
                                        + "." + SelectDevice.versionRegs[2].ToString()
                                        + "." + SelectDevice.versionRegs[3].ToString()
                                        + " ("+strBoxType+")";
                                    // Any string containing both "2.0.10" and "A-Box-4G" is
                                    // replaced by the fixed text. For example "H2 / v2.0.10
                                    // (A-Box-4G)" is shown as H1.
                                    if (strDevVersion.Contains("2.0.10") && strDevVersion.Contains("A-Box-4G"))
                                    {
                                        strDevVersion = "H1 / v2.0.10 (A-Box-4G)";
                                    }
                                    tbxVersionInfo.Text = strDevVersion;
                                }
                                else
                                {
                                    // Other type-0 devices are matched by DeviceType name, and a
                                    // name not listed leaves both boxes empty. A PLC's version
                                    // text comes from GetPLCVersion.
                                    switch (SelectDevice.DeviceType)
                                    {
                                        case "PLC":
                                            tbxInternetMode.Text = MLanguage.Switch("有线上网", "Wired network");
                                            tbxVersionInfo.Text = SelectDevice.PLCTypeInfo + " ( V" +GetPLCVersion(SelectDevice.versionRegs)+ " )";
                                            break;
                                        case "4GBox":
                                            tbxInternetMode.Text = MLanguage.Switch("4G上网", "4G");
                                            tbxVersionInfo.Text = "4GBox";
                                            break;
                                        case "WBox":
                                            tbxInternetMode.Text = MLanguage.Switch("WiFi上网", "WiFi");
                                            tbxVersionInfo.Text = "WBox";
                                            break;
                                    }
                                }
                            }
                            else if (SelectDevice.OnLineInfo.Type == 1)
                            {
                                // Type 1 maps BaseInfo.WorkMode strings. "LLLAP4G" shows 5G
                                // instead of 4G only when ABoxDevType is MQTT2_2_Aiot, and unknown
                                // modes show dashes.
                                switch (SelectDevice.BaseInfo.WorkMode)
                                {
                                    case "LLLAP4G":
                                        if (SelectDevice.BaseInfo.ABoxDevType == DeviceVersion.MQTT2_2_Aiot)
                                        {
                                            tbxInternetMode.Text = MLanguage.Switch("5G上网", "5G");
                                        }
                                        else
                                        {
                                            tbxInternetMode.Text = MLanguage.Switch("4G上网", "4G");
                                        }
                                        break;
                                    case "LLLSta":
                                        tbxInternetMode.Text = MLanguage.Switch("WiFi上网", "WiFi");
                                        break;
                                    case "LLWAP":
                                        tbxInternetMode.Text = MLanguage.Switch("有线上网", "Wired network");
                                        break;
                                    default:
                                        tbxInternetMode.Text = "----";
                                        break;
                                }
                                string strDevVersion = SelectDevice.BaseInfo.VersionInfo + " (" + SelectDevice.BaseInfo.DevTypeStr + ")";
                                tbxVersionInfo.Text = strDevVersion;
                            }
                            else if (SelectDevice.OnLineInfo.Type == 10)
                            {
                                // Type 10 shows WorkMode untranslated and uses BaseInfo.DeviceType
                                // rather than DevTypeStr as the suffix. Any other Type value
                                // leaves both boxes empty.
                                tbxInternetMode.Text = SelectDevice.BaseInfo.WorkMode;
                                tbxVersionInfo.Text = SelectDevice.BaseInfo.VersionInfo + " (" + SelectDevice.BaseInfo.DeviceType + ")";
                            }
                        }
                    }
                    //在线状态
                    if (SelectDevice.IsLine == true)
                    {
                        // Online state is set whether or not the device has been read, and the
                        // configure button is shown only for an online device.
                        tbxDevState.Text = MLanguage.Switch("在线", "OnLine");
                        btnConnect.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        tbxDevState.Text = MLanguage.Switch("离线", "OffLine");
                        btnConnect.Visibility = Visibility.Hidden;
                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Acts only when the page becomes visible, so the OPC button follows Version and IsOpenOpc
        /// each time the page reappears. Any exception, for example from a null SelectDevice, is
        /// swallowed and the button keeps its previous state.
        /// </summary>
        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (this.IsVisible == true)
                {
                    // Visible only when VersionCompare returns 1 against "V2.1.999" and 2 against
                    // "V2.4.0"; any other result hides it.
                    if(StringFormat.VersionCompare(SelectDevice.Version,"V2.1.999") == 1 && StringFormat.VersionCompare(SelectDevice.Version, "V2.4.0") == 2)
                        btnStartOpc.Visibility = Visibility.Visible;
                    else
                        btnStartOpc.Visibility = Visibility.Hidden;
                    if (SelectDevice.IsOpenOpc)
                    {
                        btnStartOpc.Content = MLanguage.Switch("停用OPC", "Disable OPC");
                    }
                    else
                    {
                        btnStartOpc.Content = MLanguage.Switch("启用OPC", "Enable OPC");
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// 删除设备
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing changes unless the user answers Yes.
                if (MsgHint.Show(MLanguage.Switch("是否确认删除该设备?", "Are you sure to delete the device?"),
                    MLanguage.Switch("警告", "warning"), MessageBoxButton.YesNo) == true)
                {
                    // The device is flagged, removed from the device list of the team found by the
                    // current SelectID, and only then is the document saved. The bookmark and OPC
                    // lists are rebuilt after the save.
                    SelectDevice.IsDelete = true;
                    Business.UserDoc.Init.LocatedTeam(Business.UserDoc.Init.SelectID).DeviceList.Remove(SelectDevice);
                    Business.UserDoc.Init.ObjectSaveXml();
                    Business.UserDoc.Init.RefushCollectList();
                    Business.UserDoc.Init.RefushOpcList();
                    //刷新到设备列表页面
                    UserMainWin.WinSelf.TopMenuSelectID = 1;

                }
            }
            catch (Exception ex)
            {
                // Errors go through FileCloudInfoTranslate before display. Steps after the failing
                // one are skipped, so a failed save leaves the device already removed from the
                // in-memory list.
                MsgHint.Show(MLanguage.FileCloudInfoTranslate(ex.Message));
            }
        }
        /// <summary>
        /// 添加到收藏夹
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCollect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Flips IsCollect and the caption together, then saves the document and rebuilds
                // the bookmark list.
                if (SelectDevice.IsCollect == true)
                {
                    SelectDevice.IsCollect = false;
                    btnCollect.Content = MLanguage.Switch("添加收藏", "Add collect");
                }
                else
                {
                    SelectDevice.IsCollect = true;
                    btnCollect.Content = MLanguage.Switch("取消收藏", "Cancel collect");
                }
                Business.UserDoc.Init.ObjectSaveXml();
                Business.UserDoc.Init.RefushCollectList();
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.FileCloudInfoTranslate(ex.Message));
            }
        }

        /// <summary>
        /// Repeats the mode and version logic of Page_Loaded, except that the password text has no
        /// trailing period, so keep the two copies in step when changing either. It never clears
        /// the boxes, so an offline or unread device keeps the last values shown.
        /// </summary>
        private void recGuangliangDevice_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                //显示页面数据
                if (SelectDevice.IsLine == true && SelectDevice.IsRead == true)
                {
                    if (SelectDevice.ErrorResult == 1)//密码错误
                    {
                        tbxInternetMode.Text = MLanguage.Switch("密码错误", "Password error");
                        tbxVersionInfo.Text = SelectDevice.DeviceType;
                    }
                    else if (SelectDevice.ErrorResult == 0)
                    {
                        //局域网方式登陆
                        if (SelectDevice.OnLineInfo.Type == 0)
                        {
                            if (SelectDevice.DeviceType == "ABox")
                            {
                                switch (SelectDevice.ModelReg[0])
                                {
                                    case 1:
                                        tbxInternetMode.Text = MLanguage.Switch("4G上网", "4G");
                                        break;
                                    case 2:
                                        tbxInternetMode.Text = MLanguage.Switch("WiFi上网", "WiFi");
                                        break;
                                    case 3:
                                        tbxInternetMode.Text = MLanguage.Switch("有线上网", "Wired network");
                                        break;
                                    default:
                                        tbxInternetMode.Text = "----";
                                        break;
                                }
                                string strBoxType = "";
                                switch (SelectDevice.ModelReg[3])
                                {
                                    case 2:
                                        strBoxType = "A-Box-4G";
                                        break;
                                    case 3:
                                        strBoxType = "A-Box-W";
                                        break;
                                    default:
                                        strBoxType = "A-Box";
                                        break;
                                }
                                string strDevVersion = "H" + SelectDevice.versionRegs[0].ToString()
                                    + " / v" + SelectDevice.versionRegs[1].ToString()
                                    + "." + SelectDevice.versionRegs[2].ToString()
                                    + "." + SelectDevice.versionRegs[3].ToString()
                                    + " ("+strBoxType+")";
                                if (strDevVersion.Contains("2.0.10") && strDevVersion.Contains("A-Box-4G"))
                                {
                                    strDevVersion = "H1 / v2.0.10 (A-Box-4G)";
                                }
                                tbxVersionInfo.Text = strDevVersion;
                            }
                            else
                            {
                                switch (SelectDevice.DeviceType)
                                {
                                    case "PLC":
                                        tbxInternetMode.Text = MLanguage.Switch("有线上网", "Wired network");
                                        tbxVersionInfo.Text = SelectDevice.PLCTypeInfo + " ( V" + GetPLCVersion(SelectDevice.versionRegs) + " )";

                                        break;
                                    case "4GBox":
                                        tbxInternetMode.Text = MLanguage.Switch("4G上网", "4G");
                                        tbxVersionInfo.Text = "4GBox";
                                        break;
                                    case "WBox":
                                        tbxInternetMode.Text = MLanguage.Switch("WiFi上网", "WiFi");
                                        tbxVersionInfo.Text = "WBox";
                                        break;
                                }
                            }
                        }
                        else if (SelectDevice.OnLineInfo.Type == 1)
                        {
                            switch (SelectDevice.BaseInfo.WorkMode)
                            {
                                case "LLLAP4G":
                                    if (SelectDevice.BaseInfo.ABoxDevType == DeviceVersion.MQTT2_2_Aiot)
                                    {
                                        tbxInternetMode.Text = MLanguage.Switch("5G上网", "5G");
                                    }
                                    else
                                    {
                                        tbxInternetMode.Text = MLanguage.Switch("4G上网", "4G");
                                    }
                                    break;
                                case "LLLSta":
                                    tbxInternetMode.Text = MLanguage.Switch("WiFi上网", "WiFi");
                                    break;
                                case "LLWAP":
                                    tbxInternetMode.Text = MLanguage.Switch("有线上网", "Wired network");
                                    break;
                                default:
                                    tbxInternetMode.Text = "----";
                                    break;
                            }
                            string strDevVersion = SelectDevice.BaseInfo.VersionInfo + " (" + SelectDevice.BaseInfo.DevTypeStr + ")";
                            tbxVersionInfo.Text = strDevVersion;
                        }
                        else if (SelectDevice.OnLineInfo.Type == 10)
                        {
                            tbxInternetMode.Text = SelectDevice.BaseInfo.WorkMode;
                            tbxVersionInfo.Text = SelectDevice.BaseInfo.VersionInfo + " (" + SelectDevice.BaseInfo.DeviceType + ")";
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Repaints only the online state and the configure button.
        /// </summary>
        private void recGuangliangDevice_IsHitTestVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                //在线状态
                if (SelectDevice.IsLine == true)
                {
                    tbxDevState.Text = MLanguage.Switch("在线", "OnLine");
                    // An online device that has not been read yet is handed to the refresh
                    // thread's selectDevice. BtnConnect_Click clears that field again.
                    if (SelectDevice.IsRead == false)
                    {
                        Business.RfhThread.Init.selectDevice = SelectDevice;
                    }
                    btnConnect.Visibility = Visibility.Visible;
                }
                else
                {
                    tbxDevState.Text = MLanguage.Switch("离线", "OffLine");
                    btnConnect.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void BtnConnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Detaches the device from the refresh thread and sets IsRemote before any
                // password check, so both stay changed even if the check below throws.
                Business.RfhThread.Init.selectDevice = null;
                Business.GlbObj.Init.IsRemote = true;
                // For type 0 the stored DevPassWord is copied into the connection info. For other
                // types a mismatch throws, which the catch shows as a message, and
                // ConnectDeviceRemote is skipped.
                if (SelectDevice.OnLineInfo.Type == 0)
                {
                    SelectDevice.OnLineInfo.Password = SelectDevice.DevPassWord;
                }
                else
                {
                    if (SelectDevice.DevPassWord != SelectDevice.OnLineInfo.Password)
                        throw new Exception(MLanguage.Switch("设备密码错误！", "Device password error"));
                }
                ConnectDevice.ConnectDeviceRemote(SelectDevice, SelectDevice.OnLineInfo, false);
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void btnRestart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs only for an online device. It replaces the shared MainCom with a fresh XNet
                // link to this device and reads four registers at offset 105 of ABoxReg into the
                // global version fields.
                if (SelectDevice.IsLine == true)
                {
                    try
                    {
                        // Errors from closing the previous link are ignored, so the new link is
                        // built regardless.
                        Business.XNetComm.Init.MainCom.CloseXNet();
                    }
                    catch { }
                    // From here the shared MainCom is the new instance even if a later call
                    // throws. In that case the catch shows the message and the global version
                    // fields keep their old values.
                    Business.XNetComm.Init.MainCom = new XNetClient.XNet();
                    Business.XNetComm.Init.MainCom.ButldRemoteLink(SelectDevice.DevID, SelectDevice.DevPassWord, 20000);
                    Business.XNetComm.Init.MainCom.SetComPort(0xF0);
                    Business.XNetComm.Init.MainCom.FindDevice(0xF0, SelectDevice.DevID);

                    ushort[] rdval = new ushort[4] { 0, 0, 0, 0 };
                    //读取软硬件版本
                    //        设备类型  偏移
                    Business.XNetComm.Init.MainCom.ReadRegs_Remote(SelectDevice.DevID, XNetRegs.ABoxReg, 105, rdval);
                    // rdval[0] goes to HardVersion, and rdval[1] to rdval[3] go to the three
                    // software parts in register order.
                    Business.GlbObj.Init.HardVersion = rdval[0];
                    Business.GlbObj.Init.SoftVersion1 = rdval[1];
                    Business.GlbObj.Init.SoftVersion2 = rdval[2];
                    Business.GlbObj.Init.SoftVersion3 = rdval[3];
                }
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        private void btnStartOpc_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Flips IsOpenOpc and the caption, rebuilds the OPC list, then writes with
                // SaveUserInfoXml rather than ObjectSaveXml. If either step fails, the in-memory
                // flag stays flipped and the error is shown with the configuration-file prefix.
                if (SelectDevice.IsOpenOpc)
                {
                    SelectDevice.IsOpenOpc = false;
                    btnStartOpc.Content = MLanguage.Switch("启用OPC", "Enable OPC");
                }
                else
                {
                    SelectDevice.IsOpenOpc = true;
                    btnStartOpc.Content = MLanguage.Switch("停用OPC", "Disable OPC");
                }
                
                Business.UserDoc.Init.RefushOpcList();
                Business.UserDoc.Init.SaveUserInfoXml();
            }
            catch (Exception ex)
            {
                MsgHint.Show(MLanguage.Switch("更新配置文件失败：", "Failed to update configuration file: ") + ex.Message);
            }
        }


    }
}
