using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.Config21;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using Xunit;

namespace BoxV2_02.Tests
{
    /// <summary>
    /// Importing the command sheet (TopicSheet21.ImportTopicList): the rows it parsed are checked
    /// against the device's protocol and given gateway addresses by CheckTopicProperty. (The import
    /// itself reports through WPF windows, so only this step loads here.)
    /// </summary>
    [Collection("DevSet21")]
    public class TopicSheet21Tests
    {
        private static ExcelTopic21 Row(string name, int aboxOffset, int num)
        {
            return new ExcelTopic21
            {
                DevName = "PLC1", TopicName = name, ObjFormat = "Bit", ShowObjName = "Coil", ShowObjOffset = 0,
                AboxOffset = aboxOffset, MqttType = "BOOL", MqttNum = num, AddMode = num > 1, PubMode = "Efficient",
                Trigger = "ValueChange", Condition = "1", Interval = 1, Note = "", ErrorType = ExcelCmdError.OK
            };
        }

        [Fact]
        public void ParsedRowsBecomeCommandsInFreeAddressesAndOverlapsAreRefused()
        {
            DevComProtocol.ProtocolPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProtocolInfo") + Path.DirectorySeparatorChar;
            DevComProtocol.Init = null;
            PlcComm.Init = null;
            AboxInfo21.Init = new AboxInfo21();
            string protocol = PlcComm.Init.ProtocolList.Single(p => p.Interface == "Ethernet").FileName;
            AboxInfo21.Init.TopicParam.NetDeviceGroup.Add(new ComDevice { DeviceName = "PLC1", ProtocolFileName = protocol });

            // The third row is placed automatically: appending after 65535 overflows, so it takes
            // the gap after 10. The fourth row's range 5-14 encloses the first and third.
            var rows = new List<ExcelTopic21> { Row("a", 10, 1), Row("b", 65535, 1), Row("c", -1, 1), Row("d", 5, 10) };
            typeof(TopicSheet21).GetMethod("CheckTopicProperty", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { rows });

            Assert.Equal(new[] { "10", "65535", "11" }, rows.Take(3).Select(r => r.ABoxTopic.ABoxOffset));
            Assert.All(rows.Take(3), r => Assert.Equal(ExcelCmdError.OK, r.ErrorType));
            Assert.Equal(ExcelCmdError.FormatError, rows[3].ErrorType);
            Assert.Contains("ABox地址已被其它指令占用", rows[3].ErrorMsg);
        }
    }
}
