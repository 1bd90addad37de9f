/*
 * Stand-in for HmiComm, the HMI panel link of the HMI panel communication library (not served by
 * any registry). It holds only the members the program calls. No panel can be reached here: every
 * call that needs the panel throws "HMI panel not connected", the stop calls have nothing running to
 * stop and return, and IsConnect stays false.
 */
using System;
using System.Collections.Generic;

namespace HmiCommunication
{
    public class HmiComm
    {
        const string NotConnected = "HMI panel not connected";

        /// <summary>True while a panel session is open; never true in this stand-in.</summary>
        public bool IsConnect { get; private set; }

        /// <summary>Raised when the panel's VNC session ends.</summary>
        public event EventHandler<EventArgs> VncClosed;

        public void ConnectMqtt(string mqtthost)
        {
            throw new Exception(NotConnected);
        }

        public void ConnectDevByTcp(string devip)
        {
            throw new Exception(NotConnected);
        }

        public bool DevicePasswordCheck(string devid, string password)
        {
            throw new Exception(NotConnected);
        }

        public HmiInfo GetDeviceInfoWithoutSend(string devid, string password)
        {
            throw new Exception(NotConnected);
        }

        public List<SerialPortParam> ReadVirPortParam()
        {
            throw new Exception(NotConnected);
        }

        public VpnParam ReadVpnParam()
        {
            throw new Exception(NotConnected);
        }

        public void WriteVpnParam(VpnParam param)
        {
            throw new Exception(NotConnected);
        }

        public void OpenVirPort(List<SerialPortParam> ports)
        {
            throw new Exception(NotConnected);
        }

        public void StratFrp(string frpPath, string name)
        {
            throw new Exception(NotConnected);
        }

        public void StartDevVnc(int port, string password)
        {
            throw new Exception(NotConnected);
        }

        public void StopDevVnc()
        {
        }

        public void StopVpn()
        {
        }

        public void CloseVirPort()
        {
        }

        /// <summary>Display name of a panel type string; the stand-in knows no names and returns it as given.</summary>
        public string ParseDeviceType(string devstr)
        {
            return devstr;
        }
    }
}
