/*
 * This part's own XNetType: the kind of link a read or write goes through on a V2.03 box (the
 * box's own TCP registers, a device on a serial port, a serial-device node register, or the box
 * status area), not BasePublicLib's memory-area enum. DevComm.RegArea turns it into the device
 * area the request addresses.
 */
namespace SolvoTec
{
    public enum XNetType
    {
        TCP,
        XNetCOM,
        XNetSDNode,
        XBox
    }
}
