/*
 * Provides remote-monitoring commands for HMI devices, a view model for each device, and a browser
 * menu handler. HmiCommV1 is a lazily created shared instance that wraps one HmiComm object; all
 * of its connect, read and stop methods go through that object. ConnectMqttDevice must connect to
 * the MQTT host before it checks the password, reads the device info, and reads the virtual
 * serial-port and VPN parameters into a new HmiDevice. Each stop method first tells the device to
 * stop its service and then kills the local frpc process that matches the system's bitness.
 * ChromMenuHandler empties every CefSharp context menu.
 */
using BasePublicLib.Data;
using BoxUser.Resource.Style;
using HmiCommunication;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OnlineCheckClient;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Windows.Threading;
using BoxUser.Business.ConfigDoc;
using static BoxUser.Business.UserDoc;
using BoxUser.Resource.Style.TreeViewStyle;
using MessageBox = System.Windows.MessageBox;
namespace BoxUser.Business {
    /// <summary>
    /// 远程监控指令处理类
    /// </summary>
    public class HmiCommV1 {
        /// <summary>
        /// Backing field for Init. It is created on first read and can be replaced through the
        /// setter. No lock guards creation.
        /// </summary>
        private static HmiCommV1 _init;
        private string MqttHostOld;

        public static HmiCommV1 Init
        {
            get
            {
                if (_init == null)
                    _init = new HmiCommV1();
                return _init;
            }
            set
            {
                _init = value;
            }
        }
        /// <summary>
        /// Builds "&lt;ApplicationBase&gt;modules\HmiCom\frpclient\frpc" and adds "86.exe" when
        /// GlbObj reports a 32-bit system, otherwise "64.exe".
        /// </summary>
        private static string GetFrpPath()
        {
            string frppath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "modules" + "\\HmiCom\\" + "frpclient" + "\\" + "frpc";
            if (GlbObj.Init.Sysx86) frppath += "86.exe";
            else frppath += "64.exe";
            return frppath;
        }
        /// <summary>
        /// Caches the result of GetFrpPath after the first read, so a later change to Sysx86 is not
        /// reflected.
        /// </summary>
        static string frpapppath;
        public static string FrpAppPath
        {
            get
            {
                if (string.IsNullOrEmpty(frpapppath)) frpapppath = GetFrpPath();
                return frpapppath;
            }
        }
        public void ConnectDevByTcp(string devip)
        {
            HmiCommObj.ConnectDevByTcp(devip);
            string frppath = FrpAppPath;
        }
        /// <summary>
        /// Skips reconnecting only when HmiCommObj reports a live connection and the requested host
        /// equals MqttHostOld; in every other case ConnectMqtt is called again.
        /// </summary>
        public void ConnectMqttHost(string mqtthost)
        {
            if (HmiCommObj.IsConnect && (this.MqttHostOld == mqtthost)) {
                return;
            }
            HmiCommObj.ConnectMqtt(mqtthost);
            this.MqttHostOld = mqtthost;
        }
        /// <summary>
        /// The order matters: connect the host, reject a wrong password locally, call
        /// DevicePasswordCheck, then read the device info. The two parameter reads come last
        /// because they rely on that session. When device is null, the result has no UserDevObj.
        /// </summary>
        public HmiDevice ConnectMqttDevice(DevListMode device, DeviceInfo online, string inputpwd)
        {
            ConnectMqttHost(ParamLoad.Init.MqttHost);
            if (online.Password != inputpwd) throw new Exception(MLanguage.Switch("密码错误", "Password error"));
            if (!DevicePasswordCheck(online.ID, online.Password)) throw new Exception(MLanguage.Switch("密码错误", "Password error"));
            HmiInfo hmi = GetDeviceInfo(online.ID, online.Password);

            List<SerialPortParam> vspParams = this.HmiCommObj.ReadVirPortParam();

            VpnParam vpnparam = this.HmiCommObj.ReadVpnParam();

            HmiDevice devobj;
            if (device == null) devobj = new HmiDevice(hmi);
            else devobj = new HmiDevice(device, hmi);

            devobj.VirSerialParams = vspParams;
            devobj.VpnTransParam = vpnparam;

            return devobj;
        }
        #region  自定义发送数据
        public bool DevicePasswordCheck(string devid, string password)
        {
            return HmiCommObj.DevicePasswordCheck(devid, password);
        }
        public HmiInfo GetDeviceInfo(string devid, string password)
        {
            return HmiCommObj.GetDeviceInfoWithoutSend(devid, password);
        }
        /// <summary>
        /// Kills every process named frpc86 or frpc64, whichever matches Sysx86. An exception for
        /// one process is swallowed and the loop goes on; one from listing processes is swallowed.
        /// </summary>
        public static void FrpClose()
        {
            try {
                string inte;
                if (GlbObj.Init.Sysx86) inte = "86"; else inte = "64";
                Process[] lists = Process.GetProcesses();
                foreach (var item in lists) {
                    try {
                        if (item.ProcessName == $"frpc{inte}") {
                            item.Kill();
                        }
                    }
                    catch {
                    }
                }
            }
            catch {
            }
        }
        /// <summary>
        /// Each Stop* method asks the device through HmiCommObj to stop its service and then kills
        /// the local frpc processes.
        /// </summary>
        public void StopVncFun()
        {
            HmiCommObj.StopDevVnc();
            FrpClose();
        }
        public void StopVpnFun()
        {
            HmiCommObj.StopVpn();
            FrpClose();
        }
        public void StopVirSerial()
        {
            this.HmiCommObj.CloseVirPort();
            FrpClose();
        }
        /// <summary>
        /// Shared by all methods of this instance. The field initializer runs before the
        /// constructor, so it is never null when a method runs.
        /// </summary>
        public HmiComm HmiCommObj = new HmiComm();
        #endregion
    }

    /// <summary>
    /// 对应界面展示的设备
    /// </summary>
    public class HmiDevice {
        /// <summary>
        /// Only this constructor fills ConnectIp; the HmiInfo constructors leave it null.
        /// </summary>
        public HmiDevice(ABoxBase boxbase)
        {
            DeviceID = boxbase.DeviceID;
            DevName = boxbase.LocalName;
            DevType = boxbase.DeviceType;
            NetWork = boxbase.WorkMode;
            HardVersion = boxbase.HardVersion;
            SoftVersion = boxbase.SoftVersion;
            Iccid = boxbase.Iccid;
            ConnectIp = boxbase.DeviceIP;
        }
        /// <summary>
        /// Same as the HmiInfo-only constructor, but it also keeps the user's device-list entry in
        /// UserDevObj.
        /// </summary>
        public HmiDevice(DevListMode userbox, HmiInfo hminfo)
        {
            DeviceID = hminfo.DeviceID;
            DevName = hminfo.DevName;
            DevType = hminfo.DevType;
            NetWork = hminfo.NetWork;
            HardVersion = hminfo.HardVersion;
            SoftVersion = hminfo.SoftVersion;
            Iccid = hminfo.Iccid;
            UserDevObj = userbox;
        }
        public HmiDevice(HmiInfo hminfo)
        {
            DeviceID = hminfo.DeviceID;
            DevName = hminfo.DevName;
            DevType = hminfo.DevType;
            NetWork = hminfo.NetWork;
            HardVersion = hminfo.HardVersion;
            SoftVersion = hminfo.SoftVersion;
            Iccid = hminfo.Iccid;
        }
        public string DeviceID { get; set; }
        public string DevName { get; set; }
        public string DevType { get; set; }
        public string NetWork { get; set; }
        public string HardVersion { get; set; }
        public string SoftVersion { get; set; }
        public string Iccid { get; set; }
        public string ConnectIp { get; set; }
        public DevListMode UserDevObj { get; set; }
        public List<SerialPortParam> VirSerialParams { get; set; }
        public VpnParam VpnTransParam { get; set; }
        /// <summary>
        /// One shared HmiComm instance, used only to parse device type strings.
        /// </summary>
        readonly static HmiComm hmiParser = new HmiComm();
        public static string ParshDeviceType(string devstr)
        {
            return hmiParser.ParseDeviceType(devstr);
        }
    }

    internal class ChromMenuHandler : CefSharp.IContextMenuHandler {
        public void OnBeforeContextMenu(CefSharp.IWebBrowser browserControl, CefSharp.IBrowser browser, CefSharp.IFrame frame, CefSharp.IContextMenuParams parameters, CefSharp.IMenuModel model)
        {
            // Removing every item leaves the model empty, so CefSharp has no context menu to show.
            model.Clear();
        }

        /// <summary>
        /// Returning false here and in RunContextMenu leaves both steps to CefSharp's default
        /// handling.
        /// </summary>
        public bool OnContextMenuCommand(CefSharp.IWebBrowser browserControl, CefSharp.IBrowser browser, CefSharp.IFrame frame, CefSharp.IContextMenuParams parameters, CefSharp.CefMenuCommand commandId, CefSharp.CefEventFlags eventFlags)
        {
            return false;
        }

        public void OnContextMenuDismissed(CefSharp.IWebBrowser browserControl, CefSharp.IBrowser browser, CefSharp.IFrame frame)
        {
        }

        public bool RunContextMenu(CefSharp.IWebBrowser browserControl, CefSharp.IBrowser browser, CefSharp.IFrame frame, CefSharp.IContextMenuParams parameters, CefSharp.IMenuModel model, CefSharp.IRunContextMenuCallback callback)
        {
            return false;
        }
    }
}
