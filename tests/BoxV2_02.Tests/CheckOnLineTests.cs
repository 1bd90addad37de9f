using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using BoxV2_02.Business;
using Xunit;

namespace BoxV2_02.Tests
{
    /// <summary>
    /// The device list's refresh thread asks the online-check service over UDP through one
    /// UdpCheckOnLine, request after request.
    /// </summary>
    public class CheckOnLineTests
    {
        private readonly UdpClient service = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

        private string NextRequest(ref IPEndPoint client)
        {
            XmlDocument request = new XmlDocument();
            request.LoadXml(Encoding.UTF8.GetString(service.Receive(ref client)));
            return request.SelectSingleNode("/UdpServiceCmd/CmdNo").InnerText;
        }

        /// <summary>
        /// The reply carries its key in the last byte; with key 0xFF the JSON goes out unchanged.
        /// </summary>
        private void Reply(IPEndPoint client, string cmdNo)
        {
            string json = "{\"OnLineCheck\":{\"CmdNo\":\"" + cmdNo + "\",\"Code\":\"0\",\"Value\":[[\""
                + Seed.DeviceId + "\",\"" + Seed.Password + "\",\"1\",\"MQTT\"]]}}";
            byte[] reply = Encoding.UTF8.GetBytes(json).Concat(new byte[] { 0xFF }).ToArray();
            service.Send(reply, reply.Length, client);
        }

        [Fact]
        public async Task ALateReplyDoesNotAnswerTheNextCheck()
        {
            service.Client.ReceiveTimeout = 10000;
            UdpCheckOnLine check = new UdpCheckOnLine("127.0.0.1", ((IPEndPoint)service.Client.LocalEndPoint).Port);
            List<string> ids = new List<string> { Seed.DeviceId };
            IPEndPoint client = null;
            try
            {
                Task<ResultOnLine> first = Task.Run(() => check.CheckOnLineList(ids));
                string late = NextRequest(ref client);
                // the client gives up after 3.5 s (Mono reports the timeout as a socket error)
                await Task.WhenAny(first);
                // the first answer comes after the client gave up on it
                Reply(client, late);
                Thread.Sleep(200);

                Task<ResultOnLine> second = Task.Run(() => check.CheckOnLineList(ids));
                Reply(client, NextRequest(ref client));
                ResultOnLine result = await second;
                Assert.Equal(OnLineCode.Success, result.ResultCode);
                OnLineDevice device = result.OnLineList.Single();
                Assert.Equal(Seed.Password, device.Password);
                Assert.False(device.IsXnet);
            }
            finally
            {
                check.Dispose();
                service.Close();
            }
        }
    }
}
