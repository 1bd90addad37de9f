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
        private System.Threading.ManualResetEvent mTimeoutObject;
        private bool IsSuccess;
        private readonly object mLock = new object();

        public DoesHandler Do;
        public MethodTimeout()
        {
            mTimeoutObject = new System.Threading.ManualResetEvent(true);
        }

        //用于超时的方法 
        public bool DoWithTimeout(TimeSpan timeSpan)
        {
            if (Do == null)
            {
                return false;
            }
            // Each call waits on its own event, so a Set left over from an earlier
            // call cannot end this wait early. The delegate is not cancelled on timeout.
            System.Threading.ManualResetEvent waitEvent = new System.Threading.ManualResetEvent(false);
            lock (mLock)
            {
                mTimeoutObject = waitEvent;
                IsSuccess = false;
            }
            Do.BeginInvoke(new AsyncCallback(DoAsyncCallBack), waitEvent);
            if (!waitEvent.WaitOne(timeSpan, false))
            {
                IsSuccess = false; 
            } 
            return IsSuccess;
        }

        private void DoAsyncCallBack(IAsyncResult result)
        {
            bool isSucc = false;
            try
            {
                // EndInvoke rethrows any exception from Do, and that counts as failure. The Set in
                // finally releases the waiting caller unless a later call has already started.
                isSucc = Do.EndInvoke(result); 
            }
            catch (Exception)
            {
                isSucc = false;
            }
            finally
            {
                lock (mLock)
                {
                    if (ReferenceEquals(result.AsyncState, mTimeoutObject))
                    {
                        IsSuccess = isSucc;
                        mTimeoutObject.Set();
                    }
                }
            }
        }
    }




}
