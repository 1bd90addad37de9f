using System;
using System.IO;
using System.Xml;
using BasePublicLib.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BasePublicLib.Tests
{
    public class ParamLoadTests : IDisposable
    {
        readonly string oldDir = Environment.CurrentDirectory;
        readonly string dir = Path.Combine(Path.GetTempPath(), "paramload" + Guid.NewGuid().ToString("N"));

        public ParamLoadTests()
        {
            Directory.CreateDirectory(dir);
            string src = AppDomain.CurrentDomain.BaseDirectory;
            File.Copy(Path.Combine(src, "OperationParam.xml"), Path.Combine(dir, "OperationParam.xml"));
            File.Copy(Path.Combine(src, "UserParam.xml"), Path.Combine(dir, "UserParam.xml"));
            Environment.CurrentDirectory = dir;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDir;
            Directory.Delete(dir, true);
        }

        [Fact]
        public void LoadsParamsTrimsHistoryToTenBeforeEachNewEntryAndSavesBack()
        {
            ParamLoad param = new ParamLoad();
            Assert.True(param.LoadConfigParam().IsSuccess);
            Assert.Equal("127.0.0.1", param.FileCloudHost);
            Assert.Equal(6001, param.FileCloudPort);
            Assert.Equal("tok123", param.FileCloudToken);
            Assert.Equal(1883, param.MqttPort);
            Assert.Equal(500, param.TopcMaxNum);
            Assert.Equal(7000, param.MqttOrderRcvTimout);
            Assert.Equal("ABox 4G", param.DeviceTypeMap["ABox-4G"]);

            for (int i = 0; i < 12; i++)
            {
                param.RefrushUserHisList("user" + i, "p" + i);
                param.RefrushDevHisList("DEV" + i, "d" + i);
                param.RefrushLanDevHisList("LAN" + i, "l" + i);
                param.RefrushLanDevIPHisList("192.168.0." + i, "i" + i);
            }
            // Each new entry goes in front of the ten kept before it, so a list holds eleven; an
            // entry used again moves to the front instead of being added twice.
            param.RefrushUserHisList("user5", "p5new");
            param.WanDeviceID = "DEV11";
            param.DevPassWord = "a&b<c";
            param.LanDevPWd = "l&p>1";
            param.SaveUserConfigXmlDoc();

            XmlDocument saved = new XmlDocument();
            saved.Load(Path.Combine(dir, "UserParam.xml"));
            XmlNodeList users = saved.SelectNodes("/NoteInfo/Load/ClientMode/UserHistory/User");
            Assert.Equal(10, users.Count);
            Assert.Equal("user5", users[0].Attributes["Name"].Value);
            Assert.Equal("p5new", users[0].Attributes["Password"].Value);
            Assert.Equal("user11", users[1].Attributes["Name"].Value);
            Assert.Equal(11, saved.SelectNodes("/NoteInfo/Load/WAN/DeviceHistory/Device").Count);
            Assert.Equal(11, saved.SelectNodes("/NoteInfo/Load/LAN/DeviceHistory/Device").Count);
            Assert.Equal(11, saved.SelectNodes("/NoteInfo/Load/LAN/DeviceIpHistory/IpDevice").Count);
            Assert.Equal("DEV11", saved.SelectSingleNode("/NoteInfo/Load/WAN/DeviceID").InnerText);
            // device passwords with markup characters are saved and read back as typed
            ParamLoad back = new ParamLoad();
            back.LoadConfigParam();
            Assert.Equal("a&b<c", back.DevPassWord);
            Assert.Equal("l&p>1", back.LanDevPWd);
        }
    }
}
