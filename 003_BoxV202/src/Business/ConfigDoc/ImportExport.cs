/*
 * Reads and writes the device setup file, whose layout depends on GlbObj.Init.SoftVersion1. For 1
 * it is a single device-configuration XML. For 1000 it is a device XML and a NornedorMqttDoc XML
 * joined by a marker. For other versions it is device XML, MQTT XML and, from VersionInfo 13 on,
 * an optional write-data XML, joined by a marker chosen from ServiceType and SoftVersion1.
 * ImportConfig splits the text and passes each part to its loader, and ExportConfig joins the same
 * parts in the same order, so both must pick the same marker. The MQTT password is AES-encrypted
 * on export and decrypted on import.
 */
using System;
using System.Linq;
using System.Xml;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace BoxV2_02.Business.ConfigDoc
{
    class ImportExport
    {
        /// <summary>
        /// Replaces the loaded device, MQTT and write-data settings with those in filePath. Read
        /// and XML errors propagate to the caller, and every path that completes returns true.
        /// </summary>
        public static bool ImportConfig(string filePath)
        {
            //导入配置表XML文档
            if (GlbObj.Init.SoftVersion1 == 1)
            {
                // The whole file is one XML document, loaded straight into DevConfig.Configdoc.
                string StrXml = File.ReadAllText(filePath);
                XmlDocument xmlSrc = new XmlDocument();
                xmlSrc.LoadXml(StrXml);
                DevConfig.Configdoc.Init.XmlLoadAboxObj(xmlSrc);
                UI.DevConfig.DevSet.S03DataMonit.IsFirstLoad = true;
            }
            else if (GlbObj.Init.SoftVersion1 == 1000)
            {
                string StrXml = File.ReadAllText(filePath);
                // This marker has no line breaks around it and is 10 characters long, which is why
                // the MQTT part starts 10 characters after its index; everything before it is the
                // device part.
                string StrSaveSplit = "--Split---";
                string StrModbus = StrXml.Substring(0, StrXml.IndexOf(StrSaveSplit));
                string StrMqtt = StrXml.Substring(StrXml.IndexOf(StrSaveSplit) + 10).TrimStart();
                XmlDocument xmlModbus = new XmlDocument();
                XmlDocument xmlMqtt = new XmlDocument();
                xmlModbus.LoadXml(StrModbus);
                xmlMqtt.LoadXml(StrMqtt);
                DevConfig.Configdoc.Init.XmlLoadAboxObj(xmlModbus);
                NornedorMqttDoc.Init.XmlLoadAboxObj(xmlMqtt);
            }
            else
            {
                //2021.6.28/6.29增加【MQTT校正补传参数配置】
                string StrSaveSplit = "\r\n--Split---\r\n";
                // ServiceType "2" takes precedence over the version checks, in the same order
                // ExportConfig uses, so a file is split at the marker it was written with; any
                // other case keeps the plain split marker.
                if(DevConfig.MqttDoc.Init.ServiceType == "2")
                    StrSaveSplit = "\r\n--EvvaDorSplit---\r\n";
                else if (GlbObj.Init.SoftVersion1 == 1001)
                {
                    StrSaveSplit = "\r\n--RenlevanSplit---\r\n";
                }
                else if (GlbObj.Init.SoftVersion1 == 1003)
                {
                    StrSaveSplit = "\r\n--LormeTraSplit---\r\n";
                }
                // Expected parts are [0] device configuration XML, [1] MQTT XML and an optional
                // [2] write-data XML. A null result from StringFormat.Split is reported as a
                // format error, and at least two parts are needed for the indexing below.
                string[] i_string = StringFormat.Split(File.ReadAllText(filePath), StrSaveSplit);
                if (i_string == null)
                    throw new Exception(MLanguage.Switch("格式解析错误", "Format resolution error"));
                XmlDocument XnetDoc = new XmlDocument();
                XnetDoc.LoadXml(i_string[0]);
                XmlDocument MqttDoc = new XmlDocument();
                MqttDoc.LoadXml(i_string[1]);
                // The password was stored AES-encrypted by ExportConfig; if decryption throws, the
                // empty catch leaves the node with the text as it was read.
                string passwd = MqttDoc.SelectSingleNode("/MQTT/ServiceSet/passwd").InnerXml;
                try { MqttDoc.SelectSingleNode("/MQTT/ServiceSet/passwd").InnerText = AESHelper.Decrypt(passwd); }
                catch { }
                DevConfig.Configdoc.Init.XmlLoadAboxObj(XnetDoc);
                // The MQTT settings are loaded by way of JSON: the XML is serialized with Json.NET
                // and handed to ReadJsonFileToObject.
                string jsonStr = JsonConvert.SerializeXmlNode(MqttDoc);
                DevConfig.MqttDoc.Init.ReadJsonFileToObject(jsonStr);
                // A write-data part is read only for VersionInfo 13 or later and only when a third
                // part exists, the same condition under which ExportConfig appends it; otherwise
                // import ends successfully after the MQTT part.
                if (GlbObj.Init.VersionInfo < ABoxVersion.MQTT2_1_0)
                    return true;
                if (i_string.Length < 3)
                {
                    return true;
                }
                XmlDocument XmlWriter = new XmlDocument();
                XmlWriter.LoadXml(i_string[2]);
                WriteDataDoc.Init.XmlLoadABoxObj(XmlWriter);
            }
            return true;
        }
        /// <summary>
        /// Each branch produces the layout ImportConfig expects for the same SoftVersion1. The
        /// temporary files use relative names, so they are created in the current working
        /// directory.
        /// </summary>
        public static bool ExportConfig(string filePath)
        {
            if (GlbObj.Init.SoftVersion1 == 1)
            {
                //导出配置表XML文档
                DevConfig.Configdoc.Init.XmlConfig.Save("Xnetcfgfile");//先保存到当前目录，再从当前目录读出，转发到文档
                string StrXml = File.ReadAllText("Xnetcfgfile");
                File.Delete("Xnetcfgfile");
                File.WriteAllText(filePath, StrXml);
            }
            else if (GlbObj.Init.SoftVersion1 == 1000)
            {
                //保存Modbus和Mqtt的json结构，新建的不存在，但读过，升级的或必备的存在
                DevConfig.Configdoc.Init.ObjectCreateJsonByte();//生成byte流
                NornedorMqttDoc.Init.ObjectCreateJsonByte();
                //先转XML
                DevConfig.Configdoc.Init.XmlConfig.Save("Xnetcfgfile");//先保存到当前目录，再从当前目录读出，转发到文档
                string StrModbus = File.ReadAllText("Xnetcfgfile");
                File.Delete("Xnetcfgfile");

                //先转XML
                NornedorMqttDoc.Init.XmlMqtt.Save("MqttXmlfile");//先保存到当前目录，再从当前目录读出，转发到文档
                string StrMqtt = File.ReadAllText("MqttXmlfile");
                File.Delete("MqttXmlfile");
                // The sections are joined with a marker that has CRLF around it, while the 1000
                // branch of ImportConfig searches for the bare marker and skips exactly its 10
                // characters.
                string StrSaveSplit = "\r\n--Split---\r\n";
                string StrAllSave = StrModbus + StrSaveSplit + StrMqtt;
                File.WriteAllText(filePath, StrAllSave);
            }
            else
            {
                //2021.6.28/6.29增加【MQTT校正补传参数配置】
                if (GlbObj.Init.SoftVersion1 >= 2)
                {
                    DevConfig.Configdoc.Init.ObjectCreateJsonByte();//生成byte流
                    DevConfig.MqttDoc.Init.ObjectCreateJsonByte();
                    //先转XML
                    DevConfig.Configdoc.Init.XmlConfig.Save("Xnetcfgfile");//先保存到当前目录，再从当前目录读出，转发到文档
                    string StrXml = File.ReadAllText("Xnetcfgfile");
                    File.Delete("Xnetcfgfile");

                    //先转XML
                    DevConfig.MqttDoc.Init.XmlMqtt.Save("MqttXmlfile");//先保存到当前目录，再从当前目录读出，转发到文档
                    string StrMqtt = File.ReadAllText("MqttXmlfile");
                    File.Delete("MqttXmlfile");
                    string StrSaveSplit = "\r\n--Split---\r\n";
                    // The marker is picked exactly as in ImportConfig, ServiceType first and then
                    // the version.
                    if (DevConfig.MqttDoc.Init.ServiceType == "2")
                        StrSaveSplit = "\r\n--EvvaDorSplit---\r\n";
                    else if (GlbObj.Init.SoftVersion1 == 1001)
                    {
                        StrSaveSplit = "\r\n--RenlevanSplit---\r\n";
                    }
                    else if (GlbObj.Init.SoftVersion1 == 1003)
                    {
                        StrSaveSplit = "\r\n--LormeTraSplit---\r\n";
                    }

                    // The saved MQTT XML holds the password in plain text. The exact element is
                    // replaced with its AES-encrypted form, and if the plain element is not found
                    // verbatim the export fails with a format error instead of writing the file.
                    XmlElement passwdNode = new XmlDocument().CreateElement("passwd");
                    passwdNode.InnerText = DevConfig.MqttDoc.Init.MqttPassword?.Replace("&", "＆");
                    string passwordFormat = "<passwd>" + passwdNode.InnerXml + "</passwd>";
                    if (!StrMqtt.Contains(passwordFormat))
                        throw new Exception(MLanguage.Switch("配置文件格式错误", "Configuration file format error"));
                    string newPass = "<passwd>" + AESHelper.AesEncrypt(DevConfig.MqttDoc.Init.MqttPassword) + "</passwd>";
                    StrMqtt = StrMqtt.Replace(passwordFormat, newPass);


                    string StrAllSave = StrXml + StrSaveSplit + StrMqtt;
                    // The write-data part is appended only for VersionInfo 13 or later with a
                    // non-empty WOrderList, matching the check ImportConfig makes before reading a
                    // third part; AboxObjSaveDoc may leave out commands whose device is unknown.
                    if (GlbObj.Init.VersionInfo >= ABoxVersion.MQTT2_1_0)
                    {
                        if (WriteDataDoc.Init.WOrderList.Count > 0)
                        {
                            XmlDocument XmlWrite = WriteDataDoc.Init.AboxObjSaveDoc();
                            XmlWrite.Save("Writefile");
                            string StrWrite = File.ReadAllText("Writefile");
                            StrAllSave = StrAllSave + StrSaveSplit + StrWrite;
                        }
                    }
                    File.WriteAllText(filePath, StrAllSave);
                }
            }
            return true;
        }
    }
}
