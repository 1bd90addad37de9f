/*
 * Enumerations shared across the program for log severity and data quality codes.
 */
using System.Windows;

namespace ZenriFen
{
    //日志级别
    public enum LogType {
        /// <summary>
        /// Severity rises from DEBUG at 1 to FATAL at 5.
        /// </summary>
        DEBUG = 1, INFO = 2, WARN = 3, ERROR = 4, FATAL = 5
    }

    public enum OpcQos
    {
        Good = 192,
        Bad = 0,
        Error = 4,
        /// <summary>
        /// 网络未连接
        /// </summary>
        NotConnect = 8,
        /// <summary>
        /// 设备故障
        /// </summary>
        DeviceBad = 0x0c,
        OutRange = 84
    }
}
