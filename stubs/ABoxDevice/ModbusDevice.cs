/*
 * Stand-in for an ABox gateway's Modbus TCP side (what BasePublicLib.Comm.MTcpExtend, ModbusTcp and
 * PeltaroMTcp talk to on port 502); for tests and tries on 127.0.0.1 only, on the port the caller
 * gives. It keeps its memory in public arrays the tests can seed and check. MBAP header, any unit.
 *   Standard: 1 read coils, 2 read discrete inputs, 3 read holding, 4 read input registers,
 *             15 write coils, 16 write registers (16-bit address and count).
 *   Custom:   0x1E read bits, 0x20 read words: [fn][area][addr u24 BE][count u16 BE];
 *             0x1F / 0x21 writes add [byte count][data]. Area is the XNetType value, bits below 0x80.
 * Registers are big-endian on the wire. A request past the end of an area gets exception 2, an
 * unknown function exception 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ABoxDevice
{
    public class ModbusDevice : IDisposable
    {
        /// <summary>Size of every area; addresses from here on answer exception 2.</summary>
        public const int AreaSize = 10000;

        public readonly bool[] Coils = new bool[AreaSize];
        public readonly bool[] DiscreteInputs = new bool[AreaSize];
        public readonly ushort[] HoldingRegisters = new ushort[AreaSize];
        public readonly ushort[] InputRegisters = new ushort[AreaSize];

        readonly Dictionary<byte, bool[]> bitAreas = new Dictionary<byte, bool[]>();
        readonly Dictionary<byte, ushort[]> wordAreas = new Dictionary<byte, ushort[]>();
        readonly object sync = new object();
        readonly TcpListener listener;
        readonly List<TcpClient> clients = new List<TcpClient>();
        volatile bool stopped;

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        /// <param name="port">0 picks a free port</param>
        public ModbusDevice(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread t = new Thread(AcceptLoop) { IsBackground = true };
            t.Start();
        }

        /// <summary>The bit area of an XNetType value below 0x80 (custom functions 0x1E/0x1F).</summary>
        public bool[] BitArea(byte area)
        {
            lock (sync)
            {
                if (!bitAreas.TryGetValue(area, out bool[] b)) bitAreas[area] = b = new bool[AreaSize];
                return b;
            }
        }

        /// <summary>The word area of an XNetType value from 0x80 up (custom functions 0x20/0x21).</summary>
        public ushort[] WordArea(byte area)
        {
            lock (sync)
            {
                if (!wordAreas.TryGetValue(area, out ushort[] w)) wordAreas[area] = w = new ushort[AreaSize];
                return w;
            }
        }

        void AcceptLoop()
        {
            while (!stopped)
            {
                TcpClient c;
                try { c = listener.AcceptTcpClient(); }
                catch { return; }
                lock (clients) clients.Add(c);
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
                    NetworkStream ns = client.GetStream();
                    while (!stopped)
                    {
                        byte[] mbap = ReadExact(ns, 6);
                        byte[] pdu = ReadExact(ns, (mbap[4] << 8) | mbap[5]);
                        byte[] reply;
                        try { reply = Handle(pdu); }
                        catch (ModbusException ex) { reply = new byte[] { pdu[0], (byte)(pdu[1] | 0x80), ex.Code }; }
                        byte[] frame = new byte[6 + reply.Length];
                        frame[0] = mbap[0];
                        frame[1] = mbap[1];
                        frame[4] = (byte)(reply.Length >> 8);
                        frame[5] = (byte)reply.Length;
                        Array.Copy(reply, 0, frame, 6, reply.Length);
                        ns.Write(frame, 0, frame.Length);
                    }
                }
                catch { }
            }
        }

        class ModbusException : Exception
        {
            public readonly byte Code;
            public ModbusException(byte code) { Code = code; }
        }

        /// <summary>pdu[0] is the unit id, pdu[1] the function; returns the reply from the unit id on.</summary>
        byte[] Handle(byte[] pdu)
        {
            byte unit = pdu[0];
            byte fn = pdu[1];
            lock (sync)
            {
                switch (fn)
                {
                    case 1: return ReadBits(unit, fn, Coils, U16(pdu, 2), U16(pdu, 4));
                    case 2: return ReadBits(unit, fn, DiscreteInputs, U16(pdu, 2), U16(pdu, 4));
                    case 3: return ReadWords(unit, fn, HoldingRegisters, U16(pdu, 2), U16(pdu, 4));
                    case 4: return ReadWords(unit, fn, InputRegisters, U16(pdu, 2), U16(pdu, 4));
                    case 15:
                        WriteBits(Coils, U16(pdu, 2), U16(pdu, 4), pdu, 7);
                        return new byte[] { unit, fn, pdu[2], pdu[3], pdu[4], pdu[5] };
                    case 16:
                        WriteWords(HoldingRegisters, U16(pdu, 2), U16(pdu, 4), pdu, 7);
                        return new byte[] { unit, fn, pdu[2], pdu[3], pdu[4], pdu[5] };
                    case 0x1E:
                        if (pdu[2] >= 0x80) throw new ModbusException(1);
                        return ReadBits(unit, fn, BitArea(pdu[2]), U24(pdu, 3), U16(pdu, 6));
                    case 0x20:
                        if (pdu[2] < 0x80) throw new ModbusException(1);
                        return ReadWords(unit, fn, WordArea(pdu[2]), U24(pdu, 3), U16(pdu, 6));
                    case 0x1F:
                        if (pdu[2] >= 0x80) throw new ModbusException(1);
                        WriteBits(BitArea(pdu[2]), U24(pdu, 3), U16(pdu, 6), pdu, 9);
                        return Echo(pdu, 8);
                    case 0x21:
                        if (pdu[2] < 0x80) throw new ModbusException(1);
                        WriteWords(WordArea(pdu[2]), U24(pdu, 3), U16(pdu, 6), pdu, 9);
                        return Echo(pdu, 8);
                    default:
                        throw new ModbusException(1);
                }
            }
        }

        static void Check(int addr, int count)
        {
            if (count < 1) throw new ModbusException(3);
            if (addr + count > AreaSize) throw new ModbusException(2);
        }

        static byte[] ReadBits(byte unit, byte fn, bool[] area, int addr, int count)
        {
            Check(addr, count);
            byte[] r = new byte[3 + (count + 7) / 8];
            r[0] = unit; r[1] = fn; r[2] = (byte)(r.Length - 3);
            for (int i = 0; i < count; i++) if (area[addr + i]) r[3 + i / 8] |= (byte)(1 << (i % 8));
            return r;
        }

        static byte[] ReadWords(byte unit, byte fn, ushort[] area, int addr, int count)
        {
            Check(addr, count);
            byte[] r = new byte[3 + 2 * count];
            r[0] = unit; r[1] = fn; r[2] = (byte)(2 * count);
            for (int i = 0; i < count; i++) { r[3 + 2 * i] = (byte)(area[addr + i] >> 8); r[4 + 2 * i] = (byte)area[addr + i]; }
            return r;
        }

        static void WriteBits(bool[] area, int addr, int count, byte[] pdu, int data)
        {
            Check(addr, count);
            for (int i = 0; i < count; i++) area[addr + i] = ((pdu[data + i / 8] >> (i % 8)) & 1) == 1;
        }

        static void WriteWords(ushort[] area, int addr, int count, byte[] pdu, int data)
        {
            Check(addr, count);
            for (int i = 0; i < count; i++) area[addr + i] = (ushort)((pdu[data + 2 * i] << 8) | pdu[data + 2 * i + 1]);
        }

        static byte[] Echo(byte[] pdu, int len)
        {
            byte[] r = new byte[len];
            Array.Copy(pdu, r, len);
            return r;
        }

        static int U16(byte[] b, int at) { return (b[at] << 8) | b[at + 1]; }
        static int U24(byte[] b, int at) { return (b[at] << 16) | (b[at + 1] << 8) | b[at + 2]; }

        /// <summary>Reads exactly n bytes; throws when the other side closes first. The device's other links and the tests use it too.</summary>
        public static byte[] ReadExact(Stream ns, int n)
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
            lock (clients) foreach (TcpClient c in clients) { try { c.Close(); } catch { } }
        }
    }
}
