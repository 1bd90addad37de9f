/*
 * The light byte scrambling of the device and card-server links. ByteEncrypt turns each byte into
 * a pair: a key byte taken from the seed and the position, then the inverted byte XOR that key,
 * so n bytes become 2n. ByteDecrypt reverses it.
 */
namespace BoxUser.Business
{
    public static class PeltaroEncode
    {
        public static byte[] ByteEncrypt(byte[] source, int seed)
        {
            byte[] result = new byte[source.Length * 2];
            for (int i = 0; i < source.Length; i++)
            {
                byte key = (byte)(seed * 31 + i * 17 + 0x5A);
                result[2 * i] = key;
                result[2 * i + 1] = (byte)(~source[i] ^ key);
            }
            return result;
        }

        public static byte[] ByteDecrypt(byte[] source)
        {
            byte[] result = new byte[source.Length / 2];
            for (int i = 0; i < result.Length; i++)
            {
                byte key = source[2 * i];
                result[i] = (byte)~(source[2 * i + 1] ^ key);
            }
            return result;
        }
    }
}
