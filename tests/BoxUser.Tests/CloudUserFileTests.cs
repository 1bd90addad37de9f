using System;
using System.Collections.ObjectModel;
using System.Linq;
using BoxUser.Business;
using BoxUser.Resource.Style.TreeViewStyle;
using FileCloudClient;
using Xunit;

namespace BoxUser.Tests
{
    /// <summary>
    /// The user's device list kept in the file cloud, as the login window and the main window use
    /// it: log on, load (or create) the encrypted user file, add a group and a device, push, and
    /// read it back from another login.
    /// </summary>
    public class CloudUserFileTests : IDisposable
    {
        readonly string Token;
        readonly FileCloudServer.FileCloudServer server;

        public CloudUserFileTests()
        {
            // the token the program ships in OperationParam.xml
            TestEnv.LoadParams();
            Token = BasePublicLib.Data.ParamLoad.Init.FileCloudToken;
            server = new FileCloudServer.FileCloudServer(0, Token);
            server.AddUser("alice", "13800000001", "pwd123");
        }

        public void Dispose()
        {
            UserDoc.Init = null;
            server.Dispose();
        }

        /// <summary>
        /// The login window's steps after the user pressed Login (StartWindow.UserLogonDone).
        /// </summary>
        private UserDoc Logon(string name, string password)
        {
            FCMClient fcmclient = new FCMClient("127.0.0.1", server.DispatchPort, Token, name, password);
            string logonname; string contract;
            fcmclient.Logon(out logonname, out contract);
            UserDoc.Init = new UserDoc();
            UserDoc.Init.LoginName = logonname;
            UserDoc.Init.UserPassWord = password;
            UserDoc.Init.Contract = contract;
            UserDoc.Init.FileCloudObj = fcmclient;
            string errorinfo;
            if (!UserDoc.Init.GetUserInfoXml(out errorinfo))
            {
                // a user without a stored file gets a new one
                Assert.Contains("Error[0107]", errorinfo);
                UserDoc.Init = new UserDoc();
                UserDoc.Init.LoginName = logonname;
                UserDoc.Init.UserPassWord = password;
                UserDoc.Init.Contract = contract;
                UserDoc.Init.FileCloudObj = fcmclient;
                UserDoc.Init.SaveUserInfoXml();
            }
            return UserDoc.Init;
        }

        private string StoredMd5(UserDoc doc)
        {
            byte[] userarr; string stamp;
            doc.FileCloudObj.PullFile("UserInfoAes", out userarr, out stamp);
            return StringFormat.GetBytesMd5(userarr);
        }

        [Fact]
        public void CreatePushPullAndChangedElsewhere()
        {
            UserDoc first = Logon("alice", "pwd123");
            Assert.Equal("13800000001", first.Contract);
            Assert.Single(first.DefaultList);

            // add a group and a device, as the main window does, and push
            DevListMode team = new DevListMode { IsTeam = true, TeamName = "Line1", IsExpand = true, DeviceList = new ObservableCollection<DevListMode>() };
            first.DefaultList.Add(team);
            team.DeviceList.Add(new DevListMode { DevID = "0123456789ABCDEF0", DevName = "Pump", DevPassWord = "12345678", IsCollect = true, DevRemark = "hall", IsOpenOpc = true });
            // names with markup characters are kept as text
            team.DeviceList.Add(new DevListMode { DevID = "0123456789ABCDEF1", DevName = "Pump & Fan", DevPassWord = "1<2&3", DevRemark = "<b>hall</b>" });
            first.Company = "A&B <Ltd>";
            first.SaveUserInfoXml();
            Assert.Equal(StoredMd5(first), first.UserfileMd5);

            // another login reads the same list
            UserDoc second = Logon("alice", "pwd123");
            Assert.NotSame(first, second);
            Assert.Equal(new[] { MLanguage.Switch("我的设备", "My Device"), "Line1" }, second.DefaultList.Select(x => x.TeamName).ToArray());
            DevListMode dev = second.LocatedItem("0123456789ABCDEF0");
            Assert.Equal("Pump", dev.DevName);
            Assert.Equal("12345678", dev.DevPassWord);
            Assert.True(dev.IsOpenOpc);
            Assert.Same(dev, Assert.Single(second.CollectList));
            Assert.Same(dev, Assert.Single(second.OpcDevList));
            Assert.Equal(first.UserfileMd5, second.UserfileMd5);
            Assert.Equal("A&B <Ltd>", second.Company);
            DevListMode marked = second.LocatedItem("0123456789ABCDEF1");
            Assert.Equal("Pump & Fan", marked.DevName);
            Assert.Equal("1<2&3", marked.DevPassWord);
            Assert.Equal("<b>hall</b>", marked.DevRemark);

            // the second login changes the list: the first one's MD5 no longer matches the stored
            // file, which is what CheckUserFileModify warns of before overwriting
            second.LocatedTeam("0123456789ABCDEF0").DeviceList.Clear();
            second.SaveUserInfoXml();
            Assert.Equal(second.UserfileMd5, StoredMd5(second));
            Assert.NotEqual(first.UserfileMd5, StoredMd5(first));
        }

        [Fact]
        public void WrongPasswordIsRefusedAtLogon()
        {
            FCMClient fcmclient = new FCMClient("127.0.0.1", server.DispatchPort, Token, "alice", "wrong1");
            string logonname, contract;
            Assert.ThrowsAny<Exception>(() => fcmclient.Logon(out logonname, out contract));
        }
    }
}
