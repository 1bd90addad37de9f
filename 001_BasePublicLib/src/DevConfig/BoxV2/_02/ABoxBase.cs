/*
 * Holds a gateway's identity, work mode and version strings as plain properties; only
 * HmiWorkModeNum and SoftVerArry compute anything.
 */
using System;

namespace BasePublicLib.DevConfig.BoxV2._02
{
    public class ABoxBase
    {
        public string LocalName { get; set; }
        public string Iccid { get; set; }
        public string DeviceType { get; set; }
        public string DevTypeStr { get; set; }
        public string WorkMode { set; get; }
        /// <summary>
        /// Write-only: "1" sets WorkMode to 4G, "2" to WiFi and "3" to the wired label. Any other
        /// value leaves WorkMode unchanged.
        /// </summary>
        public string HmiWorkModeNum
        {
            set
            {
                if (value == "1")
                    WorkMode = "4G";
                else if (value == "2")
                    WorkMode = "WiFi";
                if (value == "3")
                    WorkMode = "有线";
            }
        }
        public string Priority { get; set; }
        public string DeviceIP { get; set; }
        public string Password { get; set; }
        public string DeviceID { set; get; }
        public string HardVersion { get; set; }
        public string SoftVersion { get; set; }
        /// <summary>
        /// Parses SoftVersion such as "V1.2.3" into {1, 2, 3} by removing V and converting the
        /// first three dot-separated parts. Fewer than three parts throws IndexOutOfRangeException,
        /// a null SoftVersion throws NullReferenceException, and a part above 65535 throws
        /// OverflowException.
        /// </summary>
        public UInt16[] SoftVerArry
        {
            get
            {
                string[] strsplit = SoftVersion.Replace("V", "").Split(new char[] { '.' });
                UInt16[] verarry = new UInt16[3];
                for (int i = 0; i < 3; i++)
                {
                    verarry[i] = Convert.ToUInt16(strsplit[i]);
                }
                return verarry;
            }
        }
        public string VersionInfo { get; set; }
        public string CustomInfo { get; set; }
        public string CustomerID { get; set; }
        public string CustomerVersion { get; set; }
        public bool IsXnetScan { get; set; }
        public string BoxType { get; set; }
    }
}
