/*
 * Data holders for an online-device result: a result code plus a list of devices, each with ID,
 * password, an IsXnet flag and a protocol string.
 */
using System.Collections.Generic;

namespace ZenriFen.Business
{
    public class OnLineDevice
    {
        public string DeviceID { get; set; }

        public string Password { get; set; }

        public bool IsXnet { get; set; }

        public string Protocol { get; set; }
    }

    /// <summary>
    /// 返回结果信息
    /// </summary>
    public class ResultOnLine
    {
        /// <summary>
        /// Starts with an empty list, so OnLineList is non-null until reassigned.
        /// </summary>
        public ResultOnLine()
        {
            OnLineList = new List<OnLineDevice>();
        }
        /// <summary>
        /// 操作结果
        /// </summary>
        public OnLineCode ResultCode { get; set; }

        /// <summary>
        /// 返回数据
        /// </summary>
        public List<OnLineDevice> OnLineList { get; set; }
    }
}
