/*
 * Reports whether the internet is reachable by pinging two public hosts, within a timeout given in
 * milliseconds and enforced through MethodTimeout.
 */
using System;
using System.Net.NetworkInformation;
using System.Text;

namespace BoxV2_02.Business
{
    public class NetCheck
    {
        private static string checkHost1 = "www.baidu.com";
        private static string checkHost2 = "www.tmall.com";
        public static bool NetRemote(int timeout)
        {
            try
            {
                MethodTimeout temptimeout = new MethodTimeout();
                temptimeout.Do = PingHost;
                // The TimeSpan is built from milliseconds, so a timeout of 3000 waits at most
                // three seconds. On expiry false is returned while the ping goes on running.
                return temptimeout.DoWithTimeout(new TimeSpan(0, 0, 0, 0, timeout));
            }
            catch{ }
            return false;
        }


        private static bool PingHost()
        {
            try
            {
                using (Ping pingSender = new Ping())
                {
                    PingOptions options = new PingOptions();
                    options.DontFragment = true;
                    string data = "tt";
                    byte[] buffer = Encoding.ASCII.GetBytes(data);
                    // The second host is tried only when the first reply is not Success. A
                    // name-resolution failure throws and ends in false.
                    PingReply reply = pingSender.Send(checkHost1, 2000);
                    if (reply.Status == IPStatus.Success)
                        return true;
                    reply = pingSender.Send(checkHost2, 1500);
                    if (reply.Status == IPStatus.Success)
                        return true;
                }
            }
            catch { }
            return false;
        }
    }
}
