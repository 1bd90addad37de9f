using System;
using System.Text;
using FileCloudClient;
using Xunit;

namespace FileCloudClient.Tests
{
    public class FileCloudTests : IDisposable
    {
        const string Token = "tok123";
        readonly FileCloudServer.FileCloudServer server = new FileCloudServer.FileCloudServer(0, Token);

        public FileCloudTests()
        {
            server.AddUser("alice", "13800000001", "pwd123");
        }

        public void Dispose()
        {
            server.Dispose();
        }

        [Fact]
        public void LogonThenPushAndPullFile()
        {
            FCMClient client = new FCMClient("127.0.0.1", server.DispatchPort, Token, "alice", "pwd123");
            Assert.True(client.Logon());

            byte[] content = Encoding.UTF8.GetBytes("<UserConfig><Device ID=\"1\"/></UserConfig>");
            Assert.True(client.PushFile("user.cfg", content, out string pushStamp));
            Assert.True(client.PullFile("user.cfg", out byte[] pulled, out string pullStamp));

            Assert.Equal(content, pulled);
            Assert.Equal(pushStamp, pullStamp);
        }

        [Fact]
        public void RegisterWithVerifyCodeThenLogon()
        {
            FCMRegister register = new FCMRegister("127.0.0.1", server.DispatchPort, Token);
            Assert.True(register.Register("bob", "13900000002", "bobpwd"));
            string code = server.VerifyCodeOf("13900000002");

            Exception wrong = Assert.Throws<Exception>(() => register.RegisterVCode(code == "1111" ? "2222" : "1111"));
            Assert.Equal("验证码错误", wrong.Message);
            Assert.True(register.RegisterVCode(code));

            Assert.True(new FCMClient("127.0.0.1", server.DispatchPort, Token, "bob", "bobpwd").Logon());
        }

        [Fact]
        public void ChangePhoneWithCodesToOldAndNewPhoneThenLogonWithNewPhone()
        {
            FCMClient client = new FCMClient("127.0.0.1", server.DispatchPort, Token, "alice", "pwd123");
            Assert.True(client.ResetPhone("13700000003"));
            string oldCode = server.VerifyCodeOf("13800000001");

            Exception wrong = Assert.Throws<Exception>(() => client.ResetPhoneOldVCode("1111111"));
            Assert.Equal("验证码错误", wrong.Message);
            Assert.True(client.ResetPhoneOldVCode(oldCode));
            Assert.True(client.ResetPhoneNewVCode(server.VerifyCodeOf("13700000003")));

            Assert.True(client.Logon(out string name, out string phone));
            Assert.Equal("13700000003", phone);
            Assert.True(new FCMClient("127.0.0.1", server.DispatchPort, Token, "13700000003", "pwd123").Logon(out name, out phone));
            Assert.Equal("alice", name);
            Assert.Equal("13700000003", phone);
        }

        [Fact]
        public void DeleteAccountRemovesUserAndFilesOnlyWithTheCode()
        {
            FCMClient client = new FCMClient("127.0.0.1", server.DispatchPort, Token, "alice", "pwd123");
            Assert.True(client.PushFile("user.cfg", Encoding.UTF8.GetBytes("<UserConfig/>"), out string stamp));
            Assert.True(client.Logout());

            Exception wrong = Assert.Throws<Exception>(() => client.LogoutVCode("1111111"));
            Assert.Equal("验证码错误", wrong.Message);
            Assert.True(client.Logon());
            Assert.True(client.LogoutVCode(server.VerifyCodeOf("13800000001")));

            Exception gone = Assert.Throws<Exception>(() => new FCMClient("127.0.0.1", server.DispatchPort, Token, "alice", "pwd123"));
            Assert.Equal("用户不存在", gone.Message);
            server.AddUser("alice", "13800000001", "pwd123");
            Exception noFile = Assert.Throws<Exception>(() => new FCMClient("127.0.0.1", server.DispatchPort, Token, "alice", "pwd123").PullFile("user.cfg", out byte[] data, out stamp));
            Assert.StartsWith("Error[0107]", noFile.Message);
        }

        [Fact]
        public void WrongPasswordRefusedWithServerMessage()
        {
            FCMClient client = new FCMClient("127.0.0.1", server.DispatchPort, Token, "alice", "wrong1");
            Exception ex = Assert.Throws<Exception>(() => client.Logon());
            Assert.Equal("用户名或密码错误", ex.Message);
        }
    }
}
