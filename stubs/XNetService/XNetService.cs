/*
 * Stand-in for the local XNet relay service (the program XNetClient.XNet talks to, by default on
 * 127.0.0.1:2323; XNet(ip, port) picks another port). For tests and tries on 127.0.0.1 only: it
 * relays nothing, it answers for the devices added with AddDevice, whose registers, coils, configs
 * and stream objects it keeps in memory; each device is an ABox (type 20, serial 3, model 0) at
 * 127.0.0.1 unless AddDevice is given another type and serial. Frames: 2-byte big-endian length,
 * then the payload; byte 0 of a request is the command, byte 0 of a reply the status (0 = OK).
 *   0x05 remote login: id (8 bytes) at 1..8, password at 51..58 (zero padded).
 *   0x22 remote access: id at 1..8, then net, station, op (1 read, 0x81 write), area, addr u24,
 *        count u16, data; 0x02 local access: the same without the id, on LocalDeviceId.
 *        Registers (area >= 0x80) travel low byte first; coils packed LSB first, reads answer
 *        [status][start bit 0][bits], writes carry [0][bits].
 *   0x07 find by id: port, id (8 bytes); 0x00 find by type: port, type, serial, model. Reply
 *        [status][type][serial][model][net u16][station u16][port]; on the remote port 0xF0 only a
 *        device logged on here is found, else status 4 (find timeout).
 *   0x21 remote config: id, 2 bytes, net u16, station u16, then rw (0 read, 1 write), type,
 *        port number when type is 1, data; 0x01 local config: the same without the id. A config
 *        is kept per type and port number; a read answers [status][data].
 *   0x23 remote stream object: id, 2 bytes, net, station, then op, class, number u24, offset u32,
 *        length u32; 0x03 local: the same without the id. Op 2 applies to write (length, then
 *        the length again and 32 bytes of public info), 20 writes a packet at offset, 1 applies
 *        to read ([status][length u32][public info]), 19 reads a packet ([status][data]). The two
 *        CRC bytes the client appends are dropped once the last packet is in, and so is an MD5
 *        header (16 bytes, the MD5 of the rest) that 2.1 gateways check in front of a config.
 *   0x81 / 0x82 set / release port; keep-alive 00 01 FF.
 * Status codes: 0x13 wrong password, 0x23 unknown device, 0x11 device not logged on here; a
 * config never written reads as 1, a stream object never written as 3.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace XNetService
{
    public class XNetService : IDisposable
    {
        class Device
        {
            public string Password;
            public byte Type = 20, Serial = 3, Model = 0;
            public ushort Net = 0x7F00, Station = 0x0001;
            public Dictionary<int, byte[]> Configs = new Dictionary<int, byte[]>();
            public Dictionary<uint, StreamObject> Objects = new Dictionary<uint, StreamObject>();
            public Dictionary<byte, ushort[]> Words = new Dictionary<byte, ushort[]>();
            public Dictionary<byte, bool[]> Bits = new Dictionary<byte, bool[]>();
        }

        class StreamObject
        {
            public byte[] PublicInfo = new byte[32];
            public byte[] Content;
            public byte[] Pending;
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
            AddDevice(id, password, 20, 3);
        }

        /// <summary>A device of another kind: type 1-4 is a PLC, 20 a box (serial 1 4GBox, 2 WBox, 3 ABox).</summary>
        public void AddDevice(string id, string password, byte type, byte serial)
        {
            lock (devices) devices[id] = new Device { Password = password, Type = type, Serial = serial };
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

        /// <summary>Sets what the device holds in stream object (class, number), as if written there.</summary>
        public void SetStreamObject(string id, byte cls, uint number, byte[] content)
        {
            lock (devices) devices[id].Objects[((uint)cls << 24) | number] = new StreamObject { Content = content };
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
                case 0x07:
                    lock (devices)
                    {
                        string id = IdOf(req, 2);
                        if (!devices.ContainsKey(id) || (req[1] == 0xF0 && !logged.Contains(id))) return new byte[] { 4 };
                        return Found(devices[id], req[1]);
                    }
                case 0x00:
                    lock (devices)
                    {
                        foreach (Device d in devices.Values)
                            if (d.Type == req[2] && d.Serial == req[3] && d.Model == req[4]) return Found(d, req[1]);
                        return new byte[] { 4 };
                    }
                case 0x21:
                case 0x22:
                case 0x23:
                    {
                        string id = IdOf(req, 1);
                        lock (devices) if (!devices.ContainsKey(id)) return new byte[] { 0x23 };
                        if (!logged.Contains(id)) return new byte[] { 0x11 };
                        return req[0] == 0x22 ? Access(id, req, 15) : req[0] == 0x21 ? Config(id, req, 15) : Stream(id, req, 15);
                    }
                case 0x01:
                case 0x02:
                case 0x03:
                    if (LocalDeviceId == null) return new byte[] { 0x01 };
                    return req[0] == 0x02 ? Access(LocalDeviceId, req, 5) : req[0] == 0x01 ? Config(LocalDeviceId, req, 5) : Stream(LocalDeviceId, req, 5);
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

        static byte[] Found(Device d, byte port)
        {
            return new byte[] { 0, d.Type, d.Serial, d.Model, (byte)(d.Net >> 8), (byte)d.Net, (byte)(d.Station >> 8), (byte)d.Station, port };
        }

        /// <summary>req[at] is read (0) or write (1), then the config type, its port number when the type is 1, data.</summary>
        byte[] Config(string id, byte[] req, int at)
        {
            int data = req[at + 1] == 1 ? at + 3 : at + 2;
            int key = (req[at + 1] << 8) | (req[at + 1] == 1 ? req[at + 2] : 0);
            lock (devices)
            {
                Dictionary<int, byte[]> configs = devices[id].Configs;
                if (req[at] == 1)
                {
                    byte[] kept = new byte[req.Length - data];
                    Array.Copy(req, data, kept, 0, kept.Length);
                    configs[key] = kept;
                    return new byte[] { 0 };
                }
                if (!configs.TryGetValue(key, out byte[] config)) return new byte[] { 1 };
                byte[] r = new byte[1 + config.Length];
                Array.Copy(config, 0, r, 1, config.Length);
                return r;
            }
        }

        /// <summary>req[at] is the op, then class, number u24, offset u32, length u32, and what the op carries.</summary>
        byte[] Stream(string id, byte[] req, int at)
        {
            uint key = ((uint)req[at + 1] << 24) | (uint)((req[at + 2] << 16) | (req[at + 3] << 8) | req[at + 4]);
            // an apply to read carries no offset and length
            int offset = req.Length < at + 13 ? 0 : (req[at + 5] << 24) | (req[at + 6] << 16) | (req[at + 7] << 8) | req[at + 8];
            int length = req.Length < at + 13 ? 0 : (req[at + 9] << 24) | (req[at + 10] << 16) | (req[at + 11] << 8) | req[at + 12];
            lock (devices)
            {
                Dictionary<uint, StreamObject> objects = devices[id].Objects;
                objects.TryGetValue(key, out StreamObject so);
                switch (req[at])
                {
                    case 2:
                        if (so == null) objects[key] = so = new StreamObject();
                        so.Pending = new byte[length];
                        Array.Copy(req, at + 17, so.PublicInfo, 0, 32);
                        return new byte[] { 0 };
                    case 20:
                        if (so == null || so.Pending == null || offset + length > so.Pending.Length) return new byte[] { 1 };
                        Array.Copy(req, at + 13, so.Pending, offset, length);
                        if (offset + length == so.Pending.Length)
                        {
                            so.Content = Kept(so.Pending);
                            so.Pending = null;
                        }
                        return new byte[] { 0 };
                    case 1:
                        if (so == null || so.Content == null) return new byte[] { 3 };
                        byte[] info = new byte[37];
                        int n = so.Content.Length;
                        info[1] = (byte)(n >> 24); info[2] = (byte)(n >> 16); info[3] = (byte)(n >> 8); info[4] = (byte)n;
                        Array.Copy(so.PublicInfo, 0, info, 5, 32);
                        return info;
                    case 19:
                        if (so == null || so.Content == null || offset + length > so.Content.Length) return new byte[] { 3 };
                        byte[] r = new byte[1 + length];
                        Array.Copy(so.Content, offset, r, 1, length);
                        return r;
                    default:
                        return new byte[] { 1 };
                }
            }
        }

        /// <summary>The written object without its two CRC bytes, and without an MD5 header of the rest.</summary>
        static byte[] Kept(byte[] written)
        {
            byte[] content = new byte[Math.Max(0, written.Length - 2)];
            Array.Copy(written, content, content.Length);
            if (content.Length < 16) return content;
            byte[] rest = new byte[content.Length - 16];
            Array.Copy(content, 16, rest, 0, rest.Length);
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(rest);
                for (int i = 0; i < 16; i++) if (hash[i] != content[i]) return content;
            }
            return rest;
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
