/*
 * The choice made in ErrorMsgGrid when imported commands clash with existing ones.
 */
namespace SolvoTec.UI.DevConfig.DevSetUI.N02DATAMonit.S03TotalTopic
{
    public enum MsgResult
    {
        CanCel,
        Override,
        Ignore
    }
}
