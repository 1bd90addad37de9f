/*
 * Reads and writes the gateway configuration as a JObject, and upgrades older layouts into the
 * current one. ExportConfig wraps the content in a DeviceType/Version/Content envelope, serialises
 * it to compact UTF-8 JSON and encrypts it through ByteFormat. ImportConfig picks a path by file
 * extension: it decrypts and checks that envelope for .dcfg, and sends .ajcfg and .macfg text to
 * the converters. The XML converter parses two documents and fills an AboxInfo21 object field by
 * field. That object saves itself as JSON, which then goes through the JSON converter, so both
 * legacy paths end with the same added EdgeComputer, MonitorList and Log nodes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BasePublicLib.DevConfig.BoxV2._02;
using BasePublicLib.Format;

namespace BasePublicLib.DevConfig.BoxV2._03
{
    /// <summary>
    /// Holds static methods only; the one shared state used is the static Init instances of the
    /// other config classes, which the legacy converters read and replace.
    /// </summary>
    public class ImportExport
    {
        /// <summary>
        /// The envelope written here is exactly what the .dcfg branch of ImportConfig checks:
        /// DeviceType must read ABox and Version must be 4. Changing either value here without
        /// changing those checks makes exported files unreadable. Version is stored as the string
        /// "4", and the import turns it back into a number with Convert.ToInt32.
        /// </summary>
        public static void ExportConfig(string filepath,JObject jbcontent) 
        {
            JProperty jp0 = new JProperty("DeviceType", "ABox");
            JProperty jp1=new JProperty("Version","4");
            JProperty jp2= new JProperty("Content",jbcontent);
            JObject jb=new JObject(jp0);
            jb.Add(jp1);
            jb.Add(jp2);
            // Formatting.None keeps the JSON on one line without indentation, so only the compact
            // text is encrypted.
            string cfgjbstr =jb.ToString(Newtonsoft.Json.Formatting.None);
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(cfgjbstr);  //json字符串转字节数组
            byte[] enbytes = ByteFormat.EncryptBytes(bytes);  //byte数组加密
            // File.WriteAllBytes creates the file or overwrites an existing one.
            File.WriteAllBytes(filepath, enbytes);/*写入配置文件*/
        }

        /// <summary>
        /// The extension test is case-sensitive, so a name ending in .DCFG falls through to the
        /// final exception. Only .dcfg returns the stored Content as is; the other two extensions
        /// return objects rebuilt by the converters.
        /// </summary>
        public static JObject ImportConfig(string filepath) 
        {
            if (filepath.EndsWith(".dcfg"))
            {
                byte[] enbytes = File.ReadAllBytes(filepath);
                // The whole file length is passed to DecryptBytes, and the result is decoded as
                // UTF-8 to match the encoding ExportConfig used.
                string jbstrconfig = System.Text.Encoding.UTF8.GetString(ByteFormat.DecryptBytes(enbytes, enbytes.Length));
                JObject jb = JObject.Parse(jbstrconfig);
                // If the DeviceType key is absent, the indexer gives null and ToString() throws
                // NullReferenceException rather than this type-error message.
                if ((jb["DeviceType"].ToString() != "ABox")) throw new Exception("配置文件设备类型错误！");
                // When Version is missing, the indexer gives null and Convert.ToInt32 returns 0,
                // so the check below raises the unknown-version exception.
                int ver = Convert.ToInt32(jb["Version"]);
                // Only version 4 passes; a lower and a higher version raise different messages.
                if (ver<4) throw new Exception("未知设备版本！");
                if (ver > 4) throw new Exception("设备版本信息不匹配！");
                // The as-cast gives null when Content is missing or is not an object, and that
                // null goes back to the caller unchecked.
                return jb["Content"] as JObject;
            }
            else if (filepath.EndsWith(".ajcfg"))
            {
                string configstr = File.ReadAllText(filepath);
                return GetConfigV2_03ByConfigV2_02(configstr);
            }
            else if (filepath.EndsWith(".macfg"))
            {
                // A .macfg file holds two XML documents joined by a separator line, which
                // GetConfigV2_03ByConfigV2_00 splits.
                string configstr = File.ReadAllText(filepath);
                return GetConfigV2_03ByConfigV2_00(configstr);
            }
            else { throw new Exception("配置文件格式不正确！"); }
        }

        /// <summary>
        /// Upgrades V2.02 JSON text by adding MonitorList, EdgeComputer and Log to the parsed
        /// object and returning that same object. DeviceParam.DeviceTopic.AliDevModel must exist as
        /// an object, or the indexer chain throws NullReferenceException. JObject.Add throws
        /// ArgumentException if any of the three properties is already present, so a config that
        /// has been through this method once cannot be passed through it again.
        /// </summary>
        public static JObject GetConfigV2_03ByConfigV2_02(string configstr)
        {
            JObject jbconfig =JObject.Parse(configstr);
            // MonitorList starts as { Topic: [] }, an empty topic list under AliDevModel.
            JArray jbarr =new JArray();
            JProperty jbp = new JProperty("Topic", jbarr);
            JObject jb=new JObject(jbp);
            JObject jb1 = jbconfig["DeviceParam"]["DeviceTopic"]["AliDevModel"] as JObject;
            JProperty jbp1=new JProperty("MonitorList",jb);
            jb1.Add(jbp1);

            // EdgeComputer is added switched off: Enable is the string "False", not a JSON
            // boolean, and EdgeInfo is a JSON null.
            JProperty jbe = new JProperty("Enable", "False");
            JProperty jbi =new JProperty("EdgeInfo",null);
            JObject jbe1 =new JObject(jbe);
            jbe1.Add(jbi);//边缘计算配置
            JProperty jbec = new JProperty("EdgeComputer", jbe1);
            JObject jb4 = jbconfig["DeviceParam"] as JObject;
            jb4.Add(jbec);
            JProperty jbl0 = new JProperty("RecordLevel", "3");
            JObject jbl =new JObject(jbl0);
            JProperty jblog =new JProperty("Log", jbl);
            // jb3 and jb4 are the same DeviceParam object. Log is added after EdgeComputer with
            // RecordLevel set to the string "3".
            JObject jb3 = jbconfig["DeviceParam"] as JObject;
            jb3.Add(jblog);

            return jbconfig;

        }

        /// <summary>
        /// Returns the inner text of the first node that matches the XPath, and throws when that
        /// text is empty. When nothing matches, SelectSingleNode returns null and reading InnerText
        /// throws NullReferenceException instead of the message below, so a missing value can
        /// surface as either exception type.
        /// </summary>
        private static string GetNode(XmlDocument xml, string xpath)
        {
            string result = xml.SelectSingleNode(xpath).InnerText;
            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }
            throw new Exception("Xml文档的目标节点为空或不存在");
        }

        /// <summary>
        /// Turns any failure of GetNode (missing node, empty text, or an invalid XPath) into an
        /// empty string, so optional fields never stop a conversion.
        /// </summary>
        private static string GetNodeEmpty(XmlDocument xml, string xpath)
        {
            string result;
            try
            {
                result = GetNode(xml, xpath);
            }
            catch (Exception)
            {
                result = "";
            }
            return result;
        }

        /// <summary>
        /// Converts the legacy pair of XML documents into the V2.02 JSON layout through AboxInfo21,
        /// then upgrades the result with GetConfigV2_03ByConfigV2_02. Most reads go through
        /// GetNode, so a required node that is missing or empty stops the whole conversion with an
        /// exception. Only the MQTT service type and the enable flag, read with GetNodeEmpty, may
        /// be absent.
        /// </summary>
        public static JObject GetConfigV2_03ByConfigV2_00(string configstr)
        {
            // The separator must match exactly, CRLF line endings included. A file saved with LF
            // endings only is not split, configarray then has one element, and configarray[1]
            // throws IndexOutOfRangeException. Element 0 is the network XML and element 1 the MQTT
            // XML; anything after a second separator is ignored.
            string[] configarray = Regex.Split(configstr, "\r\n--Split---\r\n");
            XmlDocument configxml = new XmlDocument();
            configxml.LoadXml(configarray[0]);
            XmlDocument mqttxml = new XmlDocument();
            mqttxml.LoadXml(configarray[1]);
            AboxInfo21 abox21info = new AboxInfo21();
            abox21info.Network.WorkMode = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/WorkMode");
            abox21info.Network.Priority = "0";
            // Any IfDHCP value other than static, in any case, turns on DHCP. For example, "DHCP"
            // sets both flags to true and "Static" sets both to false, so the wired and Wi-Fi
            // interfaces share this one setting.
            if (GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/InterfaceInfo/WAN/IfDHCP").ToLower() != "static")
            {
                abox21info.Network.IsDhcpWiFi = true;
                abox21info.Network.IsDhcp = true;
            }
            else
            {
                abox21info.Network.IsDhcpWiFi = false;
                abox21info.Network.IsDhcp = false;
            }
            abox21info.Network.IPWan = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/InterfaceInfo/WAN/IP");
            abox21info.Network.Mask = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/InterfaceInfo/WAN/Mask");
            abox21info.Network.Gateway = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/InterfaceInfo/WAN/Gate");
            abox21info.Network.IsAutoDns = true;
            abox21info.Network.MasterDNS = "223.5.5.5";
            abox21info.Network.SlaveDNS = "114.114.114.114";
            // The Wi-Fi address, mask and gateway come from the same WAN nodes as the wired ones,
            // so both interfaces start with the same addressing.
            abox21info.Network.IPWanWiFi = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/InterfaceInfo/WAN/IP");
            abox21info.Network.MaskWiFi = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/InterfaceInfo/WAN/Mask");
            abox21info.Network.GatewayWiFi = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/InterfaceInfo/WAN/Gate");
            abox21info.Network.IsAutoDnsWiFi = true;
            abox21info.Network.MasterDNSWiFi = "223.5.5.5";
            abox21info.Network.SlaveDNSWiFi = "114.114.114.114";
            // Convert.ToBoolean accepts only True or False in any case, ignoring surrounding
            // whitespace; text such as "1" throws FormatException.
            abox21info.Network.IfDhcpLan = Convert.ToBoolean(GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/InterfaceInfo/LAN/IfDHCP"));
            abox21info.Network.IPLan = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/InterfaceInfo/LAN/IP");
            abox21info.Network.MaskLan = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/InterfaceInfo/LAN/Mask");
            abox21info.Network.IsWhiteList = false;
            abox21info.Network.WhiteListIP = "";
            abox21info.Network.WifiMode = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/Wireless/Mode");
            abox21info.Network.ApEnable = Convert.ToBoolean(GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/Wireless/Enable"));
            abox21info.Network.ApName = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/Wireless/APInfo/ESSID");
            abox21info.Network.ApPassword = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/Wireless/APInfo/Password");
            abox21info.Network.StaChannel = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/Wireless/STAInfo/Channel");
            abox21info.Network.StaEncrypt = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/Wireless/STAInfo/Encryption");
            abox21info.Network.StaName = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/Wireless/STAInfo/ESSID");
            // The STA password is read without GetNode, so it may be empty. InnerText decodes
            // character escapes such as &amp;, as for the other fields.
            abox21info.Network.StaPassword = configxml.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Wireless/STAInfo/Password").InnerText;
            abox21info.Logininfo.DispatchHost = GetNode(configxml, "/XNetCfg_Linux/XNet/RemoteCfg/DispatchServerName");
            abox21info.Logininfo.DispatchPort = "600";
            // This value is also read directly, so an empty password is allowed, but the node must
            // exist or InnerText throws NullReferenceException.
            abox21info.Logininfo.DevicePassword = configxml.SelectSingleNode("/XNetCfg_Linux/XNet/RemoteCfg/Password").InnerText;
            abox21info.Logininfo.IsWatchDog = true;
            abox21info.Logininfo.FrpServer = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/FRP/ServerName");
            abox21info.Logininfo.FrpToken = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/FRP/Token");
            // The MQTT host reuses the dispatch server name; the port and MQTT credentials that
            // follow are fixed values rather than values read from the file.
            abox21info.Logininfo.MqttHost = GetNode(configxml, "/XNetCfg_Linux/XNet/RemoteCfg/DispatchServerName");
            abox21info.Logininfo.MqttPort = "1800";
            abox21info.Logininfo.MqttUserName = "mqtt_user";
            abox21info.Logininfo.MqttUserPwd = "<MQTT_PASSWORD>";
            abox21info.SerialParam.Com0BaudRate = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/Serial/Com0/BaudRate");
            abox21info.SerialParam.Com0DataBit = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/Serial/Com0/DataBit");
            abox21info.SerialParam.Com0CheckBit = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/Serial/Com0/CheckBit");
            abox21info.SerialParam.Com0StopBit = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/Serial/Com0/StopBit");
            abox21info.SerialParam.Com1BaudRate = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/Serial/Com1/BaudRate");
            abox21info.SerialParam.Com1DataBit = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/Serial/Com1/DataBit");
            abox21info.SerialParam.Com1CheckBit = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/Serial/Com1/CheckBit");
            abox21info.SerialParam.Com1StopBit = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/Serial/Com1/StopBit");
            abox21info.VpnParam.VPNGate = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/VPN/VPNGate");
            abox21info.VpnParam.VPNMask = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/VPN/VPNMask");
            abox21info.VpnParam.StartIp = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/VPN/StartIp");
            abox21info.VpnParam.EndIp = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/VPN/EndIp");
            // The service type falls back to "0" when the node is missing or empty; otherwise
            // GetNodeEmpty is called a second time to fetch the value.
            if (string.IsNullOrEmpty(GetNodeEmpty(mqttxml, "/MQTT/ServiceSet/ServiceType")))
                abox21info.UserMqtt.ServiceType = "0";
            else
                abox21info.UserMqtt.ServiceType = GetNodeEmpty(mqttxml, "/MQTT/ServiceSet/ServiceType");
            // Only an enable text of TRUE, in any case, gives mode "3"; a missing node gives ""
            // and therefore mode "2".
            if (GetNodeEmpty(mqttxml, "/MQTT/ServiceSet/MqttEnable").ToUpper() == "TRUE")
                abox21info.UserMqtt.MqttMode = "3";
            else
                abox21info.UserMqtt.MqttMode = "2";
            // Types "1" and "10" fill ALiMqtt from the file and give PeltaroMqtt fixed defaults.
            // Every other type fills PeltaroMqtt from the file and blanks ALiMqtt, so exactly one
            // block carries imported values.
            if (abox21info.UserMqtt.ServiceType == "1" || abox21info.UserMqtt.ServiceType == "10")
            {
                abox21info.UserMqtt.ALiMqtt.HostName = GetNode(mqttxml, "/MQTT/ServiceSet/hostname");
                abox21info.UserMqtt.ALiMqtt.Port = GetNode(mqttxml, "/MQTT/ServiceSet/portnumber");
                abox21info.UserMqtt.ALiMqtt.ClientId = GetNode(mqttxml, "/MQTT/ServiceSet/clientld");
                abox21info.UserMqtt.ALiMqtt.UserName = GetNode(mqttxml, "/MQTT/ServiceSet/user");
                // The stored password goes through AESHelper.Decrypt. GetConfigV2_03ByConfigV1_0
                // stores it in the AesEncrypt form this call expects.
                abox21info.UserMqtt.ALiMqtt.PassWord = AESHelper.Decrypt(GetNode(mqttxml, "/MQTT/ServiceSet/passwd"));
                abox21info.UserMqtt.ALiMqtt.KeepAlive = GetNode(mqttxml, "/MQTT/ServiceSet/keepalive");
                abox21info.UserMqtt.ALiMqtt.QoS = GetNode(mqttxml, "/MQTT/ServiceSet/QoS");
                // The four identity fields are read directly, so they may be empty, but a missing
                // node throws NullReferenceException.
                abox21info.UserMqtt.ALiMqtt.RegionId = mqttxml.SelectSingleNode("/MQTT/ServiceSet/ALiMqttServiceInfo/RegionId").InnerText;
                abox21info.UserMqtt.ALiMqtt.ProductKey = mqttxml.SelectSingleNode("/MQTT/ServiceSet/ALiMqttServiceInfo/ProductKey").InnerText;
                abox21info.UserMqtt.ALiMqtt.ALiDeviceName = mqttxml.SelectSingleNode("/MQTT/ServiceSet/ALiMqttServiceInfo/ALiDeviceName").InnerText;
                abox21info.UserMqtt.ALiMqtt.DeviceSecret = mqttxml.SelectSingleNode("/MQTT/ServiceSet/ALiMqttServiceInfo/DeviceSecret").InnerText;
                abox21info.UserMqtt.ALiMqtt.ALiGPS = false;
                abox21info.UserMqtt.PeltaroMqtt.HostName = "mqtt.broker.example";
                abox21info.UserMqtt.PeltaroMqtt.Port = "1883";
                abox21info.UserMqtt.PeltaroMqtt.ClientId = "12345678";
                abox21info.UserMqtt.PeltaroMqtt.UserName = "mqtt_user";
                abox21info.UserMqtt.PeltaroMqtt.PassWord = "<MQTT_PASSWORD>";
                abox21info.UserMqtt.PeltaroMqtt.KeepAlive = "60";
                abox21info.UserMqtt.PeltaroMqtt.QoS = "2";
            }
            else
            {
                abox21info.UserMqtt.PeltaroMqtt.HostName = GetNode(mqttxml, "/MQTT/ServiceSet/hostname");
                abox21info.UserMqtt.PeltaroMqtt.Port = GetNode(mqttxml, "/MQTT/ServiceSet/portnumber");
                // ClientId is fixed in this branch, while the other branch reads it from the file.
                abox21info.UserMqtt.PeltaroMqtt.ClientId = "12345678";
                abox21info.UserMqtt.PeltaroMqtt.UserName = GetNode(mqttxml, "/MQTT/ServiceSet/user");
                abox21info.UserMqtt.PeltaroMqtt.PassWord = AESHelper.Decrypt(GetNode(mqttxml, "/MQTT/ServiceSet/passwd"));
                abox21info.UserMqtt.PeltaroMqtt.KeepAlive = GetNode(mqttxml, "/MQTT/ServiceSet/keepalive");
                abox21info.UserMqtt.PeltaroMqtt.QoS = GetNode(mqttxml, "/MQTT/ServiceSet/QoS");
                abox21info.UserMqtt.ALiMqtt.HostName = "";
                abox21info.UserMqtt.ALiMqtt.Port = "";
                abox21info.UserMqtt.ALiMqtt.ClientId = "";
                abox21info.UserMqtt.ALiMqtt.UserName = "";
                abox21info.UserMqtt.ALiMqtt.PassWord = "";
                abox21info.UserMqtt.ALiMqtt.KeepAlive = "";
                abox21info.UserMqtt.ALiMqtt.QoS = "";
                abox21info.UserMqtt.ALiMqtt.RegionId = "";
                abox21info.UserMqtt.ALiMqtt.ProductKey = "";
                abox21info.UserMqtt.ALiMqtt.ALiDeviceName = "";
                abox21info.UserMqtt.ALiMqtt.DeviceSecret = "";
                abox21info.UserMqtt.ALiMqtt.ALiGPS = false;
            }
            // TopicParam gets its own copy of the serial settings, read again from the same Com0
            // and Com1 nodes as SerialParam.
            abox21info.TopicParam.Com0BaudRate = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/Serial/Com0/BaudRate");
            abox21info.TopicParam.Com0DataBit = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/Serial/Com0/DataBit");
            abox21info.TopicParam.Com0CheckBit = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/Serial/Com0/CheckBit");
            abox21info.TopicParam.Com0StopBit = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/Serial/Com0/StopBit");
            abox21info.TopicParam.Com1BaudRate = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/Serial/Com1/BaudRate");
            abox21info.TopicParam.Com1DataBit = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/Serial/Com1/DataBit");
            abox21info.TopicParam.Com1CheckBit = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/Serial/Com1/CheckBit");
            abox21info.TopicParam.Com1StopBit = GetNode(configxml, "/XNetCfg_Linux/ABoxInfo/Serial/Com1/StopBit");
            XmlNode xmlnode_MqttDeviceList = mqttxml.SelectSingleNode("/MQTT/DataMonit/DeviceList");
            // The foreach casts each child node to XmlElement, so a comment or text node among the
            // devices throws InvalidCastException, and a missing DeviceList throws
            // NullReferenceException. Every child element listed below must exist, or InnerText
            // throws; unlike the topic loop, these reads are not inside a try.
            foreach (XmlElement deviceelement in xmlnode_MqttDeviceList.ChildNodes)
            {
                ComDevice abox21device = new ComDevice();
                abox21device.ProtocolFileName = deviceelement.SelectSingleNode("ProtocolFileName").InnerText;
                abox21device.DeviceName = deviceelement.SelectSingleNode("DeviceName").InnerText;
                abox21device.Protocol = deviceelement.SelectSingleNode("Protocol").InnerText;
                abox21device.DeviceStation = deviceelement.SelectSingleNode("DeviceStation").InnerText;
                abox21device.NetIP = deviceelement.SelectSingleNode("Net_Ip").InnerText;
                abox21device.NetPort = deviceelement.SelectSingleNode("Net_Port").InnerText;
                abox21device.SerialNo = deviceelement.SelectSingleNode("SerialNo").InnerText;
                abox21device.LinkFlag = deviceelement.SelectSingleNode("LinkFlag").InnerText;
                abox21device.HighAndLow = deviceelement.SelectSingleNode("HighAndLow").InnerText;
                // This one protocol file name is replaced by its successor before the device is
                // grouped.
                if (abox21device.ProtocolFileName == "S-PELTARO-XD3_Modbus")
                    abox21device.ProtocolFileName = "S-PELTARO-XD5_Modbus";
                // Devices are grouped by SerialNo: ttyS0 goes to Com0, ttyS1 to Com1 and Ethernet
                // to the network group. Any other value, including a different letter case, drops
                // the device without error.
                if (abox21device.SerialNo == "ttyS0")
                    abox21info.TopicParam.Com0DeviceGroup.Add(abox21device);
                else if (abox21device.SerialNo == "ttyS1")
                    abox21info.TopicParam.Com1DeviceGroup.Add(abox21device);
                else if (abox21device.SerialNo == "Ethernet")
                    abox21info.TopicParam.NetDeviceGroup.Add(abox21device);
            }
            // Topics are matched only against the devices returned here, so a device dropped by
            // the SerialNo filter also loses its topics.
            List<ComDevice> comdevicelist = abox21info.TopicParam.GetTotalDevice();
            XmlNodeList topicnodelist = mqttxml.SelectNodes("/MQTT/DataMonit/topicList/topic");
            // Each topic is converted inside its own try. A missing child node or a bad number
            // skips just that topic without error, and the loop goes on.
            foreach (XmlElement topicelement in topicnodelist)
            {
                try
                {
                    ComTopic abox21topic = new ComTopic();
                    // CmdID comes from the static AboxInfo21.Init instance, not from abox21info,
                    // which is the object being built.
                    abox21topic.CmdID = AboxInfo21.Init.TopicParam.CreateNewTopicCmdId();
                    abox21topic.CmdName = topicelement.SelectSingleNode("ObjectName").InnerText;
                    abox21topic.CmdType = topicelement.SelectSingleNode("CmdType").InnerText;
                    abox21topic.ObjName = topicelement.SelectSingleNode("ObjName").InnerText;
                    abox21topic.ObjFormat = topicelement.SelectSingleNode("DataFormat").InnerText;
                    abox21topic.ObjOffset = topicelement.SelectSingleNode("DeviceOffset").InnerText;
                    string hmiobj = topicelement.SelectSingleNode("ShowObjName").InnerText;
                    string hmioffset = topicelement.SelectSingleNode("ShowOffset").InnerText;
                    // When ShowOffset does not already contain ShowObjName and the name contains X
                    // or Y, the name is joined to the part of the offset from its first '-'. For
                    // example, ShowObjName "X" with ShowOffset "D0-10" gives "X-10". Otherwise
                    // ShowOffset is used unchanged. An offset without '-' makes IndexOf return -1
                    // and Substring throw, which drops the topic.
                    if ((!hmioffset.Contains(hmiobj)) && (hmiobj.Contains("X") || hmiobj.Contains("Y")))
                    {
                        int indexn = hmioffset.IndexOf("-");
                        abox21topic.ShowObj = hmiobj + hmioffset.Substring(indexn);
                    }
                    else
                        abox21topic.ShowObj = hmioffset;
                    abox21topic.ABoxObj = topicelement.SelectSingleNode("ABoxObj").InnerText;
                    abox21topic.ABoxOffset = topicelement.SelectSingleNode("ABoxOffset").InnerText;
                    // ObjectLength is a byte count; the array cases divide it by the size of one
                    // element.
                    int objsize = Convert.ToInt32(topicelement.SelectSingleNode("ObjectLength").InnerText);
                    int objtype = Convert.ToInt32(topicelement.SelectSingleNode("ObjectType").InnerText);
                    // Types 0 to 7 are scalars, 8 to 16 other than 11 are arrays, and 11 is a
                    // fixed-length Char[n]. An unknown type leaves MqttType and MqttNum unset
                    // without any error.
                    switch (objtype)
                    {
                        // For types 0 and 8 the element kind depends on ABoxObj: M maps to BOOL,
                        // anything else to INT8U.
                        case 0:
                            if (abox21topic.ABoxObj == "M")
                                abox21topic.MqttType = "BOOL";
                            else
                                abox21topic.MqttType = "INT8U";
                            break;
                        case 1:
                            abox21topic.MqttType = "INT16S";
                            break;
                        case 2:
                            abox21topic.MqttType = "INT16U";
                            break;
                        case 3:
                            abox21topic.MqttType = "INT32S";
                            break;
                        case 4:
                            abox21topic.MqttType = "INT32U";
                            break;
                        case 5:
                            abox21topic.MqttType = "INT64S";
                            break;
                        case 6:
                            abox21topic.MqttType = "Float";
                            break;
                        case 7:
                            abox21topic.MqttType = "Double";
                            break;
                        case 8:
                            if (abox21topic.ABoxObj == "M")
                                abox21topic.MqttType = "BOOL[]";
                            else
                                abox21topic.MqttType = "INT8U[]";
                            abox21topic.MqttNum = objsize.ToString();
                            break;
                        case 9:
                            abox21topic.MqttType = "INT16S[]";
                            // For example, ObjectLength 6 gives 6 / 2 = 3 elements. Integer
                            // division drops a leftover byte, so 7 also gives 3.
                            abox21topic.MqttNum = (objsize / 2).ToString();
                            break;
                        case 10:
                            abox21topic.MqttType = "INT16U[]";
                            abox21topic.MqttNum = (objsize / 2).ToString();
                            break;
                        case 11:
                            // The length goes into the type name itself, so 20 gives Char[20], and
                            // MqttNum is then forced to 1 below.
                            abox21topic.MqttType = "Char[" + objsize.ToString() + "]";
                            break;
                        case 12:
                            abox21topic.MqttType = "INT32S[]";
                            abox21topic.MqttNum = (objsize / 4).ToString();
                            break;
                        case 13:
                            abox21topic.MqttType = "INT32U[]";
                            abox21topic.MqttNum = (objsize / 4).ToString();
                            break;
                        case 14:
                            abox21topic.MqttType = "INT64S[]";
                            abox21topic.MqttNum = (objsize / 8).ToString();
                            break;
                        case 15:
                            abox21topic.MqttType = "Float[]";
                            abox21topic.MqttNum = (objsize / 4).ToString();
                            break;
                        case 16:
                            abox21topic.MqttType = "Double[]";
                            abox21topic.MqttNum = (objsize / 8).ToString();
                            break;
                    }
                    // Scalars and Char[n] always count as one element.
                    if (objtype < 8 || objtype == 11)
                        abox21topic.MqttNum = "1";
                    // An array shorter than one element is raised to 1; for example, ObjectLength
                    // 3 for INT32S[] gives 3 / 4 = 0, which becomes 1.
                    if (abox21topic.MqttNum == "0")
                        abox21topic.MqttNum = "1";
                    string publicmode = topicelement.SelectSingleNode("PublishMode").InnerText;
                    // PublishMode "1" maps to Thrift and every other value to Efficient.
                    if (publicmode == "1")
                        abox21topic.PublishMode = "Thrift";
                    else
                        abox21topic.PublishMode = "Efficient";
                    string triggerstr = topicelement.SelectSingleNode("Triggermode").InnerText;
                    // Only trigger codes 1, 2 and 3 get names; any other code leaves Triggermode
                    // unset.
                    if (triggerstr == "1")
                        abox21topic.Triggermode = "ValueChange";
                    else if (triggerstr == "2")
                        abox21topic.Triggermode = "Condition";
                    else if (triggerstr == "3")
                        abox21topic.Triggermode = "FixTime";
                    abox21topic.Intervaltime = topicelement.SelectSingleNode("Intervaltime").InnerText;
                    abox21topic.Minvalue = topicelement.SelectSingleNode("Minvalue").InnerText;
                    abox21topic.Maxvalue = topicelement.SelectSingleNode("Maxvalue").InnerText;
                    // Numtag fills SizeRelation, and Unit fills Note.
                    abox21topic.SizeRelation = topicelement.SelectSingleNode("Numtag").InnerText;
                    abox21topic.Note = topicelement.SelectSingleNode("Unit").InnerText;
                    abox21topic.IsCache = false;
                    string topicSerialNo = topicelement.SelectSingleNode("SerialNo").InnerText;
                    string topicDeviceName = topicelement.SelectSingleNode("DeviceName").InnerText;
                    // A topic attaches to the first device whose DeviceName and SerialNo both
                    // match. With no match, the topic is built and then discarded.
                    foreach (ComDevice comdevice in comdevicelist)
                    {
                        if (comdevice.DeviceName == topicDeviceName && comdevice.SerialNo == topicSerialNo)
                        {
                            comdevice.MonitTopicAdd(abox21topic);
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            // Protocol renames run only after all topics are attached, because the ModbusTcp case
            // rewrites the ObjName and ObjOffset of each attached topic from its ShowObj.
            foreach (ComDevice comdevice in comdevicelist)
            {
                if (comdevice.ProtocolFileName == "E-PELTARO-XD_ModbusTcp")
                {
                    comdevice.ProtocolFileName = "E-PELTARO-ModbusExTcp";
                    comdevice.Protocol = "ModbusExTcp";
                    foreach (ComTopic comtopic in comdevice.MonitorTopicGroup)
                    {
                        // ShowObj is split on '-', and the two parts become the new name and
                        // offset. For example, "D0000-100" gives ObjName "D" and ObjOffset "100",
                        // while "D-100" keeps "D". A ShowObj without '-' makes strarray[1] throw,
                        // and this loop has no try, so the whole conversion fails.
                        string[] strarray = comtopic.ShowObj.Split(new char[]
                        {
                        '-'
                        });
                        int numaddress = Convert.ToInt32(strarray[1]);
                        if (strarray[0].Contains("0000"))
                        {
                            comtopic.ObjName = strarray[0].Replace("0000", "");
                        }
                        else
                        {
                            comtopic.ObjName = strarray[0];
                        }
                        comtopic.ObjOffset = strarray[1];
                    }
                }
                else if (comdevice.ProtocolFileName == "E-PELTARO-XDE")
                {
                    // Devices with the XDE protocol move to the same ModbusExTcp protocol with the
                    // port fixed at 502; their topics are left as they are.
                    comdevice.ProtocolFileName = "E-PELTARO-ModbusExTcp";
                    comdevice.Protocol = "ModbusExTcp";
                    comdevice.NetPort = "502";
                }
            }
            // Write topics are cleared on every device, so only monitor topics come through the
            // migration.
            foreach (ComDevice comdevice in comdevicelist)
            {
                comdevice.WriteTopicGroup.Clear();
            }
            abox21info.LocalName = "PeltaroAbox";
            // MaxOffset is reset to 0 before the config is saved.
            abox21info.TopicParam.MaxOffset = 0ul;
            // Only these sections are requested from SaveConfigInfo.
            List<ConfigType> configlist = new List<ConfigType>();
            configlist.Add(ConfigType.InternetParam);
            configlist.Add(ConfigType.LoginService);
            configlist.Add(ConfigType.SerialTransmit);
            configlist.Add(ConfigType.VPNParam);
            configlist.Add(ConfigType.MqttUserService);
            configlist.Add(ConfigType.DeviceTopic);
            configlist.Add(ConfigType.LocalName);
            JProperty newconfig = abox21info.SaveConfigInfo(configlist);
            // The saved property is wrapped in a new JObject and written back to text, because
            // GetConfigV2_03ByConfigV2_02 takes a string. That call then adds the three V2.03
            // nodes and needs DeviceParam.DeviceTopic.AliDevModel in the saved JSON.
            JObject jbconfig = new JObject(newconfig);
            return GetConfigV2_03ByConfigV2_02(jbconfig.ToString());

        }

        /// <summary>
        /// Loads a single legacy XML into the V2.00 static Configdoc instance, then writes both
        /// that config and the MqttDoc XML to files in the current working directory and reads them
        /// back as text. The two Init instances are replaced with new ones at the end, so state
        /// loaded here does not carry over to the next call.
        /// </summary>
        public static JObject GetConfigV2_03ByConfigV1_0(string configstr)
        {
            XmlDocument cfgxml = new XmlDocument();
            cfgxml.LoadXml(configstr);
            // The order matters: the old XML is loaded first, then XmlConfig is replaced with a
            // document built from the V2.00 template JSON, and ObjectCreateJsonByte runs only
            // after that replacement.
            BasePublicLib.DevConfig.BoxV2._00.Configdoc.Init.OldXmlUpdateNewObj(cfgxml);
            BasePublicLib.DevConfig.BoxV2._00.Configdoc.Init.XmlConfig = JsonConvert.DeserializeXmlNode(BasePublicLib.DevConfig.BoxV2._00.ConfigXml20.XmlJsonStr);
            BasePublicLib.DevConfig.BoxV2._00.Configdoc.Init.ObjectCreateJsonByte();
            // The file name has no extension and is relative to the working directory; the file is
            // deleted as soon as its text is read.
            BasePublicLib.DevConfig.BoxV2._00.Configdoc.Init.XmlConfig.Save("Xnetcfgfile");
            string strxmlcfginfo = File.ReadAllText("Xnetcfgfile");
            File.Delete("Xnetcfgfile");
            BasePublicLib.DevConfig.BoxV2._00.MqttDoc.Init.XmlMqtt.Save("MqttXmlfile");
            string strxmlmqttinfo = File.ReadAllText("MqttXmlfile");
            File.Delete("MqttXmlfile");
            string strsplit = "\r\n--Split---\r\n";
            XmlElement pwdnode = cfgxml.CreateElement("passwd");
            pwdnode.InnerText = BasePublicLib.DevConfig.BoxV2._00.MqttDoc.Init.MqttPassword?.Replace("&", "＆");
            string pwdorgin = "<passwd>" + pwdnode.InnerXml + "</passwd>";
            // The saved MQTT XML must contain the password as it writes it (& as ＆, then escaped)
            // in <passwd>…</passwd>; otherwise the input counts as a malformed configuration.
            if (strxmlmqttinfo.Contains(pwdorgin) == false)
                throw new Exception(MLanguage.Switch("配置文件格式错误", "Configuration file format error"));
            // The plain password is swapped for its AesEncrypt form, which AESHelper.Decrypt
            // undoes in GetConfigV2_03ByConfigV2_00.
            string pwdnew = "<passwd>" + AESHelper.AesEncrypt(BasePublicLib.DevConfig.BoxV2._00.MqttDoc.Init.MqttPassword) + "</passwd>";
            strxmlmqttinfo = strxmlmqttinfo.Replace(pwdorgin, pwdnew);
            // The two documents are joined with the same separator that
            // GetConfigV2_03ByConfigV2_00 splits on.
            string xmlcfgsplitinfo = strxmlcfginfo + strsplit + strxmlmqttinfo;
            // New Init instances discard everything loaded into the static documents above.
            BasePublicLib.DevConfig.BoxV2._00.Configdoc.Init = new BasePublicLib.DevConfig.BoxV2._00.Configdoc();
            BasePublicLib.DevConfig.BoxV2._00.MqttDoc.Init = new BasePublicLib.DevConfig.BoxV2._00.MqttDoc();
            return GetConfigV2_03ByConfigV2_00(xmlcfgsplitinfo);
        }
    }
}
