using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BoxV2_02.Business.ConfigDoc;
using Xunit;

namespace BoxV2_02.Tests
{
    public class UdpScanTests
    {
        /// <summary>
        /// A gateway's scan reply: type 00 02, the signature, the JSON length, the JSON.
        /// </summary>
        private static byte[] Reply(string deviceId, int lengthFix)
        {
            string json = "{\"ABoxInfo\":{\"LocalName\":\"Pump\",\"ICCID\":\"\",\"DeviceType\":\"ABox-4G\",\"Workmode\":\"4G\",\"Priority\":\"1\","
                + "\"DeviceID\":\"" + deviceId + "\",\"HardVersion\":\"1\",\"SoftVersion\":\"V2.2.0\",\"CustomerID\":\"C1\",\"CustomerVersion\":\"1\"}}";
            byte[] body = Encoding.UTF8.GetBytes(json);
            byte[] frame = new byte[12 + body.Length];
            frame[1] = 0x02;
            Array.Copy(new byte[] { 0x58, 0x49, 0x4E, 0x4A, 0x45, 0x58, 0x53, 0x50 }, 0, frame, 2, 8);
            int len = body.Length + lengthFix;
            frame[10] = (byte)(len >> 8);
            frame[11] = (byte)len;
            Array.Copy(body, 0, frame, 12, body.Length);
            return frame;
        }

        [Fact]
        public void ScanReplyBecomesABoxAndABrokenOneIsSkipped()
        {
            Thread answer = new Thread(() =>
            {
                using (UdpClient device = new UdpClient("127.0.0.1", 62255))
                {
                    for (int i = 0; i < 6; i++)
                    {
                        Thread.Sleep(100);
                        byte[] good = Reply("ABCDEF12345678901", 0);
                        byte[] broken = Reply("BROKEN1234567890X", 5);
                        device.Send(good, good.Length);
                        device.Send(broken, broken.Length);
                    }
                }
            });
            answer.IsBackground = true;
            answer.Start();
            List<ABoxBase> boxes = new UdpScan().GetLocalList();
            ABoxBase box = Assert.Single(boxes);
            Assert.Equal("ABCDEF12345678901", box.DeviceID);
            Assert.Equal("127.0.0.1", box.DeviceIP);
            Assert.Equal("1", box.BoxType);
            Assert.Equal("ABox 4G", box.DevTypeStr);
            Assert.Equal("1/V2.2.0", box.VersionInfo);
        }
    }
}
