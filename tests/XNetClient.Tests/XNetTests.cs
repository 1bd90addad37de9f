using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using XNetClient;
using Xunit;

namespace XNetClient.Tests
{
    public class XNetTests : IDisposable
    {
        const string DevId = "100200150ABCD1234";
        readonly XNetService.XNetService service = new XNetService.XNetService(0);
        readonly XNet xnet;

        public XNetTests()
        {
            service.AddDevice(DevId, "pw1234");
            // "localhost" keeps XNet from trying to launch the Windows service program, which it
            // does only for the literal 127.0.0.1.
            xnet = Connect(service.Port);
        }

        /// <summary>
        /// XNet's constructor lists every process by name; under Mono that throws when a process
        /// ends during the listing, which other builds on this machine make likely, so retry.
        /// </summary>
        static XNet Connect(int port)
        {
            for (int i = 0; ; i++)
            {
                try { return new XNet("localhost", port); }
                catch (InvalidOperationException) when (i < 50) { System.Threading.Thread.Sleep(20); }
            }
        }

        public void Dispose()
        {
            xnet.CloseXNet();
            service.Dispose();
        }

        [Fact]
        public void RemoteLoginThenReadAndWriteRegisters()
        {
            service.Registers(DevId, (byte)XNetRegs.D)[10] = 0x1234;
            xnet.ButldRemoteLink(DevId, "pw1234", 1000);

            ushort[] read = new ushort[2];
            xnet.ReadRegs_Remote(DevId, XNetRegs.D, 10, read);
            Assert.Equal(new ushort[] { 0x1234, 0 }, read);

            xnet.WriteRegs_Remote(DevId, XNetRegs.D, 20, new ushort[] { 0xABCD, 7 });
            Assert.Equal(0xABCD, service.Registers(DevId, (byte)XNetRegs.D)[20]);
            Assert.Equal(7, service.Registers(DevId, (byte)XNetRegs.D)[21]);
        }

        /// <summary>
        /// The LAN search finds the box by its kind (CNetLan's call); the older boxes' config goes
        /// through the config commands, where a type-1 config also carries its port number.
        /// </summary>
        [Fact]
        public void FindByTypeAndConfigWrittenThenReadBack()
        {
            xnet.SetComPort(XNet.ComPortNo.UsbComPort);
            Assert.Equal("127.0.0.1", xnet.FindDevice(XNet.ComPortNo.UsbComPort, 20, 3, 0));

            xnet.ButldRemoteLink(DevId, "pw1234", 1000);
            byte[] config = System.Text.Encoding.UTF8.GetBytes("<Config/>");
            xnet.WriteConfig_Remote(DevId, 6, 0, config, config.Length);
            xnet.WriteConfig_Remote(DevId, 1, 2, new byte[] { 9 }, 1);
            Assert.Equal("<Config/>", System.Text.Encoding.UTF8.GetString(xnet.ReadConfig_Remote(DevId, 6, 0)).TrimEnd('\0'));
            Assert.Equal(9, xnet.ReadConfig_Remote(DevId, 1, 2)[0]);
        }

        /// <summary>
        /// A relay's reply may come in pieces: the length a byte at a time, the body in two parts.
        /// </summary>
        [Fact]
        public void FindByTypeWithReplyInPieces()
        {
            TcpListener relay = new TcpListener(IPAddress.Loopback, 0);
            relay.Start();
            new Thread(() =>
            {
                using (Socket s = relay.AcceptSocket())
                {
                    s.NoDelay = true;
                    s.Receive(new byte[7]);
                    byte[] reply = { 0, 9, 0, 20, 3, 0, 127, 0, 0, 1, 0x81 };
                    foreach (int[] part in new[] { new[] { 0, 1 }, new[] { 1, 1 }, new[] { 2, 4 }, new[] { 6, 5 } })
                    {
                        s.Send(reply, part[0], part[1], SocketFlags.None);
                        Thread.Sleep(50);
                    }
                }
            }) { IsBackground = true }.Start();

            XNet piecewise = Connect(((IPEndPoint)relay.LocalEndpoint).Port);
            try
            {
                Assert.Equal("127.0.0.1", piecewise.FindDevice(XNet.ComPortNo.UsbComPort, 20, 3, 0));
            }
            finally
            {
                piecewise.CloseXNet();
                relay.Stop();
            }
        }

        [Fact]
        public void RemoteLoginWithWrongPasswordRefused()
        {
            Language.IsChinese = false;
            Exception ex = Assert.Throws<Exception>(() => xnet.ButldRemoteLink(DevId, "bad", 1000));
            Assert.Equal("Password error.", ex.Message);
        }
    }
}
