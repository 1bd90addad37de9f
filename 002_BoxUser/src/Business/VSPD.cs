/*
 * The virtual serial port driver's control library (vspdctl.dll, installed with the driver):
 * creates a pair of joined virtual COM ports and removes all pairs. Without the driver every call
 * returns false.
 */
using System.Runtime.InteropServices;

namespace BoxUser.Business
{
    public static class VSPD
    {
        [DllImport("vspdctl.dll", EntryPoint = "CreatePair", CharSet = CharSet.Ansi)]
        private static extern bool NativeCreatePair(string port1, string port2);

        [DllImport("vspdctl.dll", EntryPoint = "DeleteAll")]
        private static extern bool NativeDeleteAll();

        /// <summary>
        /// 创建虚拟串口对
        /// </summary>
        public static bool CreatePair(string port1, string port2)
        {
            try
            {
                return NativeCreatePair(port1, port2);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 删除所有虚拟串口
        /// </summary>
        public static bool DeleteAll()
        {
            try
            {
                return NativeDeleteAll();
            }
            catch
            {
                return false;
            }
        }
    }
}
