/*
 * Stand-in for the SIM-card (IoT card) service that BoxUser's IotCardClient talks to; for tests and
 * tries on 127.0.0.1 only. It answers from the cards the caller adds with AddCard.
 * One request a connection: the server sends 5 random bytes; the client sends a 16-byte header
 * (bytes 0-9 the 5 bytes scrambled as PeltaroEncode.ByteEncrypt does, byte 11 the request type,
 * bytes 12-15 the JSON length, int32 little-endian), then the UTF-8 JSON. The reply is a 6-byte tag
 * (bytes 2-5 the body length) and the JSON body.
 *   type 0 QueryCard: the cards whose ICCID or card number was asked for (unknown ones left out);
 *   type 1 QueryServerHost: this server's web address, app id and app key (body scrambled);
 *   type 2 ReviveNet: a known card is set to state 2 (normal) with a "成功" message; else an error.
 * ListenIccidQuery also answers the ICCID lookup by device (EmqQueryIccid, port 1801), any number
 * of requests a connection: [1][length int32 LE][1][data], where length counts the byte before the
 * data and data is "ID+password;..." with each byte inverted, XOR a key byte that follows it; the
 * reply is [length int32 LE][0][data] with data "ID+password:ICCID;..." for the devices added with
 * AddDevice (unknown ones left out), framed and inverted the same way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace IotCardServer
{
    /// <summary>A SIM card the service knows; flows in KB, as the client divides them by 1024.</summary>
    public class IotCard
    {
        public string Iccid { get; set; }
        public string CardNumber { get; set; }
        /// <summary>0 stock, 1 to activate, 2 normal, 3 stopped, 4 cancelled, 5 other, 6 test</summary>
        public string State { get; set; } = "2";
        /// <summary>1 test, 2 silent, 3 formal period</summary>
        public string LifeCycle { get; set; } = "3";
        public string ActiveDate { get; set; } = DateTime.Now.ToString("yyyy-MM-dd");
        public string ExpiredDate { get; set; } = DateTime.Now.AddYears(1).ToString("yyyy-MM-dd");
        public string ApnStatus { get; set; } = "1";
        /// <summary>CM, CT or UN</summary>
        public string Operator { get; set; } = "CM";
        public double TotalFlow { get; set; } = 1024 * 1024;
        public double UsedFlow { get; set; }
        public double FlowUsage { get; set; }
    }

    public class IotCardServer : IDisposable
    {
        readonly TcpListener listener;
        readonly List<IotCard> cards = new List<IotCard>();
        readonly Dictionary<string, string> deviceIccids = new Dictionary<string, string>();
        TcpListener iccidListener;
        readonly Random random = new Random();
        volatile bool stopped;

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }
        /// <summary>The web address QueryServerHost hands out (the SIM-card pages lie under it).</summary>
        public string Address { get { return "http://127.0.0.1:" + Port; } }
        public string AppId { get; } = Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>32 characters: the client takes the AES key and IV from it.</summary>
        public string AppKey { get; } = Guid.NewGuid().ToString("N");

        /// <param name="port">0 picks a free port</param>
        public IotCardServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread t = new Thread(() => AcceptLoop(listener, Serve)) { IsBackground = true };
            t.Start();
        }

        /// <summary>Answers the ICCID lookup by device on 127.0.0.1:port; returns the port (0 picks a free one).</summary>
        public int ListenIccidQuery(int port)
        {
            iccidListener = new TcpListener(IPAddress.Loopback, port);
            iccidListener.Start();
            new Thread(() => AcceptLoop(iccidListener, ServeIccid)) { IsBackground = true }.Start();
            return ((IPEndPoint)iccidListener.LocalEndpoint).Port;
        }

        /// <summary>Links a device's ID + password to the ICCID of its card, for the lookup by device.</summary>
        public void AddDevice(string idPassword, string iccid)
        {
            lock (cards) deviceIccids[idPassword] = iccid;
        }

        public void AddCard(IotCard card)
        {
            lock (cards) cards.Add(card);
        }

        IotCard FindCard(string id)
        {
            lock (cards)
                return cards.Find(c => c.Iccid == id || c.CardNumber == id);
        }

        void AcceptLoop(TcpListener from, Action<TcpClient> serve)
        {
            while (!stopped)
            {
                TcpClient c;
                try { c = from.AcceptTcpClient(); }
                catch { return; }
                Thread h = new Thread(() => serve(c)) { IsBackground = true };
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
                    byte[] link = new byte[5];
                    lock (random) random.NextBytes(link);
                    ns.Write(link, 0, link.Length);
                    byte[] head = ReadExact(ns, 16);
                    byte[] check = Unscramble(head, 5);
                    for (int i = 0; i < link.Length; i++)
                        if (check[i] != link[i]) return;
                    JObject request = JObject.Parse(Encoding.UTF8.GetString(ReadExact(ns, BitConverter.ToInt32(head, 12))));
                    byte[] body;
                    switch (head[11])
                    {
                        case 0:
                            body = Encoding.UTF8.GetBytes(QueryCard(request).ToString());
                            break;
                        case 1:
                            JObject host = new JObject { ["Reply"] = "QueryServerHost", ["ServerHost"] = new JObject { ["Address"] = Address, ["AppId"] = AppId, ["AppKey"] = AppKey } };
                            body = Scramble(Encoding.UTF8.GetBytes(host.ToString()));
                            break;
                        case 2:
                            body = Encoding.UTF8.GetBytes(ReviveNet(request).ToString());
                            break;
                        default:
                            return;
                    }
                    byte[] reply = new byte[6 + body.Length];
                    reply[1] = head[11];
                    Array.Copy(BitConverter.GetBytes(body.Length), 0, reply, 2, 4);
                    Array.Copy(body, 0, reply, 6, body.Length);
                    ns.Write(reply, 0, reply.Length);
                }
                catch { }
            }
        }

        void ServeIccid(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream ns = client.GetStream();
                    while (!stopped)
                    {
                        byte[] head = ReadExact(ns, 5);
                        byte[] data = ReadExact(ns, BitConverter.ToInt32(head, 1));
                        byte key = data[data.Length - 1];
                        byte[] plain = new byte[data.Length - 2];
                        for (int i = 0; i < plain.Length; i++) plain[i] = (byte)~(data[1 + i] ^ key);
                        List<string> found = new List<string>();
                        lock (cards)
                            foreach (string device in Encoding.UTF8.GetString(plain).Split(';'))
                                if (deviceIccids.TryGetValue(device, out string iccid)) found.Add(device + ":" + iccid);
                        byte[] answer = Encoding.UTF8.GetBytes(string.Join(";", found));
                        byte[] reply = new byte[5 + answer.Length + 1];
                        Array.Copy(BitConverter.GetBytes(answer.Length + 2), 0, reply, 0, 4);
                        lock (random) key = (byte)random.Next(0, 255);
                        for (int i = 0; i < answer.Length; i++) reply[5 + i] = (byte)(~answer[i] ^ key);
                        reply[reply.Length - 1] = key;
                        ns.Write(reply, 0, reply.Length);
                    }
                }
                catch { }
            }
        }

        JObject QueryCard(JObject request)
        {
            JArray info = new JArray();
            foreach (JToken id in (JArray)request["Data"]["CardList"])
            {
                IotCard card = FindCard(id.ToString());
                if (card == null) continue;
                info.Add(new JObject
                {
                    ["QueryId"] = id.ToString(),
                    ["IsPeltaro"] = true,
                    ["iccid"] = card.Iccid,
                    ["msisdn"] = card.CardNumber,
                    ["msStatus"] = card.State,
                    ["cycle"] = card.LifeCycle,
                    ["activedate"] = card.ActiveDate,
                    ["expiredate"] = card.ExpiredDate,
                    ["apnstatus"] = card.ApnStatus,
                    ["yys"] = card.Operator,
                    ["pkgtotalflow"] = card.TotalFlow,
                    ["pkgusedflow"] = card.UsedFlow,
                    ["pkgleftflow"] = card.TotalFlow - card.UsedFlow,
                    ["flowusage"] = card.FlowUsage,
                });
            }
            return new JObject { ["Reply"] = "QueryCard", ["Data"] = new JObject { ["CardInfo"] = info } };
        }

        JObject ReviveNet(JObject request)
        {
            string number = (string)request["CardNumber"];
            IotCard card = FindCard(number);
            JObject data;
            if (card == null)
                data = new JObject { ["code"] = "404", ["msg"] = "卡号不存在", ["detail"] = "未找到卡号 " + number };
            else
            {
                lock (cards) card.State = "2";
                data = new JObject { ["code"] = "0", ["msg"] = "复机成功", ["detail"] = "" };
            }
            return new JObject { ["Reply"] = "ReviveNet", ["Data"] = data };
        }

        // PeltaroEncode's scrambling: each byte becomes a key byte and the inverted byte XOR that key
        static byte[] Scramble(byte[] source)
        {
            int seed = DateTime.Now.Millisecond;
            byte[] result = new byte[source.Length * 2];
            for (int i = 0; i < source.Length; i++)
            {
                byte key = (byte)(seed * 31 + i * 17 + 0x5A);
                result[2 * i] = key;
                result[2 * i + 1] = (byte)(~source[i] ^ key);
            }
            return result;
        }

        static byte[] Unscramble(byte[] source, int count)
        {
            byte[] result = new byte[count];
            for (int i = 0; i < count; i++)
                result[i] = (byte)~(source[2 * i + 1] ^ source[2 * i]);
            return result;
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
            try { iccidListener?.Stop(); } catch { }
        }
    }
}
