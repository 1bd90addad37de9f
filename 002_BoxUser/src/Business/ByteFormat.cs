/*
 * Byte array helpers of the device link.
 */
namespace BoxUser.Business
{
    public class ByteFormat
    {
        /// <summary>
        /// 字符数组对比：len个字节相等返回真
        /// </summary>
        public static bool CompareBytes(byte[] bt1, int bt1index, byte[] bt2, int bt2index, int len)
        {
            if (bt1 == null || bt2 == null) return false;
            if (bt1index + len > bt1.Length || bt2index + len > bt2.Length) return false;
            for (int i = 0; i < len; i++)
            {
                if (bt1[i + bt1index] != bt2[i + bt2index]) return false;
            }
            return true;
        }
    }
}
