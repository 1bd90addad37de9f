/*
 * Check result of one command row read from an Excel sheet; ExcelTopic turns it into ErrorMsg.
 */
namespace SolvoTec.Business.ConfigDoc
{
    public enum ExcelCmdError
    {
        OK,
        FormatError,
        AlreadyName,
        OverrideName
    }
}
