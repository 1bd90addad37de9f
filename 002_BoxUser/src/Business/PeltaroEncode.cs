/*
 * Byte scrambling of the link headers sent to the SIM-card server and of the device password in
 * the LAN requests: every byte becomes a key byte and the byte inverted and XORed with that key,
 * so the output is twice the input and carries what is needed to read it back.
 */
namespace BoxUser.Business
{
    public class PeltaroEncode
    {
        /// <summary>
        /// 加密
        /// </summary>
        public static byte[] ByteEncrypt(byte[] source, int key)
        {
            byte[] result = new byte[source.Length * 2];
            for (int i = 0; i < source.Length; i++)
            {
                byte k = (byte)(key + i * 7);
                result[i * 2] = k;
                result[i * 2 + 1] = (byte)(~source[i] ^ k);
            }
            return result;
        }

        /// <summary>
        /// 解密
        /// </summary>
        public static byte[] ByteDecrypt(byte[] source)
        {
            byte[] result = new byte[source.Length / 2];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (byte)~(source[i * 2 + 1] ^ source[i * 2]);
            }
            return result;
        }
    }
}
