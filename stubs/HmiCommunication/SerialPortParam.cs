/*
 * Stand-in for SerialPortParam of the HMI panel communication library: one virtual serial port of
 * the panel, as text fields (StopBits holds "One", "OnePointFive" or "Two").
 */
namespace HmiCommunication
{
    public class SerialPortParam
    {
        public string PortName { get; set; }
        public string BaudRate { get; set; }
        public string DataBits { get; set; }
        public string Parity { get; set; }
        public string StopBits { get; set; }
    }
}
