/*
 * Result objects that carry a success flag, an error type and a message; the generic form also
 * carries typed Content.
 */
namespace BasePublicLib.Comm
{
    public class ModbusResult
    {
        public bool IsSuccess { get; set; }
        public ModbusErrorType ErrorCode { get; set; }
        public string Message { get; set; }
    }
    public class ModbusResult<T> : ModbusResult
    {
        public T Content { get; set; }
    }
}
