/*
 * What the data monitoring page offers the dialogs it opens: the cloud branch in use (Ali or
 * TianYi, each with its own tree node) and a refresh of the selected device's command grid.
 */
namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI
{
    public interface IS02DataMonit
    {
        bool IsAliDevice { get; set; }

        bool IsTianYiDevice { get; set; }

        void RefrushDevTopicDatagrid();
    }
}
