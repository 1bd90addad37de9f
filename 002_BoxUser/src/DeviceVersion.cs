/*
 * Shares every ABoxVersion value, including ABoxFuture at 100 (0x64), so integer casts map members
 * by name. It adds 0, 200 and 300.
 */
namespace BoxUser
{
    public enum DeviceVersion
    {
        OldOther = 0x00,
        Other = 0x01,
        Old23 = 0x02,
        Old25 = 0x03,
        NornedorABox = 0x04,
        TMABox = 0x05,
        MQTT2_0_10= 0x06,
        CHABox = 0x07,
        LXABox = 0x08,
        MQTT2_0_20 = 0x0C,
        MQTT2_1_0 = 0x0D,
        MQTT2_2_0 = 0x0E,
        MQTT2_3_0 = 0x0F,
        MQTT2_2_Aiot = 0x10,
        ABoxFuture = 100,
        HmiTypeS0 = 200,
        PlcType = 300,
    }
}
