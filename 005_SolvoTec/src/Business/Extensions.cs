/*
 * Array and stream helpers. sub copies count elements starting at start, so {1,2,3,4}.sub(1,2)
 * gives {2,3}, and writeAll writes a whole array.
 */
using System.IO;

namespace SolvoTec.Business
{
    public static class Extensions
    {
        /// <summary>
        /// 裁剪数组
        /// </summary>
        /// <param name="start">起始位置(包含)</param>
        /// <param name="count">元素数量</param>

        public static T[] sub<T>(this T[] arr, int start, int count)
        {
            T[] ar = new T[count];

            for (int i = 0; i < count; i++)
            {
                // Reading past the end of arr throws IndexOutOfRangeException, and a count of 0
                // returns an empty array.
                ar[i] = arr[start + i];
            }

            return ar;

        }
        public static void writeAll(this Stream stream, byte[] byts)
        {
            stream.Write(byts, 0, byts.Length);
        }
    }
}
