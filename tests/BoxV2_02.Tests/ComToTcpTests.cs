using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using BoxV2_02.Business.VirtualTrans;
using Xunit;

namespace BoxV2_02.Tests
{
    /// <summary>
    /// ComToTcp against a listener on 127.0.0.1 that stands for the device's serial channel. No
    /// serial port opens here, so Start connects and then fails at the port, and a serial frame
    /// is handed to the frame event that the port would raise.
    /// </summary>
    public class ComToTcpTests
    {
        [Fact]
        public void RetriedStartSendsEachSerialFrameOnce()
        {
            TcpListener device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
            ComToTcp link = new ComToTcp();
            try
            {
                int port = ((IPEndPoint)device.LocalEndpoint).Port;
                Assert.ThrowsAny<Exception>(() => link.Start("COM210", "127.0.0.1", port, 0));
                Assert.ThrowsAny<Exception>(() => link.Start("COM210", "127.0.0.1", port, 0));
                using (Socket conn = device.AcceptSocket())
                {
                    FieldInfo serial = typeof(ComToTcp).GetField("SerialObj", BindingFlags.NonPublic | BindingFlags.Instance);
                    ((SerialCom)serial.GetValue(link)).MyReciveEvent(new byte[] { 1, 2, 3 });
                    conn.ReceiveTimeout = 1000;
                    byte[] buf = new byte[16];
                    int got = 0;
                    try
                    {
                        int n;
                        while ((n = conn.Receive(buf, got, buf.Length - got, SocketFlags.None)) > 0) got += n;
                    }
                    catch (SocketException) { }
                    Assert.Equal(3, got);
                }
            }
            finally
            {
                link.Dispose();
                device.Stop();
            }
        }
    }
}
