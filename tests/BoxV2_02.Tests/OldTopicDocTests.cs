using System.Xml;
using BoxV2_02.Business.ConfigDoc;
using Xunit;

namespace BoxV2_02.Tests
{
    public class OldTopicDocTests
    {
        static string Command(string name, string ip)
        {
            return "<Command><CmdType>Read</CmdType><CmdName>" + name + "</CmdName><Protocol>3</Protocol><ProtocolName>ModbusTcp</ProtocolName>"
                + "<DeviceStation>1</DeviceStation><Net_Ip>" + ip + "</Net_Ip><Net_Port>502</Net_Port><ObjName>D</ObjName><DataFormat>WORD</DataFormat>"
                + "<DeviceOffset>0</DeviceOffset><Num>1</Num><ABoxObj>D</ABoxObj><ABoxOffset>0</ABoxOffset><SerialNo>Ethernet</SerialNo>"
                + "<LinkFlagSDOffset>0</LinkFlagSDOffset></Command>";
        }

        [Fact]
        public void TopicsOfTwoDevicesDifferingOnlyInIpTakeTheirOwnDevicesFlag()
        {
            XmlDocument xml = new XmlDocument();
            xml.LoadXml("<Config><ABoxInfo><DataMonitor><Enable>TRUE</Enable><CommandNum>2</CommandNum><CommandList>"
                + Command("PLC_speed", "192.168.1.10") + Command("PLC_temp", "192.168.1.11")
                + "</CommandList></DataMonitor></ABoxInfo></Config>");
            OldTopicDoc doc = new OldTopicDoc { XmlDoc = xml };
            doc.RefreshMonitInfo();
            doc.RefreshDevSDFlag(true);

            Assert.Equal(2, doc.DeviceList.Count);
            Assert.Equal("1000", doc.TopicList[0].LinkFlagSDOffset);
            Assert.Equal("1001", doc.TopicList[1].LinkFlagSDOffset);
        }
    }
}
