/*
 * Reports an operation's outcome. TcpCom.ModbusError fills IsSuccess, ErrorCode and Message, and
 * Result<T> adds a Content value.
 */
using ErrorType = BasePublicLib.Comm.ModbusErrorType;

namespace BoxV2_02_Aiot.Business
{
    /// <summary>
    /// 操作结果
    /// </summary>
    public class Result
    {
        public bool IsSuccess { get; set; }
        public ErrorType ErrorCode { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// 带内容的操作结果
    /// </summary>
    public class Result<T> : Result
    {
        public T Content { get; set; }
    }
}
