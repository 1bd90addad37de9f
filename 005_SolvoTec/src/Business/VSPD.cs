/*
 * The virtual serial port driver's control library (vspdctl.dll, installed with the driver under
 * modules/ABox/element): creates and removes the pair of virtual COM ports that the remote serial
 * page joins to the box. Only the two calls the page makes are declared.
 */
using System.Runtime.InteropServices;

namespace SolvoTec.Business
{
    public static class VSPD
    {
        [DllImport("vspdctl.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern bool CreatePair(string port1, string port2);

        [DllImport("vspdctl.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool DeleteAll();
    }
}
