using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using BoxUser.Business;
using BoxUser.Business.OpcServer;
using Xunit;

namespace BoxUser.Tests
{
    /// <summary>
    /// The tool's side of the local OPC server: the settings file it writes before each start, the
    /// sign-in of the polling thread and the log text it shows.
    /// </summary>
    public class OpcServiceTests
    {
        [Fact]
        public void SignInWithAmpersandAndLessThanIsSavedAndReadBack()
        {
            TestEnv.LoadParams();
            string path = Path.Combine("modules", "OPCServer", "OpcConfig.xml");
            byte[] shipped = File.ReadAllBytes(path);
            try
            {
                // what StartOpcService does before it starts the server
                OpcConfigParam.Init.ReadConfigParam();
                OpcConfigParam.Init.UserName = "a<b";
                OpcConfigParam.Init.LoginPassword = "p&w";
                OpcConfigParam.Init.WriteConfigParam();

                OpcConfigParam read = new OpcConfigParam();
                read.ReadConfigParam();
                Assert.Equal("a<b", read.UserName);
                Assert.Equal("p&w", read.LoginPassword);
            }
            finally
            {
                File.WriteAllBytes(path, shipped);
            }
        }

        [Fact]
        public void SignInRefusedOnceIsTriedAgainOnANewLink()
        {
            TestEnv.LoadParams();
            UserDoc.Init = new UserDoc();
            UserDoc.Init.LoginName = "opcuser";
            UserDoc.Init.UserPassWord = "pw";
            TcpListener com = new TcpListener(IPAddress.Loopback, 0);
            TcpListener log = new TcpListener(IPAddress.Loopback, 0);
            com.Start();
            log.Start();
            OpcTask task = new OpcTask();
            task.OpcServiceInit();
            OpcConfigParam.Init.TcpComPort = ((IPEndPoint)com.LocalEndpoint).Port;
            OpcConfigParam.Init.TcpLogPort = ((IPEndPoint)log.LocalEndpoint).Port;
            // the polling thread looks for a process named ZenriFen
            string dir = Path.Combine(Path.GetTempPath(), "opcserver-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.Copy("/bin/sleep", Path.Combine(dir, "ZenriFen"));
            Process server = Process.Start(Path.Combine(dir, "ZenriFen"), "60");
            try
            {
                // the server is not ready yet: it refuses the first sign-in and keeps the link
                Socket first = Accept(com);
                Accept(log);
                Reply(first, "{\"ConnectHandshakeReply\":\"1\"}");
                Socket second = Accept(com);
                Reply(second, "{\"ConnectHandshakeReply\":\"0\",\"UserName\":\"opcuser\"}");
                Reply(Accept(log), "{\"ConnectHandshakeReply\":\"0\",\"UserName\":\"opcuser\"}");
                Assert.True(task.ServerInfo.IsHandShark);
            }
            finally
            {
                server.Kill();
                server.WaitForExit();
                task.OpcServiceDispose();
                com.Stop();
                log.Stop();
                UserDoc.Init = null;
                Directory.Delete(dir, true);
            }
        }

        private static Socket Accept(TcpListener listener)
        {
            Task<Socket> accept = listener.AcceptSocketAsync();
            Assert.True(accept.Wait(10000), "no connection");
            return accept.Result;
        }

        /// <summary>
        /// Reads one request frame and answers it with the same header and the given body.
        /// </summary>
        private static void Reply(Socket socket, string json)
        {
            byte[] header = new byte[16];
            for (int n = 0; n < 16; ) n += socket.Receive(header, n, 16 - n, SocketFlags.None);
            byte[] body = new byte[BitConverter.ToInt32(header, 12)];
            for (int n = 0; n < body.Length; ) n += socket.Receive(body, n, body.Length - n, SocketFlags.None);
            byte[] reply = Encoding.UTF8.GetBytes(json);
            Array.Copy(BitConverter.GetBytes(reply.Length), 0, header, 12, 4);
            socket.Send(header);
            socket.Send(reply);
        }

        [Fact]
        public void HistoryReadAgainAddsOnlyTheNewLines()
        {
            OpcServerInfo info = new OpcServerInfo();
            MsgLog a = new MsgLog(new DateTime(2024, 5, 1, 8, 0, 0), "server started");
            MsgLog b = new MsgLog(new DateTime(2024, 5, 1, 8, 0, 1), "box 1 online");
            MsgLog c = new MsgLog(new DateTime(2024, 5, 1, 8, 0, 2), "box 2 online");
            info.AddShowMsg(new List<MsgLog> { a, b });
            // after a reconnect the history comes again with one new line
            info.AddShowMsg(new List<MsgLog> { a, b, c });
            Assert.Equal(a.ShowInfoStr + b.ShowInfoStr + c.ShowInfoStr, info.ShowMsgStr);
        }
    }
}
