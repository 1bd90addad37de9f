/*
 * Stand-in for HmiInfo of the HMI panel communication library: the device information a panel
 * reports, with the fields the program reads.
 */
namespace HmiCommunication
{
    public class HmiInfo
    {
        public string DeviceID { get; set; }
        public string DevName { get; set; }
        public string DevType { get; set; }
        public string NetWork { get; set; }
        public string HardVersion { get; set; }
        public string SoftVersion { get; set; }
        public string Iccid { get; set; }
    }
}
