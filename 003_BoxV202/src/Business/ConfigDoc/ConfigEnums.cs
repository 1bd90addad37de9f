/*
 * Small enums the configuration documents and pages share: the device interface a command
 * belongs to, and the state of one row read from the command spreadsheet.
 */
namespace BoxV2_02.Business.ConfigDoc
{
    /// <summary>
    /// The device interface a monitored device hangs on: the network port or one of the two
    /// serial ports.
    /// </summary>
    public enum DevPort
    {
        Ethernet = 0x00,
        SerialCom0 = 0x01,
        SerialCom1 = 0x02
    }

    /// <summary>
    /// State of one imported spreadsheet row. None is a row not checked yet; OK a row that can be
    /// added; AlreadyName a row whose name repeats a command of the device; OverrideName a row
    /// whose name repeats another row; FormatError a row that could not be read.
    /// </summary>
    public enum ExcelCmdError
    {
        None = 0,
        OK = 1,
        AlreadyName = 2,
        OverrideName = 3,
        FormatError = 4
    }
}

namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit.S03TotalTopic
{
    /// <summary>
    /// The choice made in the import error list: stop the import, overwrite the repeated
    /// commands, or leave them out.
    /// </summary>
    public enum MsgResult
    {
        CanCel = 0,
        Override = 1,
        Ignore = 2
    }
}
