/*
 * This part's own XNetType: the kind of link a read or write goes through on a V2.03 box (the
 * box's own TCP registers, a device on a serial port, a serial-device node register, or the box
 * status area), not BasePublicLib's memory-area enum. DevComm sends the name as the Type of a
 * remote task and the value as the area byte of a LAN Modbus request.
 */
namespace SolvoTec
{
    public enum XNetType
    {
        TCP = 0x80,
        XNetCOM = 0x81,
        XNetSDNode = 0x83,
        XBox = 0x84
    }
}
