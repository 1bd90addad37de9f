/*
 * Non-WPF stand-in for the UI parts' MsgHint window: BasePublicLib has no UI, so Show writes the
 * message to Trace.
 */
using System.Diagnostics;

namespace BasePublicLib.DevConfig.BoxV2._00
{
    public static class MsgHint
    {
        public static void Show(string msg)
        {
            Trace.WriteLine(msg);
        }
    }
}
