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
    /// to free ones), mosquitto on 127.0.0.1, the TCP server and the MQTT task. A second MQTT
    /// client plays the boxes.
    /// </summary>
    public class ZenriFenFixture : IDisposable
    {
        public BoxInfo BoxA, BoxB, BoxC;
        public MqttClient BoxClient;
        private readonly List<MqttMsgPublishEventArgs> received = new List<MqttMsgPublishEventArgs>();
        private readonly Process broker;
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

            BoxA = AddBox("10000000000000001", "BoxA");
            BoxB = AddBox("10000000000000002", "BoxB");
            BoxC = AddBox("10000000000000003", "BoxC");

            TcpServerTask.Init.StartTask();
            MqttComTask.Init.StartTask();

            BoxClient = new MqttClient("127.0.0.1", ConfigInfo.Init.MqttDataPort, false, null, null, MqttSslProtocols.None);
            BoxClient.MqttMsgPublishReceived += (s, e) => { lock (received) received.Add(e); };
            BoxClient.Connect("boxes");
            BoxClient.Subscribe(new[] { "+/access_data", "+/write_data" }, new[] { MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE });
        }

        private static BoxInfo AddBox(string id, string name)
        {
            BoxInfo box = new BoxInfo() { BoxID = id, Password = "pw" + id.Substring(15), BoxName = name, TeamName = "Team1", IsOpenOpc = true };
            GlobalBase.BoxInfoList.Add(id, box);
            return box;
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
            try { Directory.Delete(dir, true); } catch (Exception) { }
        }
    }
}
