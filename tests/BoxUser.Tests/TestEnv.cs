using System;
using System.IO;

namespace BoxUser.Tests
{
    /// <summary>
    /// What the program's start does before any window: run from the exe's folder and load the
    /// shipped OperationParam.xml / UserParam.xml.
    /// </summary>
    internal static class TestEnv
    {
        private static readonly object loadlock = new object();
        private static bool loaded;

        public static void LoadParams()
        {
            lock (loadlock)
            {
                if (loaded) return;
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                BasePublicLib.Data.ParamLoad.Init.LoadConfigParam();
                loaded = true;
            }
        }
    }
}
