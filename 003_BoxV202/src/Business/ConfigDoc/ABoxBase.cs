/*
 * Holds the identity, network and version fields of one gateway or HMI panel that answered a
 * network scan. The scanner fills the raw fields from the reply. For gateways it then calls
 * RefreshShowInfo, which derives the display fields DevTypeStr, VersionInfo and CustomInfo.
 * SoftVerArry parses SoftVersion into three numbers on each read, and the per-device config uses
 * these numbers to choose a version level.
 */
using System;

namespace BoxV2_02.Business.ConfigDoc
{
    public class ABoxBase
    {
        /// <summary>
        /// Abox设备设备本地名称
        /// </summary>
        public string LocalName { get; set; }

        public string Iccid { get; set; }

        /// <summary>
        /// Abox设备类型号(BOOT默认版本)
        /// </summary>
        public string DeviceType { get; set; }

        /// <summary>
        /// Abox设备设备类型名称
        /// </summary>
        public string DevTypeStr { get; set; }

        /// <summary>
        /// Abox设备工作模式
        /// </summary>
        public string WorkMode { get; set; }

        /// <summary>
        /// HMI工作模式编码
        /// </summary>
        public string HmiWorkModeNum
        {
            set
            {
                // The property is write-only and only sets WorkMode. The codes "1", "2" and "3"
                // map to 4G, WiFi and the wired label. Any other value leaves WorkMode unchanged.
                if (value == "1") WorkMode = "4G";
                else if (value == "2") WorkMode = "WiFi";
                if (value == "3") WorkMode = "有线";
            }
        }

        /// <summary>
        /// 链路优先级
        /// </summary>
        public string Priority { get; set; }

        /// <summary>
        /// 设备IP地址
        /// </summary>
        public string DeviceIP { get; set; }

        /// <summary>
        /// IOT云连接需要的密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 厂家设置的设备ID
        /// </summary>
        public string DeviceID { get; set; }

        /// <summary>
        /// 设备硬件版本
        /// </summary>
        public string HardVersion { get; set; }

        /// <summary>
        /// 设备软件版本
        /// </summary>
        public string SoftVersion { get; set; }

        /// <summary>
        /// 返回用数组表示的软件版本
        /// </summary>
        public UInt16[] SoftVerArry
        {
            get
            {
                // Every "V" is removed, then the text is split on dots, so "V2.0.15" gives {2, 0,
                // 15}. SoftVersion needs at least three numeric parts: fewer parts, or an empty or
                // non-numeric part, throws. Parts after the third are ignored. The array is
                // rebuilt on every read.
                string[] ver = SoftVersion.Replace("V", "").Split('.');
                UInt16[] result = new UInt16[3];
                for (int i = 0; i < 3; i++)
                {
                    result[i] = Convert.ToUInt16(ver[i]);
                }
                return result;
            }
        }

        /// <summary>
        /// 硬件和软件版本 组合
        /// </summary>
        public string VersionInfo { get; set; }

        /// <summary>
        /// 定制信息
        /// </summary>
        public string CustomInfo { get; set; }

        /// <summary>
        /// 设备定制ID
        /// </summary>
        public string CustomerID { get; set; }

        /// <summary>
        /// 定制设备的定制版本
        /// </summary>
        public string CustomerVersion { get; set; }

        /// <summary>
        /// 设备类型标记 1:ABox 2:HMI
        /// </summary>
        public string BoxType { get; set; }

        /// <summary>
        /// 设备扫描是否是XnetClient扫描到的
        /// </summary>
        public bool IsXnetScan { get; set; }

        /// <summary>
        /// IOT卡状态显示数据实体对象
        /// </summary>
        public Iotcard IotCardObj { get; set; }

        public void RefreshShowInfo()
        {
            // DevTypeStr falls back to "ABox" when DeviceType is not a key of the map.
            if (LoadParam.Init.DeviceTypeMap.ContainsKey(DeviceType)) DevTypeStr = LoadParam.Init.DeviceTypeMap[DeviceType];
            else DevTypeStr = "ABox";
            string[] ver = SoftVersion.Split('.');
            VersionInfo = HardVersion + "/" + ver[0] + "." + ver[1] + "." + ver[2];
            // The display column shows only CustomerID; CustomerVersion is not included.
            CustomInfo = CustomerID;
        }
    }
}
