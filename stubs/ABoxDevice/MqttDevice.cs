/*
 * Stand-in for an ABox gateway's configuration side, for tests and tries on 127.0.0.1 only: what
 * the device link of the 2.2 library (DevComm21) asks, over an MQTT broker or over the LAN port.
 * Its memory is a ModbusDevice, so a register written here is the register the Modbus side reads.
 *   MQTT, every topic prefixed by device ID + password (P):
 *     P/Deviceinfo (retained)   {"ABoxInfo":{LocalName, ICCID, DeviceType, Workmode, Priority,
 *                               DeviceID, HardVersion, SoftVersion, CustomerID, CustomerVersion}}
 *     P/ConfigRequest           {"Unix", "Type":"Read"|"Write"|command, "DeviceParam":{section:{..}}}
 *                               -> P/Display with the same Unix ("DeviceParam" holds the sections
 *                               read), or P/ErrorMessage {"Unix", "ErrorMessage"} when refused.
 *     P/FreeMonitRequest        {"Unix", "FreeMonitor":{"WriteData":[{Type,Offest,Value[]}],
 *                               "ReadData":[{Type,Offest,Count}]}} -> P/FreeMonitReply
 *                               {"Unix", "FreeMonitorReply":{"WriteData":[{Type,Offest,Result}],
 *                               "ReadData":[{Type,Offest,Result,Value[]}]}}
 *   LAN (TCP, port given): [length u32 BE][2 random bytes][8 bytes ticks][16-byte password block]
 *     [JSON request as above]; answer [length u32 BE][the 10 bytes after the length][result u16 BE:
 *     0 done, 1 wrong password, 2 unknown format, 3 refused][JSON answer]. The password block is
 *     the 8 password bytes, each as a pair (key byte, inverted byte XOR key).
 *     The device-info request [00 00 00 0A][00 01]["XINJETCP"] (connect by IP) is answered
 *     [length u32 BE][00 01]["XINJETCP"][{"DeviceInfo":{"Sort":"ABox", the ABoxInfo fields}}].
 * A section the store does not hold cannot be read; a write merges into the stored sections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace ABoxDevice
{
    public class MqttDevice : IDisposable
    {
        /// <summary>The commands the gateway carries out (besides Read and Write).</summary>
        static readonly string[] KnownCommands = { "DataMonitorEnable", "VirtualSerialEnable", "VPNEnable", "ConfigEnable", "ABoxInitial", "OpenFrp" };

        /// <summary>Memory area names of the device protocol and their area codes.</summary>
        static readonly Dictionary<string, byte> Areas = new Dictionary<string, byte>
        {
            { "X", 0x01 }, { "Y", 0x02 }, { "M", 0x03 }, { "S", 0x04 }, { "T", 0x05 }, { "C", 0x06 },
            { "D", 0x80 }, { "TD", 0x81 }, { "CD", 0x82 }, { "SD", 0x83 }, { "UDP", 0x90 }
        };

        readonly ModbusDevice memory;
        readonly string prefix;
        readonly object sync = new object();
        MqttClient client;
        TcpListener lan;
        volatile bool stopped;

        /// <summary>The configuration sections by name (InternetParam, DeviceTopic, ...).</summary>
        public JObject Config { get; } = new JObject();

        /// <summary>The commands received, in order.</summary>
        public List<string> Commands { get; } = new List<string>();

        public string DeviceID { get; }
        public string Password { get; }
        public string SoftVersion { get; set; } = "V2.2.0";
        public string HardVersion { get; } = "1";
        public string LocalName { get; set; } = "ABox";
        /// <summary>The ICCID of the box's SIM card, as its device info reports it.</summary>
        public string Iccid { get; set; } = "";

        public MqttDevice(string deviceId, string password, ModbusDevice memory)
        {
            DeviceID = deviceId;
            Password = password;
            this.memory = memory;
            prefix = deviceId + password;
        }

        /// <summary>Connects to the broker, announces the device and listens for requests.</summary>
        public void ConnectBroker(string host, int port)
        {
            client = new MqttClient(host, port, false, null, null, MqttSslProtocols.None);
            client.MqttMsgPublishReceived += OnMessage;
            client.Connect("abox-" + DeviceID, "", "");
            client.Subscribe(new[] { prefix + "/ConfigRequest", prefix + "/FreeMonitRequest" },
                new[] { MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE });
            JObject info = new JObject(new JProperty("ABoxInfo", BoxInfo()));
            client.Publish(prefix + "/Deviceinfo", Encoding.UTF8.GetBytes(info.ToString()), MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, true);
        }

        JObject BoxInfo()
        {
            return new JObject(
                new JProperty("LocalName", LocalName), new JProperty("ICCID", Iccid), new JProperty("DeviceType", "1"),
                new JProperty("Workmode", "有线"), new JProperty("Priority", "1"), new JProperty("DeviceID", DeviceID),
                new JProperty("HardVersion", HardVersion), new JProperty("SoftVersion", SoftVersion),
                new JProperty("CustomerID", ""), new JProperty("CustomerVersion", ""));
        }

        /// <summary>Listens for LAN requests on 127.0.0.1 at port (0 picks a free one).</summary>
        public void ListenLan(int port)
        {
            lan = new TcpListener(IPAddress.Loopback, port);
            lan.Start();
            new Thread(LanAccept) { IsBackground = true }.Start();
        }

        void OnMessage(object sender, MqttMsgPublishEventArgs e)
        {
            JObject request;
            try { request = JObject.Parse(Encoding.UTF8.GetString(e.Message)); }
            catch { return; }
            string unix = (string)request["Unix"];
            if (e.Topic == prefix + "/FreeMonitRequest")
            {
                JObject reply = FreeMonitor(request);
                client.Publish(prefix + "/FreeMonitReply", Encoding.UTF8.GetBytes(reply.ToString()), MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                return;
            }
            try
            {
                JObject reply = Handle(request);
                client.Publish(prefix + "/Display", Encoding.UTF8.GetBytes(reply.ToString()), MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
            }
            catch (Exception ex)
            {
                JObject error = new JObject(new JProperty("Unix", unix), new JProperty("ErrorMessage", ex.Message));
                client.Publish(prefix + "/ErrorMessage", Encoding.UTF8.GetBytes(error.ToString()), MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
            }
        }

        /// <summary>Carries out a configuration read, write or command; throws when it refuses.</summary>
        JObject Handle(JObject request)
        {
            string type = (string)request["Type"];
            JObject reply = new JObject(new JProperty("Unix", request["Unix"]), new JProperty("Type", type));
            lock (sync)
            {
                if (type == "Read")
                {
                    JObject result = new JObject();
                    foreach (JProperty section in ((JObject)request["DeviceParam"]).Properties())
                    {
                        if (Config[section.Name] == null) throw new Exception("unknown section " + section.Name);
                        result.Add(section.Name, Config[section.Name].DeepClone());
                    }
                    reply.Add("DeviceParam", result);
                }
                else if (type == "Write")
                {
                    foreach (JProperty section in ((JObject)request["DeviceParam"]).Properties())
                    {
                        JObject stored = Config[section.Name] as JObject;
                        if (stored == null) Config[section.Name] = section.Value.DeepClone();
                        else stored.Merge(section.Value, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                    }
                    reply.Add("Result", "OK");
                }
                else if (Array.IndexOf(KnownCommands, type) >= 0)
                {
                    Commands.Add(type);
                    reply.Add("Result", "OK");
                }
                else
                {
                    throw new Exception("unknown request " + type);
                }
            }
            return reply;
        }

        JObject FreeMonitor(JObject request)
        {
            JArray writes = new JArray();
            JArray reads = new JArray();
            JObject fm = (JObject)request["FreeMonitor"];
            foreach (JObject w in (JArray)fm["WriteData"])
            {
                string result = "OK";
                try
                {
                    int offset = (int)w["Offest"];
                    JArray values = (JArray)w["Value"];
                    byte area = Areas[(string)w["Type"]];
                    for (int i = 0; i < values.Count; i++)
                    {
                        if (area < 0x80) memory.BitArea(area)[offset + i] = (int)values[i] != 0;
                        else memory.WordArea(area)[offset + i] = (ushort)(int)values[i];
                    }
                }
                catch { result = "Error"; }
                writes.Add(new JObject(new JProperty("Type", w["Type"]), new JProperty("Offest", w["Offest"]), new JProperty("Result", result)));
            }
            foreach (JObject r in (JArray)fm["ReadData"])
            {
                string result = "OK";
                JArray values = new JArray();
                try
                {
                    int offset = (int)r["Offest"];
                    int count = (int)r["Count"];
                    byte area = Areas[(string)r["Type"]];
                    for (int i = 0; i < count; i++)
                    {
                        if (area < 0x80) values.Add(memory.BitArea(area)[offset + i] ? 1 : 0);
                        else values.Add(memory.WordArea(area)[offset + i]);
                    }
                }
                catch { result = "Error"; values = new JArray(); }
                reads.Add(new JObject(new JProperty("Type", r["Type"]), new JProperty("Offest", r["Offest"]),
                    new JProperty("Result", result), new JProperty("Value", values)));
            }
            return new JObject(new JProperty("Unix", request["Unix"]),
                new JProperty("FreeMonitorReply", new JObject(new JProperty("WriteData", writes), new JProperty("ReadData", reads))));
        }

        void LanAccept()
        {
            while (!stopped)
            {
                TcpClient c;
                try { c = lan.AcceptTcpClient(); }
                catch { return; }
                new Thread(() => LanServe(c)) { IsBackground = true }.Start();
            }
        }

        void LanServe(TcpClient c)
        {
            using (c)
            {
                try
                {
                    NetworkStream ns = c.GetStream();
                    while (!stopped)
                    {
                        byte[] lenb = ModbusDevice.ReadExact(ns, 4);
                        int len = (lenb[0] << 24) | (lenb[1] << 16) | (lenb[2] << 8) | lenb[3];
                        byte[] body = ModbusDevice.ReadExact(ns, len);
                        // The reply echoes the request's first 10 bytes; the device-info request is
                        // answered with its JSON alone, every other one with a status code and JSON.
                        byte[] payload;
                        if (len == 10 && body[0] == 0 && body[1] == 1 && Encoding.ASCII.GetString(body, 2, 8) == "XINJETCP")
                        {
                            JObject info = BoxInfo();
                            info.AddFirst(new JProperty("Sort", "ABox"));
                            payload = Encoding.UTF8.GetBytes(new JObject(new JProperty("DeviceInfo", info)).ToString());
                        }
                        else
                        {
                            ushort code = 0;
                            JObject answer = new JObject();
                            if (!PasswordMatches(body))
                            {
                                code = 1;
                            }
                            else
                            {
                                try
                                {
                                    answer = Handle(JObject.Parse(Encoding.UTF8.GetString(body, 26, body.Length - 26)));
                                }
                                catch (Newtonsoft.Json.JsonException) { code = 2; }
                                catch (Exception ex) { code = 3; answer = new JObject(new JProperty("ErrorMessage", ex.Message)); }
                            }
                            byte[] json = Encoding.UTF8.GetBytes(answer.ToString());
                            payload = new byte[2 + json.Length];
                            payload[0] = (byte)(code >> 8); payload[1] = (byte)code;
                            Array.Copy(json, 0, payload, 2, json.Length);
                        }
                        int total = 10 + payload.Length;
                        byte[] frame = new byte[4 + total];
                        frame[0] = (byte)(total >> 24); frame[1] = (byte)(total >> 16); frame[2] = (byte)(total >> 8); frame[3] = (byte)total;
                        Array.Copy(body, 0, frame, 4, 10);
                        Array.Copy(payload, 0, frame, 14, payload.Length);
                        ns.Write(frame, 0, frame.Length);
                    }
                }
                catch { }
            }
        }

        bool PasswordMatches(byte[] body)
        {
            if (body.Length < 26) return false;
            byte[] expected = new byte[8];
            byte[] pw = Encoding.UTF8.GetBytes(Password);
            Array.Copy(pw, expected, Math.Min(8, pw.Length));
            for (int i = 0; i < 8; i++)
            {
                byte key = body[10 + 2 * i];
                byte plain = (byte)~(body[10 + 2 * i + 1] ^ key);
                if (plain != expected[i]) return false;
            }
            return true;
        }

        public void Dispose()
        {
            stopped = true;
            try { lan?.Stop(); } catch { }
            try { if (client != null && client.IsConnected) client.Disconnect(); } catch { }
        }
    }
}
