/*
 * Byte-array helpers of this part.
 */
namespace SolvoTec
{
    public static class ByteFormat
    {
        /// <summary>
        /// 比较两段字节是否相同；越界时返回false
        /// </summary>
        public static bool CompareBytes(byte[] a, int aoffset, byte[] b, int boffset, int len)
        {
            if (a == null || b == null) return false;
            if (aoffset + len > a.Length || boffset + len > b.Length) return false;
            for (int i = 0; i < len; i++)
            {
                if (a[aoffset + i] != b[boffset + i]) return false;
            }
            return true;
        }
    }
}
