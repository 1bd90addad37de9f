/*
 * Byte-block helpers of the device protocols: comparing a run of bytes in two buffers, and the
 * MD5 header that 2.0 gateways from V20201214 on expect in front of a written configuration.
 */
using System;
using System.Security.Cryptography;

namespace BoxUser.Business
{
    public static class ByteFormat
    {
        /// <summary>
        /// True when len bytes of a from aStart equal len bytes of b from bStart; false also when
        /// either buffer is too short.
        /// </summary>
        public static bool CompareBytes(byte[] a, int aStart, byte[] b, int bStart, int len)
        {
            if (a == null || b == null) return false;
            if (a.Length < aStart + len || b.Length < bStart + len) return false;
            for (int i = 0; i < len; i++)
            {
                if (a[aStart + i] != b[bStart + i]) return false;
            }
            return true;
        }

        /// <summary>
        /// The 16-byte MD5 of data followed by data itself.
        /// </summary>
        public static byte[] AddMd5Header(byte[] data)
        {
            byte[] hash;
            using (MD5 md5 = MD5.Create())
            {
                hash = md5.ComputeHash(data);
            }
            byte[] result = new byte[hash.Length + data.Length];
            Array.Copy(hash, 0, result, 0, hash.Length);
            Array.Copy(data, 0, result, hash.Length, data.Length);
            return result;
        }
    }
}
