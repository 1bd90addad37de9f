using System;
using System.Text;
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using BoxV2_02.UI.DevConfig.DevSet.S03Datamonit;
using Newtonsoft.Json.Linq;
using XNetClient;
using Xunit;

namespace BoxV2_02.Tests
{
    public class ConfigdocTests
    {
        /// <summary>
        /// The configuration a 2.1 gateway sends, as GB2312 JSON.
        /// </summary>
        private static byte[] DeviceConfig(bool withWireless)
        {
            JObject abox = JObject.Parse(@"{
              'WorkMode': 'LLLAp',
              'InterfaceInfo': {
                'WAN': { 'IfDHCP': 'Static', 'IP': '192.168.5.20', 'Mask': '255.255.255.0', 'Gate': '192.168.5.1' },
                'LAN': { 'IfDHCP': 'Static', 'IP': '192.168.10.1', 'Mask': '255.255.255.0' },
                'DNSInfo': { 'DNSAuto': 'false', 'MasterDNS': '192.168.5.1', 'SlaveDNS': '192.168.5.2' } },
              'Wireless': { 'Enable': 'TRUE', 'Mode': 'AP',
                'APInfo': { 'ESSID': 'ABox-AP', 'Password': '12345678' },
                'STAInfo': { 'Channel': '6', 'Encryption': 'WPA2', 'ESSID': 'Plant', 'Password': 'p&ss<1' } },
              'Serial': {
                'Com0': { 'BaudRate': '9600', 'DataBit': '8', 'CheckBit': 'None', 'StopBit': '1' },
                'Com1': { 'BaudRate': '19200', 'DataBit': '8', 'CheckBit': 'Even', 'StopBit': '1' } },
              'FRP': { 'Enable': 'FALSE', 'ServerName': 'frp.local', 'Token': 't', 'DevicePassword': '12345678' },
              'VirtualSerial': { 'Enable': 'FALSE', 'ttyS0': '0', 'ttyS1': '0' },
              'VPN': { 'Enable': 'FALSE', 'VPNGate': '192.168.10.1', 'VPNMask': '255.255.255.0', 'StartIp': '192.168.10.100', 'EndIp': '192.168.10.200' }
            }");
            if (!withWireless) abox.Remove("Wireless");
            JObject doc = new JObject(new JProperty("XNetCfg_Linux", new JObject(
                new JProperty("Timestamp", "1700000000"),
                new JProperty("XNet", JObject.Parse("{'RemoteCfg': {'COM_No': '240', 'Password': '12345678', 'DispatchServerIP': '127.0.0.1', 'DispatchServerName': 'relay.local'}}")),
                new JProperty("ABoxInfo", abox))));
            return Encoding.GetEncoding("gb2312").GetBytes(doc.ToString());
        }

        public ConfigdocTests()
        {
            GlbObj.Init.SoftVersion1 = 2;
            GlbObj.Init.SoftVersion2 = 1;
            GlbObj.Init.SoftVersion3 = 0;
            GlbObj.Init.DevType = 1;
        }

        [Fact]
        public void LoadsTheReceivedBytes()
        {
            Configdoc.Init = null;
            Configdoc.Init.JsonByteLoadAboxObj(DeviceConfig(true));
            Assert.Equal("192.168.5.20", Configdoc.Init.WanIP);
            Assert.Equal("19200", Configdoc.Init.Com1BaudRate);
            Assert.Equal("192.168.5.1", Configdoc.Init.MasterDNS);

            Assert.Equal("Plant", Configdoc.Init.StaSSID);
            Assert.Equal("p&ss<1", Configdoc.Init.StaPassword);
            Assert.Equal("relay.local", Configdoc.Init.DispatchServerName);
        }

        [Fact]
        public void AConfigMissingASectionIsRefused()
        {
            Configdoc.Init = null;
            Exception ex = Assert.ThrowsAny<Exception>(() => Configdoc.Init.JsonByteLoadAboxObj(DeviceConfig(false)));
            Assert.StartsWith(MLanguage.Switch("解析配置文件失败", "Parse configuration file failed"), ex.Message);
        }

        /// <summary>
        /// The V2.0 remote path as BoxUser's connect opens it: log on through the XNet service,
        /// find the box on the remote port, then the configuration pages read the box's config
        /// stream object, and write the command document and read it back.
        /// </summary>
        [Fact]
        public void RemoteXNetBoxConfigIsReadAndWrittenBack()
        {
            const string id = "100200150ABCD1234";
            GlbObj.Init.SoftVersion2 = 0;
            GlbObj.Init.SoftVersion3 = 20;
            using (var service = new XNetService.XNetService(0))
            {
                service.AddDevice(id, "pw1234");
                XNet xnet = null;
                for (int i = 0; xnet == null; i++)
                {
                    // "localhost": XNet starts the Windows service program only for 127.0.0.1; the
                    // retry covers Mono's process listing failing when a process ends meanwhile.
                    try { xnet = new XNet("localhost", service.Port); }
                    catch (InvalidOperationException) when (i < 50) { System.Threading.Thread.Sleep(20); }
                }
                XNetComm.Init.MainCom = xnet;
                GlbObj.Init.IsRemote = true;
                GlbObj.Init.DeviceID = id;
                try
                {
                    Language.IsChinese = false;
                    Assert.Equal("Password error.", Assert.Throws<Exception>(() => xnet.ButldRemoteLink(id, "bad", 1500)).Message);
                    Assert.ThrowsAny<Exception>(() => Configdoc.Init.ReciveByteToABoxObj(id));

                    xnet.ButldRemoteLink(id, "pw1234", 1500);
                    xnet.SetComPort(XNet.ComPortNo.DeviceUsePort);
                    Assert.Equal("ABox", xnet.FindDevice(XNet.ComPortNo.DeviceUsePort, id).DevType);
                    // The box's own config, as the box holds it.
                    xnet.WriteStreamObject_Remote(id, 1, 1, new byte[32], new byte[1], DeviceConfig(true));

                    Configdoc.Init = null;
                    Configdoc.Init.ReciveByteToABoxObj(id);
                    Assert.Equal("Plant", Configdoc.Init.StaSSID);

                    // No user name is set: the document is written all the same.
                    var sent = new MqttDoc { ServiceType = "0", HostName = "127.0.0.1", PortNumber = "1883", KeepAlive = "60", QOS = "0", MqttPassword = "pwd", MqttEnable = "1" };
                    sent.DeviceList.Add(new MTopic { DeviceName = "PLC1", Protocol = "Modbus", ProtocolFileName = "ModbusRTU", SerialNo = "ttyS1", DeviceStation = "1", LinkFlag = "0" });
                    sent.SendJsonObject();
                    var read = new MqttDoc();
                    read.JsonByteLoadAboxObj(id);
                    Assert.Equal("PLC1", Assert.Single(read.DeviceList).DeviceName);
                    Assert.Equal("127.0.0.1", read.HostName);
                }
                finally
                {
                    xnet.CloseXNet();
                    XNetComm.Init.MainCom = null;
                }
            }
        }
    }
}
