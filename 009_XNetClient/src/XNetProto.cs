/*
 * Declares numeric codes for coil and register memory areas, device kinds and several option
 * classes.
 */
namespace XNetClient
{
    /// Defines constant types of coils
    public enum XNetCoils
    {
        /// <summary>
        /// Unassigned members count on from the one before: Y is 2, ET 7, HSC 12.
        /// </summary>
        X = 1,
        Y,
        M,
        S,
        T,
        C,
        ET,
        HM = 8,
        HS,
        HT,
        HC,
        HSC,
        SM = 13,
        SEM = 18,
        /// <summary>
        /// 指令监控、单个写入的 M 线圈
        /// </summary>
        OP_M = M,
        SingleWrHR = M
    }

    enum E_SafeMode
    {
        SafeMode1 = 1,
        SafeMode2,
        SafeMode3 = 3
    }

    /// Defines constant types of regs
    public enum XNetRegs
    {
        /// <summary>
        /// Unassigned members continue in hex: TD is 0x81, SD 0x83, ID 0x86, HSD 0x8C, SFD 0x8E.
        /// </summary>
        D = 0x80,
        TD,
        CD,
        SD,
        ETD = 0x85,
        ID,
        QD,
        HD,
        HTD,
        HCD,
        HSCD,
        HSD,
        FD = 0x8d,
        SFD,
        TX = 0xf0,
        /// <summary>
        /// PLC 数据寄存器（自由监控、指令监控、写入）
        /// </summary>
        R = D,
        OP_D = D,
        SetCtrl = D,
        /// <summary>
        /// PLC 特殊寄存器
        /// </summary>
        OP_SD = SD,
        SetSD = SD,
        SM = SD,
        /// <summary>
        /// ABox 输入寄存器（系统信息、设备标识）
        /// </summary>
        InputRegs = 0x90,
        /// <summary>
        /// ABox 保持寄存器（型号、版本、忙状态、虚拟串口状态）
        /// </summary>
        D_32 = SD,
        REGP = D_32,
        ABoxReg = D_32,
        BA = D_32,
        regAboxBusy = D_32,
        ABoxCommSta = D_32,
        VirComState = D_32
    }

    /// <summary>
    /// 流对象数据类型
    /// </summary>
    public enum DataTypes
    {
        BYtes = 1
    }

    public enum XNetDevice
    {
        PLC_XD = 0,
        PLC_XE,
        TouchWin,
        WBox,
        _4GBox,
        ABox,
        COBox
    }

    public enum SO_Class
    {
        SO_SC = 0,
        SO_UC,
        SO_PV,
        SO_FL
    }

    public enum FL_No
    {
        FL_EDS = 0
    }
}
