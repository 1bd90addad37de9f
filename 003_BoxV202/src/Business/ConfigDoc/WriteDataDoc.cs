/*
 * Holds the write-data command list, WOrderList, and moves it between XML, JSON and the device.
 * XmlLoadABoxObj fills the list from a WriteData XML document, taken either from an imported setup
 * file or rebuilt by DocLoadAboxObj from the JSON the device returns for stream object 1, 3.
 * AboxObjSaveDoc builds the XML back from the list, keeping only commands whose device exists in
 * the MQTT device list. ABoxObjSendDoc converts that XML to JSON and writes it to the same stream
 * object. WOrder is one command, held entirely as strings, with a few derived values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Xml;

namespace BoxV2_02.Business.ConfigDoc
{
    /// <summary>
    /// All members act on one shared instance reached through Init; WOrderList is cleared and
    /// refilled on every load.
    /// </summary>
    public class WriteDataDoc
    {
        private static WriteDataDoc _init;
        private string _ordernum;
        private string _orderlist;
        /// <summary>
        /// 写数据设置列表
        /// </summary>
        public ObservableCollection<WOrder> WOrderList = new ObservableCollection<WOrder>();
        

        /// <summary>
        /// Created on first access; assigning Init replaces the instance that every later caller
        /// sees.
        /// </summary>
        public static WriteDataDoc Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new WriteDataDoc();
                }
                return _init;
            }
            set
            {
                _init = value;
            }
        }
        
        /// <summary>
        /// 指令数量
        /// </summary>
        public string OrderNum 
        {
            // XmlLoadABoxObj does not set this value, and AboxObjSaveDoc writes its own count into
            // the OrderNum element instead of using it.
            get{return this._ordernum;}
            set{this._ordernum=value;} 
        }

        /// <summary>
        /// Reads the command list from the device only when SoftVersion1 is 2 and SoftVersion2 is
        /// at least 1; otherwise it returns without touching WOrderList. deviceID is used only for
        /// the remote read.
        /// </summary>
        public void DocLoadAboxObj(string deviceID)
        {
            if(GlbObj.Init.SoftVersion1 == 2)
            {
                if (GlbObj.Init.SoftVersion2 >= 1)
                {
                    try
                    {
                        XmlDocument xmlSend = new XmlDocument();
                        byte[] StrByte;
                        // RetMsg is a 32-byte buffer passed by reference to the read call.
                        byte[] RetMsg = new byte[32];
                        // Remote and local reads address the same stream object, 1 and 3, which
                        // ABoxObjSendDoc writes to.
                        if (GlbObj.Init.IsRemote) 
                            StrByte = XNetComm.Init.MainCom.ReadStreamObject_Remote(deviceID, 1, 3, ref RetMsg);
                        else
                            StrByte = XNetComm.Init.MainCom.ReadStreamObject(1, 3, ref RetMsg);
                        // The device data is gb2312 text, the same encoding ABoxObjSendDoc writes
                        // with. Trailing NUL characters are trimmed so they do not reach the JSON
                        // parser.
                        string StrConfig = Encoding.GetEncoding("gb2312").GetString(StrByte).TrimEnd('\0');
                        // Json.NET turns the JSON back into XML, so device data and imported files
                        // go through the same loader, which expects /WriteData/OrderList.
                        xmlSend = Newtonsoft.Json.JsonConvert.DeserializeXmlNode(StrConfig);
                        XmlLoadABoxObj(xmlSend);
                    }
                    catch (Exception ex)
                    {
                        // Any read, decode or parse error is rethrown as a new exception whose
                        // text is a localized prefix followed by the original message.
                        throw new Exception(MLanguage.Switch("读取写数据指令配置失败", "Read write instruction configuration failed") + ex.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Replaces WOrderList with the Order elements under /WriteData/OrderList. If that node is
        /// missing or has no children, the list ends up empty.
        /// </summary>
        public void XmlLoadABoxObj(XmlDocument xmlWriter)
        {
            XmlNode xmlOrderList = xmlWriter.SelectSingleNode("/WriteData/OrderList");
            WOrderList.Clear();
            if (xmlOrderList != null && xmlOrderList.ChildNodes.Count > 0)
            {
                XmlNodeList xn_Order = xmlOrderList.SelectNodes("Order");
                foreach (XmlElement xe_Order in xn_Order)
                {
                    WOrder xn_m = new WOrder();
                    // Every child element except DataType must exist. If one is missing,
                    // SelectSingleNode returns null and the InnerXml access throws to the caller,
                    // leaving the orders added so far in the list.
                    xn_m.DeviceName = xe_Order.SelectSingleNode("DeviceName").InnerXml;
                    xn_m.Protocol = xe_Order.SelectSingleNode("Protocol").InnerXml;
                    xn_m.ProtocolFileName = xe_Order.SelectSingleNode("ProtocolFileName").InnerXml;
                    xn_m.DeviceStation = xe_Order.SelectSingleNode("DeviceStation").InnerXml;
                    xn_m.Net_Ip = xe_Order.SelectSingleNode("Net_Ip").InnerXml;
                    xn_m.Net_Port = xe_Order.SelectSingleNode("Net_Port").InnerXml;
                    xn_m.SerialNo = xe_Order.SelectSingleNode("SerialNo").InnerXml;
                    xn_m.HighAndLow = xe_Order.SelectSingleNode("HighAndLow").InnerXml;
                    xn_m.LinkFlag = xe_Order.SelectSingleNode("LinkFlag").InnerXml;
                    xn_m.OrderID = xe_Order.SelectSingleNode("OrderID").InnerXml;
                    xn_m.OrderName = xe_Order.SelectSingleNode("OrderName").InnerXml;
                    xn_m.DataFormat = xe_Order.SelectSingleNode("DataFormat").InnerXml;
                    xn_m.ObjName = xe_Order.SelectSingleNode("ObjName").InnerXml;
                    xn_m.DeviceOffset = xe_Order.SelectSingleNode("DeviceOffset").InnerXml;
                    try
                    {
                        // DataType is optional: when the element is missing the access throws and
                        // "-1" is stored instead.
                        xn_m.DataType = xe_Order.SelectSingleNode("DataType").InnerXml;
                    }
                    catch
                    {
                        xn_m.DataType = "-1";
                    }
                    xn_m.ObjNum = xe_Order.SelectSingleNode("ObjNum").InnerXml;
                    xn_m.ShowObjName = xe_Order.SelectSingleNode("ShowObjName").InnerXml;
                    xn_m.ShowOffset = xe_Order.SelectSingleNode("ShowOffset").InnerXml;
                    // ABoxObj is read with InnerText, which returns unescaped text, while the
                    // other fields keep their markup form through InnerXml.
                    xn_m.ABoxObj = xe_Order.SelectSingleNode("ABoxObj").InnerText;
                    xn_m.ABoxOffset = xe_Order.SelectSingleNode("ABoxOffset").InnerXml;
                    xn_m.TimeCycle = xe_Order.SelectSingleNode("TimeCycle").InnerXml;
                    WOrderList.Add(xn_m);
                }
            }
            return;
        }

        /// <summary>
        /// Builds a WriteData document containing OrderNum and OrderList. Errors are shown through
        /// MsgHint and the method returns null instead of throwing, so callers must expect null on
        /// failure.
        /// </summary>
        public XmlDocument AboxObjSaveDoc()
        {
            try
            {
                XmlDocument xmlSave = new XmlDocument();
                XmlElement xmlRoot = xmlSave.CreateElement("WriteData");
                XmlElement xmlOrderNum = xmlSave.CreateElement("OrderNum");
                XmlElement xmlOrderList = xmlSave.CreateElement("OrderList");
                xmlSave.AppendChild(xmlRoot);
                // OrderNum is appended before the orders but filled in after the loop, once the
                // number of written orders is known.
                xmlRoot.AppendChild(xmlOrderNum);
                xmlRoot.AppendChild(xmlOrderList);
                int iNum = 0;
                if (WOrderList.Count > 0)
                {
                    // More than 100 commands are rejected; the exception is caught below, so the
                    // user sees the message and the method returns null.
                    if (WOrderList.Count > 100)
                        throw new Exception("写数据指令条数不得大于100条");
                    // Collects the device names known to the MQTT document. Commands for any other
                    // name are left out, so OrderNum can be smaller than WOrderList.Count; for
                    // example, 5 commands with one unknown device give OrderNum 4.
                    List<string> knownDeviceNames = new List<string>();
                    foreach (var dev in DevConfig.MqttDoc.Init.DeviceList)
                    {
                        knownDeviceNames.Add(dev.DeviceName);
                    }
                    foreach (WOrder worder in WOrderList)
                    {
                        //判断设备是否存在
                        if (knownDeviceNames.Contains(worder.DeviceName))
                        {
                            XmlElement xmlChild = xmlSave.CreateElement("Order");
                            xmlOrderList.AppendChild(xmlChild);
                            // One element is created for each WOrder field, filled, then appended
                            // in a fixed order that matches the names XmlLoadABoxObj reads.
                            XmlElement xmlDeviceName = xmlSave.CreateElement("DeviceName");
                            XmlElement xmlProtocol = xmlSave.CreateElement("Protocol");
                            XmlElement xmlProtocolFileName = xmlSave.CreateElement("ProtocolFileName");
                            XmlElement xmlDeviceStation = xmlSave.CreateElement("DeviceStation");
                            XmlElement xmlNet_Ip = xmlSave.CreateElement("Net_Ip");
                            XmlElement xmlNet_Port = xmlSave.CreateElement("Net_Port");
                            XmlElement xmlSerialNo = xmlSave.CreateElement("SerialNo");
                            XmlElement xmlHighAndLow = xmlSave.CreateElement("HighAndLow");
                            XmlElement xmlLinkFlag = xmlSave.CreateElement("LinkFlag");
                            XmlElement xmlOrderID = xmlSave.CreateElement("OrderID");
                            XmlElement xmlOrderName = xmlSave.CreateElement("OrderName");
                            XmlElement xmlDataFormat = xmlSave.CreateElement("DataFormat");
                            XmlElement xmlObjName = xmlSave.CreateElement("ObjName");
                            XmlElement xmlDeviceOffset = xmlSave.CreateElement("DeviceOffset");
                            XmlElement xmlDataType = xmlSave.CreateElement("DataType");
                            XmlElement xmlObjNum = xmlSave.CreateElement("ObjNum");
                            XmlElement xmlShowObjName = xmlSave.CreateElement("ShowObjName");
                            XmlElement xmlShowOffset = xmlSave.CreateElement("ShowOffset");
                            XmlElement xmlABoxObj = xmlSave.CreateElement("ABoxObj");
                            XmlElement xmlABoxOffset = xmlSave.CreateElement("ABoxOffset");
                            XmlElement xmlTimeCycle = xmlSave.CreateElement("TimeCycle");


                            // Setting InnerXml parses each value as XML markup, so a value
                            // containing markup characters becomes child nodes or throws instead
                            // of being stored as plain text.
                            xmlDeviceName.InnerXml = worder.DeviceName;
                            xmlProtocol.InnerXml = worder.Protocol;
                            xmlProtocolFileName.InnerXml = worder.ProtocolFileName;
                            xmlDeviceStation.InnerXml = worder.DeviceStation;
                            xmlNet_Ip.InnerXml = worder.Net_Ip;
                            xmlNet_Port.InnerXml = worder.Net_Port;
                            xmlSerialNo.InnerXml = worder.SerialNo;
                            xmlHighAndLow.InnerXml = worder.HighAndLow;
                            // LinkFlag comes from the matching MQTT device, not from the command's
                            // own LinkFlag. If several devices share the name, the last one wins;
                            // at least one match exists because the name passed the check above.
                            foreach (var dev in DevConfig.MqttDoc.Init.DeviceList)
                            {
                                if (worder.DeviceName == dev.DeviceName)
                                {
                                    xmlLinkFlag.InnerXml = dev.LinkFlag;
                                }
                            }
                            xmlOrderID.InnerXml = worder.OrderID;
                            xmlOrderName.InnerXml = worder.OrderName;
                            xmlDataFormat.InnerXml = worder.DataFormat;
                            xmlObjName.InnerXml = worder.ObjName;
                            xmlDeviceOffset.InnerXml = worder.DeviceOffset;
                            xmlDataType.InnerXml = worder.DataType;
                            xmlObjNum.InnerXml = worder.ObjNum;
                            xmlShowObjName.InnerXml = worder.ShowObjName;
                            xmlShowOffset.InnerXml = worder.ShowOffset;
                            xmlABoxObj.InnerText = worder.ABoxObj;
                            xmlABoxOffset.InnerXml = worder.ABoxOffset;
                            xmlTimeCycle.InnerXml = worder.TimeCycle;

                            xmlChild.AppendChild(xmlDeviceName);
                            xmlChild.AppendChild(xmlProtocol);
                            xmlChild.AppendChild(xmlProtocolFileName);
                            xmlChild.AppendChild(xmlDeviceStation);
                            xmlChild.AppendChild(xmlNet_Ip);
                            xmlChild.AppendChild(xmlNet_Port);
                            xmlChild.AppendChild(xmlSerialNo);
                            xmlChild.AppendChild(xmlHighAndLow);
                            xmlChild.AppendChild(xmlLinkFlag);
                            xmlChild.AppendChild(xmlOrderID);
                            xmlChild.AppendChild(xmlOrderName);
                            xmlChild.AppendChild(xmlDataFormat);
                            xmlChild.AppendChild(xmlObjName);
                            xmlChild.AppendChild(xmlDeviceOffset);
                            xmlChild.AppendChild(xmlDataType);
                            xmlChild.AppendChild(xmlObjNum);
                            xmlChild.AppendChild(xmlShowObjName);
                            xmlChild.AppendChild(xmlShowOffset);
                            xmlChild.AppendChild(xmlABoxObj);
                            xmlChild.AppendChild(xmlABoxOffset);
                            xmlChild.AppendChild(xmlTimeCycle);
                            // Counts only the orders actually written, which becomes the OrderNum
                            // value.
                            iNum++;
                        }
                    }
                }
                xmlOrderNum.InnerXml = iNum.ToString();
                return xmlSave;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
                return null;
            }
        }
        /// <summary>
        /// 将设置由 XmlDocument 生成 Byte[] 写进 ABox设备
        /// </summary>
        public void ABoxObjSendDoc()
        {
            // Errors from building, encoding or writing are shown with MsgHint and not rethrown,
            // so the caller cannot tell whether the write reached the device.
            try
            {
                // RetMsg and TimeOut are buffers handed to the write call.
                byte[] RetMsg = new byte[32];
                byte[] TimeOut = new byte[1];
                XmlDocument i_ConfXmldoc = AboxObjSaveDoc();
                if (i_ConfXmldoc == null)
                    return;

                // The XML is serialized to JSON with Json.NET, the reverse of DeserializeXmlNode
                // in DocLoadAboxObj, then encoded as gb2312.
                string StrConfig = Newtonsoft.Json.JsonConvert.SerializeXmlNode(i_ConfXmldoc);
                Encoding gb2312 = Encoding.GetEncoding("gb2312");
                Byte[] jsonMain = gb2312.GetBytes(StrConfig);
                // From VersionInfo 13 on, ByteFormat.AddMd5Header is applied to the bytes before
                // sending.
                if(GlbObj.Init.VersionInfo>=ABoxVersion.MQTT2_1_0)
                    jsonMain = ByteFormat.AddMd5Header(jsonMain);
                // Remote writes use GlbObj.Init.DeviceID, whereas DocLoadAboxObj receives the
                // device id as an argument.
                if (GlbObj.Init.IsRemote)
                    XNetComm.Init.MainCom.WriteStreamObject_Remote(GlbObj.Init.DeviceID, 1, 3, RetMsg, TimeOut, jsonMain);
                else
                    XNetComm.Init.MainCom.WriteStreamObject(1, 3, RetMsg, TimeOut, jsonMain);
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
    }

    /// <summary>
    /// A single write-data command. Every field is kept as the string read from or written to XML,
    /// and numeric views are computed on demand.
    /// </summary>
    public class WOrder
    {
        private string _devicename;
        private string _protocol;
        private string _protocolfilename;
        private string _devicestation;
        private string _net_ip;
        private string _net_port;
        private string _serialno;
        private string _highandlow;
        private string _linkflag;
        private string _orderid;
        private string _ordername;
        private string _dataformat;
        private string _objname;
        private string _deviceoffset;
        private string _objnum;
        private string _datatype;
        private string _showobjname;
        private string _showoffset;
        private string _aboxobj;
        private string _aboxoffset;
        private string _timecycle;
        public string DeviceName { get { return _devicename; } set { _devicename = value; } }
        public string Protocol { get { return _protocol; } set { _protocol = value; } }
        public string ProtocolFileName { get { return _protocolfilename; } set { _protocolfilename = value; } }
        public string DeviceStation { get { return _devicestation; } set { _devicestation = value; } }
        public string Net_Ip { get { return _net_ip; } set { _net_ip = value; } }
        public string Net_Port { get { return _net_port; } set { _net_port = value; } }
        public string SerialNo { get { return _serialno; } set { _serialno = value; } }
        public string HighAndLow { get { return _highandlow; } set { _highandlow = value; } }
        public string LinkFlag { get { return _linkflag; } set { _linkflag = value; } }
        public string OrderID { get { return _orderid; } set { _orderid = value; } }
        /// <summary>
        /// Parses OrderID as an unsigned 64-bit number, so a non-numeric OrderID throws on read;
        /// the setter stores the value as formatted by StringFormat.FormatNum09.
        /// </summary>
        public UInt64 OrderIDLong { get { return Convert.ToUInt64(OrderID); } set { OrderID = StringFormat.FormatNum09((long)value); } }
        public string OrderName { get { return _ordername; } set { _ordername = value; } }
        public string DataFormat { get { return _dataformat; } set { _dataformat = value; } }
        public string ObjName { get { return _objname; } set { _objname = value; } }
        public string DeviceOffset { get { return _deviceoffset; } set { _deviceoffset = value; } }
        public string ObjNum { get { return _objnum; } set { _objnum = value; } }
        public string DataType { get { return _datatype; } set { _datatype = value; } }
        public string ShowObjName { get { return _showobjname; } set { _showobjname = value; } }
        public string ShowOffset { get { return _showoffset; } set { _showoffset = value; } }
        /// <summary>
        /// Returns the text after the first '-', e.g. "D-100" gives "100", or the whole ShowOffset
        /// when it has no '-'; a null ShowOffset throws.
        /// </summary>
        public string ShowOffsetNum
        {
            get
            {
                if (ShowOffset.Contains("-"))
                {
                    return ShowOffset.Substring(ShowOffset.IndexOf("-") + 1);
                }
                else
                    return ShowOffset;
            }
        }
        public string ABoxObj { get { return _aboxobj; } set { _aboxobj = value; } }
        public string ABoxOffset { get { return _aboxoffset; } set { _aboxoffset = value; } }
        /// <summary>
        /// The inclusive last address of the command's range: ABoxOffset 10 and ObjNum 4 cover 10
        /// to 13, so "13" is returned. Any value that fails to convert yields "0".
        /// </summary>
        public string ABoxEndAdder
        {
            get
            {
                try
                {
                    int startAddr = Convert.ToInt32(ABoxOffset);
                    int objCount = Convert.ToInt32(ObjNum);
                    int endAddr = startAddr + objCount - 1;
                    return endAddr.ToString();
                }
                catch (Exception)
                {
                    return "0";
                }
            }
        }
        public string TimeCycle { get { return _timecycle; } set { _timecycle = value; } }
    }
}
