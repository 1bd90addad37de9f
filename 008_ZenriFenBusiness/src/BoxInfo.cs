using System;
using System.Collections.Generic;

namespace ZenriFen.Business
{
    /// <summary>
    /// 开启Opc的盒子及其Opc标签
    /// </summary>
    public class BoxInfo
    {
        public string TeamName { get; set; }
        public string BoxID { get; set; }
        public string BoxName { get; set; }
        public string Password { get; set; }
        public bool IsOpenOpc { get; set; }
        /// <summary>
        /// 已收到指令列表并建好标签
        /// </summary>
        public bool IsGetTopic { get; set; }

        public List<SubOrder> OrterList { get; } = new List<SubOrder>();
        public List<OpcTag> OpcTagList { get; } = new List<OpcTag>();

        private OpcTag OnLineTag;
        private bool _isonline;
        /// <summary>
        /// 在线状态：写入系统标签 SysInfo.OnLine
        /// </summary>
        public bool IsOnLine
        {
            get => _isonline;
            set
            {
                _isonline = value;
                if (OnLineTag != null)
                    OpcManager.Init.RefreshOpcTagValue(OnLineTag, value, OpcQos.Good);
            }
        }

        public void CreateSysInfoTag()
        {
            SubOrder sysorder = new SubOrder() { DevName = "SysInfo", OrderName = "OnLine", OrderType = "Bool", BoxObj = this };
            OnLineTag = new OpcTag() { TagName = "OnLine", DataType = "Bool", TagValue = IsOnLine, MsgOrder = sysorder };
            AddTag(OnLineTag);
        }

        /// <summary>
        /// 为指令建Opc标签；指令名以 [N] 结尾时为 N 个元素的数组，各元素一个标签 名称[i]
        /// </summary>
        public void CreateTopicTag(SubOrder order)
        {
            OrterList.Add(order);
            string datatype = order.OrderType.Split('[')[0];
            string name = order.OrderName;
            if (name.EndsWith("]"))
            {
                int at = name.LastIndexOf('[');
                int count = Convert.ToInt32(name.Substring(at + 1, name.Length - at - 2));
                for (int i = 0; i < count; i++)
                {
                    AddTag(new OpcTag() { TagName = name.Substring(0, at) + "[" + i + "]", DataType = datatype, MsgOrder = order });
                }
            }
            else
            {
                AddTag(new OpcTag() { TagName = name, DataType = datatype, MsgOrder = order });
            }
        }

        private void AddTag(OpcTag tag)
        {
            tag.TagPath = TeamName + "." + BoxName + "." + tag.MsgOrder.DevName + "." + tag.TagName;
            OpcManager.Init.InitNewOpcTag(tag);
            OpcTagList.Add(tag);
            tag.MsgOrder.OpcTagList.Add(tag);
            GlobalBase.OpcTagList[tag.TagId] = tag;
        }
    }
}
