using System.Collections.Generic;

namespace OnlineCheckClient
{
    public class OnlineResult
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public Dictionary<string, DeviceInfo> Content { get; set; }
        internal List<DeviceInfo> OnlineList { get; set; }
    }
}
