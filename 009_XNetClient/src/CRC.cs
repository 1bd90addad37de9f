namespace XNetClient
{
    /// <summary>
    /// CRC16 校验（Modbus 多项式 0xA001，初值 0xFFFF）
    /// </summary>
    public static class CRC
    {
        public static int GetCRC16(byte[] data, int len)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                crc ^= data[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 1) != 0)
                        crc = (crc >> 1) ^ 0xA001;
                    else
                        crc >>= 1;
                }
            }
            return crc & 0xFFFF;
        }
    }
}
