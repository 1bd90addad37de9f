namespace ZenriFen.Business
{
    public class OpcTag
    {
        public string TagName { get; set; }
        /// <summary>
        /// Opc标签全名：分组.盒子名.设备名.标签名
        /// </summary>
        public string TagPath { get; set; }
        public string DataType { get; set; }
        public uint TagId { get; set; }
        public object TagValue { get; set; }
        public SubOrder MsgOrder { get; set; }
    }
}
