using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using ABoxDevice;
using BasePublicLib.Data;
using BoxV2_02_Aiot.Business;
using BoxV2_02_Aiot.Business.Communication.DevCom21;
using BoxV2_02_Aiot.Business.ConfigDoc;
using Newtonsoft.Json.Linq;
using Xunit;

// The part keeps its configuration in static singletons (AboxInfo.Init, DevComm.Init).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BoxV2_02_Aiot.Tests
{
    internal static class Seed
    {
        /// <summary>A thing model with one service of each of the four kinds.</summary>
        public const string Model = @"{
  ""properties"": [
    { ""propertyId"": ""1"", ""identifier"": ""temp"", ""propertyName"": ""Temperature"", ""dataType"": ""float"" },
    { ""propertyId"": ""2"", ""identifier"": ""hum"", ""propertyName"": ""Humidity"", ""dataType"": ""Int32"" }
  ],
  ""services"": [
    { ""serviceId"": ""10"", ""serviceType"": ""DataReport"", ""identifier"": ""report"", ""serviceName"": ""Report"",
      ""properties"": [ { ""propertyId"": ""1"" }, { ""propertyId"": ""2"" } ] },
    { ""serviceId"": ""20"", ""serviceType"": ""EventReport"", ""identifier"": ""alarm"", ""serviceName"": ""Alarm"",
      ""properties"": [ { ""propertyId"": ""2"" } ],
      ""parameters"": [ { ""parameterId"": ""21"", ""identifier"": ""level"", ""parameterName"": ""Level"", ""dataType"": ""Int32"" } ] },
    { ""serviceId"": ""30"", ""serviceType"": ""Command"", ""identifier"": ""setTemp"", ""serviceName"": ""SetTemp"",
      ""properties"": [],
      ""parameters"": [ { ""parameterId"": ""31"", ""identifier"": ""target"", ""parameterName"": ""Target"", ""dataType"": ""float"" } ] },
    { ""serviceId"": ""40"", ""serviceType"": ""CommandResponse"", ""identifier"": ""setTempResp"", ""serviceName"": ""SetTempResp"",
      ""properties"": [],
      ""parameters"": [ { ""parameterId"": ""41"", ""identifier"": ""result"", ""parameterName"": ""Result"", ""dataType"": ""Int32"" } ] }
  ]
}";

        public static void UseTestFolder()
        {
            // LoadParam reads OperationParam.xml (command limit, device models) from the working folder.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        }

        public static ComTopic Topic(string name, string tyType, string tyId, string tyIdentifier, string offset)
        {
            ComTopic t = new ComTopic();
            t.CmdID = "C" + offset;
            t.CmdName = name;
            t.CmdType = "RO";
            t.ObjName = "D";
            t.ObjFormat = "WORD";
            t.ObjOffset = offset;
            t.ShowObj = "D-" + offset;
            t.ABoxObj = "D";
            t.ABoxOffset = offset;
            t.MqttType = "Float";
            t.MqttNum = "1";
            t.PublishMode = "Efficient";
            t.Triggermode = "ValueChange";
            t.Intervaltime = "5";
            t.Minvalue = "0";
            t.Maxvalue = "100";
            t.SizeRelation = "0";
            t.Note = "-";
            t.TianYiType = tyType;
            t.TianYiId = tyId;
            t.TianYiIdentifier = tyIdentifier;
            t.TianYiServeType = "DataReport";
            t.TianYiServiceId = "10";
            return t;
        }

        /// <summary>
        /// Fills AboxInfo.Init as an Aiot box reporting to TianYi (service type "11") would hold
        /// it: one Ethernet device with one topic of the model ("temp") and one the model no
        /// longer has ("gone").
        /// </summary>
        public static void FillAiotBox(string deviceId, string password)
        {
            AboxInfo.Init = new AboxInfo();
            AboxInfo info = AboxInfo.Init;
            info.Basinfo = new ABoxBase { DeviceID = deviceId, Password = password, SoftVersion = "V2.2.10000", HardVersion = "1", DeviceType = "1" };
            info.LocalName = "Line1";
            info.LogLevel = "2";
            info.Network.Priority = "1";
            info.UserMqtt.ServiceType = "11";
            info.UserMqtt.MqttMode = "1";
            info.UserMqtt.TianYiMqtt.HostName = "127.0.0.1";
            info.UserMqtt.TianYiMqtt.Port = "1883";
            info.UserMqtt.TianYiMqtt.ClientId = "aiot-client";
            DevTopicFill(info);
        }

        public static void DevTopicFill(AboxInfo info)
        {
            var topics = info.TopicParam;
            topics.Com0BaudRate = topics.Com1BaudRate = "9600";
            topics.Com0DataBit = topics.Com1DataBit = "8";
            topics.Com0CheckBit = topics.Com1CheckBit = "None";
            topics.Com0StopBit = topics.Com1StopBit = "1";
            topics.MaxOffset = 7;
            ComDevice dev = new ComDevice();
            dev.DeviceName = "Meter";
            dev.Protocol = "ModbusTcp";
            dev.ProtocolFileName = "0_ModbusTcp";
            dev.DeviceStation = "1";
            dev.NetIP = "127.0.0.1";
            dev.NetPort = "502";
            dev.SerialNo = "Ethernet";
            dev.LinkFlag = "1000";
            dev.HighAndLow = "0";
            topics.NetDeviceGroup.Add(dev);
            dev.MonitTopicAdd(Topic("Temperature", "Property", "1", "temp", "0"));
            dev.MonitTopicAdd(Topic("Gone", "Property", "9", "gone", "2"));
            topics.TianYiTSL = new JProperty("TianYiTSL", JObject.Parse(Model));
        }

        public static readonly List<ConfigType> AllSections = new List<ConfigType>
        {
            ConfigType.InternetParam, ConfigType.LoginService, ConfigType.SerialTransmit, ConfigType.VPNParam,
            ConfigType.MqttUserService, ConfigType.DeviceTopic, ConfigType.LocalName, ConfigType.EdgeComputer, ConfigType.Log
        };
    }

    /// <summary>
    /// The device link of a remote Aiot box: mosquitto on 127.0.0.1 and the ABox stand-in on it,
    /// driven the way BoxUser's ConnectDevice drives it (InitParam, Connect, ReadConfig).
    /// </summary>
    public class DevCommTests : IDisposable
    {
        private const string Id = "10000000000000042";
        private const string Pwd = "12345678";
        private readonly Process broker;
        private readonly string dir;
        private readonly ModbusDevice memory;
        private readonly MqttDevice device;

        public DevCommTests()
        {
            Seed.UseTestFolder();
            int port = FreePort();
            dir = Path.Combine(Path.GetTempPath(), "aiot-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string conf = Path.Combine(dir, "mosquitto.conf");
            File.WriteAllText(conf, "listener " + port + " 127.0.0.1\nallow_anonymous true\n");
            broker = Process.Start(new ProcessStartInfo("/usr/sbin/mosquitto", "-c " + conf) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            if (!Wait(() => CanConnect(port))) throw new Exception("mosquitto did not start");

            ParamLoad.Init.MqttHost = "127.0.0.1";
            ParamLoad.Init.MqttPort = port;
            ParamLoad.Init.MqttReadConfigRcvTimout = 5000;
            ParamLoad.Init.MqttWriteConfigRcvTimout = 5000;
            ParamLoad.Init.MqttOrderRcvTimout = 5000;

            // The box's stored configuration is what this part itself writes for such a box.
            Seed.FillAiotBox(Id, Pwd);
            JObject sections = (JObject)AboxInfo.Init.SaveConfigInfo(Seed.AllSections).Value;
            AboxInfo.Init = new AboxInfo();

            memory = new ModbusDevice(0);
            device = new MqttDevice(Id, Pwd, memory) { SoftVersion = "V2.2.10000", LocalName = "Line1" };
            foreach (JProperty section in sections.Properties()) device.Config[section.Name] = section.Value.DeepClone();
            device.ConnectBroker("127.0.0.1", port);

            DevComm.Init = new DevComm();
            GlbObj.Init.IsRemote = true;
        }

        [Fact]
        public void ReadsTheAiotConfigIntoAboxInfoAndWritesAChangeBack()
        {
            DevComm.Init.InitParam(Id, Pwd);
            DevComm.Init.Connect();
            DevComm.Init.ReadConfig(AboxInfo.Init);

            AboxInfo info = AboxInfo.Init;
            Assert.Equal(ABoxVersion.MQTT2_2_Aiot, info.VersionInfo);
            Assert.Equal("Line1", info.LocalName);
            Assert.Equal("11", info.UserMqtt.ServiceType);
            Assert.Equal("aiot-client", info.UserMqtt.TianYiMqtt.ClientId);
            // Service type "11" keeps only the device topics the thing model still has.
            ComDevice dev = Assert.Single(info.TopicParam.NetDeviceGroup);
            Assert.Contains(dev.MonitorTopicGroup, t => t.TianYiIdentifier == "temp" && t.CmdName == "Temperature");
            Assert.DoesNotContain(dev.MonitorTopicGroup, t => t.TianYiIdentifier == "gone");

            info.LocalName = "Line2";
            DevComm.Init.WriteConfig(ConfigType.LocalName, info);
            Assert.Equal("Line2", (string)device.Config["LocalName"]["DeviceName"]);
        }

        [Fact]
        public void ReadsTheSystemInfoRegistersOfTheSdArea()
        {
            // What the system info page reads: SD registers through the box's free monitor.
            memory.WordArea(0x83)[500] = 7;
            memory.WordArea(0x83)[501] = 9;
            DevComm.Init.InitParam(Id, Pwd);
            DevComm.Init.Connect();

            ushort[] regs = new ushort[2];
            DevComm.Init.ReadRegs(BasePublicLib.Comm.XNetType.SD, 500, regs);
            Assert.Equal(new ushort[] { 7, 9 }, regs);
        }

        [Fact]
        public void TheFreeMonitorReadsItsCoilAndRegisterBlocksFromTheBox()
        {
            memory.BitArea(0x03)[105] = true;
            memory.WordArea(0x80)[199] = 3;
            memory.WordArea(0x80)[200] = 4;
            DevComm.Init.InitParam(Id, Pwd);
            DevComm.Init.Connect();

            // What the free monitor page does each round: group the objects into blocks of 100,
            // read each block (M as coils, D and SD as registers), spread the values back.
            FreeMonitDoc doc = new FreeMonitDoc();
            doc.FMObjList.Add(new FMObject { ObjName = "M", ObjNameType = "M", ObjOffAddr = 105, ObjLength = 1, ObjType = "位", ShowScale = "无符号" });
            doc.FMObjList.Add(new FMObject { ObjName = "D", ObjNameType = "D", ObjOffAddr = 199, ObjLength = 2, ObjType = "双字", ShowScale = "无符号" });
            doc.RefrushMonitOrder();
            foreach (FMOrder block in doc.FMOrderList)
            {
                if (block.ObjType == "M") DevComm.Init.ReadCoils(BasePublicLib.Comm.XNetType.M, block.StartAddr, block.ReadValue);
                else DevComm.Init.ReadRegs(block.ObjType == "SD" ? BasePublicLib.Comm.XNetType.SD : BasePublicLib.Comm.XNetType.D, block.StartAddr, block.ReadValue);
            }
            doc.RefrushMonitObjValue();

            Assert.Equal("ON", doc.FMObjList[0].MonitValue);
            Assert.Equal(0x00040003UL, doc.FMObjList[1].ObjValue);
        }

        [Fact]
        public void TheAllCommandsMonitorShowsANegativeWordAndAFloatArray()
        {
            memory.WordArea(0x80)[60] = unchecked((ushort)-7);
            ushort[] floats = new[] { 2.5f, 1.1f }.SelectMany(f => { int b = BitConverter.ToInt32(BitConverter.GetBytes(f), 0); return new[] { (ushort)b, (ushort)(b >> 16) }; }).ToArray();
            Array.Copy(floats, 0, memory.WordArea(0x80), 62, 4);
            DevComm.Init.InitParam(Id, Pwd);
            DevComm.Init.Connect();

            // The rows S30TotalTopic makes of the monitor commands, polled as it polls them.
            MonitorTotal21.Init = new MonitorTotal21();
            List<TMObj21> rows = Rows(MonitorTopic("INT16S", "1", "60")).Concat(Rows(MonitorTopic("Float", "2", "62"))).ToList();
            foreach (TMObj21 row in rows) MonitorTotal21.Init.TMObjList.Add(row);
            MonitorTotal21.Init.InitMonitObjValue();
            MonitorTotal21.Init.RefrushMonitOrder(rows);
            MonitorTotal21.Init.CommReadValue();

            Assert.Equal(new[] { "-7", "2.5", "1.1" }, rows.Select(r => r.MonitValue).ToArray());
        }

        private static ComTopic MonitorTopic(string type, string count, string offset)
        {
            ComTopic t = Seed.Topic("C" + offset, "Property", offset, "c" + offset, offset);
            t.MqttType = type;
            t.MqttNum = count;
            return t;
        }

        /// <summary>S30TotalTopic's rows of one command: one, or one per element of an array.</summary>
        private static IEnumerable<TMObj21> Rows(ComTopic topic)
        {
            int count = Convert.ToInt32(topic.MqttNum);
            if (count <= 1)
            {
                yield return new TMObj21 { DataFormat = topic.ObjFormat, MqttType = topic.MqttType, AboxObjType = topic.ABoxObj, NumABox = topic.NumABox, ObjOffAddr = Convert.ToInt32(topic.ABoxOffset) };
                yield break;
            }
            for (int z = 0; z < count; z++)
            {
                TMObj21 row = new TMObj21 { DataFormat = topic.ObjFormat, MqttType = topic.MqttType, AboxObjType = topic.ABoxObj, NumABox = topic.NumABox / count };
                row.ObjOffAddr = Convert.ToInt32(topic.ABoxOffset) + row.ObjLength * z;
                yield return row;
            }
        }

        [Fact]
        public void ARefusedRequestThrowsWithTheBoxMessage()
        {
            DevComm.Init.InitParam(Id, Pwd);
            DevComm.Init.Connect();
            // The box holds no WiFi scan section and answers on ErrorMessage.
            Exception ex = Assert.ThrowsAny<Exception>(() => DevComm.Init.ReadConfig(ConfigType.WifiScan, AboxInfo.Init));
            Assert.Contains("WifiScan", ex.Message);
        }

        public void Dispose()
        {
            try { DevComm.Init.Dispose(); } catch { }
            device.Dispose();
            memory.Dispose();
            try { broker.Kill(); broker.WaitForExit(3000); } catch { }
            try { Directory.Delete(dir, true); } catch { }
            AboxInfo.Init = new AboxInfo();
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static bool CanConnect(int port)
        {
            try { using (var c = new TcpClient()) { c.Connect(IPAddress.Loopback, port); return true; } }
            catch { return false; }
        }

        private static bool Wait(Func<bool> done)
        {
            for (int i = 0; i < 50; i++)
            {
                if (done()) return true;
                Thread.Sleep(100);
            }
            return false;
        }
    }

    /// <summary>
    /// The TianYi thing model: importing it sorts its services into the four topic kinds, and
    /// reloading the box's commands against it keeps only the commands the model still has.
    /// </summary>
    public class TianYiModelTests : IDisposable
    {
        public TianYiModelTests()
        {
            Seed.UseTestFolder();
            AboxInfo.Init = new AboxInfo();
        }

        [Fact]
        public void ImportingAModelFillsTheFourTopicKinds()
        {
            // What the import window stores for the home page.
            AboxInfo.Init.TopicParam.TianYiIotTopic = TianYiModeParse.ParseTianYiModleString(Seed.Model);
            TianYiIotModle model = AboxInfo.Init.TopicParam.GetTianYiIotInfoObj();

            Assert.Equal(new[] { "temp", "hum" }, model.DataReportObjs.Select(t => t.TianYiIdentifier));
            Assert.Equal(new[] { "alarm", "hum", "level" }, model.EventReportObjs.Select(t => t.TianYiIdentifier));
            Assert.Equal(new[] { "target" }, model.CmdIssueObjs.Select(t => t.TianYiIdentifier));
            Assert.Equal(new[] { "setTempResp", "result" }, model.CmdResponseObjs.Select(t => t.TianYiIdentifier));
            Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { model.DataReportServeNum, model.EventReportServeNum, model.CommandServeNum, model.CommandResponseServeNum });
            Assert.Equal("Float", model.DataReportObjs[0].MqttType);
        }

        [Fact]
        public void AModelThatIsNotJsonIsRefused()
        {
            Exception ex = Assert.ThrowsAny<Exception>(() => TianYiModeParse.ParseTianYiModleString("{ properties: ["));
            Assert.Equal("物模型josn格式错误", ex.Message);
        }

        [Fact]
        public void TheRefreshDropsATopicNoLongerInTheModel()
        {
            Seed.FillAiotBox("10000000000000043", "12345678");
            AboxInfo.Init.TopicParam.NetDeviceGroup[0].WriteTopicAdd(new WriteTopic { OrderName = "SetPoint" });
            JObject saved = (JObject)AboxInfo.Init.SaveConfigInfo(new List<ConfigType> { ConfigType.DeviceTopic }).Value;
            AboxInfo.Init.TopicParam.LoadJsonInfo((JObject)saved["DeviceTopic"]);

            // The rebuilt device keeps its write commands.
            Assert.Equal(new[] { "SetPoint" }, AboxInfo.Init.TopicParam.GetTotalWriteTopic().Select(t => t.OrderName));
            List<ComTopic> kept = AboxInfo.Init.TopicParam.GetTotalMonitorTopic();
            Assert.DoesNotContain(kept, t => t.TianYiIdentifier == "gone");
            Assert.Contains(kept, t => t.TianYiIdentifier == "temp" && t.ABoxOffset == "0");
            // Model entries a command took are no longer offered as unmapped.
            Assert.DoesNotContain(AboxInfo.Init.TopicParam.TianYiIotTopic, t => t.TianYiIdentifier == "temp");
            Assert.Contains(AboxInfo.Init.TopicParam.TianYiIotTopic, t => t.TianYiIdentifier == "hum");
        }

        [Fact]
        public void ABoxWithAnEmptyModelKeepsItsDevices()
        {
            // An Ali box, and a TianYi box with no model yet, save the empty TianYiTSL that a new
            // configuration holds.
            foreach (string serviceType in new[] { "10", "11" })
            {
                Seed.FillAiotBox("10000000000000043", "12345678");
                AboxInfo.Init.UserMqtt.ServiceType = serviceType;
                AboxInfo.Init.TopicParam.TianYiTSL = new JProperty("TianYiTSL", new JObject());
                JObject saved = (JObject)AboxInfo.Init.SaveConfigInfo(new List<ConfigType> { ConfigType.DeviceTopic }).Value;
                AboxInfo.Init.TopicParam.LoadJsonInfo((JObject)saved["DeviceTopic"]);

                Assert.Single(AboxInfo.Init.TopicParam.NetDeviceGroup);
                Assert.Equal(2, AboxInfo.Init.TopicParam.GetTopicNum());
            }
        }

        [Fact]
        public void ABadCommandOffsetStopsTheLoadBeforeTheDevicesChange()
        {
            Seed.FillAiotBox("10000000000000043", "12345678");
            JObject saved = (JObject)AboxInfo.Init.SaveConfigInfo(new List<ConfigType> { ConfigType.DeviceTopic }).Value;
            JObject topic = (JObject)saved["DeviceTopic"];
            topic["TopicOffset"]["MaxOffset"] = "x";

            Assert.ThrowsAny<FormatException>(() => AboxInfo.Init.TopicParam.LoadJsonInfo(topic));
            Assert.Equal(2, AboxInfo.Init.TopicParam.GetTopicNum());
        }

        public void Dispose()
        {
            AboxInfo.Init = new AboxInfo();
        }
    }

    /// <summary>
    /// The Ali platform login: client id, user name and HMAC-SHA1 password from the product key,
    /// device name and secret.
    /// </summary>
    public class AliMqttSignTests
    {
        [Fact]
        public void GivesTheLoginAnIndependentHmacGives()
        {
            AliMqttSign sign = new AliMqttSign();
            Assert.True(sign.calculate("box01", "a1Prod", "dev01", "s3cret"));

            byte[] mac;
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes("s3cret")))
                mac = hmac.ComputeHash(Encoding.UTF8.GetBytes("clientIdbox01deviceNamedev01productKeya1Prod"));
            string expected = string.Concat(mac.Select(b => b.ToString("X2")));

            Assert.Equal("box01|securemode=3,signmethod=hmacsha1|", sign.getClientid());
            Assert.Equal("dev01&a1Prod", sign.getUsername());
            Assert.Equal(expected, sign.getPassword());
        }

        [Fact]
        public void AMissingSecretGivesNoLogin()
        {
            AliMqttSign sign = new AliMqttSign();
            Assert.False(sign.calculate("box01", "a1Prod", "dev01", null));
            Assert.Equal("", sign.getPassword());
            Assert.Equal("", sign.getUsername());
        }
    }
}
