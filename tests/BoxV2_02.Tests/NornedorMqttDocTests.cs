using System.Linq;
using System.Text;
using BoxV2_02.Business.ConfigDoc;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BoxV2_02.Tests
{
    /// <summary>
    /// A box of the older data-monitoring kind sends its MQTT document as JSON (ConnectDevice loads
    /// it with NornedorMqttDoc.JsonByteLoadAboxObj); saving turns the edited lists back into JSON.
    /// </summary>
    public class NornedorMqttDocTests
    {
        private static readonly string[] DeviceFields = { "ProtocolFileName", "DeviceName", "Protocol", "DeviceStation", "Net_Ip", "Net_Port", "SerialNo", "LinkFlag" };
        private static readonly string[] TopicFields = DeviceFields.Concat(new[] { "ObjectID", "ObjectName", "CmdType", "ObjName", "DataFormat", "DeviceOffset",
            "ShowObjName", "ShowOffset", "Num", "ABoxObj", "ABoxOffset", "ObjectType", "DataMultiple", "ReMark" }).ToArray();

        private static byte[] Document(string device, bool withTopic)
        {
            JObject Fields(string[] names) => new JObject(names.Select(n => new JProperty(n, n == "DeviceName" ? device : n == "LinkFlag" ? "1000" : n == "ObjectID" ? "0001" : "1")));
            var topics = withTopic ? new JObject(new JProperty("objnum", "1"), new JProperty("topicnum", "1"), new JProperty("topic", Fields(TopicFields))) : new JObject();
            var service = new JObject(new[] { "HostName", "PortNum", "PID", "AuthInfo", "DeviceCode", "PublishTime", "TimeOutNum", "ReSendNum" }.Select(n => new JProperty(n, "1")));
            var doc = new JObject(new JProperty("TopicInfo", new JObject(new JProperty("ServiceSet", service),
                new JProperty("DataMonit", new JObject(new JProperty("DeviceList", new JObject(new JProperty("Device", Fields(DeviceFields)))), new JProperty("topicList", topics))))));
            return Encoding.UTF8.GetBytes(doc.ToString());
        }

        [Fact]
        public void SavedDocumentKeepsMarkupTextAndOnlyTheLoadedBoxTopics()
        {
            var doc = new NornedorMqttDoc();
            doc.JsonByteLoadAboxObj(Document("Pump <1> & 2", true));
            JObject saved = JObject.Parse(Encoding.UTF8.GetString(doc.ObjectCreateJsonByte()));
            Assert.Equal("Pump <1> & 2", saved["TopicInfo"]["DataMonit"]["DeviceList"]["Device"]["DeviceName"].ToString());
            Assert.Equal("Pump <1> & 2", saved["TopicInfo"]["DataMonit"]["topicList"]["topic"]["DeviceName"].ToString());

            // The next box sends an empty command list: none of the first box's may be written into it.
            doc.JsonByteLoadAboxObj(Document("Fan", false));
            saved = JObject.Parse(Encoding.UTF8.GetString(doc.ObjectCreateJsonByte()));
            Assert.Empty(doc.TopicList);
            Assert.Null(saved["TopicInfo"]["DataMonit"]["topicList"]["topic"]);
            Assert.Equal("0", saved["TopicInfo"]["DataMonit"]["topicList"]["topicnum"].ToString());
        }
    }
}
