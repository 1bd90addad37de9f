/*
 * Loads the user's device list from the file cloud. It logs on with the configured host, port and
 * token plus the given credentials, pulls the UserInfoAes file, decrypts it with AESHelper and
 * parses the XML. Each device marked IsOpenOpc is added to GlobalBase.BoxInfoList keyed by its ID,
 * with its name made unique within its team. It throws when there are no groups or no OPC-enabled
 * devices.
 */
using FileCloudClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace ZenriFen.Business
{
    class UserManager
    {
        public static void GetUserInfo(string username, string password)
        {
            FCMClient sf1Client = new FCMClient(ConfigInfo.Init.FileCloudHost, ConfigInfo.Init.FileCloudPort, ConfigInfo.Init.FileCloudToken, username, password);

            string resultCode;
            string resultMsg;
            // resultCode and resultMsg are not checked, so a failed logon shows up only in the
            // later steps.
            sf1Client.Logon(out resultCode, out resultMsg);

            byte[] buff;
            string eTag;
            sf1Client.PullFile("UserInfoAes", out buff, out eTag);

            // The file holds Base64 text, which is decoded from GB2312 bytes before
            // AESHelper.Decrypt.
            string aesStr = System.Text.Encoding.GetEncoding("gb2312").GetString(buff);
            XmlDocument xmldoc = new XmlDocument();
            // With no resolver, external references in the XML are not fetched.
            xmldoc.XmlResolver = null;
            xmldoc.LoadXml(AESHelper.Decrypt(aesStr));

            // If the path is missing, SelectSingleNode returns null and the next line throws
            // NullReferenceException.
            XmlNode nodelist = xmldoc.SelectSingleNode("/UserInfo/DevTeamList");
            if (nodelist.ChildNodes.Count == 0)
                throw new Exception("设备分组为空！");

            foreach (XmlNode item in nodelist.ChildNodes)
            {
                string TeamName = item.SelectSingleNode("TeamName").InnerXml;
                XmlNode node = item.SelectSingleNode("DeviceList");
                if (node.ChildNodes.Count < 1)
                    continue;
                // Created once per team, so name deduplication applies only within a team.
                List<string> list = new List<string>();
                foreach (XmlNode subitem in node.ChildNodes)
                {
                    BoxInfo info = new BoxInfo();
                    info.TeamName = TeamName;
                    info.BoxID = subitem.SelectSingleNode("DevID").InnerText;
                    info.BoxName = subitem.SelectSingleNode("DevName").InnerText;
                    info.Password = subitem.SelectSingleNode("DevPassWord").InnerText;
                    info.IsOpenOpc = Convert.ToBoolean(subitem.SelectSingleNode("IsOpenOpc").InnerXml);

                    if (info.IsOpenOpc)
                    {
                        int index = 0;
                        // Appends the first free numeric suffix. In one team, "Pump", "Pump",
                        // "Pump" become "Pump", "Pump1", "Pump2". For the third, index 1 is taken,
                        // so the loop repeats and index 2 is used.
                        while (list.Contains(info.BoxName))
                        {
                            index++;
                            if (!list.Contains(info.BoxName + index.ToString()))
                                info.BoxName = info.BoxName + index.ToString();
                        }
                        list.Add(info.BoxName);

                        GlobalBase.BoxInfoList.Add(info.BoxID, info);
                    }
                }
            }
            // Checks the whole global list, so entries added by earlier calls also count toward it
            // being non-empty.
            if (GlobalBase.BoxInfoList.Count < 1)
                throw new Exception("Opc设备列表为空！");
        }
    }
}
