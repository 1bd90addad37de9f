using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using ABoxDevice;
using BasePublicLib.Comm;
using BasePublicLib.Data;
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BoxV2_02.Tests
{
    internal static class Seed
    {
        public const string DeviceId = "ABCDEF12345678901";
        public const string Password = "12345678";

        public static readonly List<ConfigType> AllSections = new List<ConfigType> {
            ConfigType.InternetParam, ConfigType.LoginService, ConfigType.SerialTransmit, ConfigType.VPNParam,
            ConfigType.MqttUserService, ConfigType.DeviceTopic, ConfigType.LocalName };

        /// <summary>
        /// A whole device configuration as the library itself writes it, with the given name.
        /// </summary>
        public static JObject Config(string localName)
        {
            AboxInfo21 info = new AboxInfo21();
            info.LocalName = localName;
            info.Basinfo = new ABoxBase { DeviceID = DeviceId, Password = Password, SoftVersion = "V2.2.0" };
            AboxInfo21.Init = info;
            return (JObject)info.SaveConfigInfo(AllSections).Value;
        }

        /// <summary>
        /// Opens a stand-in on one of the box's fixed ports (502, 10000); another test run may
        /// hold the port for a moment.
        /// </summary>
        public static void WhenPortFree(Action open)
        {
            DateTime start = DateTime.Now;
            while (true)
            {
                try { open(); return; }
                catch (SocketException) when ((DateTime.Now - start).TotalSeconds < 20) { Thread.Sleep(200); }
            }
        }

        /// <summary>
        /// The Modbus side of the device stand-in on 127.0.0.1:502, the port the LAN link uses
        /// (its information port is 10000).
        /// </summary>
        public static ModbusDevice Modbus502()
        {
            ModbusDevice memory = null;
            WhenPortFree(() => memory = new ModbusDevice(502));
            return memory;
        }
    }

    public class DevComm21RemoteTests : IClassFixture<Broker>, IDisposable
    {
        private readonly ModbusDevice memory = new ModbusDevice(0);
        private readonly MqttDevice device;

        public DevComm21RemoteTests(Broker broker)
        {
            ParamLoad.Init.MqttHost = "127.0.0.1";
            ParamLoad.Init.MqttPort = broker.Port;
            ParamLoad.Init.MqttReadConfigRcvTimout = 3000;
            ParamLoad.Init.MqttWriteConfigRcvTimout = 3000;
            ParamLoad.Init.MqttOrderRcvTimout = 3000;
            device = new MqttDevice(Seed.DeviceId, Seed.Password, memory);
            foreach (JProperty section in Seed.Config("Line-3").Properties()) device.Config.Add(section.Name, section.Value);
            device.ConnectBroker("127.0.0.1", broker.Port);
            GlbObj.Init.IsRemote = true;
            AboxInfo21.Init = null;
            DevComm21.Init = null;
            DevComm21.Init.InitParam(Seed.DeviceId.ToLower(), Seed.Password);
            DevComm21.Init.Connect();
        }

        public void Dispose()
        {
            DevComm21.Init.Dispose();
            device.Dispose();
            memory.Dispose();
        }

        [Fact]
        public void ReadsTheConfigAndWritesAChangeBack()
        {
            Assert.Equal("V2.2.0", AboxInfo21.Init.Basinfo.SoftVersion);
            DevComm21.Init.ReadConfig(AboxInfo21.Init);
            Assert.Equal("Line-3", AboxInfo21.Init.LocalName);

            AboxInfo21.Init.LocalName = "Line-4";
            DevComm21.Init.WriteConfig(ConfigType.LocalName, AboxInfo21.Init);
            Assert.Equal("Line-4", device.Config["LocalName"]["DeviceName"].ToString());

            DevComm21.Init.SendCommand(ABoxCmdName.ConfigEnable);
            Assert.Contains("ConfigEnable", device.Commands);
        }

        [Fact]
        public void RegistersGoThroughTheFreeMonitorTopics()
        {
            DevComm21.Init.WriteRegs(XNetType.DataRegs, 20, new ushort[] { 11, 22 });
            Assert.Equal(22, memory.WordArea(0x80)[21]);
            ushort[] regs = new ushort[2];
            DevComm21.Init.ReadRegs(XNetType.DataRegs, 20, regs);
            Assert.Equal(new ushort[] { 11, 22 }, regs);
        }

        [Fact]
        public void RefusedSectionAndSilentDeviceFail()
        {
            device.Config.Remove("LoginService");
            Exception refused = Assert.ThrowsAny<Exception>(() => DevComm21.Init.ReadConfig(ConfigType.LoginService, AboxInfo21.Init));
            Assert.Contains("LoginService", refused.Message);

            device.Dispose();
            ParamLoad.Init.MqttOrderRcvTimout = 500;
            Assert.ThrowsAny<Exception>(() => DevComm21.Init.SendCommand(ABoxCmdName.ConfigEnable));
        }
    }

    public class DevComm21LanTests : IDisposable
    {
        private readonly ModbusDevice memory = Seed.Modbus502();
        private readonly MqttDevice device;

        public DevComm21LanTests()
        {
            device = new MqttDevice(Seed.DeviceId, Seed.Password, memory);
            Seed.WhenPortFree(() => device.ListenLan(10000));
            GlbObj.Init.IsRemote = false;
            DevComm21.Init = null;
        }

        public void Dispose()
        {
            DevComm21.Init.Dispose();
            device.Dispose();
            memory.Dispose();
        }

        private static ABoxBase Box(string password)
        {
            return new ABoxBase { DeviceID = Seed.DeviceId, DeviceIP = "127.0.0.1", Password = password, SoftVersion = "V2.2.0" };
        }

        [Fact]
        public void ReadsAndWritesRegistersAndCoils()
        {
            DevComm21.Init.InitParam(Box(Seed.Password));
            DevComm21.Init.Connect();

            DevComm21.Init.WriteRegs(XNetType.DataRegs, 100, new ushort[] { 7, 8, 9 });
            Assert.Equal(8, memory.WordArea(0x80)[101]);
            ushort[] regs = new ushort[3];
            DevComm21.Init.ReadRegs(XNetType.DataRegs, 100, regs);
            Assert.Equal(new ushort[] { 7, 8, 9 }, regs);

            DevComm21.Init.WriteCoils(XNetType.YX, 5, new ushort[] { 1, 0, 1 });
            ushort[] coils = new ushort[3];
            DevComm21.Init.ReadCoils(XNetType.YX, 5, coils);
            Assert.Equal(new ushort[] { 1, 0, 1 }, coils);

            DevComm21.Init.SendCommand(ABoxCmdName.DataMonitorEnable);
            Assert.Contains("DataMonitorEnable", device.Commands);
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            DevComm21.Init.InitParam(Box("87654321"));
            DevComm21.Init.Connect();
            Exception ex = Assert.ThrowsAny<Exception>(() => DevComm21.Init.SendCommand(ABoxCmdName.ConfigEnable));
            Assert.Equal(MLanguage.Switch("密码错误", "Password error"), ex.Message);
            Assert.Empty(device.Commands);
        }
    }
}
