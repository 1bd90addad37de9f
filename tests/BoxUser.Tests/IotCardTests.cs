using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BoxUser.Business;
using BoxUser.Resource.Style.TreeViewStyle;
using Xunit;

namespace BoxUser.Tests
{
    /// <summary>
    /// The SIM-card pages' requests through IotCardClient / IotCardRead against the SIM-card
    /// service stand-in: card list by ICCID, server host of the web pages, reactivation, and the
    /// refresh of the user's devices through the ICCID lookup by device.
    /// </summary>
    public class IotCardTests : IDisposable
    {
        const string KnownIccid = "89860012345678901234";
        const string UnknownIccid = "89860099999999999999";
        readonly IotCardServer.IotCardServer server = new IotCardServer.IotCardServer(0);

        public IotCardTests()
        {
            server.AddCard(new IotCardServer.IotCard { Iccid = KnownIccid, CardNumber = "1440012345678", State = "3", TotalFlow = 2048, UsedFlow = 512 });
            IotCardClient.ServerHost = "127.0.0.1";
            IotCardClient.ServerPort = server.Port;
            IotCardRead.Init = null;
        }

        public void Dispose()
        {
            server.Dispose();
        }

        [Fact]
        public void CardListShowsTheKnownCardAndKeepsTheUnknownAsPlaceholder()
        {
            List<SimCardShow> list = IotCardRead.Init.QueryCardInfoById(new List<string> { KnownIccid, UnknownIccid });

            Assert.Equal(2, list.Count);
            SimCardShow known = list.Find(c => c.ICCID == KnownIccid);
            Assert.Equal("是", known.PeltaroCard);
            Assert.Equal("1440012345678", known.CardNumber);
            Assert.Equal("停机", known.Statue);
            Assert.Equal("1.50 M", known.PkgLeftFlow);
            SimCardShow unknown = list.Find(c => c.ICCID == UnknownIccid);
            Assert.Equal("否", unknown.PeltaroCard);
            Assert.Equal("--", unknown.Statue);
        }

        [Fact]
        public void RefreshFindsADevicesCardThroughItsIccid()
        {
            server.AddDevice("10000000000000001pw01", KnownIccid);
            EmqQueryIccid._queryhost = "127.0.0.1";
            EmqQueryIccid.QueryPort = server.ListenIccidQuery(0);
            UserDoc.Init = new UserDoc();
            DevListMode team = new DevListMode { IsTeam = true, TeamName = "Line1", DeviceList = new ObservableCollection<DevListMode>() };
            team.DeviceList.Add(new DevListMode { DevID = "10000000000000001", DevName = "Pump", DevPassWord = "pw01" });
            team.DeviceList.Add(new DevListMode { DevID = "10000000000000002", DevName = "Fan", DevPassWord = "pw02" });
            UserDoc.Init.DefaultList.Add(team);

            IotCardRead.Init.RefreshCardInfo();

            // a device without a card shows as such; a device given with its own ICCID shows once
            SimCardShow fan = Assert.Single(IotCardRead.Init.QueryCardInfoById(new List<string> { "10000000000000002" }));
            Assert.Equal("Fan", fan.BoxName);
            Assert.Equal("否", fan.PeltaroCard);
            SimCardShow pump = Assert.Single(IotCardRead.Init.QueryCardInfoById(new List<string> { "10000000000000001", KnownIccid }));
            Assert.Equal("Pump", pump.BoxName);
            Assert.Equal("1440012345678", pump.CardNumber);
        }

        [Fact]
        public void ReviveSetsAKnownCardNormalAndRefusesAnUnknownOne()
        {
            IotCardClient.ReviveIotCard("1440012345678");
            Assert.Equal("2", IotCardClient.QueryCardInfo(new HashSet<string> { KnownIccid })[KnownIccid].State);

            Exception ex = Assert.ThrowsAny<Exception>(() => IotCardClient.ReviveIotCard("1440000000000"));
            Assert.Contains("复机命令执行失败", ex.Message);
        }

        [Fact]
        public void ServerHostGivesTheWebAddressAndAppKeys()
        {
            string address = null, appid = null, appkey = null;
            IotCardClient.QueryServerInfo(ref address, ref appid, ref appkey);

            Assert.Equal(server.Address, address);
            Assert.Equal(server.AppId, appid);
            Assert.Equal(server.AppKey, appkey);
        }
    }
}
