/*
 * Deep-copies an object by serializing it to JSON with Newtonsoft.Json and deserializing a new
 * instance into destination.
 */
using Newtonsoft.Json;

namespace SolvoTec.Business
{
    /// <summary>
    /// JSON对象化工具类
    /// </summary>
    public class JsonHand
    {
        #region 公开方法------

        /// <summary>
        /// 任意类型对象的深拷贝
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        public static void CopyObj<T>(T source, ref T destination) where T : class
        {
            // Only state the serializer writes and reads back survives the copy, and a null source
            // leaves destination null.
            string jsonstr = JsonConvert.SerializeObject(source);
            destination = JsonConvert.DeserializeObject<T>(jsonstr);
        }

        #endregion
    }
}
