/*
 * Byte helpers of this part: comparing the echoed header bytes of a device reply with the request.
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
    }
}
