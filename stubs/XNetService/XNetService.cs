/*
 * Stand-in for the local XNet relay service (the program XNetClient.XNet talks to, by default on
 * 127.0.0.1:2323; XNet(ip, port) picks another port). For tests and tries on 127.0.0.1 only: it
 * relays nothing, it answers for the devices added with AddDevice, whose registers and coils it
 * keeps in memory. Frames: 2-byte big-endian length, then the payload; byte 0 of a request is the
 * command, byte 0 of a reply the status (0 = OK).
 *   0x05 remote login: id (8 bytes) at 1..8, password at 51..58 (zero padded).
 *   0x22 remote access: id at 1..8, then net, station, op (1 read, 0x81 write), area, addr u24,
 *        count u16, data; 0x02 local access: the same without the id, on LocalDeviceId.
 *        Registers (area >= 0x80) travel low byte first; coils packed LSB first, reads answer
 *        [status][start bit 0][bits], writes carry [0][bits].
 *   0x81 / 0x82 set / release port; keep-alive 00 01 FF.
 * Status codes: 0x13 wrong password, 0x23 unknown device, 0x11 device not logged on here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace XNetService
{
    public class XNetService : IDisposable
    {
        class Device
        {
            public string Password;
            public Dictionary<byte, ushort[]> Words = new Dictionary<byte, ushort[]>();
            public Dictionary<byte, bool[]> Bits = new Dictionary<byte, bool[]>();
        }

        const int AreaSize = 65536;
        readonly TcpListener listener;
        readonly Dictionary<string, Device> devices = new Dictionary<string, Device>();
        volatile bool stopped;

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }
        /// <summary>The device a local (0x02) access goes to.</summary>
        public string LocalDeviceId { get; set; }

        /// <param name="port">2323 as the client's default, or 0 for a free port</param>
        public XNetService(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread t = new Thread(AcceptLoop) { IsBackground = true };
            t.Start();
        }

        public void AddDevice(string id, string password)
        {
            lock (devices) devices[id] = new Device { Password = password };
            if (LocalDeviceId == null) LocalDeviceId = id;
        }

        /// <summary>A device's register area (XNetRegs value), for seeding and checking.</summary>
        public ushort[] Registers(string id, byte area)
        {
            lock (devices)
            {
                Device d = devices[id];
                if (!d.Words.TryGetValue(area, out ushort[] w)) d.Words[area] = w = new ushort[AreaSize];
                return w;
            }
        }

        /// <summary>A device's coil area (XNetCoils value), for seeding and checking.</summary>
        public bool[] Coils(string id, byte area)
        {
            lock (devices)
            {
                Device d = devices[id];
                if (!d.Bits.TryGetValue(area, out bool[] b)) d.Bits[area] = b = new bool[AreaSize];
                return b;
            }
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
            HashSet<string> logged = new HashSet<string>();
            using (client)
            {
                try
                {
                    NetworkStream ns = client.GetStream();
                    while (!stopped)
                    {
                        byte[] head = ReadExact(ns, 2);
                        byte[] req = ReadExact(ns, (head[0] << 8) | head[1]);
                        byte[] reply = Handle(req, logged);
                        byte[] frame = new byte[reply.Length + 2];
                        frame[0] = (byte)(reply.Length >> 8);
                        frame[1] = (byte)reply.Length;
                        Array.Copy(reply, 0, frame, 2, reply.Length);
                        ns.Write(frame, 0, frame.Length);
                    }
                }
                catch { }
            }
        }

        byte[] Handle(byte[] req, HashSet<string> logged)
        {
            switch (req[0])
            {
                case 0xFF:
                case 0x81:
                case 0x82:
                    return new byte[] { 0 };
                case 0x05:
                    {
                        string id = IdOf(req, 1);
                        string pwd = Encoding.UTF8.GetString(req, 51, Math.Min(8, req.Length - 51)).TrimEnd('\0');
                        lock (devices)
                        {
                            if (!devices.TryGetValue(id, out Device d)) return new byte[] { 0x23 };
                            if (d.Password != pwd) return new byte[] { 0x13 };
                        }
                        logged.Add(id);
                        return new byte[] { 0 };
                    }
                case 0x22:
                    {
                        string id = IdOf(req, 1);
                        lock (devices) if (!devices.ContainsKey(id)) return new byte[] { 0x23 };
                        if (!logged.Contains(id)) return new byte[] { 0x11 };
                        return Access(id, req, 15);
                    }
                case 0x02:
                    if (LocalDeviceId == null) return new byte[] { 0x01 };
                    return Access(LocalDeviceId, req, 5);
                default:
                    return new byte[] { 0x01 };
            }
        }

        /// <summary>req[at] is the op, then area, addr u24, count u16, data.</summary>
        byte[] Access(string id, byte[] req, int at)
        {
            byte op = req[at];
            byte area = req[at + 1];
            int addr = (req[at + 2] << 16) | (req[at + 3] << 8) | req[at + 4];
            int count = (req[at + 5] << 8) | req[at + 6];
            int data = at + 7;
            if (addr + count > AreaSize) return new byte[] { 0x02 };
            lock (devices)
            {
                if (area >= 0x80)
                {
                    ushort[] w = Registers(id, area);
                    if (op == 0x81)
                    {
                        for (int i = 0; i < count; i++) w[addr + i] = (ushort)(req[data + 2 * i] | (req[data + 2 * i + 1] << 8));
                        return new byte[] { 0 };
                    }
                    byte[] r = new byte[1 + 2 * count];
                    for (int i = 0; i < count; i++) { r[1 + 2 * i] = (byte)w[addr + i]; r[2 + 2 * i] = (byte)(w[addr + i] >> 8); }
                    return r;
                }
                bool[] b = Coils(id, area);
                if (op == 0x81)
                {
                    for (int i = 0; i < count; i++) b[addr + i] = ((req[data + 1 + i / 8] >> (i % 8)) & 1) == 1;
                    return new byte[] { 0 };
                }
                byte[] rc = new byte[2 + (count + 7) / 8];
                for (int i = 0; i < count; i++) if (b[addr + i]) rc[2 + i / 8] |= (byte)(1 << (i % 8));
                return rc;
            }
        }

        /// <summary>Turns the 8 id bytes back into the 17-character device id.</summary>
        static string IdOf(byte[] b, int at)
        {
            return ((b[at] << 8) | b[at + 1]).ToString("D3") + b[at + 2].ToString("D3") + b[at + 3].ToString("D3")
                + ((b[at + 4] << 8) | b[at + 5]).ToString("X4") + ((b[at + 6] << 8) | b[at + 7]).ToString("D4");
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
