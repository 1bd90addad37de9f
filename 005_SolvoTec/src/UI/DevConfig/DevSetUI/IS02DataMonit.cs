/*
 * What the device and command dialogs need from the data monitoring page that opened them;
 * S02DataMonit implements it.
 */
using SolvoTec.Business.ConfigDoc;

namespace SolvoTec.UI.DevConfig.DevSetUI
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
