/*
 * Byte helpers of this part: comparing the echoed header bytes of a device reply with the request,
 * and cutting a packet's content out of a received buffer.
 */
namespace BoxV2_02_Aiot.Business
{
    public static class ByteFormat
    {
        /// <summary>
        /// 比较两段字节是否相同
        /// </summary>
        public static bool CompareBytes(byte[] src, int srcoffset, byte[] dst, int dstoffset, int len)
        {
            if (src == null || dst == null) return false;
            if (src.Length < srcoffset + len || dst.Length < dstoffset + len) return false;
            for (int i = 0; i < len; i++)
            {
                if (src[srcoffset + i] != dst[dstoffset + i]) return false;
            }
            return true;
        }

        /// <summary>
        /// 截取字节段
        /// </summary>
        public static byte[] sub(this byte[] src, int start, int len)
        {
            byte[] result = new byte[len];
            System.Array.Copy(src, start, result, 0, len);
            return result;
        }
    }
}
