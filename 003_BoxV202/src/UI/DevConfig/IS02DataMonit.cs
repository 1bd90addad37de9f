/*
 * What the device and command dialogs of the 2.1 data page need from the page that opened them
 * (S02DataMonit or S02DataMonit2022): the interface and protocol chosen in its device tree, and
 * the calls that refresh that tree after a device or command changed.
 */
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.Config21;

namespace BoxV2_02.UI.DevConfig.DevSet21
{
    public interface IS02DataMonit
    {
        /// <summary>
        /// The interface whose branch of the tree is selected.
        /// </summary>
        DevPort InterfaceSelect { get; set; }

        /// <summary>
        /// Shows or hides the ALi branch of the tree.
        /// </summary>
        bool IsAliDevice { get; set; }

        /// <summary>
        /// The protocol file of the selected interface.
        /// </summary>
        string ProtocolSelect { get; set; }

        /// <summary>
        /// The protocol file of the network interface.
        /// </summary>
        string ProtocolEthernet { get; set; }

        /// <summary>
        /// The protocol files of the two serial ports.
        /// </summary>
        string ProtocolCom0 { get; set; }
        string ProtocolCom1 { get; set; }

        /// <summary>
        /// Adds a device node under the given interface.
        /// </summary>
        void AddTreeDevItem(ComDevice comdev, DevPort selectport);

        /// <summary>
        /// Renames a device node under the given interface.
        /// </summary>
        void ModifyTreeDevItem(string oldname, string newname, DevPort selectport);

        /// <summary>
        /// Reloads the command list of the selected device.
        /// </summary>
        void RefrushSelectDeviceTopic();
    }
}
