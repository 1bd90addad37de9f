/*
 * Listens on UDP port 55000 in a background thread for the exact text "Open Window" and raises
 * WindowRoseEvent when it arrives. All callers share one instance, which Init creates on first
 * access.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BoxUser.Business
{
    public class UdpBackTask
    {
        public delegate void WinArouse();
        public event WinArouse WindowRoseEvent;
        private static UdpBackTask _init;
        public static UdpBackTask Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new UdpBackTask();
                }
                return _init;
            }
            set { _init = value; }
        }
        public void Start()
        {
            try
            {
                Thread task = new Thread(UdpReciveTask);
                task.IsBackground = true ;
                task.Start();
            }catch(Exception ex)
            {
                // A failure to create the thread goes to MsgHint.Show instead of propagating to
                // the caller.
                MsgHint.Show(ex.Message);
            }
        }

        private void UdpReciveTask()
        {
            UdpClient sock;
            IPEndPoint localEp = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {                
                try
                {
                    // Binding is retried once a second until port 55000 can be bound, for example
                    // while another process still holds it.
                    sock = new UdpClient(55000);
                }
                catch (Exception)
                { 
                    Thread.Sleep(1000);
                    continue;
                }
                break;
            }            
            while (true)
            {
                try
                {
                    // localEp is overwritten with each sender's address. The payload must equal
                    // "Open Window" in UTF-8. WindowRoseEvent runs on this thread, and an
                    // unsubscribed event or any receive error is swallowed, so listening never
                    // stops.
                    Byte[] receivedata = sock.Receive(ref localEp);
                    string text = Encoding.UTF8.GetString(receivedata);
                    if (text == "Open Window")
                    {
                        WindowRoseEvent();
                    }
                }
                catch { }
            }
        }
    }
}
