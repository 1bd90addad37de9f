/*
 * Holds one shared configuration document in the older format and turns its data-monitor command
 * list into two lists for display: each distinct command as an OldTopic, and one entry per
 * distinct device. XmlDoc must be assigned before RefreshMonitInfo, which rebuilds both lists from
 * scratch. The RefreshDevSDFlag methods then give each device a link flag offset starting at 1000
 * and copy it onto the topics that belong to that device. Both methods therefore expect
 * RefreshMonitInfo to have filled the lists.
 */
using System.Collections.Generic;
using System.Xml;

namespace BasePublicLib.DevConfig.BoxV2._00
{
    public class OldTopicDoc
    {
        /// <summary>
        /// 初始化单例
        /// </summary>
        private static OldTopicDoc _init;
        /// <summary>
        /// Created on first read. Assigning null makes the next read start over with empty lists
        /// and no document.
        /// </summary>
        public static OldTopicDoc Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new OldTopicDoc();
                }
                return _init;
            }
            set { _init = value; }
        }

        /// <summary>
        /// 管理对应的xml配置文档
        /// </summary>
        private XmlDocument _xmlDoc;
        public XmlDocument XmlDoc
        {
            get { return _xmlDoc; }
            set { _xmlDoc = value; }
        }

        /// <summary>
        /// 管理对应的xml配置文档中监控命令开关
        /// </summary>
        private string _monitenable;
        public string MonitEnable
        {
            get { return _monitenable; }
            // Stored in upper case. Assigning null throws NullReferenceException from ToUpper.
            set { _monitenable = value.ToUpper(); }
        }

        /// <summary>
        /// 管理对应的xml配置文档中命令数量
        /// </summary>
        private string _commandnum;
        public string CommandNum
        {
            get { return _commandnum; }
            set { _commandnum = value; }
        }

        /// <summary>
        /// 管理Topic列表文档
        /// </summary>
        private List<OldTopic> _topicList;
        public List<OldTopic> TopicList
        {
            get
            {
                // Created empty on first read, so the getter never returns null. The setter can
                // still store null, which the next read replaces with a new empty list.
                if (_topicList == null)
                {
                    _topicList = new List<OldTopic>();
                }
                return _topicList;
            }
            set { _topicList = value; }
        }

        /// <summary>
        /// 管理设备列表文档
        /// </summary>
        private List<OldTopic> _deviceList;
        public List<OldTopic> DeviceList
        {
            get
            {
                if (_deviceList == null)
                {
                    _deviceList = new List<OldTopic>();
                }
                return _deviceList;
            }
            set { _deviceList = value; }
        }

        /// <summary>
        /// 刷新监控参数，并重新生成Topic列表与设备列表,用与界面生成
        /// </summary>
        public void RefreshMonitInfo()
        {
            // Enable and CommandNum must both exist, since InnerXml on a missing node throws.
            // CommandList may be absent, which leaves both lists empty.
            MonitEnable = XmlDoc.SelectSingleNode("/Config/ABoxInfo/DataMonitor/Enable").InnerXml;
            CommandNum = XmlDoc.SelectSingleNode("/Config/ABoxInfo/DataMonitor/CommandNum").InnerXml;
            XmlNode CommandList = XmlDoc.SelectSingleNode("/Config/ABoxInfo/DataMonitor/CommandList");
            // Both lists are cleared before parsing, so an exception partway through leaves them
            // partly rebuilt.
            DeviceList.Clear();
            TopicList.Clear();

            if (CommandList != null)
            {
                if (CommandList.ChildNodes.Count >= 1)
                {
                    OldTopic preTopic = null;
                    // The foreach casts each child to XmlElement, so a comment or other
                    // non-element child throws InvalidCastException. Each element must also
                    // contain every subnode read below.
                    foreach (XmlElement tempEle in CommandList.ChildNodes)
                    {
                        // 生成Topic列表
                        OldTopic newTpoic = new OldTopic
                        {
                            CmdType = tempEle.SelectSingleNode("CmdType").InnerText,
                            CmdName = tempEle.SelectSingleNode("CmdName").InnerText,

                            Protocol = tempEle.SelectSingleNode("Protocol").InnerText,
                            ProtocolName = tempEle.SelectSingleNode("ProtocolName").InnerText,
                            DeviceStation = tempEle.SelectSingleNode("DeviceStation").InnerText,
                            NetIP = tempEle.SelectSingleNode("Net_Ip").InnerText,
                            NetPort = tempEle.SelectSingleNode("Net_Port").InnerText,

                            ObjName = tempEle.SelectSingleNode("ObjName").InnerText,
                            DataFormat = tempEle.SelectSingleNode("DataFormat").InnerText,
                            DeviceOffset = tempEle.SelectSingleNode("DeviceOffset").InnerText,

                            Num = tempEle.SelectSingleNode("Num").InnerText,
                            ABoxObj = tempEle.SelectSingleNode("ABoxObj").InnerText,
                            ABoxOffset = tempEle.SelectSingleNode("ABoxOffset").InnerText,
                            SerialNo = tempEle.SelectSingleNode("SerialNo").InnerText, // 设备的序号
                            LinkFlagSDOffset = tempEle.SelectSingleNode("LinkFlagSDOffset").InnerText
                        };
                        // Only the exact text Write clears ReadOnly; any other type keeps the
                        // default of true.
                        if (newTpoic.CmdType == "Write") { newTpoic.ReadOnly = false; }
                        #region 排除将相同的Topic加进去
                        // Duplicates are caught only when adjacent. A command equal to the last
                        // added one in CmdName, ProtocolName, ObjName and DeviceOffset is skipped,
                        // but the same command appearing again after a different one is added. A
                        // skipped command also skips the device step below.
                        if (preTopic != null)
                        {
                            if (preTopic.CmdName == newTpoic.CmdName)
                            {
                                if (preTopic.ProtocolName == newTpoic.ProtocolName)
                                {
                                    if (preTopic.ObjName == newTpoic.ObjName)
                                    {
                                        if (preTopic.DeviceOffset == newTpoic.DeviceOffset) { continue; }
                                    }
                                }
                            }
                        }
                        preTopic = newTpoic;
                        TopicList.Add(newTpoic);
                        #endregion

                        #region 因为监控列表里显示是只是Topic，生成设备列表
                        // A device counts as new unless an existing entry has the same DeviceName,
                        // Protocol, SerialNo and NetIP. Reading DeviceName throws when CmdName has
                        // no underscore, which aborts the whole refresh.
                        bool CanDeviceList = true;
                        foreach (var S in DeviceList)
                        {
                            if (S.DeviceName == newTpoic.DeviceName)
                            {
                                if (S.Protocol == newTpoic.Protocol)
                                {
                                    if (S.SerialNo == newTpoic.SerialNo)
                                    {
                                        if (S.NetIP == newTpoic.NetIP)
                                        {
                                            CanDeviceList = false;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        if (CanDeviceList)
                        {
                            // The device entry is a separate OldTopic that holds only the name and
                            // connection fields. Its CmdType, object and ABox fields stay null,
                            // and it keeps ReadOnly true.
                            OldTopic TempTopic = new OldTopic
                            {
                                CmdName = tempEle.SelectSingleNode("CmdName").InnerText,

                                Protocol = tempEle.SelectSingleNode("Protocol").InnerText,
                                ProtocolName = tempEle.SelectSingleNode("ProtocolName").InnerText,
                                DeviceStation = tempEle.SelectSingleNode("DeviceStation").InnerText,
                                NetIP = tempEle.SelectSingleNode("Net_Ip").InnerText,
                                NetPort = tempEle.SelectSingleNode("Net_Port").InnerText,
                                SerialNo = tempEle.SelectSingleNode("SerialNo").InnerText, // 设备的序号
                                LinkFlagSDOffset = tempEle.SelectSingleNode("LinkFlagSDOffset").InnerText
                            };
                            DeviceList.Add(TempTopic);
                        }
                        #endregion
                    }
                }
            }
        }

        //(因PCLIB底层670个值共享协议) 刷新SD1000-2000偏移地址
        public void RefreshDevSDFlag(bool istrue)
        {
            // Renumbers every device regardless of its current value, as 1000, 1001 and so on in
            // DeviceList order, then copies each device's value to its topics. A topic takes the
            // value of the first device with the same DeviceName, SerialNo, ProtocolName and
            // NetIP; a topic with no such device keeps its old value.
            int SDNum = 1000;
            foreach (OldTopic tempObj in DeviceList)
            {
                tempObj.LinkFlagSDOffset = SDNum.ToString();
                SDNum++;
            }
            foreach (var tempTopic in TopicList)
            {
                foreach (var tempDev in DeviceList)
                {
                    if (tempDev.DeviceName == tempTopic.DeviceName )
                    {
                        if (tempDev.SerialNo == tempTopic.SerialNo)
                        {
                            if (tempDev.ProtocolName == tempTopic.ProtocolName && tempDev.NetIP == tempTopic.NetIP)
                            {
                                tempTopic.LinkFlagSDOffset = tempDev.LinkFlagSDOffset;
                                break;
                            }
                        }
                    }
                }
            }
        }
        public void RefreshDevSDFlag()
        {
            // An empty DeviceList leaves every topic unchanged.
            if (DeviceList.Count > 0)
            {
                // haveNum records each value seen between 1000 and 1999 as text ending in "--".
                // SDNum tracks the highest such value, starting at 1000.
                string haveNum = "";
                bool needrefresh = false;
                int SDNum = 1000;

                //首先将1000-2000 SD的这个范围的SD拿出来，并判断相同的SD
                foreach (OldTopic tempObj in DeviceList)
                {
                    if (1000 <= tempObj.LinkFlagInt && tempObj.LinkFlagInt < 2000)
                    {
                        if (haveNum.Contains(tempObj.LinkFlagInt.ToString() + "--") == false)
                        {
                            haveNum += tempObj.LinkFlagInt.ToString() + "--";
                            if (SDNum < tempObj.LinkFlagInt)
                            {
                                SDNum = tempObj.LinkFlagInt;
                            }
                        }
                        else
                        {
                            // Two devices sharing a value, or any value of 2000 or more, trigger a
                            // full renumbering from 1000.
                            needrefresh = true;
                            break;
                        }
                    }
                    else if (2000 <= tempObj.LinkFlagInt)
                    {
                        needrefresh = true;
                        break;
                    }
                }
                //如果范围内有相同的SD则从新分配
                if (needrefresh == true)
                {
                    RefreshDevSDFlag(true);
                }
                else
                {
                    //范围内没有相同的则不用重新分配,只为小于1000的值进行分配
                    foreach (OldTopic tempObj in DeviceList)
                    {
                        // Otherwise existing values are kept, and only devices below 1000, which
                        // includes unparsable flags, get new numbers above the highest in use.
                        // Example: flags 1003, 0 and 1001 leave SDNum at 1003, so the second
                        // device gets 1004. With no value in range, numbering starts at 1001,
                        // because SDNum is incremented before use.
                        if (tempObj.LinkFlagInt < 1000)
                        {
                            SDNum++;
                            tempObj.LinkFlagSDOffset = SDNum.ToString();
                        }
                    }

                    // Same topic sync as the other overload, run after the gaps are filled.
                    foreach (var tempTopic in TopicList)
                    {
                        foreach (var tempDev in DeviceList)
                        {
                            if (tempDev.DeviceName == tempTopic.DeviceName)
                            {
                                if (tempDev.SerialNo == tempTopic.SerialNo)
                                {
                                    if (tempDev.ProtocolName == tempTopic.ProtocolName && tempDev.NetIP == tempTopic.NetIP)
                                    {
                                        tempTopic.LinkFlagSDOffset = tempDev.LinkFlagSDOffset;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
