/*
 * What the device and command dialogs need from the data monitoring page that opened them;
 * S02DataMonit implements it. Beside the Ali branch, an Aiot box may report to TianYi, each
 * with its own tree node.
 */
using BoxV2_02_Aiot.Business.ConfigDoc;

namespace BoxV2_02_Aiot.UI.DevConfig.DevSetUI
{
    /// <summary>
    /// 数据监控界面所选接口
    /// </summary>
    public enum DevPort
    {
        SerialCom0,
        SerialCom1,
        Ethernet
    }

    public interface IS02DataMonit
    {
        bool IsAliDevice { get; set; }
        bool IsTianYiDevice { get; set; }
        string ProtocolCom0 { get; set; }
        string ProtocolCom1 { get; set; }
        string ProtocolEthernet { get; set; }
        DevPort InterfaceSelect { get; }
        string ProtocolSelect { get; }
        void AddTreeDevItem(ComDevice comdev, DevPort selectport);
        void ModifyTreeDevItem(string oldname, string newname, DevPort selectport);
        void RefrushDevTopicDatagrid();
    }
}
