/*
 * The program's start: runs from the exe's folder (the parameter files are read from the working
 * folder), loads OperationParam.xml and UserParam.xml (with the language choice), builds the
 * online-check client from the settings, starts the wake-up listener and shows the login window.
 */
using System;
using System.IO;
using System.Windows;

namespace BoxUser
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            StartWindow.SoftConfigDocInit();
            System.Xml.XmlDocument sysdoc = BasePublicLib.Data.ParamLoad.Init.SysXmlDoc;
            Business.GlbObj.Init.OnlineCheckObj = new OnlineCheckClient.OnlineClient(sysdoc.SelectSingleNode("/NoteInfo/OnlineCheck/Host").InnerXml,
                Convert.ToInt32(sysdoc.SelectSingleNode("/NoteInfo/OnlineCheck/Port").InnerXml));
            Business.UdpBackTask.Init.Start();
            StartWindow start = new StartWindow();
            start.Show();
        }
    }
}
