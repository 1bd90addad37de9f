/*
 * The check result of one command row read from an Excel command sheet: not checked yet, good,
 * malformed, a name that would replace an existing command, or a name already present.
 */
namespace BoxV2_02_Aiot.Business.ConfigDoc
{
    public enum ExcelCmdError
    {
        None = 0,
        OK = 1,
        FormatError = 2,
        OverrideName = 3,
        AlreadyName = 4
    }
}
