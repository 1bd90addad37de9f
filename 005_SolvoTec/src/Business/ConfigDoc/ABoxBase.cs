/*
 * Holds one gateway's identity as found by a device search: its type, addresses, login, versions
 * and customer data. RefreshShowInfo fills the display fields DevTypeStr, VersionInfo and
 * CustomInfo from the raw ones. SoftVerArry gives the software version as three numbers for the
 * version checks in AboxInfo.
 */
using BasePublicLib.Data;
using System;

namespace SolvoTec.Business.ConfigDoc
{
    public class ABoxBase
    {
        public string LocalName { get; set; }
        public string Iccid { get; set; }
        public string DeviceType { get; set; }
        public string DevTypeStr { get; set; }
        public string WorkMode { get; set; }
        /// <summary>
        /// Write-only. "1", "2" and "3" each set WorkMode to a matching link type; any other value
        /// leaves WorkMode unchanged.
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
        public string DeviceID { get; set; }
        /// <summary>
        /// 设备硬件版本＋设备软件版本
        /// </summary>
        public string HardVersion { get; set; }
        public string SoftVersion { get; set; }
        /// <summary>
        /// Removes every "V" and splits on dots, so "V2.1.3" gives {2, 1, 3}. Fewer than three
        /// parts, or a part outside the ushort range, throws.
        /// </summary>
        public ushort[] SoftVerArry
        {
            get
            {
                var vers = SoftVersion.Replace("V", "").Split('.');
                ushort[] numbers = new ushort[3];
                for (int i = 0; i < 3; i++)
                {
                    numbers[i] = Convert.ToUInt16(vers[i]);
                }
                return numbers;
            }
        }
        public string VersionInfo { get; set; }
        /// <summary>
        /// 客户标识
        /// </summary>
        public string CustomInfo { get; set; }
        /// <summary>
        /// 客户编号码
        /// </summary>
        public string CustomerID { get; set; }
        /// <summary>
        /// 客户版本号
        /// </summary>
        public string CustomerVersion { get; set; }
        /// <summary>
        /// 是否是X-NET搜索上来的
        /// </summary>
        public bool IsXnetScan { get; set; }
        public Iotcard IotCardObj { get; set; }
        /// <summary>
        /// 刷新显示信息
        /// </summary>
        public void RefreshShowInfo()
        {
            // A device type that is missing from the map falls back to "ABox".
            if (ParamLoad.Init.DeviceTypeMap.ContainsKey(DeviceType)) DevTypeStr = ParamLoad.Init.DeviceTypeMap[DeviceType];
            else DevTypeStr = "ABox";

            var vinfo = SoftVersion.Split('.');
            VersionInfo = HardVersion + "/" + vinfo[0] + "." + vinfo[1] + "." + vinfo[2];

            CustomInfo = CustomerID;
        }
        /// <summary>
        /// 设备搜索的类型信息
        /// </summary>
        public string BoxType { get; set; }
    }
}
