using System;
using System.Linq;
using System.Text;
using BoxV2_02.Business;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using BoxV2_02.UI.DevConfig.DevSet.S03Datamonit;
using Xunit;

namespace BoxV2_02.Tests
{
    /// <summary>
    /// The data-monitoring page's start button sends MqttDoc.ObjectCreateJsonByte to a 2.x box; the
    /// system-info page lists one link-flag row per device of the same document.
    /// </summary>
    [Collection("DevSet shared documents")]
    public class DevSetStartMonitorTests
    {
        private static MTopic Device(string name, string port, string flag)
        {
            return new MTopic { DeviceName = name, Protocol = "Modbus", ProtocolFileName = "ModbusRTU", SerialNo = port, DeviceStation = "1", LinkFlag = flag };
        }

        private static MTopic Command(string device, string cmdType, string offset)
        {
            return new MTopic { DeviceName = device, SerialNo = "ttyS1", CmdType = cmdType, ObjName = "D", DataFormat = "Word", DeviceOffset = "0", Num = "2", ABoxObj = "D", ABoxOffset = offset };
        }

        private static MqttDoc Service()
        {
            return new MqttDoc { ServiceType = "0", HostName = "127.0.0.1", PortNumber = "1883", KeepAlive = "60", QOS = "0", MqttUser = "user", MqttPassword = "pwd", MqttEnable = "1" };
        }

        [Fact]
        public void StartDocumentCarriesDevicesAndCommandsLinkedByFlag()
        {
            GlbObj.Init.DeviceID = "ABOX0001";
            var doc = Service();
            doc.DeviceList.Add(Device("PLC1", "ttyS1", "0"));
            doc.DeviceList.Add(Device("PLC2", "Ethernet", "0"));
            doc.TopicList.Add(Command("PLC1", "R", "1000"));
            doc.TopicList.Add(Command("PLC2", "RW", "1002"));

            byte[] sent = doc.ObjectCreateJsonByte();
            var box = new MqttDoc();
            box.ReadJsonFileToObject(Encoding.GetEncoding("gb2312").GetString(sent));

            Assert.Equal(new[] { "1001", "1002" }, box.DeviceList.Select(d => d.LinkFlag));
            Assert.Equal(new[] { "1001", "1002" }, box.TopicList.Select(t => t.LinkFlag));
            Assert.Equal(new[] { "1000", "1002" }, box.TopicList.Select(t => t.ABoxOffset));
            Assert.Equal(3, doc.ObjNum);
            Assert.Equal(2, doc.TopicNum);
            Assert.NotNull(doc.XmlMqtt.SelectSingleNode("//clientld[.='ABOX0001']"));
        }

        [Fact]
        public void RepeatedLinkFlagsAreRenumberedAndBrokenTextIsRefused()
        {
            var doc = Service();
            doc.DeviceList.Add(Device("PLC1", "ttyS1", "1000"));
            doc.DeviceList.Add(Device("PLC2", "ttyS1", "1000"));
            doc.DeviceList.Add(Device("PLC3", "Ethernet", "0"));
            doc.TopicList.Add(Command("PLC2", "R", "1000"));

            doc.WriteObjectToJsonFile();

            Assert.Equal(new[] { "1000", "1001", "1002" }, doc.DeviceList.Select(d => d.LinkFlag));
            Assert.Equal("1001", doc.TopicList[0].LinkFlag);
            Assert.ThrowsAny<Exception>(() => new MqttDoc().ReadJsonFileToObject("{\"MQTT\":{\"ServiceSet\":"));
        }

        [Fact]
        public void FlagRowsFollowTheDeviceListAndSkipUnusableFlags()
        {
            var saved = MqttDoc.Init;
            try
            {
                GlbObj.Init.SoftVersion1 = 2;
                GlbObj.Init.SoftVersion2 = 0;
                MqttDoc.Init = new MqttDoc();
                MqttDoc.Init.DeviceList.Add(Device("PLC1", "ttyS1", "1001"));
                MqttDoc.Init.DeviceList.Add(Device("PLC2", "ttyS1", "-1"));

                var rows = new DGridDevFlagInfo().DevFlagList;

                var row = Assert.Single(rows);
                Assert.Equal("PLC1", row.DevName);
                Assert.Equal("SD1001", row.LinkRegist);
                Assert.Equal(1001u, row.LinkIndex);
            }
            finally
            {
                MqttDoc.Init = saved;
            }
        }

        [Fact]
        public void SystemRegisterRowsShowTheirAddressInEnglish()
        {
            int savedVersion = GlbObj.Init.SoftVersion1, savedType = GlbObj.Init.DevType;
            try
            {
                foreach (var (version, type) in new[] { (1, 1), (2, 1), (2, 2), (2, 3) })
                {
                    GlbObj.Init.SoftVersion1 = version;
                    GlbObj.Init.DevType = type;
                    MLanguage.IsChinese = true;
                    DataGridSysInfo.Instance.RefushSysInfo();
                    var chinese = DataGridSysInfo.Instance.ObjectList.Select(r => r.ObjRegist).ToArray();
                    MLanguage.IsChinese = false;
                    DataGridSysInfo.Instance.RefushSysInfo();

                    Assert.Equal(chinese, DataGridSysInfo.Instance.ObjectList.Select(r => r.ObjRegist));
                    Assert.All(chinese, a => Assert.StartsWith("SD", a));
                }
            }
            finally
            {
                MLanguage.IsChinese = true;
                GlbObj.Init.SoftVersion1 = savedVersion;
                GlbObj.Init.DevType = savedType;
            }
        }
    }
}
