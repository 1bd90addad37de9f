/*
 * Raises Tick about once per wall-clock second from a background thread, until the owning Page is
 * hidden or the Window is closed. The loop polls the clock every 50 ms, so a tick fires up to 50
 * ms after the second changes. Tick runs on that background thread, so handlers that touch WPF
 * controls must go through the Dispatcher.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace BoxUser.Business
{
    class SecondTimer
    {
        private FrameworkElement LocalUI;
        private Page localpage;
        bool IsStart = false;
        private volatile Thread current;
        public SecondTimer(FrameworkElement localUI)
        {
            LocalUI = localUI;
            // Only a Page or a Window gets a stop hook, so any other element leaves the thread
            // running until the process exits.
            if (LocalUI is Page)
            {
                localpage = localUI as Page;
                localpage.IsVisibleChanged += Localpage_IsVisibleChanged;
            }
            if(LocalUI is Window)
            {
                Window localwindow = localUI as Window;
                localwindow.Closed += Window_Closed;
            }
        }

        public void Start()
        {
            if (!IsStart)
            {
                // The IsStart flag blocks a second thread while one runs. Once a stop has cleared
                // the flag, Start launches a new thread.
                ThreadStart task = new ThreadStart(TickLoop);
                Thread thread = new Thread(task);
                thread.IsBackground = true;
                current = thread;
                IsStart = true;
                thread.Start();
            }
        }

        private void TickLoop()
        {
            DateTime now = DateTime.Now;
            while (IsStart && current == Thread.CurrentThread)
            {
                try
                {
                    if (now.Second != DateTime.Now.Second)
                    {
                        now = DateTime.Now;
                        // With no Tick subscriber this line throws, and the catch keeps the loop
                        // running.
                        Tick(this, new EventArgs());
                    }
                    Thread.Sleep(50);
                }
                catch { }
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            IsStart = false;
        }

        private void Localpage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!localpage.IsVisible)
            {
                IsStart = false;
            }
        }

        public event EventHandler<EventArgs> Tick;
    }
}
