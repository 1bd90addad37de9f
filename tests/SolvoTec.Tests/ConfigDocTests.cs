using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;
using Newtonsoft.Json.Linq;
using SolvoTec.Business.ConfigDoc;
using SolvoTec.Business.ConfigDoc.DevConfig;
using Xunit;

namespace SolvoTec.Tests
{
    /// <summary>
    /// The .dcfg export and import of the configuration window, through the one shared AboxInfo.
    /// </summary>
    public class ImportExportConfigTests : IDisposable
    {
        private readonly string dir;

        public ImportExportConfigTests()
        {
            dir = Path.Combine(Path.GetTempPath(), "solvotec-cfg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            NewBox();
        }

        /// <summary>A fresh configuration of a connected V2.3 box.</summary>
        private static void NewBox()
        {
            AboxInfo.Init = new AboxInfo();
            AboxInfo.Init.Basinfo = new ABoxBase { DeviceID = "20300000000000053", Password = "12345678", SoftVersion = "V2.3.5" };
        }

        [Fact]
        public void ExportsADcfgAndImportsItBack()
        {
            AboxInfo.Init.LocalName = "Line7";
            AboxInfo.Init.LogLevel = "4";
            AboxInfo.Init.IsEdgeComputer = true;
            string file = Path.Combine(dir, "box.dcfg");
            ImportExportConfig.ExportConfig(file);

            NewBox();
            ImportExportConfig.ImportConfig(file);
            Assert.Equal("Line7", AboxInfo.Init.LocalName);
            Assert.Equal("4", AboxInfo.Init.LogLevel);
            Assert.True(AboxInfo.Init.IsEdgeComputer);
        }

        [Fact]
        public void AFileThatIsNoConfigurationLeavesTheCurrentOneAlone()
        {
            AboxInfo.Init.LocalName = "Line7";
            string file = Path.Combine(dir, "broken.dcfg");
            File.WriteAllBytes(file, new byte[] { 0x13, 0x57, 0x9B, 0xDF, 0x02, 0x46, 0x8A, 0xCE });

            Assert.ThrowsAny<Exception>(() => ImportExportConfig.ImportConfig(file));
            Assert.Equal("Line7", AboxInfo.Init.LocalName);
        }

        public void Dispose()
        {
            try { Directory.Delete(dir, true); } catch { }
            AboxInfo.Init = new AboxInfo();
        }
    }

    /// <summary>
    /// Importing an Ali thing model: the parse turns it into topics, the import stores them, and
    /// the home page groups them into services, events and properties.
    /// </summary>
    public class AliModelTests : IDisposable
    {
        private const string Model = @"{
  ""properties"": [
    { ""identifier"": ""Temp"", ""name"": ""温度"", ""dataType"": { ""type"": ""float"" } },
    { ""identifier"": ""Count"", ""name"": ""计数"", ""dataType"": { ""type"": ""int"" } },
    { ""identifier"": ""Label"", ""name"": ""标签"", ""dataType"": { ""type"": ""text"" } }
  ],
  ""services"": [
    { ""identifier"": ""set"", ""inputData"": [ { ""identifier"": ""Temp"", ""name"": ""温度"", ""dataType"": { ""type"": ""float"" } } ] },
    { ""identifier"": ""Start"", ""name"": ""启动"",
      ""inputData"": [ { ""identifier"": ""Speed"", ""name"": ""速度"", ""dataType"": { ""type"": ""double"" } } ],
      ""outputData"": [ { ""identifier"": ""Done"", ""name"": ""完成"", ""dataType"": { ""type"": ""bool"" } } ] }
  ],
  ""events"": [
    { ""identifier"": ""post"", ""outputData"": [ { ""identifier"": ""Temp"", ""name"": ""温度"", ""dataType"": { ""type"": ""float"" } } ] },
    { ""identifier"": ""Alarm"", ""name"": ""报警"",
      ""outputData"": [ { ""identifier"": ""Level"", ""name"": ""等级"", ""dataType"": { ""type"": ""int"" } } ] }
  ]
}";

        public AliModelTests()
        {
            AboxInfo.Init = new AboxInfo();
            AboxInfo.Init.Basinfo = new ABoxBase { DeviceID = "20300000000000054", Password = "12345678", SoftVersion = "V2.3.5" };
        }

        [Fact]
        public void ImportingAModelFillsServicesEventsAndProperties()
        {
            // What the import window does with a model once the user confirms.
            List<ComTopic> topics = AliModeParse.ParseAliModleString(Model);
            AboxInfo.Init.TopicParam.ClearMonitTopic();
            AboxInfo.Init.TopicParam.ALiIotTopic = topics;
            AliIotModle model = AboxInfo.Init.TopicParam.GetAliIotInfoObj();

            // The text property has no gateway type; "set" and "post" are the platform's own.
            Assert.Equal(new[] { "Temp", "Count" }, model.PropertyTopics.Select(t => t.AliTypeID));
            Assert.Equal(new[] { "Float", "INT32S" }, model.PropertyTopics.Select(t => t.MqttType));
            AliServer server = Assert.Single(model.ServerObjs);
            Assert.Equal("Speed", Assert.Single(server.SInputParams).AliItemID);
            Assert.Equal("Done", Assert.Single(server.SOutputParams).AliItemID);
            Assert.Equal("Start", server.TriggerTopic.AliTypeID);
            AliEvent alarm = Assert.Single(model.EventObjs);
            Assert.Equal("Level", Assert.Single(alarm.EOutputParams).AliItemID);
            Assert.Equal("BOOL", alarm.TriggerTopic.MqttType);
        }

        [Fact]
        public void AModelThatIsNoJsonIsRefused()
        {
            Assert.ThrowsAny<Newtonsoft.Json.JsonException>(() => AliModeParse.ParseAliModleString("{ properties: ["));
        }

        public void Dispose()
        {
            AboxInfo.Init = new AboxInfo();
        }
    }

    /// <summary>
    /// The protocol catalogue (PlcComm) built from the protocol description files.
    /// </summary>
    public class PlcCommTests : IDisposable
    {
        private const string Protocol = @"<Info>
  <Protocol>ModbusTcp</Protocol><Brand>MODBUS</Brand><BusName>TCP</BusName><Interface>Ethernet</Interface>
  <AboxVersion>V2.1.0</AboxVersion>
  <DataFormat>
    <!-- coils -->
    <Bit increment=""0.5"">
      <!-- read and write -->
      <Coil increment=""0.25""><ViewPower>10</ViewPower></Coil>
    </Bit>
  </DataFormat>
</Info>";

        [Fact]
        public void ACommentedFileWithFractionalIncrementsLoadsUnderACommaCulture()
        {
            var doc = new XmlDocument();
            doc.LoadXml(Protocol);
            DevComProtocol.Init = new DevComProtocol { ProtocolXmlDoc = new Dictionary<string, XmlDocument> { { "E-MODBUS-ModbusTcp", doc } } };
            PlcComm.Init = null;
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                PlcObjFormat format = Assert.Single(Assert.Single(PlcComm.Init.ProtocolList).DataFormat);
                Assert.Equal(0.5, format.Increment);
                Assert.Equal(0.25, Assert.Single(format.PlcObjectList).Increment);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        public void Dispose()
        {
            DevComProtocol.Init = null;
            PlcComm.Init = null;
        }
    }

    /// <summary>
    /// Editing an edge-computing function works on a copy (AddFunction), so Cancel leaves the
    /// original as it was.
    /// </summary>
    public class EdgeFunctionTests
    {
        [Fact]
        public void TriggersAddedToTheWorkingCopyStayOffTheOriginal()
        {
            var list = new System.Collections.ObjectModel.ObservableCollection<EdgeFunction>();
            var original = new EdgeFunction(list) { FuncName = "Pump" };
            original.Triggers.Add(new TriggerMode { Type = "Clock", Time = 10 });
            list.Add(original);

            var copy = new EdgeFunction(list);
            copy.CopyFunction(original);
            copy.Triggers.Add(new TriggerMode { Type = "Clock", Time = 20 });

            Assert.Equal(1, original.UsingNum);
            Assert.Equal(2, copy.UsingNum);
        }
    }
}
