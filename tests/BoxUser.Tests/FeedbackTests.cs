using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using BoxUser.Business;
using Xunit;

namespace BoxUser.Tests
{
    /// <summary>
    /// The login window's feedback: SuggesReport.ReportBytes sends the report the Suggestion window
    /// frames (its GetSendBytes is a WPF window method, so the test frames the same bytes) to the
    /// feedback server of OperationParam.xml.
    /// </summary>
    public class FeedbackTests : IDisposable
    {
        readonly FeedbackServer.FeedbackServer server = new FeedbackServer.FeedbackServer(0);

        public FeedbackTests()
        {
            TestEnv.LoadParams();
        }

        public void Dispose()
        {
            server.Dispose();
        }

        private static void SetFeedbackPort(int port)
        {
            BasePublicLib.Data.ParamLoad.Init.SysXmlDoc.SelectSingleNode("/NoteInfo/FeedbackService/Port").InnerXml = port.ToString();
        }

        // [XML length][XML][file length][file], lengths in machine order, as Suggestion.GetSendBytes builds them
        private static byte[] Frame(string xml, byte[] file)
        {
            byte[] x = Encoding.UTF8.GetBytes(xml);
            byte[] send = new byte[x.Length + file.Length + 8];
            Array.Copy(BitConverter.GetBytes(x.Length), send, 4);
            Array.Copy(x, 0, send, 4, x.Length);
            Array.Copy(BitConverter.GetBytes(file.Length), 0, send, 4 + x.Length, 4);
            Array.Copy(file, 0, send, 8 + x.Length, file.Length);
            return send;
        }

        [Fact]
        public void ReportWithAttachmentReachesTheFeedbackServerWithoutSignIn()
        {
            UserDoc.Init = null;
            SetFeedbackPort(server.Port);
            string xml = "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?><Suggestion><UserInfo><Name>张三</Name></UserInfo>"
                + "<Problem><Topic>登录</Topic><Appendix><IsAppend>True</IsAppend><FileName>log.txt</FileName><FileSize>3</FileSize></Appendix></Problem></Suggestion>";
            byte[] file = { 1, 2, 3 };

            SuggesReport.ReportBytes(Frame(xml, file));

            var report = Assert.Single(server.Reports);
            Assert.Equal(xml, report.Xml);
            Assert.Equal(file, report.Attachment);
        }

        [Fact]
        public void AbsentServerRaisesTheErrorText()
        {
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            SetFeedbackPort(port);

            Exception ex = Assert.ThrowsAny<Exception>(() => SuggesReport.ReportBytes(Frame("<Suggestion/>", new byte[0])));
            Assert.Equal(MLanguage.Switch("反馈提交失败", "Sending the feedback failed"), ex.Message);
        }
    }
}
