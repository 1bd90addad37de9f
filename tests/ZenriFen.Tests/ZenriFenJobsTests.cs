using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Newtonsoft.Json.Linq;
using Xunit;
using ZenriFen.Business;

namespace ZenriFen.Tests
{
    public class ZenriFenJobsTests : IClassFixture<ZenriFenFixture>
    {
        private readonly ZenriFenFixture F;

        public ZenriFenJobsTests(ZenriFenFixture fixture)
        {
            F = fixture;
        }

        [Fact]
        public void BoxesWithOpcOnAreLoadedFromCloudUserFile()
        {
            Assert.Equal(new[] { "10000000000000001", "10000000000000002", "10000000000000003" }, GlobalBase.BoxInfoList.Keys.OrderBy(k => k));
            // Names stay unique within a team (they name the OPC tag branches), not across teams.
            Assert.Equal(new[] { "Team1.Box", "Team1.Box1", "Team2.Box" }, new[] { F.BoxA, F.BoxB, F.BoxC }.Select(b => b.TeamName + "." + b.BoxName));
            Assert.Equal("pw02", F.BoxB.Password);
        }

        [Fact]
        public void ConfigListBecomesTagsAndAsksForAllData()
        {
            BoxInfo box = F.BoxA;
            F.SendConfigList(box);

            Assert.True(ZenriFenFixture.Wait(() => F.Received(box, "/access_data") != null));
            Assert.Equal("alldata", JObject.Parse(F.Received(box, "/access_data"))["Content"].ToString());
            // <Localhost> orders and Char orders get no tag; an array order gets one tag an element.
            Assert.Equal(new[] { "OnLine", "Temp", "Run", "Arr[0]", "Arr[1]", "Arr[2]" }, box.OpcTagList.Select(t => t.TagName));
            Assert.Equal("Team1.Box.Dev1.Temp", box.OpcTagList[1].TagPath);
            Assert.Equal("Float", box.OpcTagList[3].DataType);
            Assert.All(box.OpcTagList, t => Assert.Same(t, GlobalBase.OpcTagList[t.TagId]));
        }

        [Fact]
        public void PubDataValuesReachTheTags()
        {
            BoxInfo box = F.BoxB;
            F.SendConfigList(box);
            F.Publish(box, "/pub_data", "{\"Variant\":[{\"Pub_Data\":{\"Dev1\":{\"Temp\":12,\"Arr[3]\":[1.5,2.5,3.5]}}}]}");

            OpcTag temp = box.OpcTagList.Single(t => t.TagName == "Temp");
            Assert.True(ZenriFenFixture.Wait(() => Equals(temp.TagValue, (ushort)12)));
            Assert.True(ZenriFenFixture.Wait(() => Equals(box.OpcTagList.Single(t => t.TagName == "Arr[2]").TagValue, 3.5f)));
            Assert.Equal(new object[] { 1.5f, 2.5f, 3.5f }, box.OrterList.Single(o => o.OrderName == "Arr[3]").OpcTagList.Select(t => t.TagValue));
        }

        [Fact]
        public void TagWritePublishesWriteData()
        {
            BoxInfo box = F.BoxC;
            F.SendConfigList(box);
            OpcTag temp = box.OpcTagList.Single(t => t.TagName == "Temp");
            OpcTag run = box.OpcTagList.Single(t => t.TagName == "Run");

            object bad = "abc";
            Assert.False(MqttComTask.Init.MqttWriteValue(temp, ref bad));

            object value = true;
            Assert.True(MqttComTask.Init.MqttWriteValue(run, ref value));
            Assert.True(ZenriFenFixture.Wait(() => F.Received(box, "/write_data") != null));
            JObject msg = JObject.Parse(F.Received(box, "/write_data"));
            Assert.Equal(1, (int)msg["Write_Data"]["Dev1"]["Run"]);
        }

        private static byte[] Frame(ushort func, ushort serial, string json)
        {
            byte[] body = Encoding.UTF8.GetBytes(json);
            byte[] frame = new byte[body.Length + 16];
            Encoding.ASCII.GetBytes("OpcCom").CopyTo(frame, 0);
            BitConverter.GetBytes(func).CopyTo(frame, 8);
            BitConverter.GetBytes(serial).CopyTo(frame, 10);
            BitConverter.GetBytes(body.Length).CopyTo(frame, 12);
            body.CopyTo(frame, 16);
            return frame;
        }

        /// <summary>Sends one request and reads the reply; null when the server closed the link.</summary>
        private static JObject Exchange(Socket s, ushort func, ushort serial, string json)
        {
            s.Send(Frame(func, serial, json));
            byte[] reply = TcpDataPacket.ReciveTcpPacket(s);
            if (reply == null)
                return null;
            Assert.Equal(func, BitConverter.ToUInt16(reply, 8));
            Assert.Equal(serial, BitConverter.ToUInt16(reply, 10));
            return JObject.Parse(Encoding.UTF8.GetString(reply, 16, reply.Length - 16));
        }

        private static Socket Connect()
        {
            return Connect(ConfigInfo.Init.TcpComPort);
        }

        private static Socket Connect(int port)
        {
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            s.ReceiveTimeout = 5000;
            s.Connect(IPAddress.Loopback, port);
            return s;
        }

        private static string Handshake(string user, string password)
        {
            return new JObject(new JProperty("ConnectHandshake", new JObject(new JProperty("UserName", user), new JProperty("Password", password)))).ToString();
        }

        [Fact]
        public void TcpServerAnswersHandshakeAndRunInfo()
        {
            string user = ConfigInfo.Init.UserName, pwd = ConfigInfo.Init.LoginPassword;
            using (Socket s = Connect())
            {
                JObject hs = Exchange(s, 2, 7, Handshake(user, pwd));
                Assert.Equal("0", hs["ConnectHandshakeReply"].ToString());
                Assert.Equal(user, hs["UserName"].ToString());

                JObject run = Exchange(s, 3, 8, "{\"RunInfo\":{\"Command\":\"Read\"}}");
                Assert.Equal("0", run["RunInfoReply"].ToString());
                Assert.Equal(GlobalBase.BoxInfoList.Count, (int)run["Content"]["DeviceNum"]);
                Assert.Equal(GlobalBase.OpcTagList.Count, (int)run["Content"]["TagNum"]);
                Assert.True((bool)run["Content"]["MqttUserdataConnect"]);
            }
            using (Socket s = Connect())
            {
                Assert.Equal("1", Exchange(s, 2, 9, Handshake(user, pwd + "x"))["ConnectHandshakeReply"].ToString());
                Assert.Null(TcpDataPacket.ReciveTcpPacket(s));
            }
            using (Socket s = Connect())
            {
                Assert.Equal("2", Exchange(s, 2, 11, Handshake(user + "x", pwd))["ConnectHandshakeReply"].ToString());
            }
        }

        [Fact]
        public void LogPortPushesNewLogsAndClosesABadHandshake()
        {
            using (Socket s = Connect(ConfigInfo.Init.TcpLogPort))
            {
                Assert.Equal("0", Exchange(s, 2, 12, Handshake(ConfigInfo.Init.UserName, ConfigInfo.Init.LoginPassword))["ConnectHandshakeReply"].ToString());
                Assert.True(ZenriFenFixture.Wait(() => TcpServerTask.Init.SendNewLogMsg(new MsgLog("log test")) && s.Poll(100000, SelectMode.SelectRead)));
                byte[] log = TcpDataPacket.ReciveTcpPacket(s);
                Assert.Equal(5, log[8]);
                Assert.NotNull(JObject.Parse(Encoding.UTF8.GetString(log, 16, log.Length - 16))["NewLogInfo"]);
            }
            // A request in place of the handshake: the server drops the link.
            using (Socket s = Connect(ConfigInfo.Init.TcpLogPort))
            {
                s.Send(Frame(3, 13, "{\"RunInfo\":{\"Command\":\"Read\"}}"));
                Assert.Equal(0, s.Receive(new byte[16]));
            }
        }

        [Fact]
        public void UdpOnlineCheckMarksOnlineBox()
        {
            // The check server stand-in: one answer on ConfigInfo.MqttSysHost (127.0.0.1), port 602.
            string ids = null;
            using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Parse(ConfigInfo.Init.MqttSysHost), 602)))
            {
                server.Client.ReceiveTimeout = 5000;
                Thread t = new Thread(() =>
                {
                    try
                    {
                        IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                        XmlDocument req = new XmlDocument();
                        req.LoadXml(Encoding.UTF8.GetString(server.Receive(ref from)));
                        ids = req.SelectSingleNode("/UdpServiceCmd/IdList").InnerText;
                        JObject ans = JObject.Parse("{\"OnLineCheck\":{\"Code\":\"0\",\"Value\":[]}}");
                        ans["OnLineCheck"]["CmdNo"] = req.SelectSingleNode("/UdpServiceCmd/CmdNo").InnerText;
                        ((JArray)ans["OnLineCheck"]["Value"]).Add(new JArray(F.BoxA.BoxID, F.BoxA.Password, "1", "MQTT"));
                        ((JArray)ans["OnLineCheck"]["Value"]).Add(new JArray(F.BoxB.BoxID, F.BoxB.Password, "0", "XNet"));
                        byte[] plain = Encoding.UTF8.GetBytes(ans.ToString());
                        byte key = 0x5A;
                        byte[] data = new byte[plain.Length + 1];
                        for (int i = 0; i < plain.Length; i++)
                            data[i] = (byte)(~plain[i] ^ key);
                        data[plain.Length] = key;
                        server.Send(data, data.Length, from);
                    }
                    catch (Exception) { }
                });
                t.IsBackground = true;
                t.Start();

                UdpOnLine.Init.StartTask();
                Assert.True(ZenriFenFixture.Wait(() => F.BoxA.IsOnLine));
                // A box that is online through the XNet protocol does not count.
                Assert.False(F.BoxB.IsOnLine);
                t.Join(5000);
            }
            Assert.Contains(F.BoxA.BoxID + ";", ids);
        }

        [Fact]
        public void OnlineCheckRefusesMoreThanTenThousandIds()
        {
            UdpCheckOnLine check = new UdpCheckOnLine(ConfigInfo.Init.MqttSysHost, 602);
            ResultOnLine r = check.CheckOnLineListLarge(Enumerable.Range(0, 10001).Select(i => i.ToString()).ToList());
            check.Dispose();
            Assert.Equal(OnLineCode.TooMuchDevs, r.ResultCode);
        }

        [Fact]
        public void LicenceRefusalStopsOpcManager()
        {
            Exception ex = Assert.Throws<Exception>(() => OpcManager.Init.StartTask());
            Assert.Equal("OPC服务器激活失败！", ex.Message);
        }
    }
}
