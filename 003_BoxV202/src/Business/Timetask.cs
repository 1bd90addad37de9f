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
            // The event is reset before the delegate starts, so a Set left over from an earlier
            // call cannot end this wait early. The delegate is not cancelled on timeout.
            mTimeoutObject.Reset();
            IsSuccess = false;
            Do.BeginInvoke(new AsyncCallback(DoAsyncCallBack), null);
            if (!mTimeoutObject.WaitOne(timeSpan, false))
            {
                IsSuccess = false; 
            } 
            return IsSuccess;
        }

        private void DoAsyncCallBack(IAsyncResult result)
        {
            try
            {
                // EndInvoke rethrows any exception from Do, and that counts as failure. The Set in
                // finally releases the waiting caller in every case.
                bool isSucc = Do.EndInvoke(result); 
                if (isSucc) 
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
