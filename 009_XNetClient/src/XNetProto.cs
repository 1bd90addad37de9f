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
        SEM = 18
    }

    enum E_SafeMode
    {
        SafeMode1 = 1,
        SafeMode2,
        SafeMode3 = 2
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
        TX = 0xf0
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
