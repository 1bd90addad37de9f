/*
 * Names a device kind from its type and serial codes, and finds the communication protocol number
 * for a type, serial and model in a shared XML settings file. DeviceInfo holds one device's codes;
 * C_DeviceInfo does the whole lookup in its constructor and leaves the result in ComNum.
 */
using System;
using System.Text;
using System.Xml;
using System.Runtime.InteropServices;

namespace XNetClient
{
    public struct DeviceInfo
    {
        public UInt16 net;
        public UInt16 station;
        public Byte type; // PLC = 1-4, BOX = 20
        public Byte serial; // Model serial number
        public Byte model; // Model number
        public Byte commNo; // Communication protocol number
        public string[] idArray;  // id
        public string idStr;
        public string IpAddre;  // For PC to check the server ip address

        /// <summary>
        /// Types 1 to 4 give "PLC" whatever the serial; type 20 needs serial 1, 2 or 3, so type 20
        /// with serial 2 gives "WBox", while serial 4 or any other type falls through to "Unknown".
        /// </summary>
        public string DevType
        {
            get
            {
                try
                {
                    if (type >= 1 && type <= 4)
                    {
                        return "PLC";
                    }
                    if (type == 20)
                    {
                        switch (serial)
                        {
                            case 1:
                                return "4GBox";
                            case 2:
                                return "WBox";
                            case 3:
                                return "ABox";
                        }
                    }
                }
                catch { }
                return "Unknown";
            }
        }
    }

    public class C_DeviceInfo
    {

        private const int CSIDL_COMMON_DOCUMENTS = 46;

        [DllImport("shell32.dll", EntryPoint = "SHGetSpecialFolderPath")]
        private static extern bool SHGetSpecialFolderPath(
            IntPtr hwndOwner,
            [Out] StringBuilder lpszPath,
            int nFolder,
            bool fCreate);

        /// <summary>
        /// Set by the constructor to a matched number, else the file's DefaultComNum, else 10 if
        /// any step throws.
        /// </summary>
        public Byte ComNum = 0;

        public C_DeviceInfo(Byte _type, Byte _serial, Byte _model)
        {
            try
            {
                StringBuilder WinPath = new StringBuilder(260);
                SHGetSpecialFolderPath(IntPtr.Zero, WinPath, CSIDL_COMMON_DOCUMENTS, false);
                string sInfoPath = WinPath + "\\PELTARO\\XNET\\DeviceInfo.xml";

                XmlDocument doc = new XmlDocument();
                doc.Load(sInfoPath);
                // Matching walks the DeviceClass children by typeNum, then their children by
                // serialNum, then theirs by modelNum, comparing with the decimal strings of the
                // byte arguments. For type 4, serial 3, model 7 it needs typeNum "3/4", serialNum
                // "3" and modelNum "7", and that node's text, say "12", becomes ComNum. The loops
                // never break, so if several nodes match, the last one wins.
                XmlNode root = doc.SelectSingleNode("DeviceInfo/DeviceClass");

                ComNum = 0;

                // Only types 20, 3 and 4 are searched; types 1, 2 and all others go straight to
                // the default below.
                switch (_type)
                {
                    case 20:
                        foreach (XmlNode node in root.ChildNodes)
                        {
                            if (node.Attributes["typeNum"].Value == "20")
                            {
                                foreach (XmlNode devNode in node.ChildNodes)
                                {
                                    if (devNode.Attributes["serialNum"].Value == _serial.ToString())
                                    {
                                        foreach (XmlNode modelNode in devNode.ChildNodes)
                                        {
                                            if (modelNode.Attributes["modelNum"].Value == _model.ToString())
                                            {
                                                ComNum = Byte.Parse(modelNode.InnerText);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;

                    case 3:
                    case 4:
                        foreach (XmlNode node in root.ChildNodes)
                        {
                            if (node.Attributes["typeNum"].Value == "3/4")
                            {
                                foreach (XmlNode devNode in node.ChildNodes)
                                {
                                    if (devNode.Attributes["serialNum"].Value == _serial.ToString())
                                    {
                                        foreach (XmlNode modelNode in devNode.ChildNodes)
                                        {
                                            if (modelNode.Attributes["modelNum"].Value == _model.ToString())
                                            {
                                                ComNum = Byte.Parse(modelNode.InnerText);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;

                }
                // Zero means nothing matched, or a matched node held 0, so the file's
                // DefaultComNum is used instead.
                if (ComNum == 0)
                {
                    XmlNode DefaultNum = doc.SelectSingleNode("DeviceInfo/DefaultComNum");
                    ComNum = Byte.Parse(DefaultNum.InnerText);
                }
            }
            catch
            {
                // Any failure, such as a missing file, a node lacking a compared attribute, or
                // text that is not a number from 0 to 255, ends here with a fixed 10.
                ComNum = 10;
            }
        }
    }
}
