using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ABoxDevice;
using BasePublicLib.Data;
using Newtonsoft.Json.Linq;
using SolvoTec.Business;
using SolvoTec.Business.Communication.DevCom;
using SolvoTec.Business.Communication.DevCom21;
using SolvoTec.Business.ConfigDoc;
using Xunit;

// The part keeps its state in static singletons (AboxInfo.Init, DevComm.Init, GlbObj.Init).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolvoTec.Tests
{
    internal static class Net
    {
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static bool Wait(Func<bool> done)
        {
            for (int i = 0; i < 50; i++)
            {
                if (done()) return true;
                Thread.Sleep(100);
            }
            return false;
        }

        public static bool CanConnect(int port)
        {
            try { using (var c = new TcpClient()) { c.Connect(IPAddress.Loopback, port); return true; } }
            catch { return false; }
        }
    }

    /// <summary>
    /// The device link of a remote V2.03 box: mosquitto on 127.0.0.1 and the ABox stand-in on it.
    /// </summary>
    public class DevCommTests : IDisposable
    {
        private const string Id = "20300000000000051";
        private const string Pwd = "87654321";
        private readonly Process broker;
        private readonly string dir;
        private readonly ModbusDevice memory;
        private readonly MqttDevice device;
        private readonly int port;

        public DevCommTests()
        {
            port = Net.FreePort();
            dir = Path.Combine(Path.GetTempPath(), "solvotec-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string conf = Path.Combine(dir, "mosquitto.conf");
            File.WriteAllText(conf, "listener " + port + " 127.0.0.1\nallow_anonymous true\n");
            broker = Process.Start(new ProcessStartInfo("/usr/sbin/mosquitto", "-c " + conf) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            if (!Net.Wait(() => Net.CanConnect(port))) throw new Exception("mosquitto did not start");

            ParamLoad.Init.MqttHost = "127.0.0.1";
            ParamLoad.Init.MqttPort = port;
            ParamLoad.Init.MqttReadConfigRcvTimout = 5000;
            ParamLoad.Init.MqttWriteConfigRcvTimout = 5000;
            ParamLoad.Init.MqttOrderRcvTimout = 5000;
            ParamLoad.Init.DeviceTypeMap = new Dictionary<string, string> { { "1", "ABox" } };
            ParamLoad.Init.TopcMaxNum = 500;

            memory = new ModbusDevice(0);
            device = new MqttDevice(Id, Pwd, memory) { SoftVersion = "V2.3.5" };
            device.Config["LocalName"] = new JObject(new JProperty("DeviceName", "Line1"));
            device.Config["Log"] = new JObject(new JProperty("RecordLevel", "3"));
            device.ConnectBroker("127.0.0.1", port);

            AboxInfo.Init = new AboxInfo();
            AboxInfo.Init.Basinfo = new ABoxBase { DeviceID = Id, Password = Pwd };
            DevComm.Init = new DevComm();
            GlbObj.Init.IsRemote = true;
        }

        [Fact]
        public void ReadsTheConfigAndWritesAChangeBack()
        {
            DevComm.Init.Connect();
            DevComm.Init.ReadConfig(new List<ConfigType> { ConfigType.LocalName, ConfigType.Log }, AboxInfo.Init);
            Assert.Equal("Line1", AboxInfo.Init.LocalName);
            Assert.Equal("3", AboxInfo.Init.LogLevel);

            AboxInfo.Init.LocalName = "Line2";
            DevComm.Init.WriteConfig(ConfigType.LocalName, AboxInfo.Init);
            Assert.Equal("Line2", (string)device.Config["LocalName"]["DeviceName"]);
        }

        [Fact]
        public void ARemoteConnectTakesTheBoxIdentityAsBasinfo()
        {
            // A box with one command, its whole configuration as this part writes it.
            AboxInfo.Init.Basinfo.SoftVersion = "V2.3.5";
            ComDevice dev = new ComDevice { DeviceName = "Meter", Protocol = "ModbusTcp", ProtocolFileName = "0_ModbusTcp", DeviceStation = "1", NetIP = "127.0.0.1", NetPort = "502", SerialNo = "Ethernet", LinkFlag = "1000" };
            AboxInfo.Init.TopicParam.NetDeviceGroup.Add(dev);
            dev.MonitTopicAdd(Topic("Level", "INT16S", "1", "60"));
            var all = new List<ConfigType> { ConfigType.InternetParam, ConfigType.LoginService, ConfigType.SerialTransmit, ConfigType.VPNParam,
                ConfigType.MqttUserService, ConfigType.DeviceTopic, ConfigType.LocalName, ConfigType.EdgeComputer, ConfigType.Log };
            foreach (JProperty section in ((JObject)AboxInfo.Init.SaveConfigInfo(all).Value).Properties()) device.Config[section.Name] = section.Value.DeepClone();

            // ConnectDevice's sequence for a remote V2.03 box, from a fresh start.
            AboxInfo.Init = new AboxInfo();
            DevComm.Init.InitParam(Id, Pwd);
            DevComm.Init.Connect();
            DevComm.Init.ReadConfig(AboxInfo.Init);

            Assert.Equal(Id, AboxInfo.Init.Basinfo.DeviceID);
            Assert.Equal(Pwd, AboxInfo.Init.Basinfo.Password);
            Assert.Equal(ABoxVersion.MQTT2_3_0, AboxInfo.Init.VersionInfo);
            Assert.Equal("Level", Assert.Single(Assert.Single(AboxInfo.Init.TopicParam.NetDeviceGroup).MonitorTopicGroup).CmdName);
        }

        [Fact]
        public void TheAllCommandsMonitorShowsANegativeWordAndAFloatArray()
        {
            memory.WordArea(0x80)[60] = unchecked((ushort)-7);
            ushort[] floats = new[] { 2.5f, 1.1f }.SelectMany(f => { int b = BitConverter.ToInt32(BitConverter.GetBytes(f), 0); return new[] { (ushort)b, (ushort)(b >> 16) }; }).ToArray();
            Array.Copy(floats, 0, memory.WordArea(0x80), 62, 4);
            DevComm.Init.Connect();

            // The rows S30_TotalTopic makes of the monitor commands, polled as it polls them.
            MonitorTotal21.Init = new MonitorTotal21();
            List<TMObj21> rows = Rows(Topic("Level", "INT16S", "1", "60")).Concat(Rows(Topic("Temps", "Float", "2", "62"))).ToList();
            foreach (TMObj21 row in rows) MonitorTotal21.Init.TMObjList.Add(row);
            MonitorTotal21.Init.InitMonitObjValue();
            MonitorTotal21.Init.RefrushMonitOrder(rows);
            MonitorTotal21.Init.CommReadValue();

            Assert.Equal(new[] { "-7", "2.5", "1.1" }, rows.Select(r => r.MonitValue).ToArray());
        }

        [Fact]
        public void WritesAFileOverMqttAndReadsItBack()
        {
            using (FileService files = new FileService(IPAddress.Loopback, 0))
            {
                files.ConnectBroker("127.0.0.1", port, Id, Pwd);
                DevComm.Init.Connect();
                FileTransfer.Init = new FileTransfer();
                // Larger than two MQTT chunks, so both ways go chunk by chunk.
                byte[] file = Enumerable.Range(0, 250000).Select(i => (byte)(i * 7)).ToArray();
                try
                {
                    FileTransfer.Init.WriteFile("peltaro/edgecomputer/configdata.json", file);
                    Assert.Equal(file, files.Files["peltaro/edgecomputer/configdata.json"]);
                    Assert.Equal(file, FileTransfer.Init.ReadFile("peltaro/edgecomputer/configdata.json"));
                    Assert.Equal(3, FileTransfer.Init.PackageTotal);
                }
                finally { FileTransfer.Init = null; }
            }
        }

        private static ComTopic Topic(string name, string type, string count, string offset)
        {
            return new ComTopic { CmdID = "C" + offset, CmdName = name, CmdType = "RO", ObjName = "D", ObjFormat = "WORD", ObjOffset = offset, ShowObj = "D-" + offset, ABoxObj = "D", ABoxOffset = offset, MqttType = type, MqttNum = count };
        }

        /// <summary>S30_TotalTopic's rows of one command: one, or one per element of an array.</summary>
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
        public void ASectionTheBoxRefusesThrowsWithItsMessage()
        {
            DevComm.Init.Connect();
            Exception ex = Assert.ThrowsAny<Exception>(() => DevComm.Init.ReadConfig(ConfigType.VPNParam, AboxInfo.Init));
            Assert.Contains("VPNParam", ex.Message);
        }

        [Fact]
        public void LinkKindsReachTheDeviceAreasTheyName()
        {
            // System info sits in the box's own registers; a free-monitor write goes to the D area.
            memory.WordArea(0x90)[500] = 42;
            ushort[] flags = new ushort[1];
            DevComm.Init.ReadRegs(XNetType.TCP, 500, flags);
            Assert.Equal(42, flags[0]);

            DevComm.Init.WriteRegs(XNetType.XNetCOM, 10, new ushort[] { 7, 8 });
            Assert.Equal(new ushort[] { 7, 8 }, memory.WordArea(0x80).Skip(10).Take(2).ToArray());
        }

        public void Dispose()
        {
            try { DevComm.Init.Dispose(); } catch { }
            device.Dispose();
            memory.Dispose();
            try { broker.Kill(); broker.WaitForExit(3000); } catch { }
            try { Directory.Delete(dir, true); } catch { }
            GlbObj.Init.IsRemote = false;
            AboxInfo.Init = new AboxInfo();
        }
    }

    /// <summary>
    /// Files over the LAN: the box's file service on 127.0.0.1:10010, the port FileTransfer uses.
    /// </summary>
    public class FileTransferTests : IDisposable
    {
        private FileService service;

        public FileTransferTests()
        {
            // The port is fixed: wait for it should the previous test's listener still hold it.
            Net.Wait(() => { try { service = new FileService(IPAddress.Loopback, 10010); return true; } catch (SocketException) { return false; } });
            if (service == null) throw new Exception("port 10010 stays busy");
            AboxInfo.Init = new AboxInfo();
            AboxInfo.Init.Basinfo = new ABoxBase { DeviceID = "20300000000000052", Password = "11112222", DeviceIP = "127.0.0.1" };
            GlbObj.Init.IsRemote = false;
            FileTransfer.Init = new FileTransfer();
        }

        [Fact]
        public void WritesAFileInChunksAndReadsItBack()
        {
            // Larger than three TCP chunks, so the write and the read both go chunk by chunk.
            byte[] file = Enumerable.Range(0, 25000).Select(i => (byte)(i * 7)).ToArray();
            FileTransfer.Init.WriteFile("peltaro/edgecomputer/configdata.json", file);
            Assert.Equal(file, service.Files["peltaro/edgecomputer/configdata.json"]);

            byte[] back = FileTransfer.Init.ReadFile("peltaro/edgecomputer/configdata.json");
            Assert.Equal(file, back);
            Assert.Equal(3, FileTransfer.Init.PackageTotal);

            FolderInfo folder = FileTransfer.Init.ReadFolderInfo("peltaro");
            Assert.Equal(new[] { "edgecomputer" }, folder.FolderList);
        }

        [Fact]
        public void AMissingFileGivesTheBoxErrorCode()
        {
            Exception ex = Assert.ThrowsAny<Exception>(() => FileTransfer.Init.ReadFile("peltaro/none.log"));
            Assert.Equal("ErrorCode:" + FileService.NotFound, ex.Message);
        }

        public void Dispose()
        {
            try { FileTransfer.Init.ComSocket.Dispose(); } catch { }
            FileTransfer.Init = null;
            service.Dispose();
            AboxInfo.Init = new AboxInfo();
        }
    }
}
