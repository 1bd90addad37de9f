/*
 * Reads the monitoring section of the settings XML into a list of command topics and a list of
 * distinct devices. It then gives each device a link-status flag number, which every topic of that
 * device shares. RefreshMonitInfo must run first, with XmlDoc already set, because both
 * RefreshDevSDFlag overloads only work on the lists it fills. The parameterless overload keeps
 * usable existing numbers and appends new ones, while the overload taking a bool renumbers every
 * device from 1000. One shared instance is reached through Init.
 */
using BoxV2_02.Business.ConfigDoc.DevConfig;
using System;
using System.Collections.Generic;
using System.Xml;

namespace BoxV2_02.Business.ConfigDoc
{
    public class OldTopicDoc
    {
        private static OldTopicDoc _init;
        /// <summary>
        /// Created on the first read of Init; assigning Init replaces the shared instance for every
        /// later caller.
        /// </summary>
        public static OldTopicDoc Init
        {
            get { if (_init == null) { _init = new OldTopicDoc(); } return _init; }
            set { _init = value; }
        }
        private XmlDocument _xmlDoc;
        private string _monitenable;
        private string _commandnum;
        private List<OldTopic> _topicList;
        private List<OldTopic> _deviceList;

        public XmlDocument XmlDoc { get => _xmlDoc; set => _xmlDoc = value; }
        /// <summary>
        /// Stored upper-cased; assigning null throws because ToUpper is called on the value.
        /// </summary>
        public string MonitEnable { get => _monitenable; set => _monitenable = value.ToUpper(); }
        public string CommandNum { get => _commandnum; set => _commandnum = value; }
        /// <summary>
        /// The getter creates an empty list on first use, so TopicList and DeviceList never return
        /// null; assigning null only makes the next read create a fresh empty list.
        /// </summary>
        public List<OldTopic> TopicList { get => _topicList==null? _topicList=new List<OldTopic>(): _topicList; set => _topicList = value; }
        public List<OldTopic> DeviceList { get => _deviceList == null ? _deviceList = new List<OldTopic>() : _deviceList; set => _deviceList = value; }
        /// <summary>
        /// Rebuilds both lists from XmlDoc. The Enable and CommandNum nodes must exist, or
        /// SelectSingleNode returns null and reading InnerXml throws; a missing CommandList only
        /// leaves both lists empty. Every command entry must hold all fifteen child elements read
        /// below, since a missing one throws the same way.
        /// </summary>
        public void RefreshMonitInfo()
        {
            
            MonitEnable = XmlDoc.SelectSingleNode("/Config/ABoxInfo/DataMonitor/Enable").InnerXml;      //数据监控开启标志
            CommandNum = XmlDoc.SelectSingleNode("/Config/ABoxInfo/DataMonitor/CommandNum").InnerXml;   //监控指令数量
            XmlNode xcmd = XmlDoc.SelectSingleNode("/Config/ABoxInfo/DataMonitor/CommandList");         //监控指令列表
            // Both lists are cleared before reading, so a failure part-way leaves them holding
            // only the entries read so far.
            DeviceList.Clear();
            TopicList.Clear();
            if (xcmd != null)
            {
                if (xcmd.ChildNodes.Count >= 1)
                {
                    OldTopic previousTopic = null;
                    // The foreach casts each child to XmlElement, so a comment or text node
                    // directly under CommandList throws InvalidCastException.
                    foreach (XmlElement item in xcmd.ChildNodes)
                    {
                        var tpc = new OldTopic
                        {
                            CmdType =item.SelectSingleNode("CmdType").InnerText,                        //指令类型——读，写
                            CmdName = item.SelectSingleNode("CmdName").InnerText,                      //指令名——设备名_指令名
                            Protocol =item.SelectSingleNode("Protocol").InnerText,                     //HMI与设备的通讯协议
                            ProtocolName = item.SelectSingleNode("ProtocolName").InnerText,            //协议文件名
                            DeviceStation = item.SelectSingleNode("DeviceStation").InnerText,          //协议中的站号
                            NetIP = item.SelectSingleNode("Net_Ip").InnerText,                        //网络通讯时设备的IP
                            NetPort = item.SelectSingleNode("Net_Port").InnerText,                    //网络通讯时设备的端口号
                            ObjName = item.SelectSingleNode("ObjName").InnerText,                      //要读写的通讯协议中数据块对象的名字
                            DataFormat = item.SelectSingleNode("DataFormat").InnerText,                //数据格式，比如M0.0
                            DeviceOffset = item.SelectSingleNode("DeviceOffset").InnerText,            //读写通讯协议中数据块对象的偏移地址
                            Num = item.SelectSingleNode("Num").InnerText,                              //读写通讯协议中数据块的数量
                            ABoxObj = item.SelectSingleNode("ABoxObj").InnerText,                      //ABox数据块对象名字
                            ABoxOffset = item.SelectSingleNode("ABoxOffset").InnerText,                 //ABox数据块对象的偏移地址
                            SerialNo = item.SelectSingleNode("SerialNo").InnerText,                   //串口号
                            LinkFlagSDOffset = item.SelectSingleNode("LinkFlagSDOffset").InnerText, //通讯状态标志（4个状态，通讯中，通讯成功，通讯失败，未通讯）
                        };

                        // The comparison is case-sensitive; any CmdType other than exactly "Write"
                        // keeps the default ReadOnly of true.
                        if (tpc.CmdType == "Write")
                        {
                            tpc.ReadOnly = false;
                        }

                        // Only the entry just before is compared. Example: entries A, A, B keep A
                        // and B, but A, B, A keep all three.
                        if (previousTopic != null)
                        {
                            if (previousTopic.CmdName == tpc.CmdName && previousTopic.ProtocolName == tpc.ProtocolName && previousTopic.ObjName == tpc.ObjName && previousTopic.DeviceOffset == tpc.DeviceOffset)
                            {
                                continue;    //重复的一句指令配置
                            }
                        }
                        // Commands on serial port ttyS0 are left out of TopicList when
                        // GlbObj.Init.DevType is above 1, yet they still serve for the duplicate
                        // check and still add their device below.
                        if (tpc.SerialNo != "ttyS0" || GlbObj.Init.DevType <= 1)
                            TopicList.Add(tpc);

                        previousTopic = tpc;  //暂存当前指令 用于重复判断
                        // isNewDevice stays true unless an existing device has the same device name,
                        // protocol, serial port and IP. Reading DeviceName parses CmdName, which
                        // throws when the name has no underscore, once DeviceList is non-empty.
                        bool isNewDevice = true;
                        foreach (OldTopic item1 in DeviceList)
                        {
                            if (item1.DeviceName == tpc.DeviceName)     //设备名
                            {
                                if (item1.Protocol == tpc.Protocol)     // 协议号
                                {
                                    if (item1.SerialNo == tpc.SerialNo)     //串口号
                                    {
                                        if (item1.NetIP == tpc.NetIP)
                                        {
                                            isNewDevice = false;          //不增加
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        if (isNewDevice)
                        {

                            // The device entry copies only the link fields and the full CmdName,
                            // from which its DeviceName is parsed; object and address fields stay
                            // unset.
                            OldTopic DeviceItem = new OldTopic()
                            {
                                CmdName = item.SelectSingleNode("CmdName").InnerText,
                                Protocol = item.SelectSingleNode("Protocol").InnerText,
                                ProtocolName = item.SelectSingleNode("ProtocolName").InnerText,
                                DeviceStation = item.SelectSingleNode("DeviceStation").InnerText,
                                NetIP = item.SelectSingleNode("Net_Ip").InnerText,
                                NetPort = item.SelectSingleNode("Net_Port").InnerText,
                                SerialNo = item.SelectSingleNode("SerialNo").InnerText,
                                LinkFlagSDOffset = item.SelectSingleNode("LinkFlagSDOffset").InnerText,
                            };

                            DeviceList.Add(DeviceItem);

                        }
                    }
                }
            }

        }
        /// <summary>
        /// Numbers every device in list order from 1000, then gives each topic the flag of the
        /// first device matching its device name, serial port, protocol file name and IP address. Example:
        /// three devices get 1000, 1001 and 1002. A topic with no matching device keeps its old
        /// value.
        /// </summary>
        public void RefreshDevSDFlag(bool istrue)
        {
            int TempFlag = 1000;
            foreach (var Dev in DeviceList)
            {
                Dev.LinkFlagSDOffset = TempFlag.ToString();
                TempFlag++;
            }
            foreach (var Tp in TopicList)
            {
                foreach (var Dev in DeviceList)
                {
                    if (Dev.DeviceName == Tp.DeviceName && Dev.SerialNo == Tp.SerialNo && Dev.ProtocolName == Tp.ProtocolName && Dev.NetIP == Tp.NetIP)
                    {
                        Tp.LinkFlagSDOffset = Dev.LinkFlagSDOffset;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Keeps existing flags where they are usable and numbers only devices that lack one; does
        /// nothing when DeviceList is empty.
        /// </summary>
        public void RefreshDevSDFlag()
        {
            if (DeviceList.Count > 0)
            {
                // devlist records each flag seen as "number--" so that a repeat can be found with
                // Contains.
                string devlist = "";
                bool needrefresh = false;
                // MaxFlag ends as the highest valid flag found, or stays 1000 when there is none.
                int MaxFlag = 1000;

                foreach (var Dev in DeviceList)
                {
                    // Flags from 1000 to 1999 are valid. LinkFlagInt is 0 for text that does not
                    // parse, so such devices fall below 1000 and count as unnumbered.
                    if (1000 <= Dev.LinkFlagInt && Dev.LinkFlagInt < 2000)
                    {
                        if (!devlist.Contains(Dev.LinkFlagInt + "--"))
                        {
                            devlist += Dev.LinkFlagInt + "--";
                            if (MaxFlag < Dev.LinkFlagInt)
                            {
                                MaxFlag = Dev.LinkFlagInt;
                            }
                        }
                        else
                        {
                            // A flag shared by two devices forces a full renumbering.
                            needrefresh = true; 
                            break;
                        }
                    }
                    else
                    {
                        if (Dev.LinkFlagInt >= 2000)
                        {
                            // A flag of 2000 or more also forces a full renumbering.
                            needrefresh = true;
                            break;
                        }
                    }
                }
                if (needrefresh)
                {
                    RefreshDevSDFlag(true);
                }
                else
                {
                    // Unnumbered devices take the numbers after MaxFlag in list order. Example:
                    // flags 1003, empty and 1001 leave MaxFlag at 1003, so the empty one becomes
                    // 1004. With no valid flag at all, numbering starts at 1001 rather than 1000.
                    foreach (var Dev in DeviceList)
                    {
                        if (Dev.LinkFlagInt < 1000)
                        {
                            MaxFlag++;
                            Dev.LinkFlagSDOffset = MaxFlag.ToString();
                        }
                    }
                    // Topics are then given their device's flag with the same matching as in the
                    // renumbering overload.
                    foreach (var Tp in TopicList)
                    {
                        foreach (var Dev in DeviceList)
                        {
                            if (Dev.DeviceName == Tp.DeviceName && Dev.SerialNo == Tp.SerialNo && Dev.ProtocolName == Tp.ProtocolName && Dev.NetIP == Tp.NetIP)
                            {
                                Tp.LinkFlagSDOffset = Dev.LinkFlagSDOffset;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}
