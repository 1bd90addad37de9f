/*
 * The one version level the documents and pages compare. It counts on the ABoxVersion scale
 * (Old23 = 2 ... MQTT2_0_20 = 12, MQTT2_1_0 = 13, MQTT2_2_0 = 14, MQTT2_3_0 = 15), and every
 * version flag the pages test (plain numbers, ABoxVersion and the named thresholds below) turns
 * into it, so a test such as "VersionInfo >= 13" or "VersionInfo >= ABoxVersion.MQTT2_3_0" reads
 * the same level.
 */
using System;

namespace BoxV2_02.Business
{
    public struct VersionInfo : IEquatable<VersionInfo>
    {
        private readonly int level;

        public VersionInfo(int level)
        {
            this.level = level;
        }

        /// <summary>
        /// 2.0 gateways from the 2019-08-30 firmware on (ALi thing model).
        /// </summary>
        public static readonly VersionInfo V20190830 = ABoxVersion.MQTT2_0_20;
        /// <summary>
        /// 2.0 gateways from the 2020-12-14 firmware on (MD5 header on written data).
        /// </summary>
        public static readonly VersionInfo V20201214 = ABoxVersion.MQTT2_1_0;

        public static implicit operator VersionInfo(int level) { return new VersionInfo(level); }
        public static implicit operator VersionInfo(ABoxVersion v) { return new VersionInfo((int)v); }
        public static implicit operator VersionInfo(DevVersion v) { return new VersionInfo((int)v); }
        public static implicit operator VersionInfo(Ver_Enum v) { return new VersionInfo((int)v); }
        public static implicit operator VersionInfo(EnumABoxVersion2 v) { return new VersionInfo((int)v); }
        public static implicit operator VersionInfo(DeviceVersion v) { return new VersionInfo((int)v); }
        public static implicit operator VersionInfo(BoxV2_02.Version v) { return new VersionInfo((int)v); }
        public static implicit operator VersionInfo(GlbObj.VersionType v) { return new VersionInfo((int)v); }
        public static implicit operator VersionInfo(GlbObj.EVersonInfo v) { return new VersionInfo((int)v); }
        public static implicit operator VersionInfo(GlbObj.EnumVersionInfo v) { return new VersionInfo((int)v); }
        public static explicit operator int(VersionInfo v) { return v.level; }

        public static bool operator ==(VersionInfo a, VersionInfo b) { return a.level == b.level; }
        public static bool operator !=(VersionInfo a, VersionInfo b) { return a.level != b.level; }
        public static bool operator <(VersionInfo a, VersionInfo b) { return a.level < b.level; }
        public static bool operator >(VersionInfo a, VersionInfo b) { return a.level > b.level; }
        public static bool operator <=(VersionInfo a, VersionInfo b) { return a.level <= b.level; }
        public static bool operator >=(VersionInfo a, VersionInfo b) { return a.level >= b.level; }

        public bool Equals(VersionInfo other) { return level == other.level; }
        public override bool Equals(object obj) { return obj is VersionInfo && Equals((VersionInfo)obj); }
        public override int GetHashCode() { return level; }
    }

    /// <summary>
    /// 2.0 gateway firmware from which the DNS settings exist.
    /// </summary>
    public enum DevVersion
    {
        V1_13 = ABoxVersion.MQTT2_1_0
    }

    /// <summary>
    /// Firmware from which the 2.1 data page shows the ALi node.
    /// </summary>
    public enum Ver_Enum
    {
        Ver_190_V1_02 = ABoxVersion.MQTT2_1_0
    }

    /// <summary>
    /// Firmware from which the add-device windows no longer offer templates for service type 10.
    /// </summary>
    public enum EnumABoxVersion2
    {
        V23_VersionFlag = ABoxVersion.MQTT2_3_0
    }

    /// <summary>
    /// Firmware from which the 2022 data page shows the ALi node for service type 10.
    /// </summary>
    public enum DeviceVersion
    {
        V15 = ABoxVersion.MQTT2_3_0
    }
}

namespace BoxV2_02
{
    /// <summary>
    /// Firmware 3.0.0, the level from which the serial-device window offers no templates for
    /// service type 10 (pages name it as Version.V3_0_0).
    /// </summary>
    public enum Version
    {
        V3_0_0 = 0x12
    }
}
