/*
 * Gateway firmware families with explicit codes that skip 0x09 to 0x0B and end at ABoxFuture,
 * 0x64.
 */
namespace SolvoTec.Business
{
    public enum ABoxVersion
    {
        Other=0x01,
        Old23=0x02,
        Old25=0x03,
        NornedorABox=0x04,
        TMABox = 0x05,
        MQTT2_0_10= 0x06,
        CHABox = 0x07,
        LXABox = 0x08,
        MQTT2_0_20 = 0x0C,
        MQTT2_1_0 = 0x0D,
        MQTT2_2_0 = 0x0E,
        MQTT2_3_0 = 0x0F,
        MQTT2_2_Aiot=0x10,
        MQTT2_4_0 = 0x11,
        MQTT2_5_0 = 0x12,
        ABoxFuture=0x64
    }
}
