/*
 * The answer of the import conflict dialog: cancel the import, override the existing commands,
 * or ignore the conflicting rows.
 */
namespace BoxV2_02_Aiot.Business.ConfigDoc
{
    public enum MsgResult
    {
        CanCel = 0,
        Override = 1,
        Ignore = 2
    }
}
