using System;
using System.Collections.Generic;
using OnlineCheckClient;
using Xunit;

namespace OnlineCheckClient.Tests
{
    public class OnlineClientTests : IDisposable
    {
        readonly OnlineCheckServer.OnlineCheckServer server = new OnlineCheckServer.OnlineCheckServer(0);

        public void Dispose()
        {
            server.Dispose();
        }

        [Fact]
        public void QueryTwoIdsOneUnknown()
        {
            DateTime connect = new DateTime(2024, 5, 6, 7, 8, 9);
            DateTime lastOn = new DateTime(2024, 5, 6, 10, 11, 12);
            server.AddDevice("00112233445566778", 5, 1, "devpwd", "10.0.0.9", connect, lastOn);

            OnlineClient client = new OnlineClient("127.0.0.1", server.Port);
            OnlineResult result = client.QueryOnlineInfo(new List<string> { "00112233445566778", "0011223344556677F" });

            Assert.True(result.IsSuccess, result.Message);
            DeviceInfo known = result.Content["00112233445566778"];
            Assert.Equal(1, known.State);
            Assert.Equal(5, known.Type);
            Assert.Equal("devpwd", known.Password);
            Assert.Equal("10.0.0.9", known.LoginIP);
            Assert.Equal(connect, known.ConnectTime);
            Assert.Equal(lastOn, known.LastOnTime);
            Assert.Equal(2, result.Content["0011223344556677F"].State);
        }

        /// <summary>
        /// The device list's auto refresh sends every saved ID; when none is a valid ID (or the list
        /// is empty) nothing goes to the server and each ID comes back without a record.
        /// </summary>
        [Fact]
        public void QueryWithNoValidIdGivesNoRecordEntries()
        {
            OnlineClient client = new OnlineClient("127.0.0.1", server.Port);
            OnlineResult result = client.QueryOnlineInfo(new List<string> { "box-1" });

            Assert.True(result.IsSuccess, result.Message);
            Assert.Equal(2, result.Content["box-1"].State);
        }
    }
}
