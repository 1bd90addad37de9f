using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ABoxDevice;
using BoxV2_02.Business;
using BoxV2_02.Business.Communication.DevCom22;
using BoxV2_02.Business.ConfigDoc;
using uPLibrary.Networking.M2Mqtt.Messages;
using Xunit;

namespace BoxV2_02.Tests
{
    /// <summary>
    /// The gateway's files (the edge-computing configuration) through FileTransfer, over the
    /// broker or over the LAN on the box's port 10000.
    /// </summary>
    public class FileTransferTests : IDisposable
    {
        private const string FilePath = "peltaro/edgecomputer/configdata.json";
        private static readonly byte[] Content = Encoding.UTF8.GetBytes("{\"EdgeCompute\":[]}");
        private readonly FileTransfer transfer;
        private TcpListener box;

        public FileTransferTests()
        {
            Seed.Config("Line-3");
            AboxInfo21.Init.Basinfo.DeviceIP = "127.0.0.1";
            transfer = new FileTransfer();
        }

        public void Dispose()
        {
            GlbObj.Init.IsRemote = false;
            if (box != null) box.Stop();
            transfer.ComSocket.Close();
        }

        [Fact]
        public void ABrokerReplyAnswersItsRequest()
        {
            byte[] request = new byte[22];
            request[0] = 1;
            request[1] = 3;
            BitConverter.GetBytes(DateTime.Now.Ticks).CopyTo(request, 2);
            // the reply repeats the marker and the task number, with frame type 4 for a read
            byte[] reply = new byte[29];
            Array.Copy(request, reply, 10);
            reply[1] = 4;
            transfer.MqttTimeout = 500;
            transfer.ReciveMqttMsg(null, new MqttMsgPublishEventArgs(Seed.DeviceId + Seed.Password + "/FileManager/Reply", reply));
            Assert.Same(reply, transfer.WaitReciveMsg(request));
        }

        /// <summary>
        /// The box's side of a LAN read: the request, one packet [01 04][task][1][total][1][length]
        /// [op][status 0] holding [op][file length][file], then the 14-byte acknowledgment. The
        /// first answer is sent only after the given delay.
        /// </summary>
        private void StartBox(int firstDelay)
        {
            Seed.WhenPortFree(() => { box = new TcpListener(IPAddress.Loopback, 10000); box.Start(); });
            int delay = firstDelay;
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = box.AcceptTcpClient(); }
                    catch { return; }
                    new Thread(() =>
                    {
                        try
                        {
                            NetworkStream stream = client.GetStream();
                            while (true)
                            {
                                byte[] head = ModbusDevice.ReadExact(stream, 19);
                                ModbusDevice.ReadExact(stream, BitConverter.ToInt32(head, 15));
                                Thread.Sleep(Interlocked.Exchange(ref delay, 0));
                                byte[] payload = new[] { head[14] }.Concat(BitConverter.GetBytes(Content.Length)).Concat(Content).ToArray();
                                byte[] packet = new byte[24 + payload.Length];
                                packet[0] = 1;
                                packet[1] = 4;
                                Array.Copy(head, 2, packet, 2, 8);
                                packet[10] = 1;
                                BitConverter.GetBytes(payload.Length).CopyTo(packet, 12);
                                packet[16] = 1;
                                BitConverter.GetBytes(payload.Length).CopyTo(packet, 18);
                                packet[22] = head[14];
                                payload.CopyTo(packet, 24);
                                stream.Write(packet, 0, packet.Length);
                                ModbusDevice.ReadExact(stream, 14);
                            }
                        }
                        catch { client.Close(); }
                    }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        [Fact]
        public void ALanReadWorksAfterARefusedConnectAndALateReply()
        {
            GlbObj.Init.IsRemote = false;
            transfer.LanSocketTimeout = 300;
            Assert.ThrowsAny<Exception>(() => transfer.ReadFile(FilePath));

            // Mono restarts a receive's timeout when a collection interrupts it, so the late reply
            // comes ten timeouts after the request.
            StartBox(3000);
            Exception late = Assert.ThrowsAny<Exception>(() => transfer.ReadFile(FilePath));
            Assert.Equal("ErrorCode:50101", late.Message);
            Thread.Sleep(3000);
            Assert.Equal(Content, transfer.ReadFile(FilePath));
        }
    }
}
