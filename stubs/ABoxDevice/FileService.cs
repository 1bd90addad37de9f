/*
 * Stand-in for an ABox gateway's file service on TCP port 10010 (what SolvoTec's FileTransfer
 * talks to over the LAN), for tests and tries on 127.0.0.1 only. Files live in the Files map, by
 * the path the client names. All numbers are little-endian.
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
                        byte[] head = ReadExact(ns, 2);
                        if (head[0] != 0x01) return;
                        if (head[1] == 0x01)
                        {
                            byte[] rest = ReadExact(ns, 21);
                            int count = BitConverter.ToUInt16(rest, 8);
                            int chunkNo = BitConverter.ToUInt16(rest, 14);
                            int chunkLen = BitConverter.ToInt32(rest, 16);
                            byte[] data = ReadExact(ns, chunkLen);
                            if (chunkNo == 1) payload = new MemoryStream();
                            payload.Write(data, 0, data.Length);
                            byte[] ack = new byte[15];
                            ack[0] = 0x01; ack[1] = 0x02;
                            Array.Copy(rest, 0, ack, 2, 8);
                            ack[10] = rest[14]; ack[11] = rest[15];
                            if (chunkNo == count) StoreWrite(payload.ToArray());
                            ns.Write(ack, 0, ack.Length);
                        }
                        else if (head[1] == 0x03)
                        {
                            byte[] rest = ReadExact(ns, 17);
                            int maxChunk = BitConverter.ToInt32(rest, 8);
                            byte kind = rest[12];
                            byte[] content = ReadExact(ns, BitConverter.ToInt32(rest, 13));
                            string path = Encoding.UTF8.GetString(content, 3, BitConverter.ToUInt16(content, 1));
                            byte[] found = kind == 0x04 ? Folder(path) : FileOf(path);
                            AnswerRead(ns, rest, kind, maxChunk, found);
                        }
                        else return;
                    }
                }
                catch { }
            }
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

        void AnswerRead(NetworkStream ns, byte[] request, byte kind, int maxChunk, byte[] content)
        {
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
                ns.Write(frame, 0, frame.Length);
                if (result != 0) return;
                ReadExact(ns, 14);
            }
        }

        static byte[] ReadExact(Stream s, int n)
        {
            byte[] buf = new byte[n];
            int got = 0;
            while (got < n)
            {
                int r = s.Read(buf, got, n - got);
                if (r <= 0) throw new IOException("closed");
                got += r;
            }
            return buf;
        }

        public void Dispose()
        {
            stopped = true;
            try { listener.Stop(); } catch { }
        }
    }
}
