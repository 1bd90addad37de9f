using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ABoxDevice;
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.Config21;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using Xunit;

namespace BoxV2_02.Tests
{
    /// <summary>
    /// The non-WPF models behind the V2.1 pages (DevSet21) are internal: reached by name.
    /// </summary>
    internal static class DevSet21Types
    {
        public static object New(string typeName)
        {
            return Activator.CreateInstance(typeof(AboxInfo21).Assembly.GetType(typeName, true), true);
        }

        public static object Get(object obj, string member)
        {
            Type t = obj as Type ?? obj.GetType();
            object target = obj is Type ? null : obj;
            var p = t.GetProperty(member);
            if (p != null) return p.GetValue(target);
            return t.GetField(member).GetValue(target);
        }

        public static object Call(object obj, string method, params object[] args)
        {
            return obj.GetType().GetMethod(method).Invoke(obj, args);
        }

        public static List<string> Column(object list, string member)
        {
            return ((IEnumerable)list).Cast<object>().Select(o => Convert.ToString(Get(o, member))).ToList();
        }
    }

    /// <summary>
    /// Adding a serial device (the protocols S11SerialProtocol and AddNetDevice list, S12AddSerialDevice:
    /// port group + RefushDevFlag) and the device-flag page (S02DeviceFlag over SysDevFlagData) that
    /// lists each device's link register.
    /// </summary>
    [Collection("DevSet21")]
    public class DevSet21DeviceFlagTests
    {
        private const string FlagData = "BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit.S05SystemInfo.SysDevFlagData";

        [Fact]
        public void NewSerialDeviceGetsTheNextLinkRegister()
        {
            AboxInfo21.Init = new AboxInfo21();
            DevTopic topic = AboxInfo21.Init.TopicParam;
            topic.Com0DeviceGroup.Add(new ComDevice { DeviceName = "PLC1", SerialNo = "ttyS0", LinkFlag = "1000" });
            topic.Com1DeviceGroup.Add(new ComDevice { DeviceName = "PLC2", SerialNo = "ttyS1", LinkFlag = "1005" });
            topic.Com0DeviceGroup.Add(new ComDevice { DeviceName = "PLC3", SerialNo = "ttyS0" });
            topic.RefushDevFlag();

            object flags = DevSet21Types.Get(DevSet21Types.New(FlagData), "DevFlagList");
            Assert.Equal(new[] { "PLC1", "PLC3", "PLC2" }, DevSet21Types.Column(flags, "DevName"));
            Assert.Equal(new[] { "SD1000", "SD1006", "SD1005" }, DevSet21Types.Column(flags, "LinkRegist"));
            Assert.Equal(new[] { "1000", "1006", "1005" }, DevSet21Types.Column(flags, "LinkIndex"));
        }

        [Fact]
        public void RepeatedOrOutOfRangeFlagsRenumberEveryDevice()
        {
            AboxInfo21.Init = new AboxInfo21();
            DevTopic topic = AboxInfo21.Init.TopicParam;
            topic.Com0DeviceGroup.Add(new ComDevice { DeviceName = "A", LinkFlag = "1003" });
            topic.Com1DeviceGroup.Add(new ComDevice { DeviceName = "B", LinkFlag = "1003" });
            topic.NetDeviceGroup.Add(new ComDevice { DeviceName = "C", LinkFlag = "2500" });
            topic.RefushDevFlag();
            Assert.Equal(new[] { "1000", "1001", "1002" }, topic.GetTotalDevice().Select(d => d.LinkFlag));

            // A flag that is no number lists no link register for its device.
            topic.NetDeviceGroup[0].LinkFlag = "x";
            object flags = DevSet21Types.Get(DevSet21Types.New(FlagData), "DevFlagList");
            Assert.Equal(new[] { "A", "B", "C" }, DevSet21Types.Column(flags, "DevName"));
            Assert.Equal("0", DevSet21Types.Column(flags, "LinkIndex")[2]);
        }

        /// <summary>
        /// The protocol files shipped with the program (002_BoxUser/src/ProtocolInfo, copied beside
        /// the tests) give the add pages one serial and one Ethernet protocol for a 2.1 box.
        /// </summary>
        [Fact]
        public void ShippedProtocolFilesListASerialAndAnEthernetProtocol()
        {
            DevComProtocol.ProtocolPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProtocolInfo") + System.IO.Path.DirectorySeparatorChar;
            DevComProtocol.Init = null;
            PlcComm.Init = null;
            List<PlcComProtocol> usable = PlcComm.Init.ProtocolList
                .Where(p => p.MinVersionInfo <= ABoxVersion.MQTT2_1_0 && p.MaxVersionInfo >= ABoxVersion.MQTT2_1_0).ToList();
            Assert.Equal("ModbusRtu", Assert.Single(usable, p => p.Interface == "Serial").ProtocolName);
            PlcComProtocol net = Assert.Single(usable, p => p.Interface == "Ethernet");
            Assert.Equal(new[] { "Bit", "Word" }, net.DataFormat.Select(f => f.FormatName));
            Assert.Equal("502", DevComProtocol.GetProtocolXmlObj("E-MODBUS-ModbusTcp").SelectSingleNode("/Info/DefaultNetPort").InnerXml);
        }
    }

    /// <summary>
    /// The system-info page (S01SystemInfo over SysInfoData): the register table follows the model.
    /// </summary>
    [Collection("DevSet21")]
    public class DevSet21SystemInfoTests
    {
        private const string InfoData = "BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit.SysInfoData";

        private static List<string> Registers(string deviceType, object data)
        {
            AboxInfo21.Init = new AboxInfo21();
            AboxInfo21.Init.Basinfo = new ABoxBase { DeviceType = deviceType };
            DevSet21Types.Call(data, "RefushSysInfo");
            object list = DevSet21Types.Get(data, "ObjectList");
            return list == null ? null : DevSet21Types.Column(list, "ObjRegist");
        }

        [Fact]
        public void TheRegisterTableFollowsTheModel()
        {
            object data = DevSet21Types.New(InfoData);
            List<string> full = Registers("1", data);
            Assert.Equal(32, full.Count);
            Assert.Contains("SD33", full);
            Assert.Contains("SD34", full);

            List<string> g4 = Registers("2", data);
            Assert.Contains("SD33", g4);
            Assert.DoesNotContain("SD34", g4);

            List<string> wifi = Registers("3", data);
            Assert.Contains("SD34", wifi);
            Assert.DoesNotContain("SD33", wifi);
            Assert.DoesNotContain("SD0", wifi);
            object before = DevSet21Types.Get(data, "ObjectList");

            // An unknown model builds nothing and leaves the table as it was.
            Assert.Equal(wifi, Registers("9", data));
            Assert.Same(before, DevSet21Types.Get(data, "ObjectList"));
            Assert.Null(Registers("9", DevSet21Types.New(InfoData)));
        }
    }

    /// <summary>
    /// The enable button of the data-monitoring page (S02DataMonit / S02DataMonit2022): it writes
    /// the MQTT server and the device topics in one request, then sends DataMonitorEnable. The
    /// page itself is WPF, so its two calls are made here as its handler makes them, over the LAN
    /// link to the device stand-in.
    /// </summary>
    [Collection("DevSet21")]
    public class DevSet21EnableMonitoringTests : IDisposable
    {
        private readonly ModbusDevice memory = Seed.Modbus502();
        private readonly MqttDevice device;

        public DevSet21EnableMonitoringTests()
        {
            device = new MqttDevice(Seed.DeviceId, Seed.Password, memory);
            Seed.WhenPortFree(() => device.ListenLan(10000));
            GlbObj.Init.IsRemote = false;
            DevComm21.Init = null;
            AboxInfo21.Init = new AboxInfo21();
            AboxInfo21.Init.Basinfo = new ABoxBase { DeviceID = Seed.DeviceId, Password = Seed.Password, SoftVersion = "V2.2.0" };
            AboxInfo21.Init.TopicParam.Com0DeviceGroup.Add(new ComDevice { DeviceName = "PLC1", SerialNo = "ttyS0", Protocol = "Modbus", DeviceStation = "1" });
            AboxInfo21.Init.TopicParam.RefushDevFlag();
        }

        public void Dispose()
        {
            DevComm21.Init.Dispose();
            device.Dispose();
            memory.Dispose();
        }

        private static void EnableMonitoring(string password)
        {
            DevComm21.Init.InitParam(new ABoxBase { DeviceID = Seed.DeviceId, DeviceIP = "127.0.0.1", Password = password, SoftVersion = "V2.2.0" });
            DevComm21.Init.Connect();
            DevComm21.Init.WriteConfig(new List<ConfigType> { ConfigType.MqttUserService, ConfigType.DeviceTopic }, AboxInfo21.Init);
            DevComm21.Init.SendCommand(ABoxCmdName.DataMonitorEnable);
        }

        [Fact]
        public void EnableWritesServerAndDeviceTopicsThenStartsMonitoring()
        {
            EnableMonitoring(Seed.Password);
            Assert.NotNull(device.Config["MqttUserService"]);
            Assert.Contains("PLC1", device.Config["DeviceTopic"].ToString());
            Assert.Equal(new[] { "1001" }, device.Config["DeviceTopic"].SelectTokens("..LinkFlag").Select(t => t.ToString()));
            Assert.Equal(new[] { "DataMonitorEnable" }, device.Commands);
        }

        [Fact]
        public void RefusedWriteStartsNothing()
        {
            Assert.ThrowsAny<Exception>(() => EnableMonitoring("87654321"));
            Assert.Null(device.Config["DeviceTopic"]);
            Assert.Empty(device.Commands);
        }
    }
}
