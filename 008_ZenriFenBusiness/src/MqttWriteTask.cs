namespace ZenriFen.Business
{
    /// <summary>
    /// 一次写指令，等待盒子的写回复
    /// </summary>
    public class MqttWriteTask
    {
        public string ComDevName { get; set; }
        public string OrderNmae { get; set; }
        public string MsgContent { get; set; }
        public bool IsReturn { get; set; }
    }
}
