using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using ZenriFen.Business;

namespace ZenriFen.Tests
{
    /// <summary>
    /// Starts what the program starts, as its Main joins it: the shipped OpcConfig.xml (ports moved
    /// to free ones), the TCP server, the box list from the user's file in the file cloud
    /// stand-in, and the MQTT task against mosquitto on 127.0.0.1. A second MQTT client plays the
    /// boxes.
    /// </summary>
    public class ZenriFenFixture : IDisposable
    {
        public BoxInfo BoxA, BoxB, BoxC;
        public MqttClient BoxClient;
        private readonly List<MqttMsgPublishEventArgs> received = new List<MqttMsgPublishEventArgs>();
        private readonly Process broker;
        private readonly FileCloudServer.FileCloudServer cloud;
        private readonly string dir;

        public ZenriFenFixture()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            ConfigInfo.Init.ReadConfigParam();
            ConfigInfo.Init.MqttDataPort = FreePort();
            ConfigInfo.Init.TcpComPort = FreePort();
            ConfigInfo.Init.TcpLogPort = FreePort();

            dir = Path.Combine(Path.GetTempPath(), "zenrifen-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string conf = Path.Combine(dir, "mosquitto.conf");
            File.WriteAllText(conf, "listener " + ConfigInfo.Init.MqttDataPort + " 127.0.0.1\nallow_anonymous true\n");
            broker = Process.Start(new ProcessStartInfo("/usr/sbin/mosquitto", "-c " + conf) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            if (!Wait(() => CanConnect(ConfigInfo.Init.MqttDataPort)))
                throw new Exception("mosquitto did not start");

            TcpServerTask.Init.StartTask();

            cloud = new FileCloudServer.FileCloudServer(0, ConfigInfo.Init.FileCloudToken);
            ConfigInfo.Init.FileCloudPort = cloud.DispatchPort;
            cloud.AddUser(ConfigInfo.Init.UserName, "13800000000", ConfigInfo.Init.LoginPassword);
            PushUserFile();
            UserManager.GetUserInfo(ConfigInfo.Init.UserName, ConfigInfo.Init.LoginPassword);
            BoxA = GlobalBase.BoxInfoList["10000000000000001"];
            BoxB = GlobalBase.BoxInfoList["10000000000000002"];
            BoxC = GlobalBase.BoxInfoList["10000000000000003"];

            MqttComTask.Init.StartTask();

            BoxClient = new MqttClient("127.0.0.1", ConfigInfo.Init.MqttDataPort, false, null, null, MqttSslProtocols.None);
            BoxClient.MqttMsgPublishReceived += (s, e) => { lock (received) received.Add(e); };
            BoxClient.Connect("boxes");
            BoxClient.Subscribe(new[] { "+/access_data", "+/write_data" }, new[] { MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE });
        }

        /// <summary>The user's device list as the tool saves it: AES text in GB2312 bytes, file UserInfoAes.</summary>
        private static void PushUserFile()
        {
            string xml = "<UserInfo><DevTeamList>"
                + "<DevTeam><TeamName>Team1</TeamName><IsExpand>True</IsExpand><DeviceList>"
                + Device("10000000000000001", "Box", "pw01", true)
                + Device("10000000000000004", "Off", "pw04", false)
                + Device("10000000000000002", "Box", "pw02", true)
                + "</DeviceList></DevTeam>"
                + "<DevTeam><TeamName>Empty</TeamName><IsExpand>True</IsExpand><DeviceList /></DevTeam>"
                + "<DevTeam><TeamName>Team2</TeamName><IsExpand>True</IsExpand><DeviceList>"
                + Device("10000000000000003", "Box", "pw03", true)
                + "</DeviceList></DevTeam>"
                + "</DevTeamList></UserInfo>";
            byte[] file = Encoding.GetEncoding("gb2312").GetBytes(AESHelper.AesEncrypt(xml));
            FileCloudClient.FCMClient client = new FileCloudClient.FCMClient(ConfigInfo.Init.FileCloudHost, ConfigInfo.Init.FileCloudPort, ConfigInfo.Init.FileCloudToken, ConfigInfo.Init.UserName, ConfigInfo.Init.LoginPassword);
            client.Logon();
            client.PushFile("UserInfoAes", file, out string ts);
        }

        private static string Device(string id, string name, string pwd, bool opc)
        {
            return "<Device><DevID>" + id + "</DevID><DevName>" + name + "</DevName><DevPassWord>" + pwd + "</DevPassWord>"
                + "<IsCollect>False</IsCollect><DevRemark></DevRemark><Version>2</Version><IsOpenOpc>" + opc + "</IsOpenOpc></Device>";
        }

        /// <summary>The box reports its order list, and the test waits until the tags exist.</summary>
        public void SendConfigList(BoxInfo box)
        {
            string json = "{\"Configlist\":{\"<Localhost>\":[{\"Order_name\":\"Sys\",\"Order_type\":\"INT16U\"}],"
                + "\"Dev1\":[{\"Order_name\":\"Temp\",\"Order_type\":\"INT16U\"},{\"Order_name\":\"Run\",\"Order_type\":\"Bool\"},"
                + "{\"Order_name\":\"Arr[3]\",\"Order_type\":\"Float[]\"},{\"Order_name\":\"Txt\",\"Order_type\":\"Char[8]\"}]}}";
            Publish(box, "/pub_configlist", json);
            if (!Wait(() => box.IsGetTopic))
                throw new Exception("order list not handled");
        }

        public void Publish(BoxInfo box, string topic, string json)
        {
            BoxClient.Publish(box.BoxID + box.Password + topic, Encoding.UTF8.GetBytes(json), MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
        }

        /// <summary>The last message the box got on its topic, or null.</summary>
        public string Received(BoxInfo box, string topic)
        {
            lock (received)
            {
                var e = received.LastOrDefault(m => m.Topic == box.BoxID + box.Password + topic);
                return e == null ? null : Encoding.UTF8.GetString(e.Message);
            }
        }

        public static bool Wait(Func<bool> cond, int ms = 5000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < ms)
            {
                try { if (cond()) return true; } catch (Exception) { }
                Thread.Sleep(50);
            }
            return false;
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static bool CanConnect(int port)
        {
            using (TcpClient c = new TcpClient())
            {
                try { c.Connect("127.0.0.1", port); return true; } catch (SocketException) { return false; }
            }
        }

        public void Dispose()
        {
            try { BoxClient.Disconnect(); } catch (Exception) { }
            try { broker.Kill(); broker.WaitForExit(3000); } catch (Exception) { }
            try { cloud.Dispose(); } catch (Exception) { }
            try { Directory.Delete(dir, true); } catch (Exception) { }
        }
    }
}
