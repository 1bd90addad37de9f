/*
 * Exchanges coil and register values with a controller over Modbus TCP on one socket, addressing
 * them either by XNetType area plus int address or by a plain Modbus address. Connect must succeed
 * first, because every path checks ComSocket.Connected before sending. Each public call validates
 * with the XNetType overload of GeneralErrorCheck and asks XNetToModbus for a Modbus address. A
 * result of 0xFFFF sends it to the private XNetType-framed helpers; any other value sends it to
 * the Modbus-framed helpers, which validate again with the stricter ModbusObjType overload. All
 * helpers share one send-then-receive step under ComObjLock, tagged with a fresh SerialNum, and
 * report outcomes through Result objects instead of throwing.
 */
using BasePublicLib.Comm;
using System;
using ErrorType = BasePublicLib.Comm.ModbusErrorType;
using System.Linq;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.Net;

namespace BoxV2_02_Aiot.Business
{
    /// <summary>
    /// Each instance owns one socket. Connect builds a new socket on every call and Dispose
    /// closes it, so all traffic for one controller address goes through a single instance.
    /// </summary>
    public class PeltaroMTcp
    {
        /// <summary>
        /// plc通信IP
        /// </summary>
        public string DeviceIP { get; set; }

        /// <summary>
        /// PLC通信端口
        /// </summary>
        private int Port { get; set; }

        private int _recivetimeout;
        /// <summary>
        /// 连接超时时间
        /// </summary>
        public int ReciveTimeout
        {
            get { return _recivetimeout; }

            set
            {
                // On a live socket the new timeout applies at once. Before Connect the socket is
                // null, so only the field is stored, and Connect later copies it onto the new
                // socket. Exceptions from the socket are swallowed so that the stored value always
                // changes.
                try
                {
                    if (ComSocket != null) ComSocket.ReceiveTimeout = value;
                }
                catch { }
                _recivetimeout = value;
            }
        }

        /// <summary>
        /// Plc站号
        /// </summary>
        public byte Station { get; set; }

        //tcp通信套接字
        private Socket ComSocket { get; set; }

        //通信锁定对象，不容许多线程同时访问socket对象
        private object ComObjLock { get; set; }

        /// <summary>
        /// Backing field for SerialNum. It starts at zero, so the first request carries ID 1.
        /// </summary>
        private ushort _serialnum;
        /// <summary>
        /// 通信序列号
        /// </summary>
        private ushort SerialNum
        {
            get
            {
                // The getter wraps before incrementing, so IDs run from 1 to 60001: at 60000 it
                // returns 60001, and on the next read it resets to 0 and returns 1. Every read
                // uses up an ID, so a request must read it once and keep the value to compare
                // against the reply.
                if (_serialnum > 60000) _serialnum = 0;
                _serialnum++;
                return _serialnum;
            }
            set { _serialnum = value; }
        }


        /// <summary>
        /// 初始化Plc通信IP以及服务器端口号
        /// </summary>
        /// <param name="deviceip"></param>
        public PeltaroMTcp(string deviceip)
        {
            DeviceIP = deviceip;
            // Port has a private setter, so 502 is the only port this class connects to.
            Port = 502;
            // This runs through the ReciveTimeout setter while ComSocket is still null, so only
            // the field is set here.
            ReciveTimeout = 2000;
            // Station is passed to TcpCom only when a Modbus-framed request is built; the
            // XNetType-framed requests are built without it.
            Station = 0x01;
            // The lock is created once and never replaced, so every call on this instance
            // serializes on the same object.
            ComObjLock = new object();
        }

        /// <summary>
        /// 通信对象销毁
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Disconnect throws when Connect never ran (ComSocket is null) or when the socket
                // is already down. The empty catch lets Dispose be called in any state.
                ComSocket.Disconnect(false);
            }
            catch { }
            if (ComSocket != null)
                ComSocket.Close();
        }


        /// <summary>
        /// 连接通信对象
        /// </summary>
        /// <returns></returns>
        public Result Connect()
        {
            // Every outcome comes back in the Result, including a timeout or a malformed DeviceIP,
            // because exceptions are caught below.
            Result res = new Result();
            try
            {
                //Step1. 创建通信套接字以及服务器通信端口
                if (ComSocket != null)
                    ComSocket.Close();
                ComSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint devicePort = new IPEndPoint(IPAddress.Parse(DeviceIP), Port);


                //Step2. 通信操作
                IAsyncResult asyncResult = ComSocket.BeginConnect(devicePort, null, null);
                // The wait is fixed at 2000 ms and does not depend on ReciveTimeout. On a timeout
                // the exception below is caught and returned as a failed Result carrying its
                // message.
                bool success = asyncResult.AsyncWaitHandle.WaitOne(2000);
                if (!success) { ComSocket.Close(); throw new Exception("连接服务器超时，未连接到指定服务器"); }
                ComSocket.EndConnect(asyncResult);

                // This is set only after the connect attempt, so every later Receive on this
                // socket is bounded by ReciveTimeout, which defaults to 2000 ms.
                ComSocket.ReceiveTimeout = ReciveTimeout;

                res.IsSuccess = true;
                res.ErrorCode = ErrorType.Succed;
                res.Message = "成功";
                return res;
            }
            catch (Exception ex)
            {
                // IPAddress.Parse failures for a malformed DeviceIP also land here, so the caller
                // gets the parser's message.
                res.IsSuccess = false;
                res.ErrorCode = ErrorType.TcpConnectError;
                res.Message = ex.Message;
                return res;
            }
        }


        #region 私有辅助函数

        /// <summary>
        /// 通用Plc通信条件验证---信捷
        /// </summary>
        /// <param name="regaddr"></param>
        /// <param name="objnum"></param>
        /// <param name="isreg">读写对象是否是寄存器</param>
        /// <returns></returns>
        private Result GeneralErrorCheck(XNetType mobjtype, int regaddr, int objnum, bool isreg)
        {
            // The checks run in order: connection first, then count, then whether mobjtype's
            // numeric value fits the operation. The first failure returns with IsSuccess false.
            // Unlike the ModbusObjType overload, this one does not check the address.
            Result result = new Result();

            try
            {
                //判断连接的算了
                if (ComSocket == null || ComSocket.Connected == false)
                {
                    result.ErrorCode = ErrorType.NotConnect;
                    result.Message = "通信套接字已经断开连接！";
                    return result;
                }

                //判断通信对象类型数量
                int maxnum = 120;  //寄存器方式
                // Bits are capped at 120*16 = 1920 and registers at 120. For example, a count of
                // 0, or 121 registers, fails with ObjNumError.
                if (!isreg) maxnum = 120 * 16;  //线圈或离散输入方式
                if (1 > objnum || objnum > maxnum)
                {
                    result.ErrorCode = ErrorType.ObjNumError;
                    result.Message = "通信对象的数量错误，正常取值范围1-120个寄存器，或1-1920个线圈";
                    return result;
                }

                //判断通信对象类型
                if (isreg && (int)mobjtype < (int)XNetType.D)
                {
                    result.ErrorCode = ErrorType.TypeError;
                    result.Message = "通信对象的类型错误！";
                    return result;
                }

                // XNetType values of 128 and above count as register areas, and values below 128
                // count as bit areas. A register request with a bit type, or the reverse, gets
                // TypeError.
                if (!isreg && ((int)mobjtype >= (int)XNetType.D))
                {
                    result.ErrorCode = ErrorType.TypeError;
                    result.Message = "通信对象的类型错误！";
                    return result;
                }

            }
            catch (Exception e)
            {
                // An exception inside the checks, such as one from reading Connected, is reported
                // as UnKnown rather than thrown.
                result.ErrorCode = ErrorType.UnKnown;
                result.Message = e.Message;
                return result;
            }
            // This line is reached only when no check failed.
            result.IsSuccess = true;
            return result;
        }

        #endregion


        #region Bit操作


        /// <summary>
        /// 读Modbus-TCP相关线圈
        /// </summary>
        /// <param name="mobjtype"></param>
        /// <param name="startaddr"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private Result<bool[]> ReadCoil(XNetType mobjtype, int startaddr, ushort length)
        {
            // BitRead uses this fallback when XNetBitConvert returns 0xFFFF. TcpCom builds the
            // request from the XNetType itself, and the reply is parsed exactly like a Modbus coil
            // read.
            Result<bool[]> result = new Result<bool[]>();

            try
            {
                // Read SerialNum once and keep the value. A second read would advance the counter,
                // and the reply could then never match.
                ushort serstinnum = SerialNum;
                byte[] sendbuffer = TcpCom.CreateReadHeader(mobjtype, serstinnum, startaddr, length);
                //重要临界区域段,保证同时只有一个线程访问Socket套接字通信对象
                byte[] recivebuffer;
                // Send and receive stay in one locked block so that a reply can't be consumed by
                // another thread's request on the same socket.
                lock (ComObjLock)
                {
                    ComSocket.Send(sendbuffer);
                    recivebuffer = TcpCom.ReciveModbusData(ComSocket);
                }
                //通信序列号验证
                ushort serstoutnum = (ushort)(recivebuffer[0] * 256 + recivebuffer[1]);
                // Bytes 0 and 1 of the reply hold the transaction ID, high byte first. For
                // example, 0x01,0x2C gives 300, which must equal the ID that was sent.
                if (serstoutnum != serstinnum)
                {
                    result.ErrorCode = ErrorType.ComIdError;
                    result.Message = "通信回复的序列号不一致";
                    return result;
                }
                //功能码和异常码验证
                if (sendbuffer[7] != recivebuffer[7])
                {
                    // A Modbus exception reply returns the function code with its high bit set.
                    // Any mismatch at byte 7 is therefore treated as an exception, and ModbusError
                    // turns the exception code in byte 8 into the Result.
                    TcpCom.ModbusError(result, recivebuffer[8]);
                    return result;
                }
                //读取到的数据个数验证
                int bytenum = 9 + recivebuffer[8];
                // A normal read reply is 7 header bytes, the function code and a byte count,
                // followed by that many data bytes. For example, 3 data bytes must give a 12-byte
                // reply; anything else is FormatError.
                if (bytenum != recivebuffer.Length)
                {
                    result.ErrorCode = ErrorType.FormatError;
                    result.Message = "未知报文格式";
                    return result;
                }
                //返回数据解析
                bool[] resbit = new bool[length];
                // Bits are packed least significant first: bit i sits in data byte i/8 at position
                // i%8. For example, i = 10 reads bit 2 of reply byte 9+1 = 10.
                for (int i = 0; i < length; i++)
                {
                    int ibyte = i / 8;
                    int ibit = i % 8;
                    resbit[i] = Convert.ToBoolean(recivebuffer[9 + ibyte] >> ibit & 1);
                }

                //成功结果返回
                result.IsSuccess = true;
                result.ErrorCode = ErrorType.Succed;
                result.Message = "成功";
                result.Content = resbit;
                return result;

            }
            catch (Exception e)
            {
                // A reply too short for the indexes used above throws, and that exception ends up
                // here as UnKnown.
                result.ErrorCode = ErrorType.UnKnown;
                result.Message = e.Message;
                return result;
            }
        }

        /// <summary>
        /// 写Modbus-TCP相关线圈
        /// </summary>
        /// <param name="mobjtype"></param>
        /// <param name="startaddr"></param>
        /// <param name="writebit"></param>
        /// <returns></returns>
        private Result WriteCoil(XNetType mobjtype, int startaddr, bool[] writebit)
        {
            // BitWrite uses this fallback when XNetBitConvert returns 0xFFFF; the request is
            // framed by TcpCom from the XNetType.
            Result result = new Result();

            try
            {
                //生成要写入的字节
                byte[] writebytes = new byte[(writebit.Length + 7) / 8];
                // Bits are packed least significant first into (n+7)/8 bytes. For example,
                // {true,false,true} becomes a single byte 1+4 = 0x05. Each bit is added only once,
                // so += works as a bitwise OR.
                int ibyte = 0, ibit = 0;
                for (int i = 0; i < writebit.Length; i++)
                {
                    ibyte = i / 8;
                    ibit = i % 8;
                    if (writebit[i]) writebytes[ibyte] += (byte)Math.Pow(2, ibit);
                }

                ushort serstinnum = SerialNum;
                // The count sent is the number of bits, not the number of packed bytes.
                byte[] sendbuffer = TcpCom.CreateWriteHeader(mobjtype, serstinnum, startaddr, (ushort)writebit.Length, writebytes);

                //重要临界区域段,保证同时只有一个线程访问Socket套接字通信对象
                byte[] recivebuffer;
                lock (ComObjLock)
                {
                    ComSocket.Send(sendbuffer);
                    recivebuffer = TcpCom.ReciveModbusData(ComSocket);
                }

                //通信序列号验证
                ushort serstoutnum = (ushort)(recivebuffer[0] * 256 + recivebuffer[1]);
                if (serstoutnum != serstinnum)
                {
                    result.ErrorCode = ErrorType.ComIdError;
                    result.Message = "通信回复的序列号不一致";
                    return result;
                }

                //功能码和异常码验证
                if (sendbuffer[7] != recivebuffer[7])
                {
                    // The same exception test as the reads: a changed function code means byte 8
                    // carries the device's exception code.
                    TcpCom.ModbusError(result, recivebuffer[8]);
                    return result;
                }

                //成功结果返回
                result.IsSuccess = true;
                // A write reply carries no data to check, so a matching ID and function code count
                // as success.
                result.ErrorCode = ErrorType.Succed;
                result.Message = "成功";
                return result;
            }
            catch (Exception e)
            {
                result.ErrorCode = ErrorType.UnKnown;
                result.Message = e.Message;
                return result;
            }
        }

        /// <summary>
        /// RegRead_Byte uses this fallback when XNetRegConvert returns 0xFFFF. length is a register
        /// count, and Content holds the raw data bytes exactly as received.
        /// </summary>
        private Result<byte[]> ReadRegsByte(XNetType mobjtype, int startaddr, ushort length)
        {
            Result<byte[]> result = new Result<byte[]>();

            try
            {
                ushort serstinnum = SerialNum;
                // XNetType framing again: TcpCom receives the area type instead of a function code
                // and station.
                byte[] sendbuffer = TcpCom.CreateReadHeader(mobjtype, serstinnum, startaddr, length);
                //重要临界区域段,保证同时只有一个线程访问Socket套接字通信对象
                byte[] recivebuffer;
                lock (ComObjLock)
                {
                    ComSocket.Send(sendbuffer);
                    recivebuffer = TcpCom.ReciveModbusData(ComSocket);
                }

                //通信序列号验证
                ushort serstoutnum = (ushort)(recivebuffer[0] * 256 + recivebuffer[1]);
                if (serstoutnum != serstinnum)
                {
                    result.ErrorCode = ErrorType.ComIdError;
                    result.Message = "通信回复的序列号不一致";
                    return result;
                }
                //功能码和异常码验证
                if (sendbuffer[7] != recivebuffer[7])
                {
                    TcpCom.ModbusError(result, recivebuffer[8]);
                    return result;
                }
                //读取到的数据个数验证
                int bytenum = 9 + recivebuffer[8];
                // The declared byte count must account for the whole reply, for example 2
                // registers giving 9+4 = 13 bytes.
                if (bytenum != recivebuffer.Length)
                {
                    result.ErrorCode = ErrorType.FormatError;
                    result.Message = "未知报文格式";
                    return result;
                }

                //成功结果返回
                result.IsSuccess = true;
                result.ErrorCode = ErrorType.Succed;
                result.Message = "成功";
                // Content is copied from just after the 9-byte header, for exactly the byte count
                // the reply declared.
                result.Content = recivebuffer.Skip(9).Take(recivebuffer[8]).ToArray();
                return result;

            }
            catch (Exception e)
            {
                result.ErrorCode = ErrorType.UnKnown;
                result.Message = e.Message;
                return result;
            }
        }

        /// <summary>
        /// RegWrite_Byte uses this fallback when XNetRegConvert returns 0xFFFF.
        /// </summary>
        private Result WriteRegsByte(XNetType mobjtype, int startaddr, byte[] writebytes)
        {
            Result result = new Result();

            try
            {
                // RegWrite_Byte has already made the buffer even, so here the same array usually
                // comes back unchanged. For a direct odd input, 5 bytes become 6 and the register
                // count below becomes 3.
                writebytes = BytesQuRou(writebytes);
                ushort writentns = (ushort)(writebytes.Length / 2);

                ushort serstinnum = SerialNum;
                byte[] sendbuffer = TcpCom.CreateWriteHeader(mobjtype, serstinnum, startaddr, writentns, writebytes);
                //重要临界区域段,保证同时只有一个线程访问Socket套接字通信对象
                byte[] recivebuffer;
                lock (ComObjLock)
                {
                    ComSocket.Send(sendbuffer);
                    recivebuffer = TcpCom.ReciveModbusData(ComSocket);
                }

                //通信序列号验证
                ushort serstoutnum = (ushort)(recivebuffer[0] * 256 + recivebuffer[1]);
                if (serstoutnum != serstinnum)
                {
                    result.ErrorCode = ErrorType.ComIdError;
                    result.Message = "通信回复的序列号不一致";
                    return result;
                }

                //功能码和异常码验证
                if (sendbuffer[7] != recivebuffer[7])
                {
                    TcpCom.ModbusError(result, recivebuffer[8]);
                    return result;
                }

                //成功结果返回
                result.IsSuccess = true;
                result.ErrorCode = ErrorType.Succed;
                result.Message = "成功";
                return result;
            }
            catch (Exception e)
            {
                result.ErrorCode = ErrorType.UnKnown;
                result.Message = e.Message;
                return result;
            }
        }

        #endregion

        #region 公开方法------modbus读写-----

        /// <summary>
        /// 读Modbus-TCP相关线圈
        /// </summary>
        /// <param name="mobjtype"></param>
        /// <param name="startaddr"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private Result<bool[]> ReadCoil(ModbusObjType mobjtype, ushort startaddr, ushort length)
        {
            // This Modbus-framed coil read receives a translated address. It revalidates with the
            // ModbusObjType overload, which also rejects address 0 and ranges that end past 65535.
            Result<bool[]> result = new Result<bool[]>();

            //常规性的校验
            Result generalcheck = GeneralErrorCheck(mobjtype, startaddr, length, false);
            if (!generalcheck.IsSuccess)
            {
                result.ErrorCode = generalcheck.ErrorCode;
                result.Message = generalcheck.Message;
                return result;
            }

            try
            {
                byte funcode = 0x01;
                // Modbus function 0x01 reads coils and 0x02 reads discrete inputs (InCoil); every
                // other type keeps 0x01.
                if (mobjtype == ModbusObjType.InCoil) funcode = 0x02;

                ushort serstinnum = SerialNum;
                // Unlike the XNetType framing, this request carries Station as the unit
                // identifier.
                byte[] sendbuffer = TcpCom.CreateReadHeader(serstinnum, Station, startaddr, length,funcode);
                //重要临界区域段,保证同时只有一个线程访问Socket套接字通信对象
                byte[] recivebuffer;
                lock (ComObjLock)
                {
                    ComSocket.Send(sendbuffer);
                    recivebuffer = TcpCom.ReciveModbusData(ComSocket);
                }

                //通信序列号验证
                ushort serstoutnum = (ushort)(recivebuffer[0] * 256 + recivebuffer[1]);
                if (serstoutnum != serstinnum)
                {
                    result.ErrorCode = ErrorType.ComIdError;
                    result.Message = "通信回复的序列号不一致";
                    return result;
                }
                //功能码和异常码验证
                if (sendbuffer[7] != recivebuffer[7])
                {
                    TcpCom.ModbusError(result, recivebuffer[8]);
                    return result;
                }
                //读取到的数据个数验证
                int bytenum = 9 + recivebuffer[8];
                // The length is checked the same way as in the XNetType read: 9 header bytes plus
                // the declared count must equal the reply length.
                if (bytenum != recivebuffer.Length)
                {
                    result.ErrorCode = ErrorType.FormatError;
                    result.Message = "未知报文格式";
                    return result;
                }
                //返回数据解析
                bool[] resbit = new bool[length];
                for (int i = 0; i < length; i++)
                {
                    int ibyte = i / 8;
                    int ibit = i % 8;
                    // Bit i comes from reply byte 9 + i/8, least significant bit first. For
                    // example, i = 7 reads the top bit of the first data byte.
                    resbit[i] = Convert.ToBoolean(recivebuffer[9 + ibyte] >> ibit & 1);
                }

                //成功结果返回
                result.IsSuccess = true;
                result.ErrorCode = ErrorType.Succed;
                result.Message = "成功";
                result.Content = resbit;
                return result;

            }
            catch (Exception e)
            {
                result.ErrorCode = ErrorType.UnKnown;
                result.Message = e.Message;
                return result;
            }
        }

        /// <summary>
        /// 写Modbus-TCP相关线圈
        /// </summary>
        /// <param name="startaddr"></param>
        /// <param name="writebit"></param>
        /// <returns></returns>
        private Result WriteCoil(ushort startaddr, bool[] writebit)
        {
            Result result = new Result();

            //参数的校验
            if (writebit == null)
            {
                // Null is rejected before GeneralErrorCheck reads writebit.Length.
                result.ErrorCode = ErrorType.ParamIsNull;
                result.Message = "参数不能为空";
                return result;
            }

            //常规性的校验
            Result generalcheck = GeneralErrorCheck(ModbusObjType.Coil, startaddr, writebit.Length, false);
            // The type is always Coil, so this path never writes to discrete inputs.
            if (!generalcheck.IsSuccess) return generalcheck;

            try
            {
                //生成要写入的字节
                byte[] writebytes = new byte[(writebit.Length + 7) / 8];
                int ibyte = 0, ibit = 0;
                for (int i = 0; i < writebit.Length; i++)
                {
                    ibyte = i / 8;
                    ibit = i % 8;
                    // This uses the same least-significant-first packing as the XNetType write.
                    // For example, 9 bits need 2 bytes, and bit 8 becomes 0x01 in the second byte.
                    if (writebit[i]) writebytes[ibyte] += (byte)Math.Pow(2, ibit);
                }

                ushort serstinnum = SerialNum;
                // Function 15 is Modbus Write Multiple Coils: the count is in bits and the payload
                // is the packed bytes.
                byte[] sendbuffer = TcpCom.CreateWriteHeader(serstinnum, Station, startaddr, 15, (ushort)writebit.Length, writebytes);

                //重要临界区域段,保证同时只有一个线程访问Socket套接字通信对象
                byte[] recivebuffer;
                lock (ComObjLock)
                {
                    ComSocket.Send(sendbuffer);
                    recivebuffer = TcpCom.ReciveModbusData(ComSocket);
                }

                //通信序列号验证
                ushort serstoutnum = (ushort)(recivebuffer[0] * 256 + recivebuffer[1]);
                if (serstoutnum != serstinnum)
                {
                    result.ErrorCode = ErrorType.ComIdError;
                    result.Message = "通信回复的序列号不一致";
                    return result;
                }

                //功能码和异常码验证
                if (sendbuffer[7] != recivebuffer[7])
                {
                    TcpCom.ModbusError(result, recivebuffer[8]);
                    return result;
                }


                //成功结果返回
                result.IsSuccess = true;
                result.ErrorCode = ErrorType.Succed;
                result.Message = "成功";
                return result;
            }
            catch (Exception e)
            {
                result.ErrorCode = ErrorType.UnKnown;
                result.Message = e.Message;
                return result;
            }
        }

        /// <summary>
        /// 读 Modbus-TCP相关寄存器
        /// </summary>
        /// <param name="mobjtype"></param>
        /// <param name="startaddr"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private Result<byte[]> ReadRegsByte(ModbusObjType mobjtype, ushort startaddr, ushort length)
        {
            Result<byte[]> result = new Result<byte[]>();

            //常规性的校验
            Result generalcheck = GeneralErrorCheck(mobjtype, startaddr, length, true);
            // Reads of registers accept only Reg or InReg, as enforced by the type check in the
            // Modbus overload.
            if (!generalcheck.IsSuccess)
            {
                result.ErrorCode = generalcheck.ErrorCode;
                result.Message = generalcheck.Message;
                return result;
            }

            try
            {
                ushort serstinnum = SerialNum;
                byte funcode = 0x03;
                // Function 0x03 reads holding registers and 0x04 reads input registers (InReg).
                if (mobjtype == ModbusObjType.InReg) funcode = 0x04;

                byte[] sendbuffer = TcpCom.CreateReadHeader(serstinnum, Station, startaddr, length, funcode);
                //重要临界区域段,保证同时只有一个线程访问Socket套接字通信对象
                byte[] recivebuffer;
                lock (ComObjLock)
                {
                    ComSocket.Send(sendbuffer);
                    recivebuffer = TcpCom.ReciveModbusData(ComSocket);
                }

                //通信序列号验证
                ushort serstoutnum = (ushort)(recivebuffer[0] * 256 + recivebuffer[1]);
                if (serstoutnum != serstinnum)
                {
                    result.ErrorCode = ErrorType.ComIdError;
                    result.Message = "通信回复的序列号不一致";
                    return result;
                }
                //功能码和异常码验证
                if (sendbuffer[7] != recivebuffer[7])
                {
                    TcpCom.ModbusError(result, recivebuffer[8]);
                    return result;
                }
                //读取到的数据个数验证
                int bytenum = 9 + recivebuffer[8];
                if (bytenum != recivebuffer.Length)
                {
                    result.ErrorCode = ErrorType.FormatError;
                    result.Message = "未知报文格式";
                    return result;
                }

                //成功结果返回
                result.IsSuccess = true;
                result.ErrorCode = ErrorType.Succed;
                result.Message = "成功";
                // Returns the data bytes high byte first per register, as sent; the typed readers
                // below do any conversion.
                result.Content = recivebuffer.Skip(9).Take(recivebuffer[8]).ToArray();
                return result;

            }
            catch (Exception e)
            {
                result.ErrorCode = ErrorType.UnKnown;
                result.Message = e.Message;
                return result;
            }
        }

        /// <summary>
        /// 当写入数据个数是单数时，返回典型加0结果
        /// </summary>
        /// <param name="sourcebyte"></param>
        /// <returns></returns>
        private static byte[] BytesQuRou(byte[] sourcebyte)
        {
            // An odd-length buffer gets one trailing zero byte so that it fills whole 16-bit
            // registers. For example, {0x12,0x34,0x56} becomes {0x12,0x34,0x56,0x00}. An
            // even-length buffer comes back as the same array, not a copy. A null argument would
            // throw, so callers test for null first.
            if (sourcebyte.Length % 2 == 1)
            {
                byte[] bytes = new byte[sourcebyte.Length + 1];
                // The new array starts zeroed, so the added last byte is 0 without being set
                // explicitly.
                Array.Copy(sourcebyte, bytes, sourcebyte.Length);

                return bytes;
            }
            else return sourcebyte;
        }

        /// <summary>
        /// 写  Modbus-TCP相关寄存器
        /// </summary>
        /// <param name="startaddr"></param>
        /// <param name="writebytes"></param>
        /// <returns></returns>
        private Result WriteRegsByte(ushort startaddr, byte[] writebytes)
        {
            Result result = new Result();

            //参数的校验
            if (writebytes == null)
            {
                result.ErrorCode = ErrorType.ParamIsNull;
                result.Message = "参数不能为空";
                return result;
            }

            //常规性的校验
            writebytes = BytesQuRou(writebytes);   //奇偶性转换
            // The register count is half the padded length. On a connected socket an empty input
            // gives 0, which GeneralErrorCheck rejects with ObjNumError.
            ushort writentns = (ushort)(writebytes.Length / 2);
            Result generalcheck = GeneralErrorCheck(ModbusObjType.Reg, startaddr, writentns, true);
            if (!generalcheck.IsSuccess) return generalcheck;


            try
            {
                ushort serstinnum = SerialNum;
                // Function 16 is Modbus Write Multiple Registers.
                byte[] sendbuffer = TcpCom.CreateWriteHeader(serstinnum, Station, startaddr, 16, writentns, writebytes);
                //重要临界区域段,保证同时只有一个线程访问Socket套接字通信对象
                byte[] recivebuffer;
                lock (ComObjLock)
                {
                    ComSocket.Send(sendbuffer);
                    recivebuffer = TcpCom.ReciveModbusData(ComSocket);
                }

                //通信序列号验证
                ushort serstoutnum = (ushort)(recivebuffer[0] * 256 + recivebuffer[1]);
                if (serstoutnum != serstinnum)
                {
                    result.ErrorCode = ErrorType.ComIdError;
                    result.Message = "通信回复的序列号不一致";
                    return result;
                }

                //功能码和异常码验证
                if (sendbuffer[7] != recivebuffer[7])
                {
                    TcpCom.ModbusError(result, recivebuffer[8]);
                    return result;
                }

                //成功结果返回
                result.IsSuccess = true;
                result.ErrorCode = ErrorType.Succed;
                result.Message = "成功";
                return result;
            }
            catch (Exception e)
            {
                result.ErrorCode = ErrorType.UnKnown;
                result.Message = e.Message;
                return result;
            }
        }

        #endregion

        #region 公开方法-----信捷寄存器操作------

        /// <summary>
        /// 通用Plc通信条件验证---modbus
        /// </summary>
        /// <param name="regaddr"></param>
        /// <param name="objnum"></param>
        /// <param name="isreg">读写对象是否是寄存器</param>
        /// <returns></returns>
        private Result GeneralErrorCheck(ModbusObjType mobjtype, int regaddr, int objnum, bool isreg)
        {
            // Runs the same connection and count checks as the XNetType overload, then adds an
            // address range and an exact type match.
            Result result = new Result();

            try
            {
                //判断连接的算了
                if (ComSocket == null || ComSocket.Connected == false)
                {
                    result.ErrorCode = ErrorType.NotConnect;
                    result.Message = "通信套接字已经断开连接！";
                    return result;
                }

                //判断通信对象类型数量
                int maxnum = 120;  //寄存器方式
                if (!isreg) maxnum = 120 * 16;  //线圈或离散输入方式
                if (1 > objnum || objnum > maxnum)
                {
                    result.ErrorCode = ErrorType.ObjNumError;
                    result.Message = "通信对象的数量错误，正常取值范围1-120个寄存器，或1-1920个线圈";
                    return result;
                }

                //地址范围
                if (regaddr < 1 || (regaddr + objnum) > 65535)
                {
                    // Addresses start at 1, and start plus count may not exceed 65535. For
                    // example, start 65500 with 40 registers gives 65540 and fails.
                    result.ErrorCode = ErrorType.ObjAddreError;
                    result.Message = "通信对象的地址错误！";
                    return result;
                }
                //判断通信对象类型
                if (isreg && mobjtype != ModbusObjType.InReg && mobjtype != ModbusObjType.Reg)
                {
                    result.ErrorCode = ErrorType.TypeError;
                    result.Message = "通信对象的类型错误！";
                    return result;
                }

                // Bit operations must use Coil or InCoil, just as register operations must use Reg
                // or InReg.
                if (!isreg && (mobjtype != ModbusObjType.Coil && mobjtype != ModbusObjType.InCoil))
                {
                    result.ErrorCode = ErrorType.TypeError;
                    result.Message = "通信对象的类型错误！";
                    return result;
                }

            }
            catch (Exception e)
            {
                // An exception from the socket state is reported as UnKnown instead of escaping.
                result.ErrorCode = ErrorType.UnKnown;
                result.Message = e.Message;
                return result;
            }
            result.IsSuccess = true;
            return result;
        }

        /// <summary>
        /// bit读操作
        /// </summary>
        /// <param name="startaddr"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public Result<bool[]> BitRead(XNetType mobjtype, int startaddr, ushort length)
        {
            // Validates the XNetType request first, then asks XNetToModbus for a Modbus address.
            // The value 0xFFFF sends it to the XNetType framing. Any other value is read as plain
            // coils with function 0x01, even for input-type areas, and goes through the Modbus
            // checks a second time.
            Result<bool[]> result = new Result<bool[]>();
            //常规性的校验
            Result generalcheck = GeneralErrorCheck(mobjtype, startaddr, length, false);
            if (!generalcheck.IsSuccess)
            {
                result.ErrorCode = generalcheck.ErrorCode;
                result.Message = generalcheck.Message;
                return result;
            }

            ushort modbusaddr = XNetToModbus.XNetBitConvert(mobjtype, startaddr, length);
            if (modbusaddr == 0xFFFF) return ReadCoil(mobjtype, startaddr, length);
            // A translated start of 0 fails the second check's address rule with ObjAddreError.
            return ReadCoil(ModbusObjType.Coil, modbusaddr, length);
        }

        /// <summary>
        /// 写bit操作
        /// </summary>
        /// <param name="startaddr"></param>
        /// <param name="writebit"></param>
        /// <returns></returns>
        public Result BitWrite(XNetType mobjtype, int startaddr, bool[] writebit)
        {
            Result result = new Result();

            //参数的校验
            if (writebit == null)
            {
                result.ErrorCode = ErrorType.ParamIsNull;
                result.Message = "参数不能为空";
                return result;
            }

            //常规性的校验
            Result generalcheck = GeneralErrorCheck(mobjtype, startaddr, writebit.Length, false);
            if (!generalcheck.IsSuccess)
            {
                return generalcheck;
            }

            // The bit count is cast to ushort. GeneralErrorCheck has already capped it at 1920, so
            // the cast keeps the value.
            ushort modbusaddr = XNetToModbus.XNetBitConvert(mobjtype, startaddr, (ushort)writebit.Length);
            if (modbusaddr == 0xFFFF) return WriteCoil(mobjtype, startaddr, writebit);
            // The translated address is always written as coils with function 15.
            return WriteCoil(modbusaddr, writebit);
        }

        /// <summary>
        /// 通用寄存器读操作, 字节模式
        /// </summary>
        /// <param name="startaddr"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public Result<byte[]> RegRead_Byte(XNetType mobjtype, int startaddr, ushort length)
        {
            // length counts registers, not bytes. On success Content holds the data bytes exactly
            // as the reply declared them.
            Result<byte[]> result = new Result<byte[]>();

            //常规性的校验
            Result generalcheck = GeneralErrorCheck(mobjtype, startaddr, length, true);
            if (!generalcheck.IsSuccess)
            {
                result.ErrorCode = generalcheck.ErrorCode;
                result.Message = generalcheck.Message;
                return result;
            }

            ushort modbusaddr = XNetToModbus.XNetRegConvert(mobjtype, startaddr, length);
            // The translated address is always read as holding registers with function 0x03.
            if (modbusaddr == 0xFFFF) return ReadRegsByte(mobjtype, startaddr, length);
            return ReadRegsByte(ModbusObjType.Reg, modbusaddr, length);
        }

        /// <summary>
        /// 通用寄存器读操作, ushort模式
        /// </summary>
        /// <param name="startaddr"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public Result<UInt16[]> RegRead_Ushort(XNetType mobjtype, int startaddr, ushort length)
        {
            // The status fields are copied through unchanged, and Content stays null unless the
            // read succeeded.
            Result<byte[]> resinit = RegRead_Byte(mobjtype, startaddr, length);
            Result<UInt16[]> res = new Result<UInt16[]>
            {
                IsSuccess = resinit.IsSuccess,
                ErrorCode = resinit.ErrorCode,
                Message = resinit.Message
            };
            if (res.IsSuccess)
            {
                UInt16[] ints = new ushort[length];
                // Each byte pair is combined high byte first; for example, 0x01,0x02 becomes 258.
                for (int i = 0; i < length; i++)
                {
                    //modbus高字节在前
                    ints[i] = (ushort)(resinit.Content[2 * i] * 256 + resinit.Content[2 * i + 1]);
                }
                res.Content = ints;
            }
            return res;
        }

        /// <summary>
        /// 通用寄存器读操作, short模式
        /// </summary>
        /// <param name="startaddr"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public Result<short[]> RegRead_Short(XNetType mobjtype, int startaddr, ushort length)
        {
            Result<byte[]> resinit = RegRead_Byte(mobjtype, startaddr, length);
            Result<short[]> res = new Result<short[]>
            {
                IsSuccess = resinit.IsSuccess,
                ErrorCode = resinit.ErrorCode,
                Message = resinit.Message
            };
            if (res.IsSuccess)
            {
                short[] ints = new short[length];
                // The device bytes pass through TcpCom.ByteDuanXU. The returned buffer is then
                // read as consecutive 2-byte values at offset 2*i, in the machine's byte order.
                byte[] dsbyte = TcpCom.ByteDuanXU(resinit.Content);
                for (int i = 0; i < length; i++)
                {
                    ints[i] = BitConverter.ToInt16(dsbyte, 2 * i);
                }
                res.Content = ints;
            }
            return res;
        }

        /// <summary>
        /// 通用寄存器读操作, float模式, 这里只是普通单精度浮点数，并不包含乘10结果，
        /// plc变量那里自动缩小10倍结果，但实际读取地址结果就是实际结果
        /// </summary>
        /// <param name="startaddr"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public Result<float[]> RegRead_Float(XNetType mobjtype, int startaddr, ushort length)
        {
            // Each float spans two registers, so length*2 registers are read; for example, 3
            // floats need 6 registers and 12 bytes. Under the 120-register cap at most 60 floats
            // fit, and 61 asks for 122 and fails with ObjNumError.
            Result<byte[]> resinit = RegRead_Byte(mobjtype, startaddr, (ushort)(length * 2));
            Result<float[]> res = new Result<float[]>
            {
                IsSuccess = resinit.IsSuccess,
                ErrorCode = resinit.ErrorCode,
                Message = resinit.Message
            };
            if (res.IsSuccess)
            {
                float[] ints = new float[length];
                byte[] dsbyte = TcpCom.ByteDuanXU(resinit.Content);
                for (int i = 0; i < length; i++)
                {
                    // Each float comes from 4 bytes at offset 4*i of the ByteDuanXU result, read
                    // in the machine's byte order.
                    ints[i] = BitConverter.ToSingle(dsbyte, 4 * i);
                }
                res.Content = ints;
            }
            return res;

        }

        /// <summary>
        /// 写寄存器操作, bye模式
        /// </summary>
        /// <param name="mobjtype"></param>
        /// <param name="startaddr"></param>
        /// <param name="writebytes"></param>
        /// <returns></returns>
        public Result RegWrite_Byte(XNetType mobjtype, int startaddr, byte[] writebytes)
        {
            // writebytes is raw register data, high byte first per register. An odd length is
            // padded before the register count is checked and sent.
            Result result = new Result();

            //参数的校验
            if (writebytes == null)
            {
                result.ErrorCode = ErrorType.ParamIsNull;
                result.Message = "参数不能为空";
                return result;
            }

            //常规性的校验
            writebytes = BytesQuRou(writebytes);   //奇偶性转换
            // For example, 7 bytes are padded to 8, and 4 registers are validated and written.
            ushort writentns = (ushort)(writebytes.Length / 2);
            Result generalcheck = GeneralErrorCheck(mobjtype, startaddr, writentns, true);
            if (!generalcheck.IsSuccess) return generalcheck;

            ushort modbusaddr = XNetToModbus.XNetRegConvert(mobjtype, startaddr, writentns);
            // The value 0xFFFF sends the write through the XNetType framing; otherwise it goes to
            // holding registers with function 16.
            if (modbusaddr == 0xFFFF) return WriteRegsByte(mobjtype, startaddr, writebytes);
            return WriteRegsByte(modbusaddr, writebytes);
        }

        /// <summary>
        /// 写寄存器操作, ushort模式
        /// </summary>
        /// <param name="mobjtype"></param>
        /// <param name="startaddr"></param>
        /// <param name="writeushort"></param>
        /// <returns></returns>
        public Result RegWrite_UShort(XNetType mobjtype, int startaddr, UInt16[] writeushort)
        {
            Result result = new Result();

            //参数的校验
            if (writeushort == null)
            {
                result.ErrorCode = ErrorType.ParamIsNull;
                result.Message = "参数不能为空";
                return result;
            }
            // Each value is split high byte first; for example, 0x1234 becomes 0x12,0x34. The cast
            // to byte keeps only the low 8 bits, so OR-ing with 0x100 leaves the stored low byte
            // unchanged. On a connected socket an empty array yields no bytes and ends in
            // ObjNumError.
            byte[] alldata = new byte[writeushort.Length * 2];
            for (int i = 0; i < writeushort.Length; i++)
            {
                //modbus高位在前
                alldata[i * 2] = (byte)(writeushort[i] >> 8);
                alldata[i * 2 + 1] = (byte)(writeushort[i] | 0x100);
            }
            result = RegWrite_Byte(mobjtype, startaddr, alldata);
            return result;
        }

        /// <summary>
        /// 写寄存器操作, short模式
        /// </summary>
        /// <param name="mobjtype"></param>
        /// <param name="startaddr"></param>
        /// <param name="writeshort"></param>
        /// <returns></returns>
        public Result RegWrite_Short(XNetType mobjtype, int startaddr, Int16[] writeshort)
        {
            Result result = new Result();

            //参数的校验
            if (writeshort == null)
            {
                result.ErrorCode = ErrorType.ParamIsNull;
                result.Message = "参数不能为空";
                return result;
            }
            byte[] alldata = new byte[writeshort.Length * 2];
            for (int i = 0; i < writeshort.Length; i++)
            {
                // The split is the same as in RegWrite_UShort. The shift is arithmetic on the
                // sign-extended value, so -2 (0xFFFE) becomes 0xFF,0xFE.
                alldata[i * 2] = (byte)(writeshort[i] >> 8);
                alldata[i * 2 + 1] = (byte)(writeshort[i] | 0x100);
            }
            result = RegWrite_Byte(mobjtype, startaddr, alldata);
            return result;
        }

        /// <summary>
        /// 写寄存器操作, float模式
        /// </summary>
        /// <param name="mobjtype"></param>
        /// <param name="startaddr"></param>
        /// <param name="writefloat"></param>
        /// <returns></returns>
        public Result RegWrite_Float(XNetType mobjtype, int startaddr, float[] writefloat)
        {
            Result result = new Result();

            //参数的校验
            if (writefloat == null)
            {
                result.ErrorCode = ErrorType.ParamIsNull;
                result.Message = "参数不能为空";
                return result;
            }
            // Four bytes per float keep the buffer even, so RegWrite_Byte adds no padding and
            // writes two registers per float.
            byte[] alldata = new byte[writefloat.Length * 4];
            //32位浮点数，小端交叉对调
            for (int i = 0; i < writefloat.Length; i++)
            {
                // BitConverter gives machine order, which is little-endian on usual Windows hosts.
                // Bytes b0 b1 b2 b3 are sent as b1 b0 b3 b2, so the first register holds the low
                // 16 bits and the second the high 16 bits, each high byte first. For example, 1.0f
                // (00 00 80 3F) goes out as 00 00 3F 80.
                byte[] bytefloat = BitConverter.GetBytes(writefloat[i]);
                alldata[i * 4] = bytefloat[1];
                alldata[i * 4 + 1] = bytefloat[0];
                alldata[i * 4 + 2] = bytefloat[3];
                alldata[i * 4 + 3] = bytefloat[2];
            }
            result = RegWrite_Byte(mobjtype, startaddr, alldata);
            return result;
        }

        #endregion

    }
}
