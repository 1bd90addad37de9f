using System;
using System.IO;
using System.Text;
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

        static void WriteEnvelope(string file, string deviceType, string version)
        {
            JObject jb = new JObject(new JProperty("DeviceType", deviceType), new JProperty("Version", version),
                new JProperty("Content", SampleConfig()));
            File.WriteAllBytes(file, ByteFormat.EncryptBytes(Encoding.UTF8.GetBytes(jb.ToString())));
        }
    }
}
