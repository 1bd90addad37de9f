/*
 * Writes the gateway settings held in the shared AboxInfo21.Init to a JSON file, and reads them
 * back from one of three file formats. Export collects seven config groups through SaveConfigInfo
 * and saves them as JSON text. Import picks its path from the file extension. An .ajcfg file is
 * loaded group by group into the live instance. An .macfg or .acfg file is converted into a fresh
 * AboxInfo21 that then replaces AboxInfo21.Init. The .acfg path first rebuilds the older XML
 * through the Configdoc and MqttDoc singletons into the two-part .macfg text, then hands that text
 * to the same converter.
 */
using BoxV2_02.Business.ConfigDoc.Config21;
using BoxV2_02.Business.ConfigDoc.DevConfig;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace BoxV2_02.Business.ConfigDoc
{
    /// <summary>
    /// Every member is static and works on process-wide singletons (AboxInfo21.Init,
    /// Configdoc.Init, MqttDoc.Init, PlcComm.Init), so calls change shared state.
    /// </summary>
    public class ImportExport21
    {
        /// <summary>
        /// The group list here must match the one in ImportConfig. A group added only here is
        /// written to the file but never read back.
        /// </summary>
        public static void ExportConfig(string filePath)
        {
            var configGroup = new List<ConfigType>();
            configGroup.Add(ConfigType.InternetParam);
            configGroup.Add(ConfigType.LoginService);
            configGroup.Add(ConfigType.SerialTransmit);
            configGroup.Add(ConfigType.VPNParam);
            configGroup.Add(ConfigType.MqttUserService);
            configGroup.Add(ConfigType.DeviceTopic);
            configGroup.Add(ConfigType.LocalName);
            // The JObject constructor wraps whatever SaveConfigInfo returns. Import later reads
            // each group through jobj["DeviceParam"][groupName], so this content has to produce
            // that shape.
            var configInfo = AboxInfo21.Init.SaveConfigInfo(configGroup);
            var fileInfo = new JObject(configInfo);
            // JObject.ToString writes indented JSON, and File.WriteAllText replaces any existing
            // file at the path.
            File.WriteAllText(filePath, fileInfo.ToString());
        }

        /// <summary>
        /// The whole file is read before the extension is checked, so a missing or locked file
        /// fails with an IO exception rather than the format exception below. EndsWith is
        /// case-sensitive, so "X.AJCFG" falls through to the throw.
        /// </summary>
        public static void ImportConfig(string filePath)
        {
            string content = File.ReadAllText(filePath);
            if (filePath.EndsWith(".ajcfg"))
            {
                JObject jobj = JsonConvert.DeserializeObject<JObject>(content);
                var cgroups = new List<ConfigType>();
                cgroups.Add(ConfigType.InternetParam);
                cgroups.Add(ConfigType.LoginService);
                cgroups.Add(ConfigType.SerialTransmit);
                cgroups.Add(ConfigType.VPNParam);
                cgroups.Add(ConfigType.MqttUserService);
                cgroups.Add(ConfigType.DeviceTopic);
                cgroups.Add(ConfigType.LocalName);

                // Loading DeviceTopic may change MaxOffset. Saving it here and putting it back
                // after the loop discards any value taken from the file and keeps the one in
                // effect before the import.
                ulong oldOffset = AboxInfo21.Init.TopicParam.MaxOffset;
                foreach (var cgroup in cgroups)
                {
                    // Groups are looked up by enum member name, so renaming a ConfigType member
                    // stops older files from loading. If "DeviceParam" is absent, the indexer
                    // yields null and the second index throws. If a group key is absent or not an
                    // object, the "as" cast passes null to LoadJsonInfo.
                    JObject conInfo = jobj["DeviceParam"][cgroup.ToString()] as JObject;
                    AboxInfo21.Init.LoadJsonInfo(conInfo, cgroup);
                }
                AboxInfo21.Init.TopicParam.MaxOffset = oldOffset;
            }
            else if (filePath.EndsWith(".macfg"))
            {
                // The current instance is passed in so the converter can copy DNS, MQTT client ID,
                // local name, Basinfo and MaxOffset into its result. If conversion throws, this
                // assignment never happens and AboxInfo21.Init is left as it was.
                AboxInfo21.Init = ImportOldMqttConfig(content, AboxInfo21.Init);
            }
            else if (filePath.EndsWith(".acfg"))
            {
                AboxInfo21.Init = ImportOldXNetConfig(content, AboxInfo21.Init);
            }
            else
            {
                // Any other extension, including upper-case variants of the three above, ends
                // here.
                throw new Exception("配置文件的格式不正确");
            }
        }

        /// <summary>
        /// Any exception from StringFormat.GetXmlNode propagates and aborts the whole conversion.
        /// This differs from GetNodeEmpty.
        /// </summary>
        private static string GetNode(XmlDocument xml, string xpath)
        {
            return StringFormat.GetXmlNode(xml, xpath);
        }
        /// <summary>
        /// Catches every exception and returns an empty string instead. It is used only for MQTT
        /// service-set nodes whose empty result has a defined default at the call site.
        /// </summary>
        private static string GetNodeEmpty(XmlDocument xml, string xpath)
        {
            try
            {
                return StringFormat.GetXmlNode(xml, xpath);
            }
            catch (Exception)
            {

            }
            return "";
        }

        /// <summary>
        /// Expects two XML documents joined by the split marker: the XNetCfg_Linux device
        /// configuration first, then the MQTT document. It fills a new AboxInfo21 section by
        /// section. Some values come from the XML, some are fixed defaults, and some are copied
        /// from aboxInfo. Devices are then grouped by serial port and their monitored topics
        /// attached. Only per-topic failures are tolerated; any other exception aborts the
        /// conversion.
        /// </summary>
        private static AboxInfo21 ImportOldMqttConfig(string content, AboxInfo21 aboxInfo)
        {
            // The marker needs CRLF line endings on both sides. With LF-only text the split yields
            // a single element and contentArr[1] throws. Elements beyond the second are ignored.
            string[] contentArr =
                System.Text.RegularExpressions.Regex.Split(content, "\r\n--Split---\r\n");
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(contentArr[0]);
            XmlDocument mqttxml = new XmlDocument();
            mqttxml.LoadXml(contentArr[1]);

            AboxInfo21 ainfo = new AboxInfo21();

            //ABoxInfo.WorkMode
            ainfo.Network.WorkMode = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/WorkMode");
            ainfo.Network.Priority = "0";

            //ABoxInfo.WANInfo
            string IfDHCPWan = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/InterfaceInfo/WAN/IfDHCP");
            // Only "static", compared case-insensitively, selects fixed addressing. Any other
            // value, including an empty one, turns on DHCP for both the wired and the WiFi WAN.
            if (IfDHCPWan.ToLower() != "static")
            {
                ainfo.Network.IsDhcpWiFi = true;
                ainfo.Network.IsDhcp = true;
            }
            else
            {
                ainfo.Network.IsDhcpWiFi = false;
                ainfo.Network.IsDhcp = false;
            }
            ainfo.Network.IPWan = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/InterfaceInfo/WAN/IP");
            ainfo.Network.Mask = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/InterfaceInfo/WAN/Mask");
            ainfo.Network.Gateway = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/InterfaceInfo/WAN/Gate");
            // The old format carries no DNS data. Automatic DNS is therefore forced on, and the
            // server addresses are taken from the current settings.
            ainfo.Network.IsAutoDns = true;
            ainfo.Network.MasterDNS = aboxInfo.Network.MasterDNS;
            ainfo.Network.SlaveDNS = aboxInfo.Network.SlaveDNS;

            // The older layout has a single WAN block, so the WiFi WAN receives the same IP, mask
            // and gateway as the wired WAN. Its DNS servers are also copied from the current wired
            // values.
            ainfo.Network.IPWanWiFi = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/InterfaceInfo/WAN/IP");
            ainfo.Network.MaskWiFi = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/InterfaceInfo/WAN/Mask");
            ainfo.Network.GatewayWiFi = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/InterfaceInfo/WAN/Gate");
            ainfo.Network.IsAutoDnsWiFi = true;
            ainfo.Network.MasterDNSWiFi = aboxInfo.Network.MasterDNS;
            ainfo.Network.SlaveDNSWiFi = aboxInfo.Network.SlaveDNS;
            //ABoxInfo LAN info
            ainfo.Network.IfDhcpLan =
                Convert.ToBoolean(GetNode(xml, "/XNetCfg_Linux/ABoxInfo/InterfaceInfo/LAN/IfDHCP"));
            ainfo.Network.IPLan = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/InterfaceInfo/LAN/IP");
            ainfo.Network.MaskLan = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/InterfaceInfo/LAN/Mask");
            ainfo.Network.IsWhiteList = false;
            ainfo.Network.WhiteListIP = "";
            //Wireless 
            ainfo.Network.WifiMode = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/Wireless/Mode");
            // Convert.ToBoolean accepts only "True" or "False" (case-insensitive, surrounding
            // spaces trimmed). A value such as "1" throws FormatException and aborts the import.
            // The LAN IfDHCP value above follows the same rule.
            ainfo.Network.ApEnable = Convert.ToBoolean(GetNode(xml, "/XNetCfg_Linux/ABoxInfo/Wireless/Enable"));
            ainfo.Network.ApName = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/Wireless/APInfo/ESSID");
            ainfo.Network.ApPassword = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/Wireless/APInfo/Password");
            ainfo.Network.StaChannel = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/Wireless/STAInfo/Channel");
            ainfo.Network.StaEncrypt = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/Wireless/STAInfo/Encryption");
            ainfo.Network.StaName = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/Wireless/STAInfo/ESSID");
            // InnerText unescapes entities, so a stored "a&amp;b" becomes "a&b". A missing node
            // throws NullReferenceException.
            ainfo.Network.StaPassword = xml.SelectSingleNode("/XNetCfg_Linux/ABoxInfo/Wireless/STAInfo/Password").InnerText;
            //XNet log info
            ainfo.Logininfo.DispatchHost = GetNode(xml, "/XNetCfg_Linux/XNet/RemoteCfg/DispatchServerName");
            // The dispatch port is fixed at 600 whatever the file says. The watchdog is always
            // enabled.
            ainfo.Logininfo.DispatchPort = "600";
            // This read bypasses GetNode. InnerText unescapes entities, and a missing Password
            // node throws NullReferenceException.
            ainfo.Logininfo.DevicePassword = xml.SelectSingleNode("/XNetCfg_Linux/XNet/RemoteCfg/Password").InnerText;
            ainfo.Logininfo.IsWatchDog = true;
            ainfo.Logininfo.FrpServer = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/FRP/ServerName");
            ainfo.Logininfo.FrpToken = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/FRP/Token");

            // The MQTT login host reuses the dispatch server name. The port and credentials are
            // fixed values, not read from the file.
            ainfo.Logininfo.MqttHost = GetNode(xml, "/XNetCfg_Linux/XNet/RemoteCfg/DispatchServerName");
            ainfo.Logininfo.MqttPort = "1800";
            ainfo.Logininfo.MqttUserName = "boxadmin";
            ainfo.Logininfo.MqttUserPwd = "<MQTT_PASSWORD>";
            //serial param info
            ainfo.SerialParam.Com0BaudRate = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/Serial/Com0/BaudRate");
            ainfo.SerialParam.Com0DataBit = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/Serial/Com0/DataBit");
            ainfo.SerialParam.Com0CheckBit =GetNode(xml, "/XNetCfg_Linux/ABoxInfo/Serial/Com0/CheckBit");
            ainfo.SerialParam.Com0StopBit = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/Serial/Com0/StopBit");
            ainfo.SerialParam.Com1BaudRate = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/Serial/Com1/BaudRate");
            ainfo.SerialParam.Com1DataBit = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/Serial/Com1/DataBit");
            ainfo.SerialParam.Com1CheckBit = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/Serial/Com1/CheckBit");
            ainfo.SerialParam.Com1StopBit = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/Serial/Com1/StopBit");
            //VPN params
            ainfo.VpnParam.VPNGate = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/VPN/VPNGate");
            ainfo.VpnParam.VPNMask = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/VPN/VPNMask");
            ainfo.VpnParam.StartIp = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/VPN/StartIp");
            ainfo.VpnParam.EndIp = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/VPN/EndIp");
            //mqtt info
            if(string.IsNullOrEmpty(GetNodeEmpty(mqttxml, "/MQTT/ServiceSet/ServiceType")))
                ainfo.UserMqtt.ServiceType = "0";
            else
                ainfo.UserMqtt.ServiceType = GetNodeEmpty(mqttxml, "/MQTT/ServiceSet/ServiceType");
            // "true" in any case selects mode "3". Every other value, including a missing node,
            // selects "2".
            if(GetNodeEmpty(mqttxml, "/MQTT/ServiceSet/MqttEnable").ToUpper()== "TRUE")
                ainfo.UserMqtt.MqttMode = "3";
            else
                ainfo.UserMqtt.MqttMode = "2";
            // Types "1" and "10" fill ALiMqtt from the file and reset PeltaroMqtt to fixed
            // defaults. Any other type fills PeltaroMqtt from the file and blanks every ALiMqtt
            // field. Both branches keep the current PeltaroMqtt.ClientId.
            if (ainfo.UserMqtt.ServiceType == "1" || ainfo.UserMqtt.ServiceType == "10")
            {
                ainfo.UserMqtt.ALiMqtt.HostName = GetNode(mqttxml, "/MQTT/ServiceSet/hostname");
                ainfo.UserMqtt.ALiMqtt.Port = GetNode(mqttxml, "/MQTT/ServiceSet/portnumber");
                ainfo.UserMqtt.ALiMqtt.ClientId = GetNode(mqttxml, "/MQTT/ServiceSet/clientld");
                ainfo.UserMqtt.ALiMqtt.UserName = GetNode(mqttxml, "/MQTT/ServiceSet/user");
                // The file stores this password encrypted. ImportOldXNetConfig encrypts it with
                // AESHelper.AesEncrypt before calling here, so the two AESHelper calls must stay
                // inverse to each other.
                ainfo.UserMqtt.ALiMqtt.PassWord = AESHelper.Decrypt(GetNode(mqttxml, "/MQTT/ServiceSet/passwd")); 
                ainfo.UserMqtt.ALiMqtt.KeepAlive = GetNode(mqttxml, "/MQTT/ServiceSet/keepalive");
                ainfo.UserMqtt.ALiMqtt.QoS = GetNode(mqttxml, "/MQTT/ServiceSet/QoS");
                // These ALiMqtt-specific nodes are read directly. A missing node throws
                // NullReferenceException and aborts the import, unlike the GetNodeEmpty reads
                // above.
                ainfo.UserMqtt.ALiMqtt.RegionId=
                mqttxml.SelectSingleNode("/MQTT/ServiceSet/ALiMqttServiceInfo/RegionId").InnerText;
                ainfo.UserMqtt.ALiMqtt.ProductKey=
                mqttxml.SelectSingleNode("/MQTT/ServiceSet/ALiMqttServiceInfo/ProductKey").InnerText;
                ainfo.UserMqtt.ALiMqtt.ALiDeviceName=
                mqttxml.SelectSingleNode("/MQTT/ServiceSet/ALiMqttServiceInfo/ALiDeviceName").InnerText;
                ainfo.UserMqtt.ALiMqtt.DeviceSecret=
                mqttxml.SelectSingleNode("/MQTT/ServiceSet/ALiMqttServiceInfo/DeviceSecret").InnerText;
                ainfo.UserMqtt.ALiMqtt.ALiGPS = false;

                ainfo.UserMqtt.PeltaroMqtt.HostName = "mqtt.broker.example";
                ainfo.UserMqtt.PeltaroMqtt.Port = "1883";
                ainfo.UserMqtt.PeltaroMqtt.ClientId = aboxInfo.UserMqtt.PeltaroMqtt.ClientId;
                ainfo.UserMqtt.PeltaroMqtt.UserName = "boxadmin";
                ainfo.UserMqtt.PeltaroMqtt.PassWord = "<MQTT_PASSWORD>";
                ainfo.UserMqtt.PeltaroMqtt.KeepAlive = "60";
                ainfo.UserMqtt.PeltaroMqtt.QoS = "2";
            }
            else
            {
                ainfo.UserMqtt.PeltaroMqtt.HostName = GetNode(mqttxml, "/MQTT/ServiceSet/hostname");
                ainfo.UserMqtt.PeltaroMqtt.Port = GetNode(mqttxml, "/MQTT/ServiceSet/portnumber");
                ainfo.UserMqtt.PeltaroMqtt.ClientId = aboxInfo.UserMqtt.PeltaroMqtt.ClientId;
                ainfo.UserMqtt.PeltaroMqtt.UserName = GetNode(mqttxml, "/MQTT/ServiceSet/user");
                ainfo.UserMqtt.PeltaroMqtt.PassWord = AESHelper.Decrypt(GetNode(mqttxml, "/MQTT/ServiceSet/passwd"));
                ainfo.UserMqtt.PeltaroMqtt.KeepAlive = GetNode(mqttxml, "/MQTT/ServiceSet/keepalive");
                ainfo.UserMqtt.PeltaroMqtt.QoS = GetNode(mqttxml, "/MQTT/ServiceSet/QoS");

                // Blanking every ALiMqtt field ensures no values from a previous ALiMqtt setup
                // survive when the file selects the other service.
                ainfo.UserMqtt.ALiMqtt.HostName = "";
                ainfo.UserMqtt.ALiMqtt.Port = "";
                ainfo.UserMqtt.ALiMqtt.ClientId = "";
                ainfo.UserMqtt.ALiMqtt.UserName = "";
                ainfo.UserMqtt.ALiMqtt.PassWord ="";
                ainfo.UserMqtt.ALiMqtt.KeepAlive = "";
                ainfo.UserMqtt.ALiMqtt.QoS = "";
                ainfo.UserMqtt.ALiMqtt.RegionId = "";
                ainfo.UserMqtt.ALiMqtt.ProductKey = "";
                ainfo.UserMqtt.ALiMqtt.ALiDeviceName = "";
                ainfo.UserMqtt.ALiMqtt.DeviceSecret = "";
                ainfo.UserMqtt.ALiMqtt.ALiGPS = false;
            }

            //ABoxInfo.Serial
            ainfo.TopicParam.Com0BaudRate = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/Serial/Com0/BaudRate");
            ainfo.TopicParam.Com0DataBit = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/Serial/Com0/DataBit");
            ainfo.TopicParam.Com0CheckBit = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/Serial/Com0/CheckBit");
            ainfo.TopicParam.Com0StopBit = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/Serial/Com0/StopBit");
            ainfo.TopicParam.Com1BaudRate = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/Serial/Com1/BaudRate");
            ainfo.TopicParam.Com1DataBit = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/Serial/Com1/DataBit");
            ainfo.TopicParam.Com1CheckBit = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/Serial/Com1/CheckBit");
            ainfo.TopicParam.Com1StopBit = GetNode(xml, "/XNetCfg_Linux/ABoxInfo/Serial/Com1/StopBit");

            //MqttParam.DataMonit.deviceList

            var devicelistNode = mqttxml.SelectSingleNode("/MQTT/DataMonit/DeviceList");
            // Each child of DeviceList is cast to XmlElement. A comment or text child throws
            // InvalidCastException, and a missing DeviceList throws NullReferenceException. There
            // is no per-device try, so one device missing any child node aborts the whole import.
            foreach (XmlElement devNode in devicelistNode.ChildNodes)
            {
                ComDevice dinfo = new ComDevice();
                dinfo.ProtocolFileName = devNode.SelectSingleNode("ProtocolFileName").InnerText;
                dinfo.DeviceName = devNode.SelectSingleNode("DeviceName").InnerText;
                dinfo.Protocol = devNode.SelectSingleNode("Protocol").InnerText;
                dinfo.DeviceStation = devNode.SelectSingleNode("DeviceStation").InnerText;
                dinfo.NetIP = devNode.SelectSingleNode("Net_Ip").InnerText;
                dinfo.NetPort = devNode.SelectSingleNode("Net_Port").InnerText;
                dinfo.SerialNo = devNode.SelectSingleNode("SerialNo").InnerText;
                dinfo.LinkFlag = devNode.SelectSingleNode("LinkFlag").InnerText;
                //挡位开关反转
                dinfo.HighAndLow = devNode.SelectSingleNode("HighAndLow").InnerText;

                // Devices using the XD3 Modbus protocol file are moved to the XD5 protocol file.
                // All other names pass through unchanged.
                if (dinfo.ProtocolFileName == "S-PELTARO-XD3_Modbus")
                    dinfo.ProtocolFileName = "S-PELTARO-XD5_Modbus";
                // SerialNo must match exactly: "ttyS0" goes to Com0, "ttyS1" to Com1, "Ethernet"
                // to the network group. A device with any other value is dropped, and its topics
                // later find no owner.
                if (dinfo.SerialNo == "ttyS0")
                    ainfo.TopicParam.Com0DeviceGroup.Add(dinfo);
                else if (dinfo.SerialNo == "ttyS1")
                    ainfo.TopicParam.Com1DeviceGroup.Add(dinfo);
                else if (dinfo.SerialNo == "Ethernet")
                    ainfo.TopicParam.NetDeviceGroup.Add(dinfo);
            }
            // Topic matching and the protocol rewrites below work on the devices in this list.
            List<ComDevice> allDevices = ainfo.TopicParam.GetTotalDevice();

            // Each topic is parsed inside its own try. A missing node, a bad number or a short
            // address string skips only that topic; the remaining topics are still imported.
            var topiclistNode = mqttxml.SelectNodes("/MQTT/DataMonit/topicList/topic");
            foreach (XmlElement topicNode in topiclistNode)
            {
                try
                {
                    ComTopic tinfo = new ComTopic();
                    // Command IDs are drawn from the live AboxInfo21.Init, not from ainfo. At the
                    // end, the live MaxOffset is copied into the result.
                    tinfo.CmdID = AboxInfo21.Init.TopicParam.CreateNewTopicCmdId();
                    tinfo.CmdName = topicNode.SelectSingleNode("ObjectName").InnerText;
                    tinfo.CmdType = topicNode.SelectSingleNode("CmdType").InnerText;
                    tinfo.ObjName = topicNode.SelectSingleNode("ObjName").InnerText;
                    tinfo.ObjFormat = topicNode.SelectSingleNode("DataFormat").InnerText;
                    tinfo.ObjOffset = topicNode.SelectSingleNode("DeviceOffset").InnerText;
                    string ShowObjName = topicNode.SelectSingleNode("ShowObjName").InnerText;
                    string ShowOffset = topicNode.SelectSingleNode("ShowOffset").InnerText;

                    // Builds ShowObj for X/Y names. Example: ShowObjName "X" with ShowOffset
                    // "C8-4000" does not contain "X", so ShowObj becomes "X" + "-4000" = "X-4000".
                    // The checks are case-sensitive. If ShowOffset has no "-", IndexOf returns -1,
                    // Substring throws, and the topic is skipped.
                    if (!ShowOffset.Contains(ShowObjName) &&
                        (ShowObjName.Contains("X") || ShowObjName.Contains("Y")))
                    {
                        //二进制的X,Y地址，如C8-X4000，C65000-Y4000
                        int ypos = ShowOffset.IndexOf("-");
                        tinfo.ShowObj = ShowObjName + ShowOffset.Substring(ypos);
                    }
                    else
                        tinfo.ShowObj = ShowOffset;


                    tinfo.ABoxObj = topicNode.SelectSingleNode("ABoxObj").InnerText;
                    tinfo.ABoxOffset = topicNode.SelectSingleNode("ABoxOffset").InnerText;
                    //默认ModBus格式转换
                    //读地址可以读取一个地址的长度,写地址就不一样了，写地址要写入2个寄存器，占用4个字节
                    int leng = Convert.ToInt32(topicNode.SelectSingleNode("ObjectLength").InnerText);
                    // Types 0–7 are scalars and 8–16 are arrays. For arrays, the element count is
                    // the byte length divided by the element size, using integer division.
                    // Example: type 12 with length 10 gives "INT32S[]" with MqttNum 10/4 = "2".
                    // Type 11 puts the length into the type name, so length 20 gives "Char[20]". A
                    // type above 16 leaves MqttType unassigned here.
                    int objType = Convert.ToInt32(topicNode.SelectSingleNode("ObjectType").InnerText);
                    switch (objType)
                    {
                        case 0:
                            // On storage area "M", byte-sized objects become BOOL. Everywhere else
                            // they become INT8U. The array case 8 uses the same rule.
                            if (tinfo.ABoxObj == "M")
                                tinfo.MqttType = "BOOL";
                            else
                                tinfo.MqttType = "INT8U";
                            break;
                        case 1:
                            tinfo.MqttType = "INT16S";
                            break;
                        case 2:
                            tinfo.MqttType = "INT16U";
                            break;
                        case 3:
                            tinfo.MqttType = "INT32S";
                            break;
                        case 4:
                            tinfo.MqttType = "INT32U";
                            break;
                        case 5:
                            tinfo.MqttType = "INT64S";
                            break;
                        case 6:
                            tinfo.MqttType = "Float";
                            break;
                        case 7:
                            tinfo.MqttType = "Double";
                            break;
                        case 8:
                            if (tinfo.ABoxObj == "M")
                                tinfo.MqttType = "BOOL[]";
                            else
                                tinfo.MqttType = "INT8U[]";
                            tinfo.MqttNum = leng.ToString();
                            break;
                        case 9:
                            tinfo.MqttType = "INT16S[]";
                            tinfo.MqttNum = (leng / 2).ToString();
                            break;
                        case 10:
                            tinfo.MqttType = "INT16U[]";
                            tinfo.MqttNum = (leng / 2).ToString();
                            break;
                        case 11:
                            tinfo.MqttType = "Char[" + leng.ToString() + "]";
                            break;
                        case 12:
                            tinfo.MqttType = "INT32S[]";
                            tinfo.MqttNum = (leng / 4).ToString();
                            break;
                        case 13:
                            tinfo.MqttType = "INT32U[]";
                            tinfo.MqttNum = (leng / 4).ToString();
                            break;
                        case 14:
                            tinfo.MqttType = "INT64S[]";
                            tinfo.MqttNum = (leng / 8).ToString();
                            break;
                        case 15:
                            tinfo.MqttType = "Float[]";
                            tinfo.MqttNum = (leng / 4).ToString();
                            break;
                        case 16:
                            tinfo.MqttType = "Double[]";
                            tinfo.MqttNum = (leng / 8).ToString();
                            break;
                    }
                    // Scalars and Char strings always count as one element. For Char, the length
                    // already lives in the type name.
                    if (objType < 8 || objType == 11)
                        tinfo.MqttNum = "1";

                    // Catches arrays shorter than one element. For example, Double[] with length 4
                    // gives 4/8 = 0, which is raised to "1".
                    if (tinfo.MqttNum == "0")
                        tinfo.MqttNum = "1";
                    // Only "1" maps to Thrift. Every other value, including an empty one, maps to
                    // Efficient.
                    string PublishMode = topicNode.SelectSingleNode("PublishMode").InnerText;
                    if (PublishMode == "1")
                        tinfo.PublishMode = "Thrift";
                    else
                        tinfo.PublishMode = "Efficient";
                    string Triggermode = topicNode.SelectSingleNode("Triggermode").InnerText;
                    // Only "1", "2" and "3" are mapped. Any other value leaves Triggermode
                    // unassigned here.
                    if (Triggermode == "1")
                        tinfo.Triggermode = "ValueChange";
                    else if (Triggermode == "2")
                        tinfo.Triggermode = "Condition";
                    else if (Triggermode == "3")
                        tinfo.Triggermode = "FixTime";
                    tinfo.Intervaltime =topicNode.SelectSingleNode("Intervaltime").InnerText;
                    tinfo.Minvalue =topicNode.SelectSingleNode("Minvalue").InnerText;
                    tinfo.Maxvalue = topicNode.SelectSingleNode("Maxvalue").InnerText;
                    //数组概念由num改变为NumTag的数量，每个数字是1个字节
                    tinfo.SizeRelation = topicNode.SelectSingleNode("Numtag").InnerText;
                    tinfo.Note = topicNode.SelectSingleNode("Unit").InnerText;
                    //Xnet中没有对应的参数
                    tinfo.IsCache = false;
                    // Identifier is optional. When the node is absent, the NullReferenceException
                    // is caught and ALiID becomes empty instead of the whole topic being skipped.
                    try
                    {
                        tinfo.ALiID = topicNode.SelectSingleNode("Identifier").InnerText;
                    }
                    catch
                    {
                        tinfo.ALiID = "";
                    }
                    string SerialNo = topicNode.SelectSingleNode("SerialNo").InnerText;
                    string DeviceName = topicNode.SelectSingleNode("DeviceName").InnerText;
                    // The topic goes to the first device whose DeviceName and SerialNo both match
                    // exactly. If none matches, the parsed topic is discarded without error.
                    foreach (ComDevice tdevice in allDevices)
                    {
                        if (tdevice.DeviceName == DeviceName && tdevice.SerialNo == SerialNo)
                        {
                            tdevice.MonitTopicAdd(tinfo);
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            // Runs after every topic is attached, so these protocol rewrites also adjust the
            // addresses of the topics already on each device.
            foreach (ComDevice tdevice in allDevices)
            {
                if (tdevice.ProtocolFileName == "E-PELTARO-XD_ModbusTcp")
                {
                    tdevice.ProtocolFileName = "E-PELTARO-ModbusExTcp";
                    tdevice.Protocol = "ModbusExTcp";
                    var excProtocol = PlcComm.Init.GetPlcComProtocol(tdevice.ProtocolFileName);
                    foreach (var topic in tdevice.MonitorTopicGroup)
                    {
                        //注意：地址可能存在0x0000表达，
                        string[] adrArray = topic.ShowObj.Split('-');
                        // Splits ShowObj at "-". Example: "D0000-100" gives ObjName "D" (every
                        // "0000" is removed) and ObjOffset "100". This loop has no try, so a
                        // ShowObj without "-", or with a non-decimal offset that Convert.ToInt32
                        // rejects, aborts the whole import.
                        int ntAdr = Convert.ToInt32(adrArray[1]);
                        if (adrArray[0].Contains("0000"))
                            topic.ObjName = adrArray[0].Replace("0000", "");
                        else
                            topic.ObjName = adrArray[0];
                        topic.ObjOffset = adrArray[1];
                    }
                }
                else if (tdevice.ProtocolFileName == "E-PELTARO-XDE")
                {
                    // XDE devices move to the same ModbusExTcp protocol with port forced to 502.
                    // Their topic addresses are left unchanged.
                    tdevice.ProtocolFileName = "E-PELTARO-ModbusExTcp";
                    tdevice.Protocol = "ModbusExTcp";
                    tdevice.NetPort = "502";
                }
            }
            //用最新的topic写入规则取代旧的配置文件，之前的topic写入规则是单独定义的
            foreach (ComDevice tdevice in allDevices)
            {
                // Runs after all topics are attached, so every converted device ends up with an
                // empty write-topic group.
                tdevice.WriteTopicGroup.Clear();
            }
            // Local name and Basinfo are not in the old formats, so they are taken from the
            // current settings.
            ainfo.LocalName = aboxInfo.LocalName;
            ainfo.Basinfo = aboxInfo.Basinfo;
            // Copied from the live instance, whose counter supplied the command IDs above.
            ainfo.TopicParam.MaxOffset = AboxInfo21.Init.TopicParam.MaxOffset;
            return ainfo;
        }

        /// <summary>
        /// Loads the old XML through the Configdoc singleton. It then saves the regenerated device
        /// XML and MqttDoc's XML to temporary files and reads them back as text. It re-encrypts the
        /// MQTT password so the text matches the .macfg layout, resets both singletons, and
        /// converts that text with ImportOldMqttConfig.
        /// </summary>
        private static AboxInfo21 ImportOldXNetConfig(string content, AboxInfo21 aboxinfo)
        {
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(content);

            //VxConfig登录解析,生成新的配置xml

            Configdoc.Init.OldXmlUpdateNewObj(xml);
            // DeserializeXmlNode needs JSON with a single root property. That root must be
            // XNetCfg_Linux, or the XPath lookups in ImportOldMqttConfig find nothing.
            Configdoc.Init.XmlConfig = JsonConvert.DeserializeXmlNode(ConfigXml20.XmlJsonStr);
            //刷一遍，让Configdoc内部保持一致，确保登录的时候，请求设备配置不会出错
            Configdoc.Init.ObjectCreateJsonByte();
            // Uses a fixed relative name in the current working directory and overwrites any file
            // already there. Save and read back turn the XmlDocument into the text form that
            // ImportOldMqttConfig parses.
            Configdoc.Init.XmlConfig.Save("Xnetcfgfile");
            string xnetcfgContent = File.ReadAllText("Xnetcfgfile");
            File.Delete("Xnetcfgfile");
            // The same save, read and delete round trip, here for the MQTT document.
            MqttDoc.Init.XmlMqtt.Save("MqttXmlfile");
            string mqttContent = File.ReadAllText("MqttXmlfile");
            File.Delete("MqttXmlfile");

            // Must be identical to the marker ImportOldMqttConfig splits on. Both sides need CRLF.
            string splitStr = "\r\n--Split---\r\n";
            // The saved text must contain the plain password as exactly <passwd>value</passwd>.
            // Otherwise the MQTT document is not in the expected form and a format error is
            // raised.
            string oldNode = "<passwd>" + MqttDoc.Init.MqttPassword + "</passwd>";
            if (!mqttContent.Contains(oldNode))
                throw new Exception(MLanguage.Switch("配置文件格式错误", "Configuration file format error"));
            // Replace changes every occurrence. The encrypted value is what AESHelper.Decrypt
            // turns back into the plain password during conversion.
            string newNode = "<passwd>" + AESHelper.AesEncrypt(MqttDoc.Init.MqttPassword) + "</passwd>";
            mqttContent = mqttContent.Replace(oldNode, newNode);
            string cfgContent = xnetcfgContent + splitStr + mqttContent;

            // Both singletons are reset here, before conversion, so they no longer hold the
            // migrated old file. Only cfgContent carries that data forward.
            Configdoc.Init = new Configdoc();
            MqttDoc.Init = new MqttDoc();
            // Any exception from the conversion propagates to ImportConfig, which then leaves
            // AboxInfo21.Init unchanged.
            return ImportOldMqttConfig(cfgContent, aboxinfo);
        }
    }
}
