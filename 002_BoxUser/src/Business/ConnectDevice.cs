/*
 * Picks the connection route for a device, remote or LAN, from its type, its box type string or
 * its detected firmware. It loads the device's configuration into that firmware library's static
 * documents and opens the matching window. XNet devices first have version registers read by
 * ReadSysRegByRemoteXnet or ReadSysRegByLanXnet, which also replace the shared XNet client. Except
 * on the local HMI path, each successful path shows a hint and the new window, then calls
 * CloesParentWindow. IsSingleMode is set at the start of each ABox or XNet path and read later by
 * DeviceConfigWindowClosing to choose which launching window returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BoxUser.Business
{
    /// <summary>
    /// Holds only static members. The connect methods share state through IsSingleMode and through
    /// the static Init objects of the firmware-specific namespaces, so each new connection
    /// overwrites what the previous one left there.
    /// </summary>
    public class ConnectDevice
    {
        /// <summary>
        /// Records which launching window to restore when a configuration window closes: true shows
        /// a new StartWindow, false brings back the main user window and its tray icon. Remote
        /// paths copy the caller's isSingle into it, and LAN paths always set it to true. Because
        /// it is a single static, the most recent connection decides.
        /// </summary>
        static bool IsSingleMode = false;
        /// <summary>
        /// 远程配置V2.02设备
        /// </summary>
        private static void RemoteConnectABoxV2_02_Aiot(OnlineCheckClient.DeviceInfo device, bool isSingle)
        {
            // The flag is set before anything here can throw, so it is in place whenever the close
            // handler later runs. If InitParam, Connect or ReadConfig throws, no window is created
            // and the launching window stays as it was.
            IsSingleMode = isSingle;
            // The Aiot library keeps its own remote flag and its own language flag, so both are
            // set from this application's state before the library is used.
            BoxV2_02_Aiot.Business.GlbObj.Init.IsRemote = true;
            BoxV2_02_Aiot.MLanguage.IsChinese = BasePublicLib.MLanguage.IsChinese;

            BoxV2_02_Aiot.Business.DevComm.Init.InitParam(device.ID, device.Password);
                
            // Connect follows InitParam, which has just supplied the device ID and password.
            // ReadConfig fills the static AboxInfo.Init document, and the window is created only
            // after that read returns.
            BoxV2_02_Aiot.Business.DevComm.Init.Connect();
            BoxV2_02_Aiot.Business.DevComm.Init.ReadConfig(BoxV2_02_Aiot.Business.ConfigDoc.AboxInfo.Init);

            MsgHint.Show(MLanguage.Switch("读取成功", "Read the success"), 200);
            BoxV2_02_Aiot.UI.DevConfig.ConfigView win = new BoxV2_02_Aiot.UI.DevConfig.ConfigView();
            // The handler is attached before Show, so closing the window always runs
            // DeviceConfigWindowClosing.
            win.ClosedWin += new BoxV2_02_Aiot.UI.DevConfig.ConfigView.ClosedDelegate(DeviceConfigWindowClosing);
            win.Show();
            // Passing isSingle rather than true lets a remote connection started from the main
            // window hide that window instead of closing the single-mode window.
            CloesParentWindow(isSingle);
        }

        /// <summary>
        /// 本地配置V2.02设备
        /// </summary>
        private static void LocalConnectABoxV2_02_Aiot(BoxUser.Business.ConfigDoc.ABoxBase device, string password)
        {
            // Accepts only an empty password or one of exactly eight characters: "12345678" and ""
            // pass, while "1234" throws before any shared state changes. A null password throws
            // NullReferenceException on the Length access.
            if ((password.Length != 8) && (password.Length != 0))
                throw new Exception(MLanguage.Switch("密码长度不正确！", "The password length is incorrect!"));

            // LAN connections always return to a StartWindow when the configuration window closes,
            // whichever window launched them.
            IsSingleMode = true;
            BoxV2_02_Aiot.Business.GlbObj.Init.IsRemote = false;
            BoxV2_02_Aiot.MLanguage.IsChinese = BasePublicLib.MLanguage.IsChinese;
            // The Aiot library has its own ABoxBase type, so the scanned device's fields are
            // copied over one by one. The typed password replaces the scanned one, and
            // RefreshShowInfo runs once every field is set.
            BoxV2_02_Aiot.Business.ConfigDoc.ABoxBase cuDevice = new BoxV2_02_Aiot.Business.ConfigDoc.ABoxBase();
            cuDevice.BoxType = device.BoxType;
            cuDevice.Password = password;
            cuDevice.LocalName = device.LocalName;
            cuDevice.Iccid = device.Iccid;
            cuDevice.DeviceType = device.DeviceType;
            cuDevice.WorkMode = device.WorkMode;
            cuDevice.Priority = device.Priority;
            cuDevice.DeviceID = device.DeviceID;
            cuDevice.DeviceIP = device.DeviceIP;
            cuDevice.HardVersion = device.HardVersion;
            cuDevice.SoftVersion = device.SoftVersion;
            cuDevice.CustomerID = device.CustomerID;
            cuDevice.CustomerVersion = device.CustomerVersion;
            cuDevice.RefreshShowInfo();
            
            // The copy becomes the library's current device before InitParam receives it, and
            // ReadConfig then fills the same AboxInfo.Init object that holds it.
            BoxV2_02_Aiot.Business.ConfigDoc.AboxInfo.Init.Basinfo = cuDevice;
            
            BoxV2_02_Aiot.Business.DevComm.Init.InitParam(cuDevice);
            BoxV2_02_Aiot.Business.DevComm.Init.Connect();
            BoxV2_02_Aiot.Business.DevComm.Init.ReadConfig(BoxV2_02_Aiot.Business.ConfigDoc.AboxInfo.Init);

            MsgHint.Show(MLanguage.Switch("读取成功", "Read the success"), 200);
            BoxV2_02_Aiot.UI.DevConfig.ConfigView win = new BoxV2_02_Aiot.UI.DevConfig.ConfigView();
            win.ClosedWin += new BoxV2_02_Aiot.UI.DevConfig.ConfigView.ClosedDelegate(DeviceConfigWindowClosing);
            win.Show();
            // Always true here, so the single-mode window is closed rather than the main window
            // being hidden.
            CloesParentWindow(true);
        }



        /// <summary>
        /// 远程配置V2.03设备
        /// </summary>
        private static void RemoteConnectASolvoTec(OnlineCheckClient.DeviceInfo device, bool isSingle)
        {
            // Same sequence as the remote Aiot path, run against the SolvoTec library with its own
            // static comm object, document and window type.
            IsSingleMode = isSingle;
            SolvoTec.Business.GlbObj.Init.IsRemote = true;
            SolvoTec.MLanguage.IsChinese = BasePublicLib.MLanguage.IsChinese;

            SolvoTec.Business.DevComm.Init.InitParam(device.ID, device.Password);
                
            SolvoTec.Business.DevComm.Init.Connect();
            SolvoTec.Business.DevComm.Init.ReadConfig(SolvoTec.Business.ConfigDoc.AboxInfo.Init);

            MsgHint.Show(MLanguage.Switch("读取成功", "Read the success"), 200);
            SolvoTec.UI.DevConfig.ConfigView win = new SolvoTec.UI.DevConfig.ConfigView();
            win.ClosedWin += new SolvoTec.UI.DevConfig.ConfigView.ClosedDelegate(DeviceConfigWindowClosing);
            win.Show();
            CloesParentWindow(isSingle);
        }

        /// <summary>
        /// 本地配置V2.03设备
        /// </summary>
        private static void LocalConnectASolvoTec(BoxUser.Business.ConfigDoc.ABoxBase device, string password)
        {
            // Same password rule as the other LAN paths: eight characters or none, checked before
            // any shared state changes.
            if ((password.Length != 8) && (password.Length != 0))
                throw new Exception(MLanguage.Switch("密码长度不正确！", "The password length is incorrect!"));

            IsSingleMode = true;
            SolvoTec.Business.GlbObj.Init.IsRemote = false;
            SolvoTec.MLanguage.IsChinese = BasePublicLib.MLanguage.IsChinese;
            // Fields are copied into the SolvoTec ABoxBase type, and the copy is stored as that
            // library's current device before its comm object is set up.
            SolvoTec.Business.ConfigDoc.ABoxBase cuDevice = new SolvoTec.Business.ConfigDoc.ABoxBase();
            cuDevice.BoxType = device.BoxType;
            cuDevice.Password = password;
            cuDevice.LocalName = device.LocalName;
            cuDevice.Iccid = device.Iccid;
            cuDevice.DeviceType = device.DeviceType;
            cuDevice.WorkMode = device.WorkMode;
            cuDevice.Priority = device.Priority;
            cuDevice.DeviceID = device.DeviceID;
            cuDevice.DeviceIP = device.DeviceIP;
            cuDevice.HardVersion = device.HardVersion;
            cuDevice.SoftVersion = device.SoftVersion;
            cuDevice.CustomerID = device.CustomerID;
            cuDevice.CustomerVersion = device.CustomerVersion;
            cuDevice.RefreshShowInfo();
            
            SolvoTec.Business.ConfigDoc.AboxInfo.Init.Basinfo = cuDevice;
            

            SolvoTec.Business.DevComm.Init.InitParam(cuDevice);
            SolvoTec.Business.DevComm.Init.Connect();
            SolvoTec.Business.DevComm.Init.ReadConfig(SolvoTec.Business.ConfigDoc.AboxInfo.Init);

            MsgHint.Show(MLanguage.Switch("读取成功", "Read the success"), 200);
            SolvoTec.UI.DevConfig.ConfigView win = new SolvoTec.UI.DevConfig.ConfigView();
            win.ClosedWin += new SolvoTec.UI.DevConfig.ConfigView.ClosedDelegate(DeviceConfigWindowClosing);
            win.Show();
            CloesParentWindow(true);
        }

        /// <summary>
        /// 远程配置V2.02设备
        /// </summary>
        private static void RemoteConnectABoxV2_02(OnlineCheckClient.DeviceInfo device, bool isSingle)
        {
            // Remote path for plain 2.02 firmware. On this path the library uses the DevComm21,
            // AboxInfo21 and ConfigView21 types rather than the unsuffixed ones.
            IsSingleMode = isSingle;
            BoxV2_02.Business.GlbObj.Init.IsRemote = true;
            BoxV2_02.MLanguage.IsChinese = BasePublicLib.MLanguage.IsChinese;

            // ConnectDeviceRemote has already used this ID and password for version detection.
            // This library's comm object is initialised and connected again on its own.
            BoxV2_02.Business.DevComm21.Init.InitParam(device.ID, device.Password);
                
            BoxV2_02.Business.DevComm21.Init.Connect();
            BoxV2_02.Business.DevComm21.Init.ReadConfig(BoxV2_02.Business.ConfigDoc.AboxInfo21.Init);

            MsgHint.Show(MLanguage.Switch("读取成功", "Read the success"), 200);
            BoxV2_02.UI.DevConfig.ConfigView21 win = new BoxV2_02.UI.DevConfig.ConfigView21();
            win.ClosedWin += new BoxV2_02.UI.DevConfig.ConfigView21.ClosedDelegate(DeviceConfigWindowClosing);
            win.Show();
            CloesParentWindow(isSingle);
        }

        /// <summary>
        /// 本地配置V2.02设备
        /// </summary>
        private static void LocalConnectABoxV2_02(BoxUser.Business.ConfigDoc.ABoxBase device, string password)
        {
            // Eight characters or empty, checked before any shared state changes.
            if ((password.Length != 8) && (password.Length != 0))
                throw new Exception(MLanguage.Switch("密码长度不正确！", "The password length is incorrect!"));

            IsSingleMode = true;
            BoxV2_02.Business.GlbObj.Init.IsRemote = false;
            BoxV2_02.MLanguage.IsChinese = BasePublicLib.MLanguage.IsChinese;
            BoxV2_02.Business.ConfigDoc.ABoxBase cuDevice = new BoxV2_02.Business.ConfigDoc.ABoxBase();
            cuDevice.BoxType = device.BoxType;
            cuDevice.Password = password;
            cuDevice.LocalName = device.LocalName;
            cuDevice.Iccid = device.Iccid;
            cuDevice.DeviceType = device.DeviceType;
            cuDevice.WorkMode = device.WorkMode;
            cuDevice.Priority = device.Priority;
            cuDevice.DeviceID = device.DeviceID;
            cuDevice.DeviceIP = device.DeviceIP;
            cuDevice.HardVersion = device.HardVersion;
            cuDevice.SoftVersion = device.SoftVersion;
            cuDevice.CustomerID = device.CustomerID;
            cuDevice.CustomerVersion = device.CustomerVersion;
            cuDevice.RefreshShowInfo();
            // The copy is stored into AboxInfo21, the document that ReadConfig fills next, not
            // into the unsuffixed AboxInfo.
            BoxV2_02.Business.ConfigDoc.AboxInfo21.Init.Basinfo = cuDevice;
            
            BoxV2_02.Business.DevComm21.Init.InitParam(cuDevice);
            BoxV2_02.Business.DevComm21.Init.Connect();
            BoxV2_02.Business.DevComm21.Init.ReadConfig(BoxV2_02.Business.ConfigDoc.AboxInfo21.Init);

            MsgHint.Show(MLanguage.Switch("读取成功", "Read the success"), 200);
            BoxV2_02.UI.DevConfig.ConfigView21 win = new BoxV2_02.UI.DevConfig.ConfigView21();
            win.ClosedWin += new BoxV2_02.UI.DevConfig.ConfigView21.ClosedDelegate(DeviceConfigWindowClosing);
            win.Show();
            CloesParentWindow(true);
        }

        /// <summary>
        /// Handles ClosedWin for every ABox and XNet configuration window; the closed window passed
        /// in is not used. IsSingleMode is read as it stands at close time, so a connection made
        /// while the window was open changes which window comes back.
        /// </summary>
        private static void DeviceConfigWindowClosing(Window devwin)
        {
            if (IsSingleMode == true)
            {
                // A new StartWindow is created because, in single mode, CloesParentWindow closed
                // the launching window rather than hiding it.
                StartWindow win = new StartWindow();
                win.Show();
            }
            else
            {
                // Reverses the non-single branch of CloesParentWindow: the hidden main window is
                // shown and its tray icon is made visible again. Any exception from the icon is
                // swallowed, so the window still returns.
                BoxUser.UI.User.UserMainWin.WinSelf.Show();
                try
                {
                    BoxUser.UI.User.UserMainWin.WinSelf.notifyIcon.Visible = true;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Called last on each successful path, after the new window is shown. A failure before
        /// this call leaves the launching window untouched.
        /// </summary>
        private static void CloesParentWindow(bool isSingle)
        {
            if (isSingle)
            {
                // The flag is cleared before Close, so anything the window does while closing
                // already sees false.
                BoxUser.UI.SingleMode.WinSelf.IsReallyExit = false;
                BoxUser.UI.SingleMode.WinSelf.Close();
            }
            else
            {
                // Hide, not Close, keeps the main window instance so DeviceConfigWindowClosing can
                // show it again. The tray icon is hidden too, and any error from doing so is
                // swallowed.
                BoxUser.UI.User.UserMainWin.WinSelf.Hide();
                try
                {
                    BoxUser.UI.User.UserMainWin.WinSelf.notifyIcon.Visible = false;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// 连接设备-远程
        /// </summary>
        public static void ConnectDeviceRemote(
            BoxUser.Resource.Style.TreeViewStyle.DevListMode devobj, OnlineCheckClient.DeviceInfo device,
                bool isSingle)
        {
            // Dispatches on device.Type: 0 goes to the XNet path, 1 to an ABox whose firmware is
            // detected first, and 10 to the HMI path. Any other value returns without doing
            // anything.
            if (device.Type == 0)
            {
                //远程配置XNET的显控
                ConnectDeviceRemoteByXnet(device, isSingle);
            }
            else if (device.Type == 1)
            {
                // This first connection through DevComm21 only learns the box's firmware from
                // ab.ABoxDevType. The method chosen below then sets up its own library's comm
                // object.
                DevComm21.Init.InitParam(device.ID, device.Password);
                BoxUser.Business.ConfigDoc.ABoxBase ab = DevComm21.Init.ConnectRemote();

                // Only 2.2.0 and 2.2 Aiot boxes are configured. A 2.3.0 box or any other value
                // throws before any window changes.
                if (ab.ABoxDevType == DeviceVersion.MQTT2_2_0)
                {
                    RemoteConnectABoxV2_02(device, isSingle);
                }
                else if (ab.ABoxDevType == DeviceVersion.MQTT2_3_0)
                {
                    throw new Exception(MLanguage.Switch("当前上位机不支持该版本 \r\n", "This version of ABox detected and not supported  \r\n"));
                }
                else if (ab.ABoxDevType == DeviceVersion.MQTT2_2_Aiot)
                {
                    RemoteConnectABoxV2_02_Aiot(device, isSingle);
                }
                else
                {
                    throw new Exception(MLanguage.Switch("检测到ABox异常版本，当前上位机不支持该版本 \r\n", "Abnormal version of ABox detected and not supported  \r\n"));
                }
            }
            else if (device.Type == 10)
            {
                // devobj is used only on this path; the XNet and ABox paths ignore it.
                ConnectHmiS0Remote(devobj, device, isSingle);
            }
        }


        /// <summary>
        /// 连接设备-局域网
        /// </summary>
        public static void ConnectDeviceLan(BoxUser.Business.ConfigDoc.ABoxBase boxinfo, string password)
        {
            // XNet-scanned devices are handled by ID alone and return early, so BoxType is
            // consulted only for devices from the other scan.
            if (boxinfo.IsXnetScan == true)
            {
                //本地配置XNET的显控
                ConnectDeviceLanByXnet(boxinfo.DeviceID, password);
                return;
            }
            // BoxType is compared as a string: "1" is an ABox, "2" an HMI, and anything else
            // throws.
            if (boxinfo.BoxType == "1")
            {
                //ABox

                if (boxinfo.ABoxDevType == DeviceVersion.MQTT2_2_0)
                {
                    LocalConnectABoxV2_02(boxinfo, password);
                }
                else if (boxinfo.ABoxDevType == DeviceVersion.MQTT2_3_0)
                {
                    // A 2.3.0 box found on the LAN is rejected in the same way as on the remote
                    // path.
                    throw new Exception(MLanguage.Switch("当前上位机不支持该版本 \r\n", "This version of ABox detected and not supported  \r\n"));
                }
                else if (boxinfo.ABoxDevType == DeviceVersion.MQTT2_2_Aiot)
                {
                    LocalConnectABoxV2_02_Aiot(boxinfo, password);
                }
                else
                {
                    throw new Exception(MLanguage.Switch("检测到ABox异常版本，当前上位机不支持该版本 \r\n", "Abnormal version of ABox detected and not supported  \r\n"));
                }

            }
            else if (boxinfo.BoxType == "2")
            {
                //Hmi
                ConnectHmiS0Local(boxinfo, password);
            }
            else
            {
                throw new Exception(MLanguage.Switch("未知设备，当前上位机软件不支持配置！", "Unknown device, the current PC software does not support configuration!"));
            }

        }

        /// <summary>
        /// 连接XNET设备-远程
        /// </summary>
        private static void ConnectDeviceRemoteByXnet(OnlineCheckClient.DeviceInfo device,
            bool isSingle)
        {
            // These flags are set on the 2.02 library before the version read, which creates the
            // shared XNet client used by every read below.
            IsSingleMode = isSingle;
            BoxV2_02.Business.GlbObj.Init.IsRemote = true;
            BoxV2_02.MLanguage.IsChinese = BasePublicLib.MLanguage.IsChinese;
            // Must run before MainCom is copied into Xnet, because it closes and replaces that
            // client and builds the remote link with the device password. It throws if the device
            // is unreachable, is not an ABox or reports an unknown version.
            DeviceVersion deviceVersion = ReadSysRegByRemoteXnet(device);
            // The window is created before any configuration is read so the OldOther branch can
            // call DisableOtherSet on it. It is shown only on success.
            BoxV2_02.UI.DevConfig.ConfigView win = new BoxV2_02.UI.DevConfig.ConfigView();
            XNetClient.XNet Xnet = BoxV2_02.Business.XNetComm.Init.MainCom;

            bool isReadDevConfig = false;
            bool isReadMqttConfig = false;
            
            // Each version sets two flags. isReadDevConfig means open the window; isReadMqttConfig
            // means load the three configuration documents first. Old23, Old25, the 2.0 and 2.1
            // versions, CHABox and LXABox need both flags. OldOther only opens the window, with
            // the other settings disabled. NornedorABox is handled entirely in its own branch.
            if (deviceVersion == DeviceVersion.Old23 || deviceVersion == DeviceVersion.Old25)
            {
                isReadDevConfig = true;
                isReadMqttConfig = true;
            }
            else if (deviceVersion == DeviceVersion.OldOther)
            {
                win.DisableOtherSet();
                isReadDevConfig = true;
            }
            else if (deviceVersion == DeviceVersion.MQTT2_0_10 || deviceVersion == DeviceVersion.MQTT2_0_20 || deviceVersion == DeviceVersion.MQTT2_1_0)
            {
                isReadDevConfig = true;
                isReadMqttConfig = true;
            }
            else if (deviceVersion == DeviceVersion.NornedorABox)
            {
                try
                {
                    // NornedorABox configuration is fetched as two byte streams over the remote link,
                    // object 1 for the device configuration and object 2 for the MQTT settings.
                    // Each stream is handed to a JsonByteLoadAboxObj method, and the same 32-byte
                    // filebytes buffer is passed by reference to both reads.
                    byte[] devconfigbytes;
                    byte[] mqttbytes;
                    byte[] filebytes = new byte[32];
                    devconfigbytes = Xnet.ReadStreamObject_Remote(device.ID, (byte)XNetClient.DataTypes.BYtes, 1/*DeviceCode*/, ref filebytes);
                    BoxV2_02.Business.ConfigDoc.DevConfig.Configdoc.Init.JsonByteLoadAboxObj(devconfigbytes);

                    mqttbytes = Xnet.ReadStreamObject_Remote(device.ID, (byte)XNetClient.DataTypes.BYtes, 2/*Mqtt*/, ref filebytes);
                    BoxV2_02.Business.ConfigDoc.NornedorMqttDoc.Init.JsonByteLoadAboxObj(mqttbytes);

                    // No password comparison happens on this path; the password was already used
                    // when ReadSysRegByRemoteXnet built the remote link. It is stored in the
                    // library globals along with the ID.
                    BoxV2_02.Business.GlbObj.Init.DeviceID = device.ID;
                    BoxV2_02.Business.GlbObj.Init.DevPassWord = device.Password;
                    BoxV2_02.Business.GlbObj.Init.IsRemote = true;
                    win.ClosedWin += new BoxV2_02.UI.DevConfig.ConfigView.ClosedDelegate(DeviceConfigWindowClosing);
                    MsgHint.Show(MLanguage.Switch("读取成功", "Read the success"), 200);
                    win.Show();
                    CloesParentWindow(isSingle);
                }
                catch (Exception err)
                {
                    // A failure here is shown as a hint with the error text appended, and the
                    // method returns normally. The caller therefore sees no exception, and the
                    // launching window stays as it was.
                    MsgHint.Show(MLanguage.Switch("读取配置文件失败 \r\n", "Failed to read configuration file \r\n") + err.Message);
                }
                return;
            }
            else if (deviceVersion == DeviceVersion.CHABox)
            {
                isReadDevConfig = true;
                isReadMqttConfig = true;
            }
            else if (deviceVersion == DeviceVersion.LXABox)
            {
                isReadDevConfig = true;
                isReadMqttConfig = true;
            }

            // For OldOther only the globals are set and the window is shown; the three loads run
            // only when isReadMqttConfig is set.
            if (isReadDevConfig)
            {
                // thisErrContex records the step reached so the catch can name it: 1 while the
                // device configuration loads, 2 for the MQTT document, 3 for the write-data
                // document and 4 once loading is done. A failure in step 3 becomes "Failed to read
                // and write instructions", while an error at step 4, such as from showing the
                // window, is rethrown unchanged.
                int thisErrContex = 1;
                try
                {
                    if (isReadMqttConfig)
                    {
                        // Each load takes the device ID, and the loads run in the order the step
                        // numbers in the catch assume.
                        BoxV2_02.Business.ConfigDoc.DevConfig.Configdoc.Init.ReciveByteToABoxObj(device.ID);
                        thisErrContex = 2;
                        BoxV2_02.Business.ConfigDoc.DevConfig.MqttDoc.Init.JsonByteLoadAboxObj(device.ID);
                        thisErrContex = 3;
                        BoxV2_02.Business.ConfigDoc.WriteDataDoc.Init.DocLoadAboxObj(device.ID);
                    }
                    thisErrContex = 4;
                    BoxV2_02.Business.GlbObj.Init.DeviceID = device.ID;
                    BoxV2_02.Business.GlbObj.Init.DevPassWord = device.Password;
                    win.ClosedWin += new BoxV2_02.UI.DevConfig.ConfigView.ClosedDelegate(DeviceConfigWindowClosing);
                    MsgHint.Show(MLanguage.Switch("读取成功", "Read the success"), 200);
                    win.Show();
                    CloesParentWindow(isSingle);
                }
                catch (Exception err)
                {
                    if (thisErrContex == 1)
                        throw new Exception(MLanguage.Switch("读取上网参数配置失败！", "Description Failed to read the configuration of Internet access parameters!"));
                    else if (thisErrContex == 2)
                        throw new Exception(MLanguage.Switch("读取指令参数配置失败！", "Description Failed to read instruction parameter configuration"));
                    else if (thisErrContex == 3)
                        throw new Exception(MLanguage.Switch("读取写指令配置失败！", "Failed to read and write instructions. Procedure"));
                    else
                        throw err;
                }
            }
        }

        /// <summary>
        /// Opens a fresh remote XNet link to the device, checks that it is an ABox and classifies
        /// its firmware from system registers, storing the raw values in the 2.02 library globals.
        /// Each of its three stages has its own error message: creating the client, connecting, and
        /// reading the registers.
        /// </summary>
        private static DeviceVersion ReadSysRegByRemoteXnet(OnlineCheckClient.DeviceInfo device)
        {
            int stepIndex = 0;
            try
            {
                // Any previous client is closed first and its errors are ignored, so an old link
                // cannot block the new one. Only a failure to create the new XNet client reports
                // the service-start error.
                try
                {
                    if (BoxV2_02.Business.XNetComm.Init.MainCom != null)
                    {
                        BoxV2_02.Business.XNetComm.Init.MainCom.CloseXNet();
                    }
                }
                catch
                {

                }
                BoxV2_02.Business.XNetComm.Init.MainCom = new XNetClient.XNet();
            }
            catch (Exception)
            {
                throw new Exception(MLanguage.Switch("Xnet服务启动异常，\r\n请重新安装XinjeConfigTool", "Xnet service start exception, \r\n please reinstall PeltaroConfigTool"));
            }

            try
            {
                // The remote link is built with the device's ID and password, and the device is
                // then located on the remote port before its type is checked.
                BoxV2_02.Business.XNetComm.Init.MainCom.ButldRemoteLink(device.ID, device.Password, 1500);
                BoxV2_02.Business.XNetComm.Init.MainCom.SetComPort(240);
                XNetClient.DeviceInfo devinfo = BoxV2_02.Business.XNetComm.Init.MainCom.FindDevice(240, device.ID);
                // stepIndex becomes 10 only after FindDevice returns. This lets the catch tell a
                // failed connection, reported as "Connected device fail", from the not-an-ABox
                // error, which is rethrown unchanged.
                stepIndex = 10;
                if (devinfo.DevType != "ABox")
                    throw new Exception(MLanguage.Switch("当前连接的设备类型不是ABox，本软件不支持配置！", "The device type currently connected is not ABox. This software does not support configuration!"));
            }
            catch (Exception err)
            {
                if (stepIndex != 10)
                {
                    // A connection error keeps its own text only when that text contains the
                    // Chinese or English word for password. A wrong password is therefore named,
                    // while other causes show only the generic message.
                    string passwordError = "";
                    if (err.Message.Contains("密码") || err.Message.Contains("Password"))
                        passwordError = err.Message;
                    throw new Exception(MLanguage.Switch("连接设备失败: \r\n", "Connected device fail :\r\n") + passwordError);
                }
                else
                    throw err;
            }
            try
            {
                // Register 105 is read as four values, the hardware version followed by three
                // software version parts, and register 10 as one device-type value. All of them
                // are copied to the 2.02 library globals before classification.
                UInt16[] Reg105Bytes = new UInt16[4];
                UInt16[] Reg10Bytes = new UInt16[1];

                BoxV2_02.Business.XNetComm.Init.MainCom.ReadRegs_Remote(device.ID, XNetClient.XNetRegs.REGP, 105, Reg105Bytes);
                BoxV2_02.Business.XNetComm.Init.MainCom.ReadRegs_Remote(device.ID, XNetClient.XNetRegs.REGP, 10, Reg10Bytes);

                BoxV2_02.Business.GlbObj.Init.DevType = Reg10Bytes[0];
                BoxV2_02.Business.GlbObj.Init.HardVersion = Reg105Bytes[0];
                BoxV2_02.Business.GlbObj.Init.SoftVersion1 = Reg105Bytes[1];
                BoxV2_02.Business.GlbObj.Init.SoftVersion2 = Reg105Bytes[2];
                BoxV2_02.Business.GlbObj.Init.SoftVersion3 = Reg105Bytes[3];

                // Branch order matters: Old23 and Old25 match 1.0.23 and 1.0.25 exactly and must
                // come before OldOther, which takes any other 1.0.x. For 2.0.x the third part
                // splits at 20, so 2.0.19 gives MQTT2_0_10 and 2.0.20 gives MQTT2_0_20; any 2.1.x
                // is MQTT2_1_0. A first software part of 1000, 1002 or 1003 selects NornedorABox,
                // CHABox or LXABox whatever the other parts are.
                if ((Reg105Bytes[1] == 1) && (Reg105Bytes[2] == 0) && (Reg105Bytes[3] == 23))
                {
                    return DeviceVersion.Old23;
                }
                else if ((Reg105Bytes[1] == 1) && (Reg105Bytes[2] == 0) && (Reg105Bytes[3] == 25))
                {
                    return DeviceVersion.Old25;
                }
                else if ((Reg105Bytes[1] == 1) && (Reg105Bytes[2] == 0))
                {
                    return DeviceVersion.OldOther;
                }
                else if ((Reg105Bytes[1] == 2) && (Reg105Bytes[2] == 0) 
                    && (Reg105Bytes[3] < 20))
                {
                    return DeviceVersion.MQTT2_0_10;
                }
                else if ((Reg105Bytes[1] == 2) && (Reg105Bytes[2] == 0) 
                    && (Reg105Bytes[3] >= 20))
                {
                    return DeviceVersion.MQTT2_0_20;
                }
                else if ((Reg105Bytes[1] == 2) && (Reg105Bytes[2] == 1) )
                {
                    return DeviceVersion.MQTT2_1_0;
                }
                else if ((Reg105Bytes[1] == 1000))
                {
                    return DeviceVersion.NornedorABox;
                }
                else if ((Reg105Bytes[1] == 1002))
                {
                    return DeviceVersion.CHABox;
                }
                else if ((Reg105Bytes[1] == 1003))
                {
                    return DeviceVersion.LXABox;
                }
                else
                {
                    throw new Exception(MLanguage.Switch("检测到ABox异常版本，当前上位机不支持该版本 \r\n", "Abnormal version of ABox detected and not supported  \r\n"));
                }
            }
            catch (Exception)
            {
                // Every failure in this stage, including the unsupported-version exception thrown
                // in the last branch, reaches the caller as the generic version-read failure.
                throw new Exception(MLanguage.Switch("读取ABox版本信息失败 \r\n", "Failed to read ABox version information\r\n"));
            }
        }

        /// <summary>
        /// LAN counterpart of ReadSysRegByRemoteXnet. It uses local port 129 with no password or
        /// remote link, records the device's IP address, and gives no error detail when the
        /// connection fails.
        /// </summary>
        private static DeviceVersion ReadSysRegByLanXnet(string devid)
        {
            int stepIndex = 0;
            try
            {
                try
                {
                    if (BoxV2_02.Business.XNetComm.Init.MainCom != null)
                    {
                        BoxV2_02.Business.XNetComm.Init.MainCom.CloseXNet();
                    }
                }
                catch
                {

                }
                BoxV2_02.Business.XNetComm.Init.MainCom = new XNetClient.XNet();
            }
            catch (Exception)
            {
                throw new Exception(MLanguage.Switch("Xnet服务启动异常，\r\n请重新安装XinjeConfigTool", "Xnet service start exception, \r\n please reinstall PeltaroConfigTool"));
            }

            try
            {
                // The device is looked up by ID on the local port. Its IP address is stored in
                // Configdoc.Init.LanIP before the type check, so it is set even when the device
                // turns out not to be an ABox.
                BoxV2_02.Business.XNetComm.Init.MainCom.SetComPort(129);
                XNetClient.DeviceInfo devinfo = BoxV2_02.Business.XNetComm.Init.MainCom.FindDevice(129, devid);
                BoxV2_02.Business.ConfigDoc.DevConfig.Configdoc.Init.LanIP = devinfo.IpAddre;
                stepIndex = 10;
                if (devinfo.DevType != "ABox")
                    throw new Exception(MLanguage.Switch("当前连接的设备类型不是ABox，本软件不支持配置！", "The device type currently connected is not ABox. This software does not support configuration!"));
            }
            catch (Exception err)
            {
                if (stepIndex != 10)
                    throw new Exception(MLanguage.Switch("连接设备失败！", "Connected device fail！"));
                else
                    throw err;
            }
            try
            {
                UInt16[] Reg105Bytes = new UInt16[4];
                UInt16[] Reg10Bytes = new UInt16[1];

                // Register reads here use ReadRegs without a device ID, unlike the remote variant;
                // the addresses and array sizes are the same.
                BoxV2_02.Business.XNetComm.Init.MainCom.ReadRegs(XNetClient.XNetRegs.REGP, 105, Reg105Bytes);
                BoxV2_02.Business.XNetComm.Init.MainCom.ReadRegs(XNetClient.XNetRegs.REGP, 10, Reg10Bytes);

                BoxV2_02.Business.GlbObj.Init.DevType = Reg10Bytes[0];
                BoxV2_02.Business.GlbObj.Init.HardVersion = Reg105Bytes[0];
                BoxV2_02.Business.GlbObj.Init.SoftVersion1 = Reg105Bytes[1];
                BoxV2_02.Business.GlbObj.Init.SoftVersion2 = Reg105Bytes[2];
                BoxV2_02.Business.GlbObj.Init.SoftVersion3 = Reg105Bytes[3];

                // Same classification and branch order as in ReadSysRegByRemoteXnet.
                if ((Reg105Bytes[1] == 1) && (Reg105Bytes[2] == 0) && (Reg105Bytes[3] == 23))
                {
                    return DeviceVersion.Old23;
                }
                else if ((Reg105Bytes[1] == 1) && (Reg105Bytes[2] == 0) && (Reg105Bytes[3] == 25))
                {
                    return DeviceVersion.Old25;
                }
                else if ((Reg105Bytes[1] == 1) && (Reg105Bytes[2] == 0))
                {
                    return DeviceVersion.OldOther;
                }
                else if ((Reg105Bytes[1] == 2) && (Reg105Bytes[2] == 0)
                    && (Reg105Bytes[3] < 20))
                {
                    return DeviceVersion.MQTT2_0_10;
                }
                else if ((Reg105Bytes[1] == 2) && (Reg105Bytes[2] == 0)
                    && (Reg105Bytes[3] >= 20))
                {
                    return DeviceVersion.MQTT2_0_20;
                }
                else if ((Reg105Bytes[1] == 2) && (Reg105Bytes[2] == 1))
                {
                    return DeviceVersion.MQTT2_1_0;
                }
                else if ((Reg105Bytes[1] == 1000))
                {
                    return DeviceVersion.NornedorABox;
                }
                else if ((Reg105Bytes[1] == 1002))
                {
                    return DeviceVersion.CHABox;
                }
                else if ((Reg105Bytes[1] == 1003))
                {
                    return DeviceVersion.LXABox;
                }
                else
                {
                    throw new Exception(MLanguage.Switch("检测到ABox异常版本，当前上位机不支持该版本 \r\n", "Abnormal version of ABox detected and not supported  \r\n"));
                }
            }
            catch (Exception)
            {
                throw new Exception(MLanguage.Switch("读取ABox版本信息失败 \r\n", "Failed to read ABox version information\r\n"));
            }
        }
        /// <summary>
        /// 连接XNET设备-局域网
        /// </summary>
        private static void ConnectDeviceLanByXnet(string devid, string password)
        {
            // This path always runs in single mode with the library set to local. Because the
            // local link takes no password, the typed password is checked against the one stored
            // in the configuration read from the device.
            IsSingleMode = true;
            BoxV2_02.Business.GlbObj.Init.IsRemote = false;
            BoxV2_02.MLanguage.IsChinese = BasePublicLib.MLanguage.IsChinese;
            DeviceVersion deviceVersion = ReadSysRegByLanXnet(devid);
            BoxV2_02.UI.DevConfig.ConfigView win = new BoxV2_02.UI.DevConfig.ConfigView();
            XNetClient.XNet Xnet = BoxV2_02.Business.XNetComm.Init.MainCom;

            bool isReadDevConfig = false;
            bool isReadMqttConfig = false;
            if (deviceVersion == DeviceVersion.Old23 || deviceVersion == DeviceVersion.Old25)
            {
                isReadDevConfig = true;
                isReadMqttConfig = true;
            }
            else if (deviceVersion == DeviceVersion.OldOther)
            {
                win.DisableOtherSet();
                isReadDevConfig = true;
            }
            else if (deviceVersion == DeviceVersion.MQTT2_0_10 || deviceVersion == DeviceVersion.MQTT2_0_20 || deviceVersion == DeviceVersion.MQTT2_1_0)
            {
                isReadDevConfig = true;
                isReadMqttConfig = true;
            }
            else if (deviceVersion == DeviceVersion.NornedorABox)
            {
                try
                {
                    byte[] devconfigbytes;
                    byte[] mqttbytes;
                    byte[] filebytes = new byte[32];
                    // Same two stream reads as in the remote NornedorABox branch, but without the
                    // device ID.
                    devconfigbytes = Xnet.ReadStreamObject((byte)XNetClient.DataTypes.BYtes, 1/*DeviceCode*/, ref filebytes);
                    BoxV2_02.Business.ConfigDoc.DevConfig.Configdoc.Init.JsonByteLoadAboxObj(devconfigbytes);

                    mqttbytes = Xnet.ReadStreamObject((byte)XNetClient.DataTypes.BYtes, 2/*Mqtt*/,ref filebytes);
                    BoxV2_02.Business.ConfigDoc.NornedorMqttDoc.Init.JsonByteLoadAboxObj(mqttbytes);

                    // The typed password must exactly match the Password field of the loaded
                    // device configuration. A mismatch throws inside the try, so it appears in the
                    // hint after "Failed to read configuration file".
                    if (password != BoxV2_02.Business.ConfigDoc.DevConfig.Configdoc.Init.Password)
                    {
                        throw new Exception(MLanguage.Switch("设备密码错误！", "Device password error"));
                    }
                    BoxV2_02.Business.GlbObj.Init.DeviceID = devid;
                    BoxV2_02.Business.GlbObj.Init.DevPassWord = password;
                    BoxV2_02.Business.GlbObj.Init.IsRemote = false;
                    win.ClosedWin += new BoxV2_02.UI.DevConfig.ConfigView.ClosedDelegate(DeviceConfigWindowClosing);
                    MsgHint.Show(MLanguage.Switch("读取成功", "Read the success"), 200);
                    win.Show();
                    CloesParentWindow(true);
                }
                catch (Exception err)
                {
                    MsgHint.Show(MLanguage.Switch("读取配置文件失败 \r\n", "Failed to read configuration file \r\n") + err.Message);
                }
                return;
            }
            else if (deviceVersion == DeviceVersion.CHABox)
            {
                isReadDevConfig = true;
                isReadMqttConfig = true;
            }
            else if (deviceVersion == DeviceVersion.LXABox)
            {
                isReadDevConfig = true;
                isReadMqttConfig = true;
            }

            if (isReadDevConfig)
            {
                // Adds step 5 for a password mismatch. It is set just before the throw so the
                // catch rethrows the password error itself rather than the step-1 message.
                int thisErrContex = 1;
                try
                {
                    if (isReadMqttConfig)
                    {
                        // ReciveByteToABoxObj runs without a device ID on the LAN, and the
                        // password is checked right after it, before the MQTT and write-data
                        // documents are loaded.
                        BoxV2_02.Business.ConfigDoc.DevConfig.Configdoc.Init.ReciveByteToABoxObj();
                        if (password != BoxV2_02.Business.ConfigDoc.DevConfig.Configdoc.Init.Password)
                        {
                            thisErrContex = 5;
                            throw new Exception(MLanguage.Switch("设备密码错误！", "Device password error"));
                        }
                        thisErrContex = 2;
                        BoxV2_02.Business.ConfigDoc.DevConfig.MqttDoc.Init.JsonByteLoadAboxObj(devid);
                        thisErrContex = 3;
                        BoxV2_02.Business.ConfigDoc.WriteDataDoc.Init.DocLoadAboxObj(devid);
                    }
                    thisErrContex = 4;
                    BoxV2_02.Business.GlbObj.Init.DeviceID = devid;
                    BoxV2_02.Business.GlbObj.Init.DevPassWord = password;
                    win.ClosedWin += new BoxV2_02.UI.DevConfig.ConfigView.ClosedDelegate(DeviceConfigWindowClosing);
                    MsgHint.Show(MLanguage.Switch("读取成功", "Read the success"), 200);
                    win.Show();
                    CloesParentWindow(true);
                }
                catch (Exception err)
                {
                    if (thisErrContex == 1)
                        throw new Exception(MLanguage.Switch("读取上网参数配置失败！", "Description Failed to read the configuration of Internet access parameters!"));
                    else if (thisErrContex == 2)
                        throw new Exception(MLanguage.Switch("读取指令参数配置失败！", "Description Failed to read instruction parameter configuration"));
                    else if (thisErrContex == 3)
                        throw new Exception(MLanguage.Switch("读取写指令配置失败！", "Failed to read and write instructions. Procedure"));
                    else
                        throw err;
                }
            }
            else
            {
                throw new Exception(MLanguage.Switch("设备版本信息错误！", "The device version information is incorrect"));
            }
        }

        /// <summary>
        /// 连接远程HMI
        /// </summary>
        private static void ConnectHmiS0Remote(
            BoxUser.Resource.Style.TreeViewStyle.DevListMode devobj, OnlineCheckClient.DeviceInfo device,
                bool isSingle)
        {

            // HmiCommV1.Init.ConnectMqttDevice takes the tree entry, the device and its password
            // and returns the HmiDevice that HmiWinV1 is built from. No ClosedWin handler is
            // attached, so closing this window does not go through DeviceConfigWindowClosing.
            HmiDevice hmidev = HmiCommV1.Init.ConnectMqttDevice(devobj, device, device.Password);
            MsgHint.Show(MLanguage.Switch("连接成功", "Read the success"), 200);
            BoxUser.UI.Hmi.HmiWinV1 win = new BoxUser.UI.Hmi.HmiWinV1(hmidev);
            win.Show();
            CloesParentWindow(isSingle);
        }

        /// <summary>
        /// 连接本地HMI
        /// </summary>
        private static void ConnectHmiS0Local(BoxUser.Business.ConfigDoc.ABoxBase device, string password)
        {
            // The TCP connection to the device's IP comes first, then the password check by device
            // ID. The virtual serial port and VPN parameters are read only if that check passes.
            HmiCommV1.Init.ConnectDevByTcp(device.DeviceIP);
            if (!HmiCommV1.Init.DevicePasswordCheck(device.DeviceID, password)) throw new Exception(MLanguage.Switch("密码错误", "Password error"));
            List<HmiCommunication.SerialPortParam> portConfigPars
                = HmiCommV1.Init.HmiCommObj.ReadVirPortParam();
            // The HmiDevice is built from the scanned device and then given the parameters just
            // read, before the window receives it.
            HmiDevice hmidev = new HmiDevice(device);
            hmidev.VirSerialParams = portConfigPars;
            hmidev.VpnTransParam = HmiCommV1.Init.HmiCommObj.ReadVpnParam();
            MsgHint.Show(MLanguage.Switch("连接成功", "Read the success"), 200);
            BoxUser.UI.Hmi.HmiWinV1 win = new BoxUser.UI.Hmi.HmiWinV1(hmidev);
            // The launching window is neither closed nor hidden here, and IsSingleMode keeps its
            // previous value.
            win.Show();
        }
    }
}
