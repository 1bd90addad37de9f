/*
 * Holds one gateway publishing setup in memory and converts it to and from JSON by way of an
 * XmlDocument whose fixed paths sit under /TopicInfo (ServiceSet for broker values, DataMonit for
 * the DeviceList and topicList nodes). Loading turns JSON bytes into XML, keeps that document and
 * copies its values into string properties and two lists of NornedorMTopic records. Saving writes
 * those values back into the same stored document and fixes link flags and object IDs. It then
 * rebuilds both list nodes, counts objects and topics, and serializes the document to UTF-8 JSON,
 * which SendJsonObject passes to the main connection. A document must therefore be loaded before
 * anything is saved or sent. PrtolNode holds protocol field settings and radix conversion helpers.
 */
using BasePublicLib;
using HmiCommunication;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using XNetClient;

namespace BoxV2_02.Business.ConfigDoc
{
    /// <summary>
    /// All callers reach one shared instance through Init; TopicMaxNum also reads Init rather than
    /// this, so on any other instance it reports the shared list.
    /// </summary>
    public class NornedorMqttDoc
    {
        /// <summary>
        /// Created on first read of Init; assigning null makes the next read build a fresh, empty
        /// instance.
        /// </summary>
        private static NornedorMqttDoc _init;
        /// <summary>
        /// The document last passed to XmlLoadAboxObj; ObjectCreateJsonByte edits this same object
        /// in place, so it is null until a load has run, and saving before that throws
        /// NullReferenceException.
        /// </summary>
        private XmlDocument _xmlMqtt;
        /// <summary>
        /// Broker settings are kept as the raw InnerXml text of their nodes, with no parsing or
        /// range checks.
        /// </summary>
        private String _hostname;
        private String _portnum;
        private String _pid;
        private String _authinfo;
        private String _devicecode;
        private String _publishtime;
        private String _timeoutnum;
        private String _resendnum;
        /// <summary>
        /// Recomputed on every save: ObjNum counts an RW topic as two objects and any other topic
        /// as one, and TopicNum counts written topics.
        /// </summary>
        private Int32 _objnum;
        private Int32 _topicnum;
        /// <summary>
        /// Both lists use NornedorMTopic; device entries fill only the device fields, topic entries
        /// fill all of them.
        /// </summary>
        private List<NornedorMTopic> _topicList;
        private List<NornedorMTopic> _deviceList;
        #region 属性成员   

        public static NornedorMqttDoc Init
        {
            get
            {
                if (_init == null)
                    _init = new NornedorMqttDoc();
                return NornedorMqttDoc._init;
            }
            set { NornedorMqttDoc._init = value; }
        }
        public XmlDocument XmlMqtt
        {
            get { return _xmlMqtt; }
        }
        /// <summary>
        /// Largest ObjectID among the shared topics, read as Int64; IDs "3" and "10" give 10, an
        /// empty list gives 0, and a non-numeric ObjectID makes ObjectIDlong throw, so the whole
        /// property throws.
        /// </summary>
        public Int64 TopicMaxNum
        {
            get
            {
                Int64 max = 0;
                if (NornedorMqttDoc.Init.TopicList.Count > 0)
                {
                    foreach (NornedorMTopic item in NornedorMqttDoc.Init.TopicList)
                    {
                        if (item.ObjectIDlong > max)
                            max = item.ObjectIDlong;
                    }
                }
                return max;
            }
        }
        public String HostName
        {
            get { return _hostname; }
            set { _hostname = value; }
        }
        public String PortNum
        {
            get { return _portnum; }
            set { _portnum = value; }
        }
        public String PID
        {
            get { return _pid; }
            set { _pid = value; }
        }
        public String AuthInfo
        {
            get { return _authinfo; }
            set { _authinfo = value; }
        }
        public String DeviceCode
        {
            get { return _devicecode; }
            set { _devicecode = value; }
        }
        public String PublishTime
        {
            get { return _publishtime; }
            set { _publishtime = value; }
        }
        public String TimeOutNum
        {
            get { return _timeoutnum; }
            set { _timeoutnum = value; }
        }
        public String ReSendNum
        {
            get { return _resendnum; }
            set { _resendnum = value; }
        }
        public Int32 ObjNum
        {
            get { return _objnum; }
            set { _objnum = value; }
        }
        public Int32 TopicNum
        {
            get { return _topicnum; }
            set { _topicnum = value; }
        }
        /// <summary>
        /// Never null to readers: a null list, including one set through the setter, is replaced by
        /// an empty list on the next read.
        /// </summary>
        public List<NornedorMTopic> TopicList
        {
            get
            {
                if (this._topicList == null)
                {
                    this._topicList = new List<NornedorMTopic>();
                }
                return _topicList;
            }
            set { _topicList = value; }
        }
        public List<NornedorMTopic> DeviceList
        {
            get
            {
                if (_deviceList == null)
                {
                    _deviceList = new List<NornedorMTopic>();
                }
                return _deviceList;
            }
            set { _deviceList = value; }
        }
        #endregion

        #region 构造函数

        #endregion
        #region 方法
        /// <summary>
        /// Builds an empty topic element with 23 named children and appends it under topicList;
        /// ObjectCreateJsonByte then fills each child by name, so every name it selects must be
        /// created here. The variable showName makes the ObjectName element and objectName makes
        /// ObjName.
        /// </summary>
        private XmlElement AppendTopicXmlNode(XmlDocument xmlDoc)
        {
            XmlElement deviceID = xmlDoc.CreateElement("DeviceID");
            XmlElement deviceName = xmlDoc.CreateElement("DeviceName");
            XmlElement protocol = xmlDoc.CreateElement("Protocol");
            XmlElement protocolFileName = xmlDoc.CreateElement("ProtocolFileName");
            XmlElement deviceStation = xmlDoc.CreateElement("DeviceStation");
            XmlElement net_Ip = xmlDoc.CreateElement("Net_Ip");
            XmlElement net_Port = xmlDoc.CreateElement("Net_Port");
            XmlElement serialNo = xmlDoc.CreateElement("SerialNo");
            XmlElement linkFlag = xmlDoc.CreateElement("LinkFlag");
            XmlElement objectID = xmlDoc.CreateElement("ObjectID");
            XmlElement cmdType = xmlDoc.CreateElement("CmdType");
            XmlElement objectName = xmlDoc.CreateElement("ObjName");
            XmlElement dataFormat = xmlDoc.CreateElement("DataFormat");
            XmlElement deviceOffset = xmlDoc.CreateElement("DeviceOffset");
            XmlElement num = xmlDoc.CreateElement("Num");
            XmlElement showObjName = xmlDoc.CreateElement("ShowObjName");
            XmlElement showOffset = xmlDoc.CreateElement("ShowOffset");
            XmlElement aBoxObj = xmlDoc.CreateElement("ABoxObj");
            XmlElement aBoxOffset = xmlDoc.CreateElement("ABoxOffset");
            XmlElement showName = xmlDoc.CreateElement("ObjectName");
            XmlElement objectType = xmlDoc.CreateElement("ObjectType");
            XmlElement dataMultiple = xmlDoc.CreateElement("DataMultiple");            
            XmlElement remark = xmlDoc.CreateElement("ReMark");
            
            // Append order, not creation order, decides child order and so the property order in
            // the saved JSON; ObjectName follows ObjectID, and Num follows ShowOffset.
            XmlElement eletopic = xmlDoc.CreateElement("topic");
            eletopic.AppendChild(deviceID);
            eletopic.AppendChild(deviceName);
            eletopic.AppendChild(protocol);
            eletopic.AppendChild(protocolFileName);
            eletopic.AppendChild(deviceStation);
            eletopic.AppendChild(net_Ip);
            eletopic.AppendChild(net_Port);
            eletopic.AppendChild(serialNo);
            eletopic.AppendChild(linkFlag);
            eletopic.AppendChild(objectID);
            eletopic.AppendChild(showName);
            eletopic.AppendChild(cmdType);
            eletopic.AppendChild(objectName);
            eletopic.AppendChild(dataFormat);
            eletopic.AppendChild(deviceOffset);
            eletopic.AppendChild(showObjName);
            eletopic.AppendChild(showOffset);
            eletopic.AppendChild(num);
            eletopic.AppendChild(aBoxObj);
            eletopic.AppendChild(aBoxOffset);
            eletopic.AppendChild(objectType);
            eletopic.AppendChild(dataMultiple);
            eletopic.AppendChild(remark);

            // Throws NullReferenceException if the document has no /TopicInfo/DataMonit/topicList
            // node.
            xmlDoc.SelectSingleNode("/TopicInfo/DataMonit/topicList").AppendChild(eletopic);
            return eletopic;
        }
        /// <summary>
        /// Builds a Device element with nine children under DeviceList; here ProtocolFileName comes
        /// first, whereas in a topic element it comes fourth.
        /// </summary>
        private XmlElement AppendDeviceXmlNode(XmlDocument xmlDoc)
        {
            XmlElement protocolFileName = xmlDoc.CreateElement("ProtocolFileName");
            XmlElement deviceID = xmlDoc.CreateElement("DeviceID");
            XmlElement deviceName = xmlDoc.CreateElement("DeviceName");
            XmlElement protocol = xmlDoc.CreateElement("Protocol");
            XmlElement deviceStation = xmlDoc.CreateElement("DeviceStation");
            XmlElement net_Ip = xmlDoc.CreateElement("Net_Ip");
            XmlElement net_Port = xmlDoc.CreateElement("Net_Port");
            XmlElement serialNo = xmlDoc.CreateElement("SerialNo");
            XmlElement linkFlag = xmlDoc.CreateElement("LinkFlag");
            

            XmlElement eletopic = xmlDoc.CreateElement("Device");

            eletopic.AppendChild(protocolFileName);
            eletopic.AppendChild(deviceID);
            eletopic.AppendChild(deviceName);
            eletopic.AppendChild(protocol);
            eletopic.AppendChild(deviceStation);
            eletopic.AppendChild(net_Ip);
            eletopic.AppendChild(net_Port);
            eletopic.AppendChild(serialNo);
            eletopic.AppendChild(linkFlag);
            

            xmlDoc.SelectSingleNode("/TopicInfo/DataMonit/DeviceList").AppendChild(eletopic);
            return eletopic;
        }
        /// <summary>
        /// Decodes the bytes as UTF-8 and drops trailing NUL characters, so a zero-padded buffer
        /// still parses. Json.NET needs a JSON object with a single root property to make the XML
        /// root, and only a root named TopicInfo matches the paths used later.
        /// </summary>
        public void JsonByteLoadAboxObj(Byte[] jsonbyte)
        {
            // This empty document is replaced straight away by the deserialized one.
            XmlDocument xmldoc = new XmlDocument();
            String jsonStr = Encoding.UTF8.GetString(jsonbyte).TrimEnd('\0');
            xmldoc = JsonConvert.DeserializeXmlNode(jsonStr);
            XmlLoadAboxObj(xmldoc);
        }
        /// <summary>
        /// Keeps docut as the stored document that later saves will edit. Each ServiceSet value is
        /// read via InnerXml, so escaped characters such as &amp;amp; stay escaped in the strings,
        /// and a missing node throws NullReferenceException.
        /// </summary>
        public void XmlLoadAboxObj(XmlDocument docut)
        {
            this._xmlMqtt = docut;

            //找到节点对象
            HostName = docut.SelectSingleNode("/TopicInfo/ServiceSet/HostName").InnerXml;
            PortNum = docut.SelectSingleNode("/TopicInfo/ServiceSet/PortNum").InnerXml;
            PID = docut.SelectSingleNode("/TopicInfo/ServiceSet/PID").InnerXml;
            AuthInfo = docut.SelectSingleNode("/TopicInfo/ServiceSet/AuthInfo").InnerXml;
            DeviceCode = docut.SelectSingleNode("/TopicInfo/ServiceSet/DeviceCode").InnerXml;
            PublishTime = docut.SelectSingleNode("/TopicInfo/ServiceSet/PublishTime").InnerXml;
            TimeOutNum = docut.SelectSingleNode("/TopicInfo/ServiceSet/TimeOutNum").InnerXml;
            ReSendNum = docut.SelectSingleNode("/TopicInfo/ServiceSet/ReSendNum").InnerXml;

            

            XmlNode deviceList = docut.SelectSingleNode("/TopicInfo/DataMonit/DeviceList"); ;

            // Devices are cleared before the null check, so a document without a DeviceList node
            // leaves the device list empty.
            DeviceList.Clear();
            if (deviceList != null)
            {
                // Only Device elements are read, and each must have all eight named children, or
                // the loop throws part way with some devices already added.
                if (deviceList.ChildNodes.Count >=1)
                {
                    XmlNodeList xmlNodeList = deviceList.SelectNodes("Device");
                    foreach (XmlElement xmlEle in xmlNodeList)
                    {
                        // DeviceID is neither read here nor filled on save, so it is always
                        // written empty. InnerText is never null, so the defaults in the
                        // DeviceStation, NetIP and NetPort getters do not apply to loaded text,
                        // and an empty element stays empty.
                        NornedorMTopic item = new NornedorMTopic()
                        {
                            ProtocolFileName = xmlEle.SelectSingleNode("ProtocolFileName").InnerText,
                            DeviceName = xmlEle.SelectSingleNode("DeviceName").InnerText,
                            Protocol = xmlEle.SelectSingleNode("Protocol").InnerText,
                            DeviceStation = xmlEle.SelectSingleNode("DeviceStation").InnerText,
                            NetIP = xmlEle.SelectSingleNode("Net_Ip").InnerText,
                            NetPort = xmlEle.SelectSingleNode("Net_Port").InnerText,
                            SerialNo = xmlEle.SelectSingleNode("SerialNo").InnerText,
                            LinkFlag = xmlEle.SelectSingleNode("LinkFlag").InnerText,
                        };
                        DeviceList.Add(item);
                    }
                }
            }           

            // Unlike DeviceList, this node has no null check, so a document without topicList
            // throws NullReferenceException.
            XmlNode NodeList = docut.SelectSingleNode("/TopicInfo/DataMonit/topicList");
            // A saved topicList always begins with objnum and topicnum, so topics are parsed only
            // when more than one child exists. Example: objnum, topicnum and one topic give 3
            // children and are parsed. Otherwise TopicList is left empty.
            TopicList.Clear();
            if (NodeList.ChildNodes.Count >1)
            {
                #region 解析XML

                XmlNodeList xmlNodeList = NodeList.SelectNodes("topic");
                foreach (XmlElement xmlEle in xmlNodeList)
                {
                    // Every named child here is required. The CmdType setter stores anything other
                    // than "RW" as "RO", and the DataMultiple setter parses its text, so empty or
                    // non-numeric DataMultiple throws.
                    NornedorMTopic item = new NornedorMTopic()
                    {
                        DeviceName = xmlEle.SelectSingleNode("DeviceName").InnerText,
                        Protocol = xmlEle.SelectSingleNode("Protocol").InnerText,
                        ProtocolFileName = xmlEle.SelectSingleNode("ProtocolFileName").InnerText,
                        DeviceStation = xmlEle.SelectSingleNode("DeviceStation").InnerText,
                        NetIP = xmlEle.SelectSingleNode("Net_Ip").InnerText,
                        NetPort = xmlEle.SelectSingleNode("Net_Port").InnerText,
                        SerialNo = xmlEle.SelectSingleNode("SerialNo").InnerText,
                        LinkFlag = xmlEle.SelectSingleNode("LinkFlag").InnerText,
                        ObjectID = xmlEle.SelectSingleNode("ObjectID").InnerText,
                        ObjectName = xmlEle.SelectSingleNode("ObjectName").InnerText,
                        CmdType = xmlEle.SelectSingleNode("CmdType").InnerText,
                        ObjName = xmlEle.SelectSingleNode("ObjName").InnerText,
                        DataFormat = xmlEle.SelectSingleNode("DataFormat").InnerText,
                        DeviceOffset = xmlEle.SelectSingleNode("DeviceOffset").InnerText,
                        ShowObjName = xmlEle.SelectSingleNode("ShowObjName").InnerText,
                        ShowOffset = xmlEle.SelectSingleNode("ShowOffset").InnerText,
                        Num = xmlEle.SelectSingleNode("Num").InnerText,
                        ABoxObj = xmlEle.SelectSingleNode("ABoxObj").InnerText,
                        ABoxOffset = xmlEle.SelectSingleNode("ABoxOffset").InnerText,
                        ObjectType = xmlEle.SelectSingleNode("ObjectType").InnerText,
                        DataMultiple = xmlEle.SelectSingleNode("DataMultiple").InnerText,
                    };
                    // ReMark alone is optional: a missing node raises NullReferenceException,
                    // which is swallowed, and the remark stays null.
                    try
                    {
                        item.ReMark = xmlEle.SelectSingleNode("ReMark").InnerText;
                    }
                    catch { }
                    TopicList.Add(item);
                }
                #endregion
            }

        }
        /// <summary>
        /// Left-pads a non-negative number to four digits: 7 gives "0007" and 42 gives "0042"; five
        /// or more characters give "9999", so 12345 gives "9999".
        /// </summary>
        private String NumberFormat(Int32 number)
        {
            String num = number.ToString();
            String returnNum = "0000";
            switch (num.Length)
            {
                case 1:
                    returnNum = "000" + num;
                    break;
                case 2:
                    returnNum = "00" + num;
                    break;
                case 3:
                    returnNum = "0" + num;
                    break;
                case 4:
                    returnNum = num;
                    break;
                default:
                    returnNum = "9999";
                    break;
            }
            return returnNum;
        }
        /// <summary>
        /// Numbers every device from 1000 upward in list order (three devices get 1000, 1001 and
        /// 1002), then copies each device's flag onto topics with the same DeviceName. With
        /// duplicate names the first device wins, and a topic whose device is not found keeps its
        /// old flag.
        /// </summary>
        public void RefreshDevSDFlag(Boolean istrue)
        {
            int dispNo = 1000;
            foreach (NornedorMTopic item in DeviceList)
            {
                item.LinkFlag = dispNo.ToString();
                dispNo++;
            }
            foreach (NornedorMTopic item in TopicList)
            {
                foreach (NornedorMTopic itemDevice in DeviceList)
                {
                    if (itemDevice.DeviceName == item.DeviceName)
                    {
                        item.LinkFlag = itemDevice.LinkFlag;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Keeps existing flags when they are usable and only fills gaps. Any flag of 2000 or more,
        /// or a repeated flag from 1000 to 1999, forces a full renumber through RefreshDevSDFlag.
        /// Otherwise each device with a flag below 1000 gets the next number above the current
        /// maximum. Example: 1000, 1003, an empty flag and 1001 keep their values, and the empty
        /// one becomes 1004. Example: 1000 and 1000 become 1000 and 1001.
        /// </summary>
        private void RefushDevFlag()
        {
            if (DeviceList.Count > 0)
            {
                // Seen flags are joined as "NNNN--" tokens; since only four-digit values from 1000
                // to 1999 are added, a Contains match can only line up with a whole token.
                String reNumList = "";
                Boolean isSameNum = false;
                // Starting at 1000 means a list with no usable flags gets 1001, 1002 and so on
                // here, while a full renumber starts at 1000.
                int maxFlag = 1000;
                foreach (NornedorMTopic item in DeviceList)
                {
                    if (item.LinkFlagInt >= 1000 && item.LinkFlagInt < 2000)
                    {
                        if (!reNumList.Contains(item.LinkFlagInt.ToString() + "--"))
                        {
                            reNumList += item.LinkFlagInt.ToString() + "--";
                            if (maxFlag < item.LinkFlagInt)
                            {
                                maxFlag = item.LinkFlagInt;
                            }
                        }
                        else
                        {
                            isSameNum = true;
                            // Stopping at the first conflict is enough, because any conflict leads
                            // to a full renumber.
                            break;
                        }
                    }
                    else
                    {
                        if (item.LinkFlagInt >= 2000)
                        {
                            isSameNum = true;
                            break;
                        }
                    }
                }
                if (isSameNum)
                {
                    RefreshDevSDFlag(true);
                }
                else
                {
                    foreach (NornedorMTopic item in DeviceList)
                    {
                        // LinkFlagInt reads null, empty or non-numeric flags as 0, so such devices
                        // get new numbers here.
                        if (item.LinkFlagInt < 1000)
                        {
                            maxFlag++;
                            item.LinkFlag = maxFlag.ToString();
                        }
                    }
                    //topic列表调整
                    foreach (NornedorMTopic item in TopicList)
                    {
                        foreach (NornedorMTopic itemDevice in DeviceList)
                        {
                            if (itemDevice.DeviceName == item.DeviceName)
                            {
                                item.LinkFlag = itemDevice.LinkFlag;
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes the in-memory state back into the stored document and returns it as UTF-8 JSON
        /// bytes. As side effects it rewrites device link flags, topic ObjectIDs and the ObjNum and
        /// TopicNum counters.
        /// </summary>
        public Byte[] ObjectCreateJsonByte()
        {
            // This is the loaded document itself, not a copy, so after a save the stored XML
            // reflects the saved state.
            XmlDocument xmldoc = XmlMqtt;

            //找到节点对象
            xmldoc.SelectSingleNode("/TopicInfo/ServiceSet/HostName").InnerXml = HostName;
            // InnerXml parses what it is given, so these values must be valid XML content; a lone
            // & or < makes the assignment throw XmlException.
            xmldoc.SelectSingleNode("/TopicInfo/ServiceSet/PortNum").InnerXml = PortNum;
            xmldoc.SelectSingleNode("/TopicInfo/ServiceSet/PID").InnerXml = PID;
            xmldoc.SelectSingleNode("/TopicInfo/ServiceSet/AuthInfo").InnerXml = AuthInfo;
            xmldoc.SelectSingleNode("/TopicInfo/ServiceSet/DeviceCode").InnerXml = DeviceCode;
            xmldoc.SelectSingleNode("/TopicInfo/ServiceSet/PublishTime").InnerXml = PublishTime;
            xmldoc.SelectSingleNode("/TopicInfo/ServiceSet/TimeOutNum").InnerXml = TimeOutNum;
            xmldoc.SelectSingleNode("/TopicInfo/ServiceSet/ReSendNum").InnerXml = ReSendNum;

            XmlNode nodedevice = xmldoc.SelectSingleNode("/TopicInfo/DataMonit/DeviceList");

            //DeviceList
            try
            {
                // The empty catch covers only a missing DeviceList node; writing any device
                // afterwards still needs that node.
                nodedevice.RemoveAll();
            }
            catch
            { }
            // Flags are renumbered before any element is written, so device elements carry final
            // flags, and topics also get their devices' flags before they are written below.
            if (DeviceList.Count > 0)
            {
                //先刷新序号
                RefushDevFlag();
                foreach (NornedorMTopic item in DeviceList)
                {
                    XmlElement eledevice = AppendDeviceXmlNode(xmldoc);
                    eledevice.SelectSingleNode("ProtocolFileName").InnerText = item.ProtocolFileName;
                    eledevice.SelectSingleNode("DeviceName").InnerText = item.DeviceName;
                    eledevice.SelectSingleNode("Protocol").InnerText = item.Protocol;
                    eledevice.SelectSingleNode("DeviceStation").InnerText = item.DeviceStation;
                    eledevice.SelectSingleNode("Net_Ip").InnerText = item.NetIP;
                    eledevice.SelectSingleNode("Net_Port").InnerText = item.NetPort;
                    eledevice.SelectSingleNode("SerialNo").InnerText = item.SerialNo;
                    eledevice.SelectSingleNode("LinkFlag").InnerText = item.LinkFlag;
                }
            }
            //TopicList
            ObjNum = 0;
            TopicNum = 0;
            XmlNode noderoot = xmldoc.SelectSingleNode("/TopicInfo/DataMonit/topicList");
            try
            {
                noderoot.RemoveAll();
            }
            catch { }

            // objnum and topicnum become the first two children of topicList, which is why
            // XmlLoadAboxObj needs more than one child before it reads topics; their values are
            // set after the loop.
            XmlElement eleObjNum = xmldoc.CreateElement("objnum");
            noderoot.AppendChild(eleObjNum);

            XmlElement eleTopicNum = xmldoc.CreateElement("topicnum");
            noderoot.AppendChild(eleTopicNum);

            if (TopicList.Count >=1)
            {
                int num = 1;
                foreach (NornedorMTopic item in TopicList)
                {
                    // Only topics whose ObjectID has more than three characters are written; the
                    // rest are left out of the output but stay in TopicList.
                    if (item.ObjectID != null && item.ObjectID.Length > 3)
                    {
                        // num counts only the topics written, so written IDs run on from 1 with no
                        // gaps, and the new ID also replaces the one on the in-memory item.
                        item.ObjectID = StringFormat.FormatNum09(num);
                        num++;
                        XmlElement eletopic = AppendTopicXmlNode(xmldoc);
                        eletopic.SelectSingleNode("DeviceName").InnerText = item.DeviceName;
                        eletopic.SelectSingleNode("Protocol").InnerText = item.Protocol;
                        eletopic.SelectSingleNode("ProtocolFileName").InnerText = item.ProtocolFileName;
                        eletopic.SelectSingleNode("DeviceStation").InnerText = item.DeviceStation;
                        eletopic.SelectSingleNode("Net_Ip").InnerText = item.NetIP;
                        eletopic.SelectSingleNode("Net_Port").InnerText = item.NetPort;
                        eletopic.SelectSingleNode("SerialNo").InnerText = item.SerialNo;
                        eletopic.SelectSingleNode("LinkFlag").InnerText = item.LinkFlag;
                        eletopic.SelectSingleNode("ObjectID").InnerText = item.ObjectID;
                        eletopic.SelectSingleNode("ObjectName").InnerText = item.ObjectName;
                        eletopic.SelectSingleNode("CmdType").InnerText = item.CmdType;
                        eletopic.SelectSingleNode("DataFormat").InnerText = item.DataFormat;
                        eletopic.SelectSingleNode("ObjName").InnerText = item.ObjName;
                        eletopic.SelectSingleNode("DeviceOffset").InnerText = item.DeviceOffset.ToString();
                        eletopic.SelectSingleNode("Num").InnerText = item.Num;
                        eletopic.SelectSingleNode("ShowObjName").InnerText = item.ShowObjName;
                        eletopic.SelectSingleNode("ShowOffset").InnerText = item.ShowOffset;
                        eletopic.SelectSingleNode("ABoxObj").InnerText = item.ABoxObj;
                        eletopic.SelectSingleNode("ABoxOffset").InnerText = item.ABoxOffset;
                        eletopic.SelectSingleNode("ObjectType").InnerText = item.ObjectType;
                        eletopic.SelectSingleNode("DataMultiple").InnerText = item.DataMultiple;
                        // ReMark may be null when the loaded topic had no ReMark element.
                        eletopic.SelectSingleNode("ReMark").InnerText = item.ReMark;
                        // Example: topics RW, RO and RW give ObjNum 5 and TopicNum 3.
                        if (item.CmdType == "RW")
                            ObjNum += 2;
                        else
                            ObjNum++;
                        TopicNum++;
                    }
                }
            }
            eleObjNum.InnerXml = ObjNum.ToString();
            eleTopicNum.InnerXml = TopicNum.ToString();
            // After RemoveAll the only objnum under topicList is eleObjNum, so this selects the
            // same element again.
            xmldoc.SelectSingleNode("/TopicInfo/DataMonit/topicList/objnum").InnerXml = ObjNum.ToString();
            // The whole document becomes {"TopicInfo":{...}}, the shape JsonByteLoadAboxObj
            // expects. Several sibling topic or Device elements become a JSON array, while a
            // single one becomes a plain object.
            String json = JsonConvert.SerializeXmlNode(xmldoc);
            return Encoding.UTF8.GetBytes(json);
        }

        /// <summary>
        /// Builds the JSON bytes, then sends them with a 32-byte zeroed para buffer and a one-byte
        /// zeroed por buffer. When GlbObj.Init.IsRemote is set, the remote call is used and adds
        /// GlbObj.Init.DeviceID; the other arguments are the same on both paths. Sending also has
        /// all the side effects of ObjectCreateJsonByte.
        /// </summary>
        public void SendJsonObject()
        {
            Byte[] para = new Byte[32];
            Byte[] por = new Byte[1];

            Byte[] buf = ObjectCreateJsonByte();
            if (GlbObj.Init.IsRemote)
                XNetComm.Init.MainCom.WriteStreamObject_Remote(GlbObj.Init.DeviceID, (Byte)1, (UInt32)2, para, por, buf, null);
            else
                XNetComm.Init.MainCom.WriteStreamObject((Byte)1, (UInt32)2, para, por, buf, null);
        }
        #endregion
    }
    /// <summary>
    /// One record type serves both device entries and data-point entries. Sorting orders by
    /// ABoxStartAdder, which throws for a non-integer ABoxOffset; List.Sort then wraps that in
    /// InvalidOperationException.
    /// </summary>
    public class NornedorMTopic : IComparable<NornedorMTopic>
    {
        private String _deviceName;
        private String _protocol;
        private String _ptolfilename;
        private String _deviceStation;
        private String _netIP;
        private String _netPort;
        private String _serialNo;
        private String _linkFlag;
        private String _objectID;
        private String _objectName;
        private String _cmdType;
        private String _dataFormat;
        private String _objName;
        private String _deviceOffset;
        private String _num;
        private String _ShowObjName;
        private String _ShowOffset;        
        private String _aBoxObj;
        private String _aBoxOffset;
        private String _objectType;
        private String _datamultiple;
        private String _remark;
        public int CompareTo(NornedorMTopic other)
        {
            // A null entry sorts before every item.
            if (other==null)
            { return 1;}
            else
            { return this.ABoxStartAdder.CompareTo(other.ABoxStartAdder); }           
        }

        #region 成员属性
        public String DeviceName
        {
            get { return _deviceName; }
            set { _deviceName = value; }
        }
        public String Protocol
        {
            get { return _protocol; }
            set { _protocol = value; }
        }
        public String ProtocolFileName
        {
            get { return _ptolfilename; }
            set { _ptolfilename = value; }
        }
        /// <summary>
        /// Reading a null value stores and returns "1"; NetIP and NetPort do the same with "0", so
        /// a plain read changes the field and the default is what gets saved.
        /// </summary>
        public String DeviceStation
        {
            get
            {
                if (_deviceStation == null)
                {
                    _deviceStation = "1";
                }
                return _deviceStation;
            }
            set { _deviceStation = value; }
        }
        public String NetIP
        {
            get
            {
                if (_netIP == null)
                {
                    _netIP = "0";
                }
                return _netIP;
            }
            set { _netIP = value; }
        }
        public String NetPort
        {
            get
            {
                if (_netPort == null)
                {
                    _netPort = "0";
                }
                return _netPort;
            }
            set { _netPort = value; }
        }
        public String SerialNo
        {
            get { return _serialNo; }
            set { _serialNo = value; }
        }
        public String LinkFlag
        {
            get { return _linkFlag; }
            set { _linkFlag = value; }
        }

        /// <summary>
        /// Convert.ToInt32 gives 0 for a null string, and the catch gives 0 for non-numeric or
        /// overflowing text, so all of these count as unassigned when flags are renumbered.
        /// </summary>
        public int LinkFlagInt
        {
            get {
                try
                {
                    return Convert.ToInt32(LinkFlag);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public String ObjectID
        {
            get { return _objectID; }
            set { _objectID = value; }
        }
        /// <summary>
        /// A null ObjectID gives 0, while non-numeric text throws a new Exception that does not
        /// keep the original one as its inner exception.
        /// </summary>
        public Int64 ObjectIDlong
        {
            get
            {
                try
                {
                    return Convert.ToInt64(ObjectID);
                }
                catch
                {
                    throw new Exception("配置表节点ObjectID信息异常");
                }
            }
        }
        public String ObjectName
        {
            get { return _objectName; }
            set { _objectName = value; }
        }
        public String CmdType
        {
            get { return _cmdType; }
            // Only the exact text "RW" is kept; "rw", null and any other value are stored as "RO".
            // The getter returns null until the first assignment.
            set
            {                
                if (value == "RW")
                    _cmdType = "RW";
                else _cmdType = "RO";
            }
        }
        public String DataFormat
        {
            get { return _dataFormat; }
            set { _dataFormat = value; }
        }
        public String ObjName
        {
            get { return _objName; }
            set { _objName = value; }
        }
        public String DeviceOffset
        {
            get { return _deviceOffset; }
            set { _deviceOffset = value; }
        }
        public String Num
        {
            get { return _num; }
            set { _num = value; }
        }
        /// <summary>
        /// Num scaled by DataFormat, compared without regard to case: BIT, BYTE and WORD count once
        /// per item and DWORD twice, so Num "5" with DWORD gives 10. A non-numeric Num, a null
        /// DataFormat or any other format ends in the same generic Exception, because the catch
        /// also replaces the format exception thrown inside.
        /// </summary>
        public int NumABox
        {
            get
            {
                try
                {
                    int ret =Convert.ToInt32(Num);
                    switch (DataFormat.ToUpper())
                    {
                        case "BIT":
                            return ret;
                        case "BYTE":
                            return ret;
                        case "WORD":
                            return ret;
                        case "DWORD":
                            return ret * 2;
                        default:
                            throw new Exception("计算ABox对象数量没有满足条件的PLC对象类型");
                    }

                }
                catch
                {throw new Exception("计算ABox对象数量失败");}                                             
            }
        }
        public String ShowObjName
        {
            get { return _ShowObjName; }
            set { _ShowObjName = value; }
        }
        public String ShowOffset
        {
            get { return _ShowOffset; }
            set { _ShowOffset = value; }
        }
        /// <summary>
        /// Returns the text after the first '-', or the whole value when there is none, so "D-100"
        /// gives "100". A null ShowOffset throws NullReferenceException.
        /// </summary>
        public String ShowOffsetNum
        {
            get
            {
                if (ShowOffset.Contains("-"))
                { return ShowOffset.Substring(ShowOffset.IndexOf("-") + 1); }
                else
                { return ShowOffset; }
            }
        }
        public String ABoxObj
        {
            get { return _aBoxObj; }
            set { _aBoxObj = value; }
        }
        public String ABoxOffset
        {
            get { return _aBoxOffset; }
            set { _aBoxOffset = value; }
        }
        /// <summary>
        /// A null ABoxOffset gives 0, while non-numeric text throws.
        /// </summary>
        public int ABoxStartAdder
        {
            get 
            {
                try
                {
                    return Convert.ToInt32(ABoxOffset);
                }
                catch
                { throw new Exception("计算ABox对象起始偏移地址失败"); }                
            }
        }
        /// <summary>
        /// Last offset covered, inclusive: ABoxOffset "10" with Num "4" and DWORD gives 10 + 8 − 1
        /// = 17. Any failure in NumABox comes back as this property's own exception.
        /// </summary>
        public int ABoxEndAdder
        {
            get 
            {
                try
                {
                    return Convert.ToInt32(ABoxOffset) + NumABox - 1;
                }
                catch
                { throw new Exception("计算ABox对象结束偏移地址失败"); }
            }
        }
        public String ObjectType
        {
            get { return _objectType; }
            set { _objectType = value; }
        }
        /// <summary>
        /// Values 1 to 3 pass through; anything else, including null (which converts to 0) and
        /// non-numeric text, reads as 2.
        /// </summary>
        public int ObjectTypeInt
        {
            get 
            {
                try
                {
                    int retTpye = Convert.ToInt32(ObjectType);
                    if (retTpye >= 1 && retTpye <= 3)
                        return retTpye;
                    return 2;
                }
                catch
                { return 2; }

            }
            set { ObjectType = value.ToString(); }
        }
        
        public String DataMultiple
        {
            // The saved form depends on GlbObj.Init: when SoftVersion2 and SoftVersion3 are both
            // 0, only ShuJuXiShu is written, so a loaded "2-5" is saved back as "2" and its
            // XiaoShuWei is lost. Otherwise "ShuJuXiShu-XiaoShuWei" is written.
            get {
                if (GlbObj.Init.SoftVersion2 == 0 && GlbObj.Init.SoftVersion3 == 0)
                {
                    return ShuJuXiShu.ToString();
                }
                else
                {
                    return ShuJuXiShu + "-" + XiaoShuWei;
                }
            }
            set
            {
                // "10-2" sets ShuJuXiShu 10 and XiaoShuWei 2. A value such as "-1" splits into an
                // empty first part and throws FormatException, and a null value throws
                // NullReferenceException.
                if (value.Contains("-"))
                {
                    String[] dms = value.Split('-');
                    ShuJuXiShu = Convert.ToInt32(dms[0]);
                    XiaoShuWei = Convert.ToInt32(dms[1]);
                }
                else
                {
                    // Without a dash, XiaoShuWei comes from ShuJuXiShu: 1 gives 3, 2 gives 2, 3
                    // gives 1, and any other value gives 0, so "2" sets both to 2.
                    ShuJuXiShu = Convert.ToInt32(value);
                    switch (ShuJuXiShu)
                    {
                        case 1:
                            XiaoShuWei = 3;
                            break;
                        case 2:
                            XiaoShuWei = 2;
                            break;
                        case 3:
                            XiaoShuWei = 1;
                            break;
                        default:
                            XiaoShuWei = 0;
                            break;
                    }
                } 
            }
        }
        public int XiaoShuWei { get; set; }
        public int ShuJuXiShu { get; set; }
       
        public String ReMark
        {
            get
            {
                return _remark;
            }
            set
            {
                _remark = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Holds protocol field settings as strings; StartValue and ViewPower feed ShowValueMin, and
    /// ValueMin and ValueMax feed ShowValueMax.
    /// </summary>
    class PrtolNode
    {
        public string SelsctDataFormat { get; set; }
        public string SelsctObjName { get; set; }
        public string Increment { get; set; }
        public string MaxDecimalNum { get; set; }
        public string MaxNumOneCmd { get; set; }
        public String ObjectNumScale { get; set; }
        /// <summary>
        /// The field is public, so it can be set directly; the ViewPower getter still replaces null
        /// with "10" on read, which sends ShowValueMin down the base-10 path of SysConvert.
        /// </summary>
        public String _viewpower;
        public String ViewPower
        {
            get
            {
                if (_viewpower == null)
                {
                    _viewpower = "10";
                }
                return _viewpower;
            }
            set
            {
                _viewpower = value;
            }
        }
        private String _starrtvalue;
        /// <summary>
        /// Reading a null StartValue stores and returns "0".
        /// </summary>
        public String StartValue
        {
            get
            {
                if (_starrtvalue == null)
                {
                    _starrtvalue = "0";
                }
                return _starrtvalue;
            }
            set
            {
                _starrtvalue = value;
            }
        }
        public String MapObjectName { get; set; }
        private String _valueMin;

        /// <summary>
        /// When the stored text does not parse as Int32 it is replaced by "0". Convert.ToInt32
        /// gives 0 for null without throwing, so a null value stays null and is returned as null.
        /// </summary>
        public String ValueMin
        {
            get {
                try
                {                    
                    Convert.ToInt32(_valueMin);
                }
                catch
                {
                    _valueMin = "0";
                }
                return _valueMin; 
            }
            set { _valueMin = value; }
        }
        public String ValueMax { get; set; }
        /// <summary>
        /// Takes the part of StartValue before the first '.' and converts it with ViewPower as the
        /// radix: "1A.5" with "16" gives 26, and "12.7" with "10" gives 12. If SysConvert returns
        /// "", Convert.ToInt64 throws FormatException, because nothing here catches it.
        /// </summary>
        public long ShowValueMin
        {
            get
            {
                String zhenshu = StartValue;
                if (StartValue.Contains("."))
                    zhenshu = StartValue.Substring(0, StartValue.IndexOf("."));
                return Convert.ToInt64( SysConvert(zhenshu, ViewPower));
            }                
        }
        /// <summary>
        /// Range ValueMax − ValueMin shifted by ShowValueMin: min "0", max "100" and StartValue
        /// "1000" in base 10 give 1100. A non-positive or unparseable range gives 0, but an
        /// exception from ShowValueMin still propagates.
        /// </summary>
        public long ShowValueMax
        {
            get {
                long ret = 0;
                try
                {
                    ret = Convert.ToInt64(ValueMax) - Convert.ToInt64(ValueMin);
                }
                catch
                { }
                if(ret>0)
                {
                    return ret + ShowValueMin;
                }
                else
                { return 0; }
            }
        }
        public String ReadOnly { get; set; }
        /// <summary>
        /// Reads ConverNum right to left, with k as the place power, and returns the decimal value
        /// as text. "17" in radix 8 gives 7 + 1×8 = 15, and "1F" in radix 16 gives 15 + 16 = 31. A
        /// digit at or above the radix (in radixes other than 10 and 16), or any parse failure,
        /// returns "". An empty ConverNum skips the loop and returns "0".
        /// </summary>
        public static String SysConvert(String ConverNum, String Jinzhi)
        {
            try
            {
                int Jinzhi16 = Convert.ToInt32(Jinzhi);
                long Sum10 = 0;
                for (int i = ConverNum.Length - 1, k = 0; i >= 0; i--, k++)
                {
                    int num = 0;
                    if (Jinzhi16 == 16)
                    {
                        // Letters A to F are matched without regard to case; any other character
                        // must be a decimal digit, so "G" throws, and the catch turns that into
                        // "".
                        switch (ConverNum.Substring(i, 1).ToUpper())
                        {
                            case "A":
                                num = 10;
                                break;
                            case "B":
                                num = 11;
                                break;
                            case "C":
                                num = 12;
                                break;
                            case "D":
                                num = 13;
                                break;
                            case "E":
                                num = 14;
                                break;
                            case "F":
                                num = 15;
                                break;
                            default:
                                num = Convert.ToInt32(ConverNum.Substring(i, 1));
                                break;
                        }

                    }
                    else if (Jinzhi16 == 10)
                    {
                        // Radix 10 returns on the first pass with the whole string read as a
                        // double and formatted back, so "12.50" gives "12.5" and a '.' is accepted
                        // only on this path.
                        double d = Convert.ToDouble(ConverNum);
                        return d.ToString();
                    }
                    else
                    {
                        num = Convert.ToInt32(ConverNum.Substring(i, 1));
                        if (num >= Jinzhi16)
                        {
                            return "";
                        }
                    }
                    Sum10 = Convert.ToInt64(Sum10 + num * Math.Pow(Jinzhi16, k));
                }
                return Sum10.ToString();
            }
            catch
            {
                return "";
            }

        }
        /// <summary>
        /// Same right-to-left sum as SysConvert, but with no letter handling and no catch: "101"
        /// with "2" gives 5, and any non-digit character throws FormatException.
        /// </summary>
        public static long NumConvert(String ConverNum, String Jinzhi)
        {
            int Jinzhi16 = Convert.ToInt32(Jinzhi);
            long Sum10 = 0;
            String retStr = ConverNum;
            for (int i = retStr.Length - 1, k = 0; i >= 0; i--, k++)
            {
                Sum10 = Convert.ToInt64(Sum10 + Convert.ToInt32(retStr.Substring(i, 1)) * Math.Pow(Jinzhi16, k));
            }
            return Sum10;
        }
        /// <summary>
        /// Convert.ToString(long, int) accepts only the bases 2, 8, 10 and 16 and throws
        /// ArgumentException for others. Base 16 output is lowercase, so 255 with "16" gives "ff",
        /// and negatives in bases 2, 8 and 16 come out in two's complement.
        /// </summary>
        public static String ScaleConver(long num, String scale)
        {
            int ScaleInt32 = Convert.ToInt32(scale);
            return Convert.ToString(num, ScaleInt32);
        }
    }
}
