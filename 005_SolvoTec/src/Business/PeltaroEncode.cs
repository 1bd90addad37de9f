/*
 * Byte scrambling used in link headers (device password block, SIM-card service handshake).
 * Each source byte becomes a pair: the inverted byte XORed with a key byte, then that key byte;
 * the key starts from the given seed and steps by one a byte. So n bytes encode to 2n bytes:
 * a 5-byte handshake gives the 10-byte header, an 8-byte password the 16-byte block.
 */
namespace SolvoTec.Business
{
    public static class PeltaroEncode
    {
        public static byte[] ByteEncrypt(byte[] source, int seed)
        {
            byte[] result = new byte[source.Length * 2];
            for (int i = 0; i < source.Length; i++)
            {
                byte key = (byte)(seed + i);
                result[2 * i] = (byte)(~source[i] ^ key);
                result[2 * i + 1] = key;
            }
            return result;
        }

        public static byte[] ByteDecrypt(byte[] source)
        {
            byte[] result = new byte[source.Length / 2];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (byte)~(source[2 * i] ^ source[2 * i + 1]);
            }
            return result;
        }
    }
}
