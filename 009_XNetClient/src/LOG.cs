/*
 * Sends each message as one UDP datagram over a fresh socket that is closed after sending; nothing
 * is sent while LogEnable is false.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace XNetClient
{
    /// <summary>
    /// 记录日志
    /// </summary>
    public class Log
    {
        public bool LogEnable = true;
        public Log(bool _logEnable)
        {
            LogEnable = _logEnable;
        }
        public void SendLog_UDP(string _message, string _ip, int _port)
        {
            if (!LogEnable) return;
            UdpClient udpc = new UdpClient();
            IPEndPoint ep = new IPEndPoint(IPAddress.Parse(_ip), _port);

            // Encoding.Default is the machine's ANSI code page, so the receiver must decode with
            // the same one.
            Byte[] Senddata = Encoding.Default.GetBytes(_message);
            udpc.Send(Senddata, Senddata.Length, ep);
            udpc.Close();
        }
    }

}
