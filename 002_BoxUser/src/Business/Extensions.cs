/*
 * Small helpers: copy a slice of an array and write a whole byte array to a stream.
 */
using System.IO;

namespace BoxUser.Business
{
    /// <summary>
    /// 扩展方法类
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Copies count elements from start; a range past the array end throws.
        /// </summary>
        public static T[] sub<T>(this T[] arr, int start, int count)
        {
            T[] rtn = new T[count];
            for (int i = 0; i < count; i++)
            {
                rtn[i] = arr[start + i];
            }
            return rtn;
        }

        public static void writeAll(this Stream stream, byte[] byts)
        {
            stream.Write(byts, 0, byts.Length);
        }
    }
}
