/*
 * Stand-in for an ABox gateway's file service on TCP port 10010 (what the FileTransfer of 004 and
 * 005 talks to over the LAN) and, once ConnectBroker is called, over MQTT: each frame below is one
 * message, the client's on {ID}{pwd}/FileManager/Request, the gateway's on {ID}{pwd}/FileManager/Reply.
 * For tests and tries on 127.0.0.1 only. Files live in the Files map, by the path the client names,
 * whichever way they come. All numbers are little-endian.
 *   Write, chunk by chunk: [01 01][task u64][chunk count u16][payload length u32][chunk no u16]
 *     [chunk length u32][01][data]; each chunk is answered [01 02][task][chunk no u16][status 0]
 *     [error u16]. The joined payload is [01][path length u16][path][file length u32][file].
 *   Read: [01 03][request u64][largest chunk u32][kind: 02 file, 04 folder][content length u32]
 *     [02][path length u16][path]. The answer payload [kind][content length u32][content] goes
 *     out in chunks no longer than the client allows, each as [01 04][request][chunk count u16]
 *     [payload length u32][chunk no u16][chunk length u32][kind][result u16][data], and the next
 *     chunk waits for the client's 14-byte acknowledgment [01 05][request][chunk no u16][kind][00].
 *     A missing file or folder is answered by one empty chunk with result NotFound.
 *   A folder's content is {"FolderInfo":{"Folder":[names],"File":[{"Name","Size"}]}} of the paths
 *   stored under it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace ABoxDevice
{
    public class FileService : IDisposable
    {
        /// <summary>Result code of a read whose file or folder does not exist.</summary>
        public const ushort NotFound = 50104;

        /// <summary>The stored files by path.</summary>
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();

        readonly object sync = new object();
        readonly TcpListener listener;
        volatile bool stopped;
        MqttClient client;
        string topicHead;
        /// <summary>MQTT writes being joined and the chunks of MQTT reads not yet sent, by task number.</summary>
        readonly Dictionary<long, MemoryStream> mqttWrites = new Dictionary<long, MemoryStream>();
        readonly Dictionary<long, Queue<byte[]>> mqttReads = new Dictionary<long, Queue<byte[]>>();

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        /// <param name="port">10010 as the gateway has it, 0 picks a free port</param>
        public FileService(IPAddress address, int port)
        {
            listener = new TcpListener(address, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        void Accept()
        {
            while (!stopped)
            {
                TcpClient c;
                try { c = listener.AcceptTcpClient(); }
                catch { return; }
                new Thread(() => Serve(c)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient c)
        {
            using (c)
            {
                try
                {
                    NetworkStream ns = c.GetStream();
                    MemoryStream payload = null;
                    while (!stopped)
                    {
                        byte[] head = ModbusDevice.ReadExact(ns, 2);
                        if (head[0] != 0x01) return;
                        if (head[1] == 0x01)
                        {
                            byte[] rest = ModbusDevice.ReadExact(ns, 21);
                            byte[] data = ModbusDevice.ReadExact(ns, BitConverter.ToInt32(rest, 16));
                            if (BitConverter.ToUInt16(rest, 14) == 1) payload = new MemoryStream();
                            byte[] ack = WriteChunk(rest, data, payload);
                            ns.Write(ack, 0, ack.Length);
                        }
                        else if (head[1] == 0x03)
                        {
                            byte[] rest = ModbusDevice.ReadExact(ns, 17);
                            byte[] content = ModbusDevice.ReadExact(ns, BitConverter.ToInt32(rest, 13));
                            foreach (byte[] frame in AnswerRead(rest, content))
                            {
                                ns.Write(frame, 0, frame.Length);
                                if (BitConverter.ToUInt16(frame, 23) != 0) break;
                                ModbusDevice.ReadExact(ns, 14);
                            }
                        }
                        else return;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Connects to the broker and serves the same requests over MQTT for the box deviceId with
        /// password.
        /// </summary>
        public void ConnectBroker(string host, int port, string deviceId, string password)
        {
            topicHead = deviceId + password + "/FileManager/";
            client = new MqttClient(host, port, false, null, null, MqttSslProtocols.None);
            client.MqttMsgPublishReceived += OnMessage;
            client.Connect("abox-files-" + deviceId, "", "");
            client.Subscribe(new[] { topicHead + "Request" }, new[] { MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE });
        }

        void OnMessage(object sender, MqttMsgPublishEventArgs e)
        {
            byte[] m = e.Message;
            if (m.Length < 14 || m[0] != 0x01) return;
            long task = BitConverter.ToInt64(m, 2);
            byte[] reply = null;
            lock (mqttReads)
            {
                if (m[1] == 0x01 && m.Length >= 23)
                {
                    byte[] rest = m.Skip(2).Take(21).ToArray();
                    if (BitConverter.ToUInt16(rest, 14) == 1) mqttWrites[task] = new MemoryStream();
                    if (!mqttWrites.TryGetValue(task, out MemoryStream payload)) return;
                    reply = WriteChunk(rest, m.Skip(23).ToArray(), payload);
                    if (BitConverter.ToUInt16(rest, 14) == BitConverter.ToUInt16(rest, 8)) mqttWrites.Remove(task);
                }
                else if (m[1] == 0x03 && m.Length >= 19)
                {
                    Queue<byte[]> frames = new Queue<byte[]>(AnswerRead(m.Skip(2).Take(17).ToArray(), m.Skip(19).ToArray()));
                    reply = frames.Dequeue();
                    if (frames.Count > 0) mqttReads[task] = frames;
                }
                else if (m[1] == 0x05 && mqttReads.TryGetValue(task, out Queue<byte[]> left))
                {
                    reply = left.Dequeue();
                    if (left.Count == 0) mqttReads.Remove(task);
                }
            }
            if (reply != null) client.Publish(topicHead + "Reply", reply, MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
        }

        /// <summary>
        /// Adds one write chunk ([task][chunk count][payload length][chunk no][chunk length][01])
        /// to payload, stores the file after the last one and gives the acknowledgment.
        /// </summary>
        byte[] WriteChunk(byte[] rest, byte[] data, MemoryStream payload)
        {
            payload.Write(data, 0, data.Length);
            if (BitConverter.ToUInt16(rest, 14) == BitConverter.ToUInt16(rest, 8)) StoreWrite(payload.ToArray());
            byte[] ack = new byte[15];
            ack[0] = 0x01; ack[1] = 0x02;
            Array.Copy(rest, 0, ack, 2, 8);
            ack[10] = rest[14]; ack[11] = rest[15];
            return ack;
        }

        void StoreWrite(byte[] payload)
        {
            int pathLen = BitConverter.ToUInt16(payload, 1);
            string path = Encoding.UTF8.GetString(payload, 3, pathLen);
            int fileLen = BitConverter.ToInt32(payload, 3 + pathLen);
            byte[] file = new byte[fileLen];
            Array.Copy(payload, 7 + pathLen, file, 0, fileLen);
            lock (sync) Files[path] = file;
        }

        byte[] FileOf(string path)
        {
            lock (sync) return Files.TryGetValue(path, out byte[] f) ? f : null;
        }

        byte[] Folder(string path)
        {
            string prefix = path.TrimEnd('/') + "/";
            var folders = new SortedSet<string>();
            var files = new JArray();
            lock (sync)
            {
                foreach (var kv in Files.Where(f => f.Key.StartsWith(prefix)).OrderBy(f => f.Key))
                {
                    string rest = kv.Key.Substring(prefix.Length);
                    int slash = rest.IndexOf('/');
                    if (slash >= 0) folders.Add(rest.Substring(0, slash));
                    else files.Add(new JObject(new JProperty("Name", rest), new JProperty("Size", kv.Value.Length)));
                }
            }
            if (folders.Count == 0 && files.Count == 0) return null;
            JObject info = new JObject(new JProperty("FolderInfo", new JObject(
                new JProperty("Folder", new JArray(folders)), new JProperty("File", files))));
            return Encoding.UTF8.GetBytes(info.ToString());
        }

        /// <summary>
        /// The answer chunks of a read request ([request][largest chunk][kind][content length]
        /// followed by content); a missing file or folder gives one empty chunk with NotFound.
        /// </summary>
        List<byte[]> AnswerRead(byte[] request, byte[] requestContent)
        {
            int maxChunk = BitConverter.ToInt32(request, 8);
            byte kind = request[12];
            string path = Encoding.UTF8.GetString(requestContent, 3, BitConverter.ToUInt16(requestContent, 1));
            byte[] content = kind == 0x04 ? Folder(path) : FileOf(path);
            var frames = new List<byte[]>();
            byte[] payload = new byte[0];
            ushort result = NotFound;
            if (content != null)
            {
                result = 0;
                payload = new byte[5 + content.Length];
                payload[0] = kind;
                Array.Copy(BitConverter.GetBytes(content.Length), 0, payload, 1, 4);
                Array.Copy(content, 0, payload, 5, content.Length);
            }
            int count = Math.Max(1, (payload.Length + maxChunk - 1) / maxChunk);
            for (int no = 1; no <= count; no++)
            {
                int offset = (no - 1) * maxChunk;
                int len = Math.Min(maxChunk, payload.Length - offset);
                byte[] frame = new byte[25 + len];
                frame[0] = 0x01; frame[1] = 0x04;
                Array.Copy(request, 0, frame, 2, 8);
                Array.Copy(BitConverter.GetBytes((ushort)count), 0, frame, 10, 2);
                Array.Copy(BitConverter.GetBytes(payload.Length), 0, frame, 12, 4);
                Array.Copy(BitConverter.GetBytes((ushort)no), 0, frame, 16, 2);
                Array.Copy(BitConverter.GetBytes(len), 0, frame, 18, 4);
                frame[22] = kind;
                Array.Copy(BitConverter.GetBytes(result), 0, frame, 23, 2);
                Array.Copy(payload, offset, frame, 25, len);
                frames.Add(frame);
            }
            return frames;
        }

        public void Dispose()
        {
            stopped = true;
            try { listener.Stop(); } catch { }
            try { if (client != null && client.IsConnected) client.Disconnect(); } catch { }
        }
    }
}
