using BasePublicLib.DevConfig.BoxV2._00;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BasePublicLib.Tests
{
    public class MqttDocTests
    {
        [Fact]
        public void LoadedClientIdIsWrittenBack()
        {
            MqttDoc doc = new MqttDoc();
            doc.ReadJsonFileToObject("{\"MQTT\":{\"ServiceSet\":{\"ServiceType\":\"1\",\"clientld\":\"abox01\"}}}");

            JObject written = JObject.Parse(doc.WriteObjectToJsonFile());

            Assert.Equal("ABOX01", (string)written["MQTT"]["ServiceSet"]["clientld"]);
        }
    }
}
