/*
 * Decides whether the internet is reachable by pinging two fixed hosts within a caller-given time
 * limit. NetRemote hands PingHost to a new MethodTimeout. MethodTimeout runs PingHost on a
 * thread-pool thread through the delegate's BeginInvoke and waits on a ManualResetEvent that the
 * completion callback sets. A timeout or an exception at any step yields false.
 */
using System;
using System.Text;

namespace BoxV2_02_Aiot.Business
{
    public class NetCheck
    {
        /// <summary>
        /// The hosts are tried in order, and the second is pinged only if the first does not answer
        /// with Success.
        /// </summary>
        private static String checkHost1 = "www.baidu.com";
        private static String checkHost2 = "www.tmall.com";
        /// <summary>
        /// 判读互联网是否能正常访问
        /// 调用ping方法，timeout   |此时间尽量大，一般设置为5000，大量程序员可能会设为1000或0，这样会出错
        /// </summary>
        /// <param name="timeout">延迟</param>
        /// <returns></returns>
        public static bool NetRemote(int timeout)
        {
            try
            {
                MethodTimeout method = new MethodTimeout();
                //委托绑定
                method.Do = new DoesHandler(PingHost);
                // timeout is in milliseconds. PingHost may need up to 2000 + 1500 ms for its two
                // pings, so a shorter limit can return false while the second ping would still
                // succeed.
                return method.DoWithTimeout(new TimeSpan(0, 0, 0, 0, timeout));
            }
            catch { }
            return false;
        }
        /// <summary>
        /// ping检测站点是否可访问
        /// </summary>
        /// <returns></returns>
        private static Boolean PingHost()
        {
            try
            {
                using (System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping())
                {
                    System.Net.NetworkInformation.PingOptions options = new System.Net.NetworkInformation.PingOptions();
                    options.DontFragment = true;
                    string data = "tt";
                    byte[] buffer = System.Text.Encoding.ASCII.GetBytes(data);
                    //先判断一个站点
                    System.Net.NetworkInformation.PingReply reply = ping.Send(checkHost1, 2000);
                    if (reply.Status == System.Net.NetworkInformation.IPStatus.Success) return true;
                    //再判断可用站点
                    reply = ping.Send(checkHost2, 1500);
                    if (reply.Status == System.Net.NetworkInformation.IPStatus.Success) return true;
                }
            }
            catch { }
            return false;
        }
    }

    public class MethodTimeout
    {
        private System.Threading.ManualResetEvent mTimeoutObject;
        private bool IsSuccess;
        public DoesHandler Do;
        public MethodTimeout()
        {
            // The event starts signaled, and DoWithTimeout resets it before each run.
            mTimeoutObject = new System.Threading.ManualResetEvent(true);
        }

        public bool DoWithTimeout(TimeSpan timeSpan)
        {
            if (Do == null)
            {
                return false;
            }

            //初始化线程同步,阻塞或释放线程
            mTimeoutObject.Reset();

            IsSuccess = false;
            // Do runs on a thread-pool thread, and DoAsyncCallBack records its result and sets the
            // event.
            Do.BeginInvoke(new AsyncCallback(DoAsyncCallBack), null);

            //如果线程堵塞会释放
            if (!mTimeoutObject.WaitOne(timeSpan, false))
            {
                // After a timeout the delegate keeps running, and its callback still writes
                // IsSuccess and sets the event later. This matters only when an instance is
                // reused; NetRemote creates a new one per call.
                IsSuccess = false;
            }

            return IsSuccess;
        }

        private void DoAsyncCallBack(IAsyncResult result)
        {
            try
            {
                // EndInvoke rethrows any exception from Do, which is recorded as false. The
                // finally block always sets the event, so the waiting call is released whether Do
                // succeeds, fails or throws.
                bool success = Do.EndInvoke(result);

                if (success == true)
                    IsSuccess = true;
                else
                    IsSuccess = false;
            }
            catch (Exception)
            {
                IsSuccess = false;
            }
            finally
            {
                //通知线程,继续后续程序
                mTimeoutObject.Set();
            }
        }

    }
}
