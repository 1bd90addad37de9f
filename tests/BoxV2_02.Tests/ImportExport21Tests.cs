using System;
using System.IO;
using BoxV2_02.Business.ConfigDoc;
using Xunit;

namespace BoxV2_02.Tests
{
    public class ImportExport21Tests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ie21-" + Guid.NewGuid().ToString("N"));

        public ImportExport21Tests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(dir, true); } catch { }
        }

        [Fact]
        public void WritesAnAjcfgAndReadsItBack()
        {
            AboxInfo21.Init = new AboxInfo21();
            AboxInfo21.Init.LocalName = "Hall-2";
            AboxInfo21.Init.Basinfo = new ABoxBase { SoftVersion = "V2.2.0" };
            string path = Path.Combine(dir, "box.ajcfg");
            ImportExport21.ExportConfig(path);

            AboxInfo21.Init = new AboxInfo21();
            AboxInfo21.Init.Basinfo = new ABoxBase { SoftVersion = "V2.2.0" };
            ImportExport21.ImportConfig(path);
            Assert.Equal("Hall-2", AboxInfo21.Init.LocalName);
        }

        [Fact]
        public void CorruptFileAndUnknownExtensionAreRefused()
        {
            string broken = Path.Combine(dir, "broken.ajcfg");
            File.WriteAllText(broken, "{\"DeviceParam\": {\"InternetParam\": ");
            Assert.ThrowsAny<Exception>(() => ImportExport21.ImportConfig(broken));

            string other = Path.Combine(dir, "box.txt");
            File.WriteAllText(other, "{}");
            Exception ex = Assert.ThrowsAny<Exception>(() => ImportExport21.ImportConfig(other));
            Assert.Equal("配置文件的格式不正确", ex.Message);
        }
    }
}
