using System;
using System.Text;
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using Newtonsoft.Json.Linq;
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
                'STAInfo': { 'Channel': '6', 'Encryption': 'WPA2', 'ESSID': 'Plant', 'Password': 'plantpass' } },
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
            Assert.Equal("relay.local", Configdoc.Init.DispatchServerName);
        }

        [Fact]
        public void AConfigMissingASectionIsRefused()
        {
            Configdoc.Init = null;
            Exception ex = Assert.ThrowsAny<Exception>(() => Configdoc.Init.JsonByteLoadAboxObj(DeviceConfig(false)));
            Assert.StartsWith(MLanguage.Switch("解析配置文件失败", "Parse configuration file failed"), ex.Message);
        }
    }
}
