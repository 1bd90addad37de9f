namespace SolvoTec.Business
{
    /// <summary>
    /// Abox命令字名称-与ABoxCmdManger指令类型相关。
    /// </summary>
    public enum ABoxCmdName
    {
        /// <summary>
        /// 监控
        /// </summary>
        DataMonitorEnable = 0x01,
        /// <summary>
        /// 虚拟串口
        /// </summary>
        VirtualSerialEnable = 0x02,
        /// <summary>
        /// 虚拟专网
        /// </summary>
        VPNEnable = 0x03,
        /// <summary>
        /// 配置
        /// </summary>
        ConfigEnable = 0x04,
        /// <summary>
        /// Abox初始化
        /// </summary>
        ABoxInitial = 0x05,
        /// <summary>
        /// OpenFrp
        /// </summary>
        OpenFrp = 0x06,
        SysupgradeApp = 0x07,
        SysupgradeBin = 0x08,
    }

}
