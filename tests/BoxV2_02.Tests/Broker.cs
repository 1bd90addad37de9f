using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BoxV2_02.Tests
{
    /// <summary>
    /// Debian's mosquitto on 127.0.0.1 at a free port, for the length of one test class.
    /// </summary>
    public sealed class Broker : IDisposable
    {
        private readonly Process process;
        private readonly string confPath;

        public int Port { get; }

        public Broker()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            confPath = Path.Combine(Path.GetTempPath(), "mosq-" + Port + ".conf");
            File.WriteAllText(confPath, "listener " + Port + " 127.0.0.1\nallow_anonymous true\n");
            process = Process.Start(new ProcessStartInfo("/usr/sbin/mosquitto", "-c " + confPath)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            DateTime start = DateTime.Now;
            while ((DateTime.Now - start).TotalSeconds < 5)
            {
                try
                {
                    using (TcpClient c = new TcpClient())
                    {
                        c.Connect(IPAddress.Loopback, Port);
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(50);
                }
            }
            throw new Exception("mosquitto did not start");
        }

        public void Dispose()
        {
            try { if (!process.HasExited) process.Kill(); } catch { }
            try { process.WaitForExit(2000); } catch { }
            try { File.Delete(confPath); } catch { }
        }
    }
}
