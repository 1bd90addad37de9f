/*
 * Checks in the background whether a newer program version is published: reads the version text
 * from the address in OperationParam.xml (/NoteInfo/UpdateService/Url; empty means no check) and
 * tells the user when it is higher than this program's.
 */
using System;
using System.Net;

namespace BoxUser.Business
{
    public static class UpdateCheck
    {
        public static void CheckVersion()
        {
            try
            {
                string url = BasePublicLib.Data.ParamLoad.Init.SysXmlDoc.SelectSingleNode("/NoteInfo/UpdateService/Url").InnerXml.Trim();
                if (url.Length == 0) return;
                string newversion;
                using (WebClient client = new WebClient())
                {
                    newversion = client.DownloadString(url).Trim();
                }
                string localversion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                if (StringFormat.VersionCompare(newversion, localversion) == 1)
                {
                    MsgHint.Show(MLanguage.Switch("有新版本可用：V", "A new version is available: V") + newversion);
                }
            }
            catch
            {
            }
        }
    }
}
