/*
 * Stand-in for the OPC DA server toolkit (a native Windows DLL that publishes tags to OPC clients
 * through COM). It is not the toolkit: it keeps the server's tags in memory with the members the
 * program's OPCServerAPI calls, and no OPC client can attach to it here. Its licence call always
 * refuses, so the program stops where it would without a valid key.
 */
using System.Collections.Generic;

namespace OpcToolkit
{
    public delegate void WriteNotification(uint hItem, ref object Value, ref uint ResultCode);

    public static class OpcDaServer
    {
        private static readonly object TagLock = new object();
        private static readonly Dictionary<uint, object> Tags = new Dictionary<uint, object>();
        private static readonly HashSet<string> Registered = new HashSet<string>();
        private static uint NextHandle = 1;

        /// <summary>Licence call: no key is valid here, so it always answers 0 (refused).</summary>
        public static int Deactivate30MinTimer(string authorization)
        {
            return 0;
        }

        public static bool UpdateRegistry(string clsid, string name, string description, string exePath)
        {
            lock (Registered) { Registered.Add(clsid); }
            return true;
        }

        public static bool UnregisterServer(string clsid, string name)
        {
            lock (Registered) { return Registered.Remove(clsid); }
        }

        public static void SetThreadingModel(int model)
        {
        }

        public static bool InitServer(string clsid, uint rate)
        {
            lock (Registered) { return Registered.Contains(clsid); }
        }

        public static bool EnableWriteNotification(WriteNotification handler, bool convertToNativeType)
        {
            return handler != null;
        }

        /// <summary>Returns the new tag's handle, or uint.MaxValue when the name is empty.</summary>
        public static uint CreateTag(string name, object value, ushort quality, bool isWritable)
        {
            if (string.IsNullOrEmpty(name))
                return uint.MaxValue;
            lock (TagLock)
            {
                uint handle = NextHandle++;
                Tags[handle] = value;
                return handle;
            }
        }

        public static bool UpdateTag(uint handle, object value, ushort quality)
        {
            lock (TagLock)
            {
                if (!Tags.ContainsKey(handle))
                    return false;
                Tags[handle] = value;
                return true;
            }
        }

        /// <summary>No OPC client can connect to the stand-in.</summary>
        public static int NumbrClientConnections()
        {
            return 0;
        }
    }
}
