using System.Collections.Generic;

namespace ZenriFen.Business
{
    /// <summary>
    /// 盒子上报的一条指令（设备名+指令名），数组指令含多个标签
    /// </summary>
    public class SubOrder
    {
        public string DevName { get; set; }
        public string OrderName { get; set; }
        public string OrderType { get; set; }
        public BoxInfo BoxObj { get; set; }
        public List<OpcTag> OpcTagList { get; } = new List<OpcTag>();
    }
}
