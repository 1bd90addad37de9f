/*
 * The program's binding of the OPC DA server toolkit: the calls OpcManager makes, each passed to
 * the toolkit (here its stand-in, stubs/OpcToolkit).
 */
using OpcToolkit;

namespace ZenriFen.Business
{
    public static class OPCServerAPI
    {
        public delegate void WriteNotificationDelegate(uint hItem, ref object Value, ref uint ResultCode);

        public static int Deactivate30MinTimer(string authorization) => OpcDaServer.Deactivate30MinTimer(authorization);

        public static bool UpdateRegistry(string clsid, string name, string description, string exePath) => OpcDaServer.UpdateRegistry(clsid, name, description, exePath);

        public static bool UnregisterServer(string clsid, string name) => OpcDaServer.UnregisterServer(clsid, name);

        public static void SetThreadingModel(int model) => OpcDaServer.SetThreadingModel(model);

        public static bool InitWTOPCsvr(string clsid, uint rate) => OpcDaServer.InitServer(clsid, rate);

        public static bool EnableWriteNotification(WriteNotificationDelegate callback, bool convertToNativeType)
        {
            return OpcDaServer.EnableWriteNotification(callback == null ? null : new WriteNotification(callback), convertToNativeType);
        }

        public static uint CreateTag(string name, object value, ushort quality, bool isWritable) => OpcDaServer.CreateTag(name, value, quality, isWritable);

        public static bool UpdateTag(uint handle, object value, ushort quality) => OpcDaServer.UpdateTag(handle, value, quality);

        public static int NumbrClientConnections() => OpcDaServer.NumbrClientConnections();
    }
}
