/*
 * Configuration section codes: 0x09 is skipped, and the two serial monitor entries use 0x0A and
 * 0x0B.
 */
namespace BoxUser.Business.ConfigDoc
{
    public enum ConfigType
    {
        InternetParam=0x01,
        LoginService=0x02,
        SerialTransmit = 0x03,
        VPNParam=0x04,
        MqttUserService=0x05,
        DeviceTopic = 0x06,
        LocalName = 0x07,
        WifiScan = 0x08,
        MonitorCom0 = 0x0A,
        MonitorCom1 = 0x0B,
    }
}
