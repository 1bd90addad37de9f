using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using BoxUser.Business;
using BoxUser.Resource.Style.TreeViewStyle;
using Xunit;

namespace BoxUser.Tests
{
    /// <summary>
    /// The .xudl device list, as the user page exports and imports it: ObjectSaveExport encrypted
    /// with AESHelper into the file, read back through AESHelper.Decrypt and DevlistByImPort.
    /// </summary>
    public class UserFileExportImportTests
    {
        private static DevListMode Team(string name, params DevListMode[] devs)
        {
            return new DevListMode { IsTeam = true, TeamName = name, IsExpand = true, DeviceList = new ObservableCollection<DevListMode>(devs) };
        }

        private static DevListMode Dev(string id, string name, string pwd, bool collect)
        {
            return new DevListMode { DevID = id, DevName = name, DevPassWord = pwd, IsCollect = collect, DevRemark = "r-" + name };
        }

        [Fact]
        public void ExportedListImportsIntoAnotherProfile()
        {
            UserDoc source = new UserDoc();
            source.DefaultList.Add(Team("我的设备", Dev("0123456789ABCDEF0", "Pump", "pw1", true)));
            source.DefaultList.Add(Team("Line2", Dev("0123456789ABCDEF1", "Fan", "pw2", false), Dev("0123456789ABCDEF2", "Belt", "pw3", true)));
            string file = Path.Combine(Path.GetTempPath(), "p002-" + Guid.NewGuid().ToString("N") + ".xudl");
            try
            {
                File.WriteAllText(file, AESHelper.AesEncrypt(source.ObjectSaveExport().InnerXml));
                Assert.DoesNotContain("Pump", File.ReadAllText(file));

                UserDoc target = new UserDoc();
                target.DefaultList.Add(Team("Old", Dev("FFFFFFFFFFFFFFFFF", "Gone", "x", true)));
                XmlDocument xmlUserDoc = new XmlDocument();
                xmlUserDoc.XmlResolver = null;
                xmlUserDoc.LoadXml(AESHelper.Decrypt(File.ReadAllText(file)));
                target.DevlistByImPort(xmlUserDoc);

                Assert.Equal(2, target.DefaultList.Count);
                Assert.Equal("Line2", target.DefaultList[1].TeamName);
                Assert.Equal(new[] { "0123456789ABCDEF1", "0123456789ABCDEF2" }, new[] { target.DefaultList[1].DeviceList[0].DevID, target.DefaultList[1].DeviceList[1].DevID });
                Assert.Equal("pw3", target.LocatedItem("0123456789ABCDEF2").DevPassWord);
                Assert.Null(target.LocatedItem("FFFFFFFFFFFFFFFFF"));
                // the collect flags come back, and the collect list is rebuilt from them
                Assert.Equal(new[] { "0123456789ABCDEF0", "0123456789ABCDEF2" }, new[] { target.CollectList[0].DevID, target.CollectList[1].DevID });
                Assert.Equal(2, target.CollectList.Count);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ImportWithoutDefaultTeamPutsOneInFront()
        {
            UserDoc source = new UserDoc();
            source.DefaultList.Add(Team("Line1", Dev("0123456789ABCDEF1", "Pump & <Fan>", "1<2&3", false)));
            UserDoc target = new UserDoc();
            target.DevlistByImPort(source.ObjectSaveExport());
            Assert.Equal(2, target.DefaultList.Count);
            Assert.Equal(MLanguage.Switch("我的设备", "My Device"), target.DefaultList[0].TeamName);
            Assert.Empty(target.DefaultList[0].DeviceList);
            Assert.Equal("Line1", target.DefaultList[1].TeamName);
            // Names and passwords with markup characters come back as typed.
            DevListMode back = target.LocatedItem("0123456789ABCDEF1");
            Assert.Equal("Pump & <Fan>", back.DevName);
            Assert.Equal("1<2&3", back.DevPassWord);
            Assert.Equal("r-Pump & <Fan>", back.DevRemark);
        }

        [Fact]
        public void DamagedFileIsRefused()
        {
            string text = AESHelper.AesEncrypt(new UserDoc().ObjectSaveExport().InnerXml);
            // a file cut short no longer decrypts
            Assert.ThrowsAny<Exception>(() => AESHelper.Decrypt(text.Substring(0, text.Length - 8)));
            // a document without the device list is not imported
            XmlDocument other = new XmlDocument();
            other.LoadXml("<UserInfo><BaseInfo/></UserInfo>");
            Assert.Throws<NullReferenceException>(() => new UserDoc().DevlistByImPort(other));
        }
    }
}
