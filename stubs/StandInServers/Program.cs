/*
 * Stand-in servers for a try on this machine only: starts the server stand-ins of stubs/ on the
 * ports that the shipped OperationParam.xml (BoxUser) and OpcConfig.xml (ZenriFen) name, all on
 * 127.0.0.1, with one ABox device, and runs until stopped. It adds to the file cloud the user that
 * OpcConfig.xml signs ZenriFen in with; the device is known to the online check and the XNet
 * service, has one SIM card (also found by the ICCID lookup by device on port 1801), and holds a
 * new box's configuration from NewBox.json: for a V2.0 version the two XNet stream objects 1/1 and
 * 1/2, else the DeviceParam sections (EdgeComputer and Log only for an Aiot version, 2.2.10000).
 *   mono StandInServers.exe <device ID> <device password> <version, e.g. V2.2.0>
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace StandInServers
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("usage: StandInServers <device ID> <device password> <version, e.g. V2.2.0>");
                return 1;
            }
            string id = args[0], password = args[1], version = args[2];
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            XmlDocument param = new XmlDocument();
            param.Load(dir + "OperationParam.xml");
            XmlDocument opc = new XmlDocument();
            opc.Load(dir + "OpcConfig.xml");

            FileCloudServer.FileCloudServer cloud = new FileCloudServer.FileCloudServer(Port(param, "/NoteInfo/FileServiceInfo/SevPort"),
                Text(param, "/NoteInfo/FileServiceInfo/SevToken"));
            string user = Text(opc, "/OpcConfig/StartInfo/UserInfo/UserName");
            cloud.AddUser(user, "", Text(opc, "/OpcConfig/StartInfo/UserInfo/Password"));
            Console.WriteLine("file cloud: dispatch 127.0.0.1:{0}, business 127.0.0.1:{1}, user '{2}' of OpcConfig.xml", cloud.DispatchPort, cloud.BusinessPort, user);

            IotCardServer.IotCardServer cards = new IotCardServer.IotCardServer(Port(param, "/NoteInfo/IotCardService/Port"));
            IotCardServer.IotCard card = new IotCardServer.IotCard { Iccid = "898" + id, CardNumber = "1440" + id.Substring(Math.Max(0, id.Length - 9)) };
            cards.AddCard(card);
            cards.AddDevice(id + password, card.Iccid);
            int iccidPort = cards.ListenIccidQuery(1801);
            Console.WriteLine("SIM-card service: 127.0.0.1:{0}, card ICCID {1}, number {2}; ICCID lookup by device 127.0.0.1:{3}", cards.Port, card.Iccid, card.CardNumber, iccidPort);

            // Type 0 is a V2.0 box (XNet), 1 a later one (MQTT), as the device list reads it.
            int type = version.TrimStart('V', 'v').StartsWith("2.0") ? 0 : 1;
            OnlineCheckServer.OnlineCheckServer online = new OnlineCheckServer.OnlineCheckServer(Port(param, "/NoteInfo/OnlineCheck/Port"));
            online.AddDevice(id, type, 1, password, "127.0.0.1", DateTime.Now, DateTime.Now);
            Console.WriteLine("online check: 127.0.0.1:{0}, device {1} online (type {2})", online.Port, id, type);

            FeedbackServer.FeedbackServer feedback = new FeedbackServer.FeedbackServer(Port(param, "/NoteInfo/FeedbackService/Port"));
            Console.WriteLine("feedback server: 127.0.0.1:{0}", feedback.Port);

            XNetService.XNetService xnet = new XNetService.XNetService(2323);
            xnet.AddDevice(id, password);
            // The version and kind registers (area SD) that a V2.0 connect reads: hardware, the three
            // software parts, and the box kind 1.
            ushort[] system = xnet.Registers(id, 0x83);
            string[] parts = version.TrimStart('V', 'v').Split('.');
            system[105] = 1;
            for (int i = 0; i < 3 && i < parts.Length; i++) system[106 + i] = Convert.ToUInt16(parts[i]);
            system[10] = 1;
            JObject newBox = JObject.Parse(File.ReadAllText(dir + "NewBox.json"));
            if (type == 0)
            {
                xnet.SetStreamObject(id, 1, 1, Encoding.GetEncoding("gb2312").GetBytes(newBox["StreamObject1"].ToString()));
                xnet.SetStreamObject(id, 1, 2, Encoding.GetEncoding("gb2312").GetBytes(newBox["StreamObject2"].ToString()));
            }
            Console.WriteLine("XNet service: 127.0.0.1:{0}, device {1}", xnet.Port, id);

            ABoxDevice.ModbusDevice modbus = new ABoxDevice.ModbusDevice(502);
            ABoxDevice.MqttDevice device = new ABoxDevice.MqttDevice(id, password, modbus) { SoftVersion = version, Iccid = card.Iccid };
            bool aiot = parts.Length > 2 && parts[2] == "10000";
            if (type != 0)
                foreach (JProperty section in ((JObject)newBox["DeviceParam"]).Properties())
                    if (aiot || (section.Name != "EdgeComputer" && section.Name != "Log")) device.Config.Add(section.Name, section.Value);
            string broker = Text(param, "/NoteInfo/MQTT/Host");
            int brokerPort = Port(param, "/NoteInfo/MQTT/ServicePort");
            device.ConnectBroker(broker, brokerPort);
            device.ListenLan(10000);
            ABoxDevice.FileService files = new ABoxDevice.FileService(IPAddress.Loopback, 10010);
            files.ConnectBroker(broker, brokerPort, id, password);
            Console.WriteLine("ABox device {0} ({1}): MQTT on {2}:{3}, Modbus TCP 127.0.0.1:{4}, LAN 127.0.0.1:10000, files 127.0.0.1:{5} and over MQTT",
                id, version, broker, brokerPort, modbus.Port, files.Port);

            Console.WriteLine("running; Ctrl+C stops");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        static string Text(XmlDocument doc, string path)
        {
            return doc.SelectSingleNode(path).InnerText;
        }

        static int Port(XmlDocument doc, string path)
        {
            return Convert.ToInt32(Text(doc, path));
        }
    }
}
