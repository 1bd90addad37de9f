using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using BoxUser.Business;
using BoxUser.Resource.Style.TreeViewStyle;
using Xunit;

namespace BoxUser.Tests
{
    /// <summary>
    /// The main window's refresh thread marks the user's devices online or offline from the
    /// online-check server, through GlbObj.Init.OnlineCheckObj.
    /// </summary>
    public class OnlineCheckTests : IDisposable
    {
        readonly OnlineCheckServer.OnlineCheckServer server = new OnlineCheckServer.OnlineCheckServer(0);

        public void Dispose()
        {
            RfhThread.Init.StopDevRfThread();
            UserDoc.Init = null;
            server.Dispose();
        }

        private static bool WaitFor(Func<bool> cond, int ms)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < ms)
            {
                if (cond()) return true;
                Thread.Sleep(50);
            }
            return cond();
        }

        [Fact]
        public void TwoDevicesOneOnlineWithWrongPassword()
        {
            DateTime now = DateTime.Now;
            server.AddDevice("0123456789ABCDEF0", 1, 1, "11111111", "10.0.0.5", now, now);
            server.AddDevice("0123456789ABCDEF1", 1, 0, "22222222", "10.0.0.6", now, now);
            GlbObj.Init.OnlineCheckObj = new OnlineCheckClient.OnlineClient("127.0.0.1", server.Port);

            DevListMode online = new DevListMode { DevID = "0123456789ABCDEF0", DevName = "A", DevPassWord = "99999999" };
            DevListMode offline = new DevListMode { DevID = "0123456789ABCDEF1", DevName = "B", DevPassWord = "22222222", IsLine = true };
            UserDoc.Init = new UserDoc();
            UserDoc.Init.DefaultList.Add(new DevListMode { IsTeam = true, TeamName = "我的设备", DeviceList = new ObservableCollection<DevListMode> { online, offline } });

            RfhThread.Init.selectDevice = online;
            // the body of the refresh thread that the main window starts (StartDevRfThread
            // itself reports a start failure in a WPF message box, which Mono cannot load)
            Thread refresh = new Thread(RfhThread.Init.RefushDevStatue);
            refresh.IsBackground = true;
            refresh.Start();

            Assert.True(WaitFor(() => online.IsLine && !offline.IsLine, 3000), "online state not refreshed");
            Assert.Equal(1, RfhThread.Init.OnLineNum);
            Assert.Equal("10.0.0.5", online.OnLineInfo.LoginIP);
            // the selected device is then read; its stored password differs from the device's
            Assert.True(WaitFor(() => online.IsRead, 8000), "selected device not read");
            Assert.Equal(1, online.ErrorResult);
        }
    }
}
