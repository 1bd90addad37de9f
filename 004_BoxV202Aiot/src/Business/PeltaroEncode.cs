/*
 * The byte cipher the box and the SIM-card service expect in a request header: each plain byte
 * becomes two bytes, a key byte and the inverted byte xor that key, so an 8-byte
 * password becomes the 16 header bytes. The key bytes run from the caller's seed. ByteDecrypt is
 * the reverse and reads the key from the data.
 */
namespace BoxV2_02_Aiot.Business
{
    public static class PeltaroEncode
    {
        public static byte[] ByteEncrypt(byte[] data, int seed)
        {
            byte[] result = new byte[data.Length * 2];
            for (int i = 0; i < data.Length; i++)
            {
                byte key = (byte)(seed * 31 + i * 17 + 0x5A);
                result[2 * i] = key;
                result[2 * i + 1] = (byte)(~data[i] ^ key);
            }
            return result;
        }

        public static byte[] ByteDecrypt(byte[] data)
        {
            byte[] result = new byte[data.Length / 2];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (byte)~(data[2 * i] ^ data[2 * i + 1]);
            }
            return result;
        }
    }
}
