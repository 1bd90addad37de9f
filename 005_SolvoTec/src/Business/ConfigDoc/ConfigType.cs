/*
 * Numbers device configuration categories with one-byte codes from 0x01 to 0x0E, covering network,
 * login, serial, VPN, MQTT, logging and clock settings.
 */
namespace SolvoTec.Business.ConfigDoc
{
    public enum ConfigType
    {
        InternetParam = 0x01,
        LoginService = 0x02,
        SerialTransmit = 0x03,
        VPNParam = 0x04,
        MqttUserService = 0x05,
        DeviceTopic = 0x06,
        LocalName = 0x07,
        WifiScan = 0x08,
        MonitorCom0 = 0x0A,
        MonitorCom1 = 0x0B,
        EdgeComputer = 0x0C,
        Log = 0x0D,
        RTC = 0x0E
    }
}
