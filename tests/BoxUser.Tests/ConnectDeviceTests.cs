using System;
using BoxUser.Business;
using BoxUser.Business.ConfigDoc;
using Xunit;

namespace BoxUser.Tests
{
    /// <summary>
    /// ConnectDevice's choice of the configuration library by the box's firmware, on the LAN path
    /// (the box found by the UDP scan).
    /// </summary>
    public class ConnectDeviceTests
    {
        [Fact]
        public void RefusesA23BoxAndAnUnknownDevice()
        {
            ABoxBase box23 = new ABoxBase { BoxType = "1", DeviceID = "0123456789ABCDEF0", DeviceIP = "127.0.0.1", SoftVersion = "V2.3.4" };
            Exception ex = Assert.Throws<Exception>(() => ConnectDevice.ConnectDeviceLan(box23, "12345678"));
            Assert.Equal(MLanguage.Switch("当前上位机不支持该版本 \r\n", "This version of ABox detected and not supported  \r\n"), ex.Message);

            // a box whose firmware is none of the handled ones is refused too, not passed over
            ABoxBase box24 = new ABoxBase { BoxType = "1", DeviceID = "0123456789ABCDEF2", DeviceIP = "127.0.0.1", SoftVersion = "V2.4.0" };
            ex = Assert.Throws<Exception>(() => ConnectDevice.ConnectDeviceLan(box24, "12345678"));
            Assert.Equal(MLanguage.Switch("检测到ABox异常版本，当前上位机不支持该版本 \r\n", "Abnormal version of ABox detected and not supported  \r\n"), ex.Message);

            ABoxBase unknown = new ABoxBase { BoxType = "3", DeviceID = "0123456789ABCDEF1", SoftVersion = "V2.2.5" };
            ex = Assert.Throws<Exception>(() => ConnectDevice.ConnectDeviceLan(unknown, "12345678"));
            Assert.Equal(MLanguage.Switch("未知设备，当前上位机软件不支持配置！", "Unknown device, the current PC software does not support configuration!"), ex.Message);
        }
    }
}
