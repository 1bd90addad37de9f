using System;
using System.IO;
using System.Text;
using BasePublicLib.Data;
using BasePublicLib.DevConfig.BoxV2._02;
using BasePublicLib.DevConfig.BoxV2._03;
using BasePublicLib.Format;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BasePublicLib.Tests
{
    public class ImportExportTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "importexport" + Guid.NewGuid().ToString("N"));

        public ImportExportTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        static JObject SampleConfig()
        {
            return JObject.Parse("{\"DeviceParam\":{\"LocalName\":{\"DeviceName\":\"盒子A\"},"
                + "\"DeviceTopic\":{\"AliDevModel\":{},\"Com0Device\":[{\"DeviceName\":\"PLC1\",\"Topic\":[1,2,3]}]}}}");
        }

        [Fact]
        public void ExportedDcfgIsEncodedAndImportsBackEqual()
        {
            string file = Path.Combine(dir, "box.dcfg");
            JObject config = SampleConfig();

            ImportExport.ExportConfig(file, config);

            byte[] raw = File.ReadAllBytes(file);
            Assert.DoesNotContain("DeviceParam", Encoding.UTF8.GetString(raw));
            JObject back = ImportExport.ImportConfig(file);
            Assert.True(JToken.DeepEquals(config, back));
        }

        [Fact]
        public void WrongEnvelopeOrExtensionIsRefused()
        {
            string wrongType = Path.Combine(dir, "type.dcfg");
            WriteEnvelope(wrongType, "XBox", "4");
            Assert.Equal("配置文件设备类型错误！", Assert.Throws<Exception>(() => ImportExport.ImportConfig(wrongType)).Message);

            string newer = Path.Combine(dir, "newer.dcfg");
            WriteEnvelope(newer, "ABox", "5");
            Assert.Equal("设备版本信息不匹配！", Assert.Throws<Exception>(() => ImportExport.ImportConfig(newer)).Message);

            string other = Path.Combine(dir, "box.cfg");
            ImportExport.ExportConfig(other, SampleConfig());
            Assert.Equal("配置文件格式不正确！", Assert.Throws<Exception>(() => ImportExport.ImportConfig(other)).Message);
        }

        [Fact]
        public void V202FileGetsMonitorListEdgeComputerAndLog()
        {
            string file = Path.Combine(dir, "old.ajcfg");
            File.WriteAllText(file, SampleConfig().ToString());

            JObject config = ImportExport.ImportConfig(file);

            JToken dev = config["DeviceParam"];
            Assert.Empty((JArray)dev["DeviceTopic"]["AliDevModel"]["MonitorList"]["Topic"]);
            Assert.Equal("False", dev["EdgeComputer"]["Enable"].ToString());
            Assert.Equal(JTokenType.Null, dev["EdgeComputer"]["EdgeInfo"].Type);
            Assert.Equal("3", dev["Log"]["RecordLevel"].ToString());
            Assert.Equal("盒子A", dev["LocalName"]["DeviceName"].ToString());
        }

        [Fact]
        public void LegacyMacfgComesOverThroughAboxInfo21()
        {
            string net = "<XNetCfg_Linux><XNet><RemoteCfg><Password>12345678</Password><DispatchServerName>127.0.0.1</DispatchServerName></RemoteCfg></XNet>"
                + "<ABoxInfo><WorkMode>LLWAP</WorkMode><InterfaceInfo><WAN><IfDHCP>Static</IfDHCP><IP>192.168.20.33</IP><Mask>255.255.255.0</Mask><Gate>192.168.20.1</Gate></WAN>"
                + "<LAN><IfDHCP>TRUE</IfDHCP><IP>192.168.1.1</IP><Mask>255.255.255.0</Mask></LAN></InterfaceInfo>"
                + "<Wireless><Enable>TRUE</Enable><Mode>AP</Mode><APInfo><ESSID>AP1</ESSID><Password>appwd</Password></APInfo>"
                + "<STAInfo><Channel>11</Channel><Encryption>psk2</Encryption><ESSID>STA1</ESSID><Password>a&amp;b</Password></STAInfo></Wireless>"
                + "<Serial><Com0><BaudRate>19200</BaudRate><DataBit>8</DataBit><CheckBit>EVEN</CheckBit><StopBit>1</StopBit></Com0>"
                + "<Com1><BaudRate>9600</BaudRate><DataBit>8</DataBit><CheckBit>NONE</CheckBit><StopBit>1</StopBit></Com1></Serial>"
                + "<FRP><ServerName>127.0.0.1</ServerName><Token>tok</Token></FRP>"
                + "<VPN><VPNGate>192.168.1.1</VPNGate><VPNMask>255.255.255.0</VPNMask><StartIp>192.168.1.252</StartIp><EndIp>192.168.1.254</EndIp></VPN></ABoxInfo></XNetCfg_Linux>";
            string mqtt = "<MQTT><ServiceSet><ServiceType>0</ServiceType><MqttEnable>TRUE</MqttEnable><hostname>127.0.0.1</hostname><portnumber>1883</portnumber>"
                + "<user>u1</user><passwd>" + AESHelper.AesEncrypt("p1") + "</passwd><keepalive>60</keepalive><QoS>1</QoS></ServiceSet>"
                + "<DataMonit><DeviceList><Device><ProtocolFileName>E-PELTARO-XD_ModbusTcp</ProtocolFileName><DeviceName>PLC1</DeviceName><Protocol>ModbusTcp</Protocol>"
                + "<DeviceStation>1</DeviceStation><Net_Ip>127.0.0.1</Net_Ip><Net_Port>503</Net_Port><SerialNo>Ethernet</SerialNo><LinkFlag>1001</LinkFlag><HighAndLow>1</HighAndLow></Device></DeviceList>"
                + "<topicList><topic><ObjectName>speed</ObjectName><CmdType>RO</CmdType><ObjName>D</ObjName><DataFormat>WORD</DataFormat><DeviceOffset>100</DeviceOffset>"
                + "<ShowObjName>D</ShowObjName><ShowOffset>D0000-100</ShowOffset><ABoxObj>D</ABoxObj><ABoxOffset>0</ABoxOffset><ObjectLength>6</ObjectLength><ObjectType>9</ObjectType>"
                + "<PublishMode>1</PublishMode><Triggermode>3</Triggermode><Intervaltime>10</Intervaltime><Minvalue>0</Minvalue><Maxvalue>100</Maxvalue><Numtag>0</Numtag><Unit>rpm</Unit>"
                + "<SerialNo>Ethernet</SerialNo><DeviceName>PLC1</DeviceName></topic></topicList></DataMonit></MQTT>";
            string file = Path.Combine(dir, "old.macfg");
            File.WriteAllText(file, net + "\r\n--Split---\r\n" + mqtt);
            AboxInfo21.Init.Basinfo = new ABoxBase { DeviceID = "DEV01", SoftVersion = "V2.3.0" };
            ParamLoad.Init.TopcMaxNum = 500;
            try
            {
                JToken dev = ImportExport.ImportConfig(file)["DeviceParam"];

                Assert.Equal("p1", dev["MqttUserService"]["PeltaroMode"]["PassWord"].ToString());
                Assert.Equal("a&b", dev["InternetParam"]["Wireless"]["STAInfo"]["Password"].ToString());
                Assert.Equal("3", dev["MqttUserService"]["ServiceMode"]["MqttMode"].ToString());
                Assert.Equal("9600", dev["SerialTransmit"]["Serial1"]["BaudRate"].ToString());
                JToken plc = dev["DeviceTopic"]["NetworkPort"]["DeviceList"]["Device1"];
                Assert.Equal("ModbusExTcp", plc["DeviceParam"]["Protocol"].ToString());
                JToken topic = plc["MonitorList"]["Topic"][0];
                Assert.Equal("speed", topic["CmdName"].ToString());
                Assert.StartsWith("DEV01", topic["CmdID"].ToString());
                Assert.Equal("INT16S[]", topic["MqttType"].ToString());
                Assert.Equal("3", topic["MqttNum"].ToString());
                Assert.Equal("D", topic["ObjName"].ToString());
                Assert.Equal("100", topic["ObjOffset"].ToString());
                Assert.Equal("FixTime", topic["TriggerMode"].ToString());
                Assert.Empty((JArray)plc["WirteList"]["Topic"]);
                Assert.Equal("PeltaroAbox", dev["LocalName"]["DeviceName"].ToString());
                Assert.Equal("3", dev["Log"]["RecordLevel"].ToString());
            }
            finally
            {
                AboxInfo21.Init = null;
                ParamLoad.Init = null;
            }
        }

        static void WriteEnvelope(string file, string deviceType, string version)
        {
            JObject jb = new JObject(new JProperty("DeviceType", deviceType), new JProperty("Version", version),
                new JProperty("Content", SampleConfig()));
            File.WriteAllBytes(file, ByteFormat.EncryptBytes(Encoding.UTF8.GetBytes(jb.ToString())));
        }
    }
}
