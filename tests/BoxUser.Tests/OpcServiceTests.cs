using System;
using System.Collections.Generic;
using System.IO;
using BoxUser.Business.OpcServer;
using Xunit;

namespace BoxUser.Tests
{
    /// <summary>
    /// The tool's side of the local OPC server: the settings file it writes before each start and
    /// the log text it shows.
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
