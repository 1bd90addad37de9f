/*
 * Stand-in for the device online-check server that OnlineCheckClient queries; for tests and tries
 * on 127.0.0.1 only. It answers from a device table the caller fills with AddDevice.
 * Frame: 8-byte header (0, serial u16 echoed, function 1, body length int32 little-endian), then
 * a body with the key byte appended (c = ~p ^ k). Request body {"QueryList":["ID",...]}; the
 * reply lists the known ids as ["ID",type,state,"pwd","ip","yyMMddHHmmss","yyMMddHHmmss"] rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace OnlineCheckServer
{
    public class OnlineCheckServer : IDisposable
    {
        readonly TcpListener listener;
        readonly Dictionary<string, string> devices = new Dictionary<string, string>();
        readonly Random random = new Random();
        volatile bool stopped;

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        /// <param name="port">0 picks a free port</param>
        public OnlineCheckServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread t = new Thread(AcceptLoop) { IsBackground = true };
            t.Start();
        }

        public void AddDevice(string id, int type, int state, string password, string loginIp, DateTime connectTime, DateTime lastOnTime)
        {
            lock (devices)
                devices[id] = string.Format("[\"{0}\",{1},{2},\"{3}\",\"{4}\",\"{5}\",\"{6}\"]", id, type, state, password, loginIp,
                    connectTime.ToString("yyMMddHHmmss"), lastOnTime.ToString("yyMMddHHmmss"));
        }

        void AcceptLoop()
        {
            while (!stopped)
            {
                TcpClient c;
                try { c = listener.AcceptTcpClient(); }
                catch { return; }
                Thread h = new Thread(() => Serve(c)) { IsBackground = true };
                h.Start();
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    client.ReceiveTimeout = 10000;
                    NetworkStream ns = client.GetStream();
                    while (!stopped)
                    {
                        byte[] head = ReadExact(ns, 8);
                        byte[] body = Decrypt(ReadExact(ns, BitConverter.ToInt32(head, 4)));
                        List<string> rows = new List<string>();
                        lock (devices)
                            foreach (Match m in Regex.Matches(Encoding.UTF8.GetString(body), "\"([^\"]*)\""))
                                if (m.Groups[1].Value != "QueryList" && devices.TryGetValue(m.Groups[1].Value, out string row))
                                    rows.Add(row);
                        byte[] reply = Encrypt(Encoding.UTF8.GetBytes("{\"DeviceList\":[" + string.Join(",", rows) + "]}"));
                        byte[] frame = new byte[8 + reply.Length];
                        frame[1] = head[1];
                        frame[2] = head[2];
                        frame[3] = 1;
                        Array.Copy(BitConverter.GetBytes(reply.Length), 0, frame, 4, 4);
                        Array.Copy(reply, 0, frame, 8, reply.Length);
                        ns.Write(frame, 0, frame.Length);
                    }
                }
                catch { }
            }
        }

        byte[] Encrypt(byte[] plain)
        {
            byte key = (byte)random.Next(0, 255);
            byte[] c = new byte[plain.Length + 1];
            for (int i = 0; i < plain.Length; i++) c[i] = (byte)(~plain[i] ^ key);
            c[plain.Length] = key;
            return c;
        }

        static byte[] Decrypt(byte[] cipher)
        {
            byte key = cipher[cipher.Length - 1];
            byte[] p = new byte[cipher.Length - 1];
            for (int i = 0; i < p.Length; i++) p[i] = (byte)~(cipher[i] ^ key);
            return p;
        }

        static byte[] ReadExact(NetworkStream ns, int n)
        {
            byte[] b = new byte[n];
            int got = 0;
            while (got < n)
            {
                int r = ns.Read(b, got, n - got);
                if (r <= 0) throw new IOException("closed");
                got += r;
            }
            return b;
        }

        public void Dispose()
        {
            stopped = true;
            try { listener.Stop(); } catch { }
        }
    }
}
