/*
 * Sends a framed feedback report to the feedback service named in OperationParam.xml
 * (/NoteInfo/SuggestService/{Host,Port}) over one TCP connection.
 */
using System;
using System.Net.Sockets;

namespace BoxUser.Business
{
    public static class SuggesReport
    {
        public static void ReportBytes(byte[] report)
        {
            System.Xml.XmlDocument sysdoc = BasePublicLib.Data.ParamLoad.Init.SysXmlDoc;
            string host = sysdoc.SelectSingleNode("/NoteInfo/SuggestService/Host").InnerXml;
            int port = Convert.ToInt32(sysdoc.SelectSingleNode("/NoteInfo/SuggestService/Port").InnerXml);
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.SendTimeout = 5000;
                    client.Connect(host, port);
                    client.GetStream().Write(report, 0, report.Length);
                }
            }
            catch (SocketException)
            {
                throw new Exception(MLanguage.Switch("网络状态异常，请检查网络环境", "The network state is abnormal. Please check the network environment"));
            }
        }
    }
}
