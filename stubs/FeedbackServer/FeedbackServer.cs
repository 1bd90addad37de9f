/*
 * Stand-in for the maker's feedback server that SuggesReport (BoxUser, BoxV2_02) sends the
 * Suggestion window's report to; for tests and tries on 127.0.0.1 only. One report a connection,
 * framed as the window builds it: XML length (int32 little-endian), UTF-8 XML, attachment length,
 * attachment. It keeps each report whose XML reads (its XML and attachment) and answers "OK";
 * a frame it cannot read is answered with the error text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace FeedbackServer
{
    public class FeedbackReport
    {
        public string Xml { get; set; }
        public byte[] Attachment { get; set; }
    }

    public class FeedbackServer : IDisposable
    {
        // the window accepts attachments up to 10 MB
        const int MaxLength = 10 * 1024 * 1024;
        readonly TcpListener listener;
        readonly List<FeedbackReport> reports = new List<FeedbackReport>();
        volatile bool stopped;

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        /// <summary>The reports kept so far, oldest first.</summary>
        public List<FeedbackReport> Reports
        {
            get { lock (reports) return new List<FeedbackReport>(reports); }
        }

        /// <param name="port">0 picks a free port</param>
        public FeedbackServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread t = new Thread(AcceptLoop) { IsBackground = true };
            t.Start();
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
                    string answer;
                    try
                    {
                        string xml = Encoding.UTF8.GetString(ReadPart(ns));
                        byte[] attachment = ReadPart(ns);
                        new XmlDocument().LoadXml(xml);
                        lock (reports)
                            reports.Add(new FeedbackReport { Xml = xml, Attachment = attachment });
                        answer = "OK";
                    }
                    catch (Exception ex)
                    {
                        answer = "Error: " + ex.Message;
                    }
                    byte[] reply = Encoding.UTF8.GetBytes(answer);
                    ns.Write(reply, 0, reply.Length);
                }
                catch { }
            }
        }

        static byte[] ReadPart(NetworkStream ns)
        {
            int length = BitConverter.ToInt32(ReadExact(ns, 4), 0);
            if (length < 0 || length > MaxLength) throw new InvalidDataException("bad length " + length);
            return ReadExact(ns, length);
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
