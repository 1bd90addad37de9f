/*
 * Decides whether the network is reachable by pinging two fixed public hosts within an overall
 * time limit. NetRemote wraps PingHost in a MethodTimeout. MethodTimeout runs the delegate
 * asynchronously and waits on a ManualResetEvent, which the completion callback signals after
 * recording the result.
 */
using System;
using System.Net.NetworkInformation;

namespace BoxUser.Business
{
    public class NetCheck
    {
        private static string checkHost1 = "www.baidu.com";
        private static string checkHost2 = "www.tmall.com";

        /// <summary>
        /// 检测网络异常
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public static bool NetRemote(int timeout)
        {
            try
            {
                // timeout is in milliseconds; for example, 3000 waits up to three seconds. Running
                // out of time or any exception returns false.
                MethodTimeout mt = new MethodTimeout();
                mt.Do = new DoesHandler(PingHost);
                return mt.DoWithTimeout(new TimeSpan(0, 0, 0, 0, timeout));
            }
            catch
            {
            }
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
                    byte[] buffer = System.Text.Encoding.ASCII.GetBytes(data);
                    // The first host gets 2000 ms; the second is tried with 1500 ms only when the
                    // first reply is not Success. Exceptions such as an unresolvable name yield
                    // false.
                    PingReply reply = pingSender.Send(checkHost1, 2000);
                    if (reply.Status == IPStatus.Success)
                        return true;
                    reply = pingSender.Send(checkHost2, 1500);
                    if (reply.Status == IPStatus.Success)
                        return true;
                }
            }
            catch
            {
            }
            return false;
        }
    }

    public class MethodTimeout
    {
        private System.Threading.ManualResetEvent mTimeoutObject;
        private bool IsSuccess;

        public MethodTimeout()
        {
            // The event starts signalled; DoWithTimeout resets it before each run.
            mTimeoutObject = new System.Threading.ManualResetEvent(true);
        }

        public DoesHandler Do;

        /// <summary>
        /// 调用超时方法,超时时间为timespan
        /// </summary>
        /// <param name="timeSpan"></param>
        /// <returns>返回方法是否在超时前执行成功</returns>
        public bool DoWithTimeout(TimeSpan timeSpan)
        {
            if (Do == null)
            {
                return false;
            }
            // Resetting the event and clearing the result first keeps a previous run's state from
            // being returned.
            mTimeoutObject.Reset();
            IsSuccess = false;
            Do.BeginInvoke(DoAsyncCallBack, null);
            // WaitOne returns false when the time runs out; the caller then gets false while the
            // invoked method may still be running.
            if (!mTimeoutObject.WaitOne(timeSpan, false))
            {
                IsSuccess = false;
            }
            return IsSuccess;
        }

        /// <summary>
        /// Runs when Do finishes. EndInvoke rethrows anything Do threw, which counts as failure,
        /// and the finally signals the waiting thread on every path.
        /// </summary>
        private void DoAsyncCallBack(IAsyncResult result)
        {
            try
            {
                bool iss = Do.EndInvoke(result);
                if (iss)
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
                mTimeoutObject.Set();
            }
        }
    }
}
