/*
 * The virtual serial port driver the remote serial pages pair COM ports with. Its control library
 * (vspdctl.dll, installed with the driver) exports CreatePair and DeleteAll; without the driver
 * the calls fail and the pages show their driver message.
 */
using System;
using System.Runtime.InteropServices;

namespace SolvoTec.Business
{
    public static class VSPD
    {
        [DllImport("vspdctl.dll", EntryPoint = "CreatePair", CharSet = CharSet.Ansi)]
        private static extern bool NativeCreatePair(string port1, string port2);

        [DllImport("vspdctl.dll", EntryPoint = "DeleteAll")]
        private static extern bool NativeDeleteAll();

        /// <summary>
        /// Creates the pair of linked ports port1 and port2; false when the driver refuses or is
        /// missing.
        /// </summary>
        public static bool CreatePair(string port1, string port2)
        {
            try
            {
                return NativeCreatePair(port1, port2);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Removes every virtual port pair; false when the driver refuses or is missing.
        /// </summary>
        public static bool DeleteAll()
        {
            try
            {
                return NativeDeleteAll();
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
