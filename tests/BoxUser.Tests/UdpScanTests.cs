using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BoxUser.Business.ConfigDoc;
using Xunit;

namespace BoxUser.Tests
{
    /// <summary>
    /// LAN scan: GetLocalList collects the replies that boxes send to UDP 62255.
    /// </summary>
    public class UdpScanTests
    {
        private static readonly byte[] Tag = { 0x58, 0x49, 0x4E, 0x4A, 0x45, 0x58, 0x53, 0x50 };

        private static byte[] BoxReply(string id, string softversion, int lengthdelta = 0)
        {
            string json = "{\"ABoxInfo\":{\"LocalName\":\"Box-" + id.Substring(15) + "\",\"ICCID\":\"8986\",\"DeviceType\":\"ABox\",\"Workmode\":\"LLWAP\",\"Priority\":\"1\","
                + "\"DeviceID\":\"" + id + "\",\"HardVersion\":\"H1\",\"SoftVersion\":\"" + softversion + "\",\"CustomerID\":\"C1\",\"CustomerVersion\":\"1\"}}";
            byte[] body = Encoding.UTF8.GetBytes(json);
            byte[] msg = new byte[12 + body.Length];
            msg[0] = 0x00; msg[1] = 0x02;
            Array.Copy(Tag, 0, msg, 2, 8);
            int len = body.Length + lengthdelta;
            msg[10] = (byte)(len >> 8); msg[11] = (byte)len;
            Array.Copy(body, 0, msg, 12, body.Length);
            return msg;
        }

        [Fact]
        public void RepliesAreParsedAndFiltered()
        {
            TestEnv.LoadParams();
            List<ABoxBase> found = null;
            Task<List<ABoxBase>> scan = Task.Run(() => UdpScan.Init.GetLocalList());
            using (UdpClient box = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                byte[] good = BoxReply("0123456789ABCDEF0", "V2.2.5");
                byte[] badlength = BoxReply("0123456789ABCDEF1", "V2.2.5", 1);
                byte[] notag = BoxReply("0123456789ABCDEF2", "V2.2.5");
                notag[2] = 0;
                // the scan binds its socket before broadcasting: repeat until it is surely
                // listening; repeats of one box are kept once
                for (int i = 0; i < 10 && !scan.IsCompleted; i++)
                {
                    box.Send(good, good.Length, "127.0.0.1", 62255);
                    box.Send(badlength, badlength.Length, "127.0.0.1", 62255);
                    box.Send(notag, notag.Length, "127.0.0.1", 62255);
                    Thread.Sleep(100);
                }
            }
            Assert.True(scan.Wait(5000), "scan did not end");
            found = scan.Result;
            ABoxBase abox = Assert.Single(found);
            Assert.Equal("0123456789ABCDEF0", abox.DeviceID);
            Assert.Equal("127.0.0.1", abox.DeviceIP);
            Assert.Equal("1", abox.BoxType);
            Assert.Equal("Box-F0", abox.LocalName);
            Assert.Equal("H1/V2.2.5", abox.VersionInfo);
            Assert.Equal(BoxUser.DeviceVersion.MQTT2_2_0, abox.ABoxDevType);
        }
    }
}
