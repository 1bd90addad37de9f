/*
 * Deep-copies an object through a JSON round trip and points the caller's reference at the new
 * instance.
 */
using Newtonsoft.Json;

namespace BoxV2_02.Business
{
    public class JsonHand
    {
        public static void CopyObj<T>(T source,ref T destination) where T : class
        {
            string json = JsonConvert.SerializeObject(source);
            destination = JsonConvert.DeserializeObject<T>(json);
        }
    }
}
