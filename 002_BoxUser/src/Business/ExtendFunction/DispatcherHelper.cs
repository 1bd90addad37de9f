/*
 * Lets code on the UI thread wait while the WPF dispatcher keeps handling queued work. DoEvents
 * runs a nested dispatcher loop that ends once ExitFrames has run. ExitFrames is queued at
 * Background priority, so it runs only after every higher-priority item already waiting. Delay
 * calls DoEvents repeatedly until the given number of milliseconds has passed.
 */
using BoxUser.Business.ConfigDoc;
using BoxUser.Business.OpcServer;
using System;
using System.Windows;
using System.Windows.Threading;

namespace BoxUser.Business.ExtendFunction
{
    /// <summary>
    /// 等待UI完成渲染的扩展函数集合
    /// </summary>
    public static  class DispatcherHelper
    {
        /// <summary>
        /// 处理当前已在调度程序队列中的所有UI消息。
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrames), frame);
            try
            {
                // PushFrame throws InvalidOperationException when dispatcher processing is
                // suspended; that case is ignored and the call returns at once.
                Dispatcher.PushFrame(frame);
            }
            catch (InvalidOperationException) { }
        }

        private static object ExitFrames(object frame)
        {
            ((DispatcherFrame)frame).Continue = false;
            return null;
        }

        public static void Delay(int mm)
        {
            DateTime current = DateTime.Now;
            // A busy loop that pumps messages until mm ms have passed; for example, mm=500 keeps
            // the UI live for half a second. Zero or a negative value returns immediately.
            while (current.AddMilliseconds(mm) > DateTime.Now)
            {
                DispatcherHelper.DoEvents();
            }
        }
    }
}
