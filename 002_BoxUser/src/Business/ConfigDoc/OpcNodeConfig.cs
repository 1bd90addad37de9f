/*
 * Describes a gateway box and derives display and version values from its raw fields. ABoxBase
 * turns the SoftVersion text into three numbers and maps them to a DeviceVersion, which
 * RefreshShowInfo uses to pick the type label and to build the version text. AboxInfo21 is a
 * shared wrapper around one ABoxBase; it exposes the box's id and password and maps the same
 * numbers to a finer ABoxVersion.
 */
using System;

namespace BoxUser.Business.ConfigDoc
{
    public class ABoxBase
    {

        public string LocalName { get; set; }
        public string Iccid { get; set; }
        public string DeviceType { get; set; }
        public string DevTypeStr { get; set; }
        public string WorkMode { get; set; }
        /// <summary>
        /// Write-only: "1", "2" and "3" map to the work-mode text, and any other value leaves
        /// WorkMode unchanged.
        /// </summary>
        public string HmiWorkModeNum
        {
            set
            {
                if (value == "1") WorkMode = "4G";
                else if (value == "2") WorkMode = "WiFi";
                if (value == "3") WorkMode = "有线";
            }
        }
        public string Priority { get; set; }
        public string DeviceIP { get; set; }
        public string Password { get; set; }
        public string DeviceID { get; set; }
        public string HardVersion { get; set; }
        public string SoftVersion { get; set; }
        public ushort[] SoftVerArry
        {
            get
            {
                // Every V is removed and the first three dot-separated parts are converted, so
                // "V2.2.10000" gives [2, 2, 10000]. Fewer than three parts, non-numeric parts or
                // values above 65535 throw. The text is parsed again on each read.
                string[] verstr = this.SoftVersion.Replace("V", "").Split('.');
                ushort[] ret = new ushort[3];
                for (int n = 0; n < 3; n++)
                {
                    ret[n] = Convert.ToUInt16(verstr[n]);
                }
                return ret;
            }
        }

        public DeviceVersion ABoxDevType
        {
            get
            {
                // 2.2.10000 maps to the Aiot variant, any other 2.2.x to 2.2, any 2.3.x to 2.3,
                // and everything else to Other.
                if (SoftVerArry[0] == 2)
                {
                    if (SoftVerArry[1] == 2)
                    {
                        if (SoftVerArry[2] == 10000) return DeviceVersion.MQTT2_2_Aiot;
                        return DeviceVersion.MQTT2_2_0;
                    }
                    else if (SoftVerArry[1] == 3)
                    {
                        return DeviceVersion.MQTT2_3_0;
                    }
                }
                return DeviceVersion.Other;
            }
        }
        public string VersionInfo { get; set; }
        public string CustomInfo { get; set; }

        public string CustomerID { get; set; }

        public string CustomerVersion { get; set; }
        public bool IsXnetScan { get; set; }


        public Iotcard IotCardObj { get; set; }

        public void RefreshShowInfo()
        {
            // Known types take their label from the shared map, and the Aiot variant always gets
            // its own fixed label; unknown types show as ABox.
            if (BasePublicLib.Data.ParamLoad.Init.DeviceTypeMap.ContainsKey(DeviceType))
            {
                DevTypeStr = BasePublicLib.Data.ParamLoad.Init.DeviceTypeMap[DeviceType];
                if (ABoxDevType == DeviceVersion.MQTT2_2_Aiot)
                {
                    DevTypeStr = "TEG-N10-5G";
                }
            }
            else DevTypeStr = "ABox";
            string[] softstr = SoftVersion.Split('.');
            VersionInfo = HardVersion + "/" + softstr[0] + "." + softstr[1] + "." + softstr[2];
            CustomInfo = CustomerID;
        }


        public string BoxType { get; set; }
    }

    public class AboxInfo21
    {
        private static AboxInfo21 _init;
        public static AboxInfo21 Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new AboxInfo21();
                }
                return _init;
            }
            set
            {
                _init = value;
            }
        }
        public string LocalName { get; set; }
        /// <summary>
        /// Both read through Basinfo, which must be set first.
        /// </summary>
        public string DeviceID { get { return Basinfo.DeviceID; } }
        public string DevPassWord { get { return Basinfo.Password; } }
        public ABoxVersion VersionInfo
        {
            get
            {
                if (Basinfo.SoftVerArry[0] == 2)
                {
                    if (Basinfo.SoftVerArry[1] == 0)
                    {
                        // 2.0 builds up to 19 map to MQTT2_0_10 and builds from 20 on map to
                        // MQTT2_0_20, so 2.0.19 and 2.0.20 fall on opposite sides.
                        if (Basinfo.SoftVerArry[2] <= 19) return ABoxVersion.MQTT2_0_10;
                        return ABoxVersion.MQTT2_0_20;
                    }
                    else if (Basinfo.SoftVerArry[1] == 1)
                    {
                        return ABoxVersion.MQTT2_1_0;
                    }
                    else if (Basinfo.SoftVerArry[1] == 2)
                    {
                        if (Basinfo.SoftVerArry[2] == 10000) return ABoxVersion.MQTT2_2_Aiot;
                        return ABoxVersion.MQTT2_2_0;
                    }
                    else if (Basinfo.SoftVerArry[1] == 3)
                    {
                        return ABoxVersion.MQTT2_3_0;
                    }
                }
                return ABoxVersion.Other;
            }
        }


        public ABoxBase Basinfo { get; set; }
    }
}
