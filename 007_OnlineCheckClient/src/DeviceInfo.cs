using System;

namespace OnlineCheckClient
{
    public class DeviceInfo
    {
        public string ID { get; set; }
        public string HexId { get; set; }
        public string Password { get; set; } = "";

        public int State { get; set; }
        public int Type { get; set; }
        public string KeepAlive { get; set; } = "";
        public string LoginIP { get; set; }


        public DateTime ConnectTime { get; set; }
        public string ConnectTimeRcdStr { get { return ConnectTime.ToString("yyyy-MM-dd HH:mm:ss"); } }

        public DateTime RecordTime { get; set; }

        public string RecordTimeRcdStr { get { return RecordTime.ToString("yyyy-MM-dd HH:mm:ss"); } }

        public DateTime LastOnTime { get; set; }

        public static DeviceInfo GetNoRecordInfo(string id)
        {
            return new DeviceInfo() { ID = id, State = 2 };
        }

        public static bool IsPeltaroId(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return false;
            if (value.Length != 17)
                return false;
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^A-F0-9]");
            return !regex.IsMatch(value);
        }
    }
}
