/*
 * Runs a delegate that returns bool on a pool thread and waits for it up to a time limit. The
 * result is false on a timeout, on an exception or when the delegate itself returns false.
 */
using System;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;

namespace BoxV2_02.Business
{
    public delegate bool DoesHandler();
    public class MethodTimeout
    {
        public DoesHandler Do;

        //用于超时的方法 
        public bool DoWithTimeout(TimeSpan timeSpan)
        {
            if (Do == null)
            {
                return false;
            }
            // Each call waits on its own event and keeps its own result, so a callback left over
            // from an earlier call can neither end this wait early nor change its result. The
            // delegate is not cancelled on timeout.
            System.Threading.ManualResetEvent waitEvent = new System.Threading.ManualResetEvent(false);
            bool isSucc = false;
            Do.BeginInvoke(delegate (IAsyncResult result)
            {
                try
                {
                    // EndInvoke rethrows any exception from Do, and that counts as failure. The Set
                    // in finally releases the waiting caller in every case.
                    isSucc = Do.EndInvoke(result);
                }
                catch (Exception)
                {
                    isSucc = false;
                }
                finally
                {
                    waitEvent.Set();
                }
            }, null);
            return waitEvent.WaitOne(timeSpan, false) && isSucc;
        }
    }




}
