/*
 * TEMPORARY, while 005's DevComm lacks InitParam(id, password) and ReadConfig(AboxInfo) that
 * ConnectDevice.cs calls: the public surface of ConnectDevice.cs (which waits in the csproj's
 * Compile Remove list) so its callers build. Removed when ConnectDevice.cs joins the build.
 */
using System;

namespace BoxUser.Business
{
    public class ConnectDevice
    {
        public static void ConnectDeviceRemote(BoxUser.Resource.Style.TreeViewStyle.DevListMode devobj, OnlineCheckClient.DeviceInfo device, bool isSingle)
        {
            throw new NotSupportedException("ConnectDevice waits for 003/004/005");
        }

        public static void ConnectDeviceLan(BoxUser.Business.ConfigDoc.ABoxBase boxinfo, string password)
        {
            throw new NotSupportedException("ConnectDevice waits for 003/004/005");
        }
    }
}
