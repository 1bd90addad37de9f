/*
 * Keeps the WPF dispatcher working during a wait. DoEvents runs a nested dispatcher frame that
 * ends once queued work above background priority has run, and Delay repeats this until the given
 * milliseconds have passed.
 */
using System;
using System.Windows.Threading;

namespace SolvoTec.Business.ExtendFunction
{
    public static class DispatcherHelper
    {
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            // The frame is stopped by a background-priority callback, so higher-priority
            // operations already queued run first.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(ExitFrames), frame);
            try { Dispatcher.PushFrame(frame); }
            catch (InvalidOperationException) { }
        }

        private static object ExitFrames(object frame)
        {
            ((DispatcherFrame)frame).Continue = false;
            return null;
        }
        public static void Delay(int mm)
        {
            DateTime delayTime = DateTime.Now;
            // Busy loop that keeps the CPU working for the whole wait; mm ≤ 0 returns at once.
            while (delayTime.AddMilliseconds(mm) > DateTime.Now)
            {
                DoEvents();
            }
        }       
    }
}
