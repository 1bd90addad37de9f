/*
 * Wraps one shared HmiComm connection object behind a lazily created singleton and turns device
 * details into HmiDevice records. To connect to a device over MQTT, the code first makes sure the
 * MQTT host link is up. It then checks the entered password against the online record and through
 * HmiComm, and reads device info, virtual serial-port parameters and VPN parameters into one
 * HmiDevice. The frpc executable path is chosen from the 32/64-bit flag and cached. Each Stop
 * method halts its HmiComm service and then kills all running frpc processes of the matching
 * bitness.
 */
using HmiCommunication;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace BoxV2_02.Business
{
    public class HmiCommV1
    {
        public HmiComm HmiCommObj = new HmiCommunication.HmiComm();
        private static HmiCommV1 _init;
        /// <summary>
        /// The instance is created on the first read, and the setter lets callers swap it for
        /// another one.
        /// </summary>
        public static HmiCommV1 Init
        {
            get
            {
                if (_init == null)
                    _init = new HmiCommV1();

                return _init;
            }

            set => _init = value;
        }

        private static string frpapppath;
        private static string GetFrpPath()
        {
            // On a 64-bit setting this yields ApplicationBase followed by
            // "modules\HmiCom\frpclient\frpc64.exe", and on x86 it ends in "frpc86.exe".
            string output = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "modules\\HmiCom\\frpclient\\frpc";

            if (GlbObj.Init.Sysx86)
                output += "86.exe";
            else
                output += "64.exe";

            return output;
        }
        public static string FrpAppPath
        {
            get
            {
                // The path is computed once and kept in the static field, so a later change of
                // Sysx86 does not alter it.
                if (string.IsNullOrEmpty(frpapppath))
                    frpapppath = GetFrpPath();
                return frpapppath;
            }
        }

        private string MqttHostOld;

        public void ConnectDevByTcp(string devip)
        {
            HmiCommObj.ConnectDevByTcp(devip);

            var z = FrpAppPath;
        }

        public void ConnectMqttHost(string mqtthost)
        {
            // Reconnects only when the link is down or the host differs from the last one used.
            // MqttHostOld is written only after ConnectMqtt returns, so a connect that throws
            // leaves the previous host recorded.
            if (HmiCommObj.IsConnect && MqttHostOld == mqtthost)
                return;
            HmiCommObj.ConnectMqtt(mqtthost);
            MqttHostOld = mqtthost;
        }

        //重新定义device对象

        public HmiDevice ConnectMqttDevice(BoxV2_02.Resource.Style.TreeViewStyle.DevListMode device, OnLineDevice online, string inputpwd)
        {
            ConnectMqttHost(GlbObj.Init.GetXNetServerAddress());
            // The entered password must match the online record before the device is asked. Both
            // checks throw the same message, so callers cannot tell which one rejected it.
            if (online.Password != inputpwd)
                throw new Exception(MLanguage.Switch("密码错误", "Password error"));
            if (!DevicePasswordCheck(online.DeviceID, online.Password))
                throw new Exception(MLanguage.Switch("密码错误", "Password error"));

            HmiInfo info = GetDeviceInfo(online.DeviceID, online.Password);
            // ReadVirPortParam and ReadVpnParam take no device id, so they run after the password
            // check and GetDeviceInfo on the same HmiCommObj.
            List<SerialPortParam> vportinfo = HmiCommObj.ReadVirPortParam();
            VpnParam vpninfo = HmiCommObj.ReadVpnParam();
            HmiDevice hmidev;
            // Without a tree-list entry the device is built from HmiInfo alone, and UserDevObj
            // stays null.
            if (device == null)
                hmidev = new HmiDevice(info);
            else
                hmidev = new HmiDevice(device, info);
            hmidev.VirSerialParams = vportinfo;
            hmidev.VpnTransParam = vpninfo;

            return hmidev;
        }


        public bool DevicePasswordCheck(string devid, string password)
        {
            return HmiCommObj.DevicePasswordCheck(devid, password);
        }
        public HmiInfo GetDeviceInfo(string devid, string password)
        {
            return HmiCommObj.GetDeviceInfoWithoutSend(devid, password);
        }

        /// <summary>
        /// Kills by process name, e.g. "frpc64" on a 64-bit setting, which is the GetFrpPath file
        /// name without ".exe". Every process with that name is killed, and per-process errors are
        /// swallowed so the loop goes on to the rest.
        /// </summary>
        public static void FrpClose()
        {
            try
            {
                string param;
                if (GlbObj.Init.Sysx86)
                    param = "86";
                else
                    param = "64";

                var procflist = Process.GetProcesses();
                foreach (var proc in procflist)
                {
                    try
                    {
                        if (proc.ProcessName == "frpc" + param)
                        {
                            proc.Kill();
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Stopping any one of VNC, VPN or the virtual serial port ends all frpc processes of this
        /// bitness, not just one tied to that service.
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
            HmiCommObj.CloseVirPort();
            FrpClose();
        }
    }


    /// <summary>
    /// 设备信息类封装
    /// </summary>
    public class HmiDevice
    {
        /// <summary>
        /// Delegates to the static hmiParser instance, so parsing needs no device connection.
        /// </summary>
        public static string ParshDeviceType(string devstr)
        {
            return hmiParser.ParseDeviceType(devstr);
        }

        /// <summary>
        /// The only constructor that sets ConnectIp. UserDevObj, VirSerialParams and VpnTransParam
        /// stay null.
        /// </summary>
        public HmiDevice(BoxV2_02.Business.ConfigDoc.ABoxBase boxbase)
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
        /// Identity fields come from the HmiInfo read from the device, not from userbox, which is
        /// kept only as UserDevObj. ConnectIp stays null here.
        /// </summary>
        public HmiDevice(BoxV2_02.Resource.Style.TreeViewStyle.DevListMode userbox, HmiCommunication.HmiInfo hminfo)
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

        public HmiDevice(HmiCommunication.HmiInfo hminfo)
        {
            DeviceID = hminfo.DeviceID;
            DevName = hminfo.DevName;
            DevType = hminfo.DevType;
            NetWork = hminfo.NetWork;
            HardVersion = hminfo.HardVersion;
            SoftVersion = hminfo.SoftVersion;
            Iccid = hminfo.Iccid;
        }

        /// <summary>
        /// Static, so one HmiComm instance serves every ParshDeviceType call.
        /// </summary>
        private static HmiComm hmiParser = new HmiComm();

        public string DeviceID { get; set; }
        public string DevName { get; set; }
        public string DevType { get; set; }
        public string NetWork { get; set; }
        public string HardVersion { get; set; }
        public string SoftVersion { get; set; }
        public string Iccid { get; set; }
        public string ConnectIp { get; set; }

        public BoxV2_02.Resource.Style.TreeViewStyle.DevListMode UserDevObj { get; set; }

        public List<SerialPortParam> VirSerialParams { get; set; }
        public VpnParam VpnTransParam { get; set; }
    }
}
