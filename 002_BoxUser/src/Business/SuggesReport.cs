/*
 * Hands a feedback report (framed by the Suggestion window: XML length, XML, file length, file;
 * lengths int32 little-endian) to the feedback server named in OperationParam.xml
 * (/NoteInfo/FeedbackService/{Host,Port}) over TCP. The server answers "OK" once it has kept the
 * report; no answer, another answer or no connection raises the error text the window shows.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace BoxUser.Business
{
    public static class SuggesReport
    {
        public static void ReportBytes(byte[] report)
        {
            string reply = null;
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(BasePublicLib.Data.ParamLoad.Init.FeedbackHost, BasePublicLib.Data.ParamLoad.Init.FeedbackPort);
                    client.ReceiveTimeout = 10000;
                    NetworkStream stream = client.GetStream();
                    stream.Write(report, 0, report.Length);
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                        reply = reader.ReadToEnd();
                }
            }
            catch (Exception) { }
            if (reply != "OK")
                throw new Exception(MLanguage.Switch("反馈提交失败", "Sending the feedback failed"));
        }
    }
}
