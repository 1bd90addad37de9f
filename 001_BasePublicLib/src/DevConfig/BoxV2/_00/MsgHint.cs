/*
 * Non-WPF stand-in for the UI parts' MsgHint window: BasePublicLib has no UI, so Show hands the
 * message to Handler, which the program may point at its own message window; by default the text
 * goes to Trace.
 */
using System;
using System.Diagnostics;

namespace BasePublicLib.DevConfig.BoxV2._00
{
    public static class MsgHint
    {
        public static Action<string> Handler = msg => Trace.WriteLine(msg);

        public static void Show(string msg)
        {
            Handler(msg);
        }
    }
}
