using System.Collections.Generic;

namespace ZenriFen.Business
{
    public class GlobalBase
    {
        /// <summary>
        /// 开启Opc的盒子，键为盒子ID
        /// </summary>
        public static Dictionary<string, BoxInfo> BoxInfoList = new Dictionary<string, BoxInfo>();

        /// <summary>
        /// 全部Opc标签，键为标签句柄
        /// </summary>
        public static Dictionary<uint, OpcTag> OpcTagList = new Dictionary<uint, OpcTag>();
    }
}
