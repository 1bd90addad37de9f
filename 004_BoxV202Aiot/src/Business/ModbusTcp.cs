/*
 * Speaks Modbus TCP to one device over a single TCP socket. Connect opens the socket within a
 * two-second wait. Every read or write then follows the same path: GeneralErrorCheck, a serial
 * number from SerialNum, a request built by TcpCom, one send and one receive under ComObjLock, and
 * checks of the reply's serial number, function code and length. Typed register reads (ushort,
 * short, float) call ReadRegsByte and convert its data bytes, and typed writes turn their values
 * into register bytes and call WriteRegsByte. Coils travel packed eight to a byte, and failures
 * come back as a Result with IsSuccess false, an ErrorType and a message rather than as
 * exceptions.
 */
namespace BoxV2_02_Aiot.Business
{
    using BasePublicLib.Comm;
    using System;
    using ErrorType = BasePublicLib.Comm.ModbusErrorType;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;

    /// <remarks>
    /// Modbus Tcp协议的客户端通信类，主要实现读写寄存器、线圈等功能，多线程读写支持<br />
    /// Modbus Tcp protocol based client communication class, mainly to achieve read and write registers, coils and other functions, multi-threaded read and write support
    /// </remarks>
    public class ModbusTcp : IDisposable
    {
        /// <summary>
        /// 初始化一个Modbus Tcp协议的对象，需要指定服务器的IP地址<br />
        /// To initialize a Modbus Tcp protocol object, you need to specify the IP address of the server
        /// </summary>
        /// <param name="deviceip">服务器的IP地址</param>
        public ModbusTcp(string deviceip)
        {
            // Defaults are the standard Modbus TCP port 502, a 2000 ms receive timeout and unit 1.
            // No socket exists until Connect is called, so every read or write before that fails
            // with NotConnect.
            DeviceIP = deviceip;
            Port = 502;
            ReciveTimeout = 2000;
            Station = 0x01;
            ComObjLock = new object();
        }

        /// <summary>
        /// 初始化一个Modbus Tcp协议的对象，需要指定服务器的IP地址及端口号<br />
        /// To initialize a Modbus Tcp protocol object, you need to specify the server's IP address and port number
        /// </summary>
        /// <param name="deviceip">服务器的IP地址</param>
        /// <param name="port">端口号</param>
        public ModbusTcp(string deviceip, int port)
        {
            // Same defaults as the one-argument constructor except the port, which is stored
            // without a range check; an invalid port only fails inside Connect, where the
            // exception becomes a failed Result.
            DeviceIP = deviceip;
            Port = port;
            ReciveTimeout = 2000;
            Station = 0x01;
            ComObjLock = new object();
        }

        /// <summary>
        /// 释放当前的资源<br />
        /// Release current resources
        /// </summary>
        public void Dispose()
        {
            // Any exception is swallowed, including the NullReferenceException when Connect was
            // never called, so Dispose can run in any state.
            try
            {
                ComSocket.Disconnect(false);
            }
            catch
            {
            }
            try
            {
                ComSocket.Close();
            }
            catch
            {
            }
        }

        #region Connect

        /// <summary>
        /// 连接服务器的套接字
        /// </summary>
        /// <returns></returns>
        public Result Connect()
        {
            // Each call builds a fresh socket and replaces ComSocket. The attempt is asynchronous
            // so its wait can be capped at a fixed 2000 ms, separate from ReciveTimeout.
            Result resuir = new Result();
            try
            {
                if (ComSocket != null)
                {
                    try { ComSocket.Close(); } catch { }
                }
                ComSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // IPAddress.Parse accepts only a literal IP address; a host name throws here and
                // ends up as a TcpConnectError result carrying the exception's message.
                IPEndPoint endpoint = new IPEndPoint(IPAddress.Parse(DeviceIP), Port);
                IAsyncResult asyncresult = ComSocket.BeginConnect(endpoint, null, null);
                // WaitOne returns false when 2000 ms pass without the connect attempt completing.
                bool overtime = asyncresult.AsyncWaitHandle.WaitOne(2000);
                if (!overtime)
                {
                    // Thrown only to reach the shared catch below, which turns it into a failed
                    // Result.
                    throw new Exception("连接服务器超时，未连接到指定服务器");
                }
                else
                {
                    ComSocket.EndConnect(asyncresult);
                    // The stored timeout is applied now because the setter had no socket to reach
                    // before this point.
                    ComSocket.ReceiveTimeout = ReciveTimeout;
                    resuir.IsSuccess = true;
                    resuir.ErrorCode = ErrorType.Succed;
                    resuir.Message = "成功";

                    return resuir;
                }
            }
            catch (Exception ex)
            {
                if (ComSocket != null)
                {
                    try { ComSocket.Close(); } catch { }
                }
                resuir.IsSuccess = false;
                resuir.ErrorCode = ErrorType.TcpConnectError;
                resuir.Message = ex.Message;
                return resuir;
            }
        }
        #endregion

        #region Public Member

        /// <summary>
        /// 服务器的IP地址<br />
        /// Server IP address
        /// </summary>
        public string DeviceIP { get; set; }

        /// <summary>
        /// 端口号，使用不同的端口号进行区分访问<br />
        /// Port number, different port numbers are used to distinguish access
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Backing value for ReciveTimeout in milliseconds; it stays the source of truth because
        /// ComSocket may not exist yet or may be replaced by Connect.
        /// </summary>
        private int _recivetimeout = 0;
        /// <summary>
        /// 发送之后等待的时间，单位是毫秒，默认是2秒
        /// </summary>
        public int ReciveTimeout
        {
            get => _recivetimeout;
            set
            {
                // Updates a live socket at once. Any error from the socket is ignored, and the
                // value is still stored for the next Connect.
                try { if (ComSocket != null) ComSocket.ReceiveTimeout = value; }
                catch { }
                _recivetimeout = value;
            }
        }

        /// <summary>
        /// 服务器的站号，Modbus tcp协议默认为1，一般不用设置<br />
        /// The station number of the server, Modbus tcp protocol is 1 by default, and it is generally not necessary to set it
        /// </summary>
        public byte Station { get; set; }

        /// <summary>
        /// 用于通信的Socket<br />
        /// Socket for communication
        /// </summary>
        public Socket ComSocket { get; set; }

        /// <summary>
        /// 用于多线程操作时的同步操作
        /// </summary>
        private object ComObjLock { get; set; }


        /// <summary>
        /// Last transaction identifier handed out; it starts at 0, so the first request uses 1.
        /// </summary>
        private ushort _serialnum = 0;
        private ushort SerialNum
        {
            // Each read advances the counter, so values run from 1 to 60001 and then wrap: at
            // 60001 the next read resets to 0 and returns 1. Because reading has this side effect,
            // each request reads it once and keeps the copy in SerialNum0.
            get
            {
                if (_serialnum > 60000)
                    _serialnum = 0;
                _serialnum++;
                return _serialnum;
            }
            set
            {
                _serialnum = value;
            }
        }


        #endregion

        #region Coil
        /// <summary>
        /// 读取线圈，以bool数组的形式返回<br />
        /// Read the coils and return them as bool arrays
        /// </summary>
        /// <param name="mobjtype">线圈类型-内线圈或外线圈</param>
        /// <param name="startaddr">起始地址</param>
        /// <param name="length">长度</param>
        public Result<bool[]> ReadCoil(ModbusObjType mobjtype, ushort startaddr, ushort length)
        {
            Result<bool[]> resuir = new Result<bool[]>();
            // Validation runs before anything is sent: a connected socket, a count of 1–1920, an
            // end address within 65535, and a coil-type object.
            Result rs = GeneralErrorCheck(mobjtype, startaddr, length, false);
            if (!rs.IsSuccess)
            {
                resuir.ErrorCode = rs.ErrorCode;
                resuir.Message = rs.Message;
                return resuir;
            }
            try
            {
                // Modbus function 0x01 reads coils and 0x02 reads discrete inputs; any type that
                // passed the check and is not InCoil is treated as Coil.
                byte modbuscode = 0x01;
                if (mobjtype == ModbusObjType.InCoil) modbuscode = 0x02;
                // Read once so the same number goes into the request and into the reply check.
                var SerialNum0 = SerialNum;
                var sendbyte = TcpCom.CreateReadHeader(SerialNum0, Station, startaddr, length, modbuscode);
                byte[] returnbyte;
                // Send and receive are held under one lock so that, when several threads share
                // this object, each reply is read by the thread that sent the matching request.
                lock (ComObjLock)
                {
                    ComSocket.Send(sendbyte);
                    returnbyte = TcpCom.ReciveModbusData(ComSocket);
                }
                // The first two reply bytes are the Modbus TCP transaction identifier, high byte
                // first; a mismatch means this reply belongs to another request.
                ushort outserialnum0 = (ushort)(returnbyte[0] * 0x100 + returnbyte[1]);
                if (outserialnum0 != SerialNum0)
                {
                    resuir.ErrorCode = ErrorType.ComIdError;
                    resuir.Message = "通信回复的序列号不一致";
                    return resuir;
                }
                // Byte 7 is the function code. A device that rejects a request answers with the
                // code plus 0x80, so any difference is handled as an exception reply, with byte 8
                // passed on as its exception code.
                if (sendbyte[7] != returnbyte[7])
                {
                    TcpCom.ModbusError(resuir, returnbyte[8]);
                    return resuir;
                }
                // Nine header bytes (seven MBAP bytes, the function code and the byte count) plus
                // the byte count from byte 8; e.g. 10 coils give a byte count of 2 and an 11-byte
                // reply.
                int rightlength = 9 + returnbyte[8];
                if (rightlength != returnbyte.Length)
                {
                    resuir.ErrorCode = ErrorType.FormatError;
                    resuir.Message = "未知报文格式";
                    return resuir;
                }
                // Coil i sits in data byte i/8 at bit i%8, least significant bit first; e.g. coil
                // 10 is bit 2 of returnbyte[10]. Padding bits in the last byte are never read
                // because the loop stops at length.
                bool[] bools = new bool[length];
                for (int i = 0; i < length; i++)
                {
                    int X1 = i / 8;
                    int X2 = i % 8;
                    bools[i] = Convert.ToBoolean((returnbyte[9 + X1] >> X2) & 1);
                }

                resuir.IsSuccess = true;
                resuir.ErrorCode = ErrorType.Succed;
                resuir.Message = "成功";
                resuir.Content = bools;
                return resuir;
            }
            catch (System.Exception ex)
            {
                // Any exception from sending, receiving or indexing into a short reply ends here
                // as UnKnown with the exception message.
                resuir.ErrorCode = ErrorType.UnKnown;
                resuir.Message = ex.Message;
                return resuir;
            }
        }


        /// <summary>
        /// 强制多个线圈为指定通断状态<br />
        /// Forces multiple coils to a specified on/off state
        /// </summary>
        /// <param name="startaddr">起始地址</param>
        /// <param name="writebit">写入的数值</param>
        public Result WriteCoil(ushort startaddr, bool[] writebit)
        {
            Result resuir = new Result();
            // A null array is rejected before the connection check, so it is reported as
            // ParamIsNull even when disconnected.
            if (writebit == null)
            {
                resuir.ErrorCode = ErrorType.ParamIsNull;
                resuir.Message = "参数不能为空";
                return resuir;
            }
            // Writes always validate as Coil, so discrete inputs are never targeted; an empty
            // array fails with ObjNumError.
            Result rs = GeneralErrorCheck(ModbusObjType.Coil, startaddr, writebit.Length, false);
            if (!rs.IsSuccess) return rs;
            try
            {

                // Packs the bits eight to a byte, rounding up; e.g. 10 values need (10+7)/8 = 2
                // bytes. Bit i goes to byte i/8 at bit i%8, and adding 2^(i%8) sets that bit
                // because each bit is added at most once.
                byte[] bytes = new byte[((writebit.Length + 7) / 8)];
                int X1 = 0;
                int X2 = 0;
                for (int i = 0; i < writebit.Length; i++)
                {
                    X1 = i / 8;
                    X2 = i % 8;
                    if (writebit[i])
                        bytes[X1] += (byte)(Math.Pow(2, X2));
                }

                var SerialNum0 = SerialNum;
                // Function 0x0F writes multiple coils; the coil count goes with the packed bytes
                // so the device knows how many bits of the last byte to use.
                var sendbyte = TcpCom.CreateWriteHeader(SerialNum0, Station, startaddr,
                     0x0F, (ushort)writebit.Length, bytes);
                byte[] returnbyte;
                lock (ComObjLock)
                {
                    ComSocket.Send(sendbyte);
                    returnbyte = TcpCom.ReciveModbusData(ComSocket);
                }
                ushort outserialnum0 = (ushort)(returnbyte[0] * 0x100 + returnbyte[1]);
                if (outserialnum0 != SerialNum0)
                {
                    resuir.ErrorCode = ErrorType.ComIdError;
                    resuir.Message = "通信回复的序列号不一致";
                    return resuir;
                }
                // Same exception check as ReadCoil. The write reply carries no data, so success
                // rests on the identifier and function code checks alone, with no length check.
                if (sendbyte[7] != returnbyte[7])
                {
                    TcpCom.ModbusError(resuir, returnbyte[8]);
                    return resuir;
                }
                resuir.IsSuccess = true;
                resuir.ErrorCode = ErrorType.Succed;
                resuir.Message = "成功";
                return resuir;
            }
            catch (System.Exception ex)
            {
                resuir.ErrorCode = ErrorType.UnKnown;
                resuir.Message = ex.Message;
                return resuir;
            }


        }
        #endregion

        #region Reg
        /// <summary>
        /// 批量读取寄存器数据，以字节的方式返回<br />
        /// Read register data in batches and return it in bytes
        /// </summary>
        /// <param name="mobjtype">寄存器类型-保持寄存器或输入寄存器</param>
        /// <param name="startaddr">起始地址</param>
        /// <param name="length">长度</param>
        public Result<byte[]> ReadRegsByte(ModbusObjType mobjtype, ushort startaddr, ushort length)
        {
            Result<byte[]> resuir = new Result<byte[]>();
            // Register rule: 1–120 registers, and the type must be Reg or InReg.
            Result rs = GeneralErrorCheck(mobjtype, startaddr, length, true);
            if (!rs.IsSuccess)
            {
                resuir.ErrorCode = rs.ErrorCode;
                resuir.Message = rs.Message;
                return resuir;
            }
            try
            {
                // Function 0x03 reads holding registers and 0x04 reads input registers.
                byte modbuscode = 0x03;
                if (mobjtype == ModbusObjType.InReg) modbuscode = 0x04;
                var SerialNum0 = SerialNum;
                byte[] sendbyte = TcpCom.CreateReadHeader(SerialNum0, Station, startaddr, length, modbuscode);
                byte[] returnbyte;
                lock (ComObjLock)
                {
                    ComSocket.Send(sendbyte);
                    returnbyte = TcpCom.ReciveModbusData(ComSocket);
                }
                ushort outserialnum0 = (ushort)(returnbyte[0] * 0x100 + returnbyte[1]);
                if (outserialnum0 != SerialNum0)
                {
                    resuir.ErrorCode = ErrorType.ComIdError;
                    resuir.Message = "通信回复的序列号不一致";
                    return resuir;
                }
                if (sendbyte[7] != returnbyte[7])
                {
                    TcpCom.ModbusError(resuir, returnbyte[8]);
                    return resuir;
                }
                // Nine header bytes plus the byte count; e.g. 5 registers give a byte count of 10
                // and a 19-byte reply.
                int rightlength = 9 + returnbyte[8];
                if (rightlength != returnbyte.Length)
                {
                    resuir.ErrorCode = ErrorType.FormatError;
                    resuir.Message = "未知报文格式";
                    return resuir;
                }
                resuir.IsSuccess = true;
                resuir.ErrorCode = ErrorType.Succed;
                resuir.Message = "成功";
                // Returns the raw data bytes in wire order, two per register, high byte first as
                // Modbus sends them.
                resuir.Content = returnbyte.Skip(9).Take(returnbyte[8]).ToArray();
                return resuir;
            }
            catch (System.Exception ex)
            {
                resuir.ErrorCode = ErrorType.UnKnown;
                resuir.Message = ex.Message;
                return resuir;
            }


        }


        /// <summary>
        /// 批量读取无符号的寄存器数据，Modbus协议传说中的UInt16<br />
        /// Batch reading of unsigned register data, UInt16 reputed to be the Modbus protocol
        /// </summary>
        /// <param name="mobjtype">寄存器类型-保持寄存器或输入寄存器</param>
        /// <param name="startaddr">起始地址</param>
        /// <param name="length">长度</param>
        public Result<ushort[]> ReadRegsUshort(ModbusObjType mobjtype, ushort startaddr, ushort length)
        {
            // Typed reads share every check and error result of ReadRegsByte; only the conversion
            // of the data differs.
            Result<byte[]> bytersuir = ReadRegsByte(mobjtype, startaddr, length);
            Result<ushort[]> resuir = new Result<ushort[]>
            {
                IsSuccess = bytersuir.IsSuccess,
                ErrorCode = bytersuir.ErrorCode,
                Message = bytersuir.Message
            };
            // Content is only used on success, when it holds exactly 2*length bytes.
            if (resuir.IsSuccess)
            {
                ushort[] ushorts = new ushort[length];
                for (int i = 0; i < length; i++)
                {
                    // Each register is read high byte first: bytes 0x12, 0x34 give 0x1234 = 4660.
                    ushorts[i] = (ushort)((bytersuir.Content[2 * i]) * 0x100 + bytersuir.Content[2 * i + 1]);
                }
                resuir.Content = ushorts;
            }
            return resuir;
        }


        /// <summary>
        /// 批量读取寄存器数据，以short的形式返回
        /// </summary>
        /// <param name="mobjtype">寄存器类型-保持寄存器或输入寄存器</param>
        /// <param name="startaddr">起始地址</param>
        /// <param name="length">长度</param>
        public Result<short[]> ReadRegsShort(ModbusObjType mobjtype, ushort startaddr, ushort length)
        {
            Result<byte[]> bytersuir = ReadRegsByte(mobjtype, startaddr, length);
            Result<short[]> resuir = new Result<short[]>
            {
                IsSuccess = bytersuir.IsSuccess,
                ErrorCode = bytersuir.ErrorCode,
                Message = bytersuir.Message
            };
            if (resuir.IsSuccess)
            {
                short[] shorts = new short[length];
                // BitConverter.ToInt16 reads in the machine's byte order, so each short is taken
                // two bytes at a time at offset 2*i from TcpCom.ByteDuanXU's output, and that
                // output's layout decides each value.
                byte[] bytes = TcpCom.ByteDuanXU(bytersuir.Content);
                for (int i = 0; i < length; i++)
                {
                    shorts[i] = BitConverter.ToInt16(bytes, 0 + 2 * i);
                }
                resuir.Content = shorts;
            }
            return resuir;
        }


        /// <summary>
        /// 批量读取寄存器数据，以float的形式返回
        /// </summary>
        /// <param name="mobjtype">寄存器类型-保持寄存器或输入寄存器</param>
        /// <param name="startaddr">起始地址</param>
        /// <param name="length">浮点数的数量，寄存器的数量为其2倍</param>
        public Result<float[]> ReadRegsFloat(ModbusObjType mobjtype, ushort startaddr, ushort length)
        {
            // Each float spans two registers, so length*2 registers are requested; with the
            // 120-register limit, one call can read at most 60 floats.
            Result<byte[]> bytersuir = ReadRegsByte(mobjtype, startaddr, (ushort)(length * 2));
            Result<float[]> resuir = new Result<float[]>
            {
                IsSuccess = bytersuir.IsSuccess,
                ErrorCode = bytersuir.ErrorCode,
                Message = bytersuir.Message
            };
            if (resuir.IsSuccess)
            {
                float[] floats = new float[length];
                byte[] bytes = TcpCom.ByteDuanXU(bytersuir.Content);
                for (int i = 0; i < length; i++)
                {
                    // Four bytes per float at offset 4*i, decoded in the machine's byte order.
                    floats[i] = BitConverter.ToSingle(bytes, 0 + 4 * i);
                }
                resuir.Content = floats;
            }
            return resuir;
        }

        /// <summary>
        /// Pads an odd-length array with one trailing zero byte so it fills whole 16-bit registers;
        /// e.g. 3 bytes become 4 and write 2 registers. An even-length array is returned as is, not
        /// copied.
        /// </summary>
        private static byte[] BytesQuRou(byte[] sourcebyte)
        {
            if (sourcebyte.Length % 2 == 1)
            {
                byte[] quroubytes = new byte[sourcebyte.Length + 1];
                Array.Copy(sourcebyte, quroubytes, sourcebyte.Length);
                return quroubytes;
            }
            return sourcebyte;
        }



        /// <summary>
        /// 批量写入寄存器数据，需要自己提前转换好数据，支持多线程读写<br />
        /// Write register data in batches, you need to convert the data in advance, support multi-thread read and write
        /// </summary>
        /// <param name="startaddr">起始地址</param>
        /// <param name="writebytes">写入的数值</param>
        public Result WriteRegsByte(ushort startaddr, byte[] writebytes)
        {
            Result resuir = new Result();
            if (writebytes == null)
            {
                resuir.ErrorCode = ErrorType.ParamIsNull;
                resuir.Message = "参数不能为空";
                return resuir;
            }
            // After padding, the register count is half the byte count; an empty array gives 0 and
            // fails the 1–120 check.
            writebytes = BytesQuRou(writebytes);
            ushort length = (ushort)(writebytes.Length / 2);
            // Writes are validated as holding registers (Reg), so input registers are never
            // written.
            Result rs = GeneralErrorCheck(ModbusObjType.Reg, startaddr, length, true);
            if (!rs.IsSuccess) return rs;
            try
            {
                var SerialNum0 = SerialNum;
                // Function 0x10 writes multiple registers, using the padded bytes as data.
                byte[] sendbyte = TcpCom.CreateWriteHeader(SerialNum0, Station, startaddr, 0x10, length, writebytes);
                byte[] returnbyte;
                lock (ComObjLock)
                {
                    ComSocket.Send(sendbyte);
                    returnbyte = TcpCom.ReciveModbusData(ComSocket);
                }
                ushort outserialnum0 = (ushort)(returnbyte[0] * 0x100 + returnbyte[1]);
                if (outserialnum0 != SerialNum0)
                {
                    resuir.ErrorCode = ErrorType.ComIdError;
                    resuir.Message = "通信回复的序列号不一致";
                    return resuir;
                }
                if (sendbyte[7] != returnbyte[7])
                {
                    TcpCom.ModbusError(resuir, returnbyte[8]);
                    return resuir;
                }
                resuir.IsSuccess = true;
                resuir.ErrorCode = ErrorType.Succed;
                resuir.Message = "成功";
                return resuir;
            }
            catch (System.Exception ex)
            {
                resuir.ErrorCode = ErrorType.UnKnown;
                resuir.Message = ex.Message;
                return resuir;
            }
        }


        /// <summary>
        /// 批量写入无符号的寄存器数据，etc:new ushort[] { ushort.MaxValue, ushort.MaxValue-1 }<br />
        /// Write unsigned register data in batches, etc: new ushort[] { ushort.MaxValue, ushort.MaxValue-1 }
        /// </summary>
        /// <param name="startaddr">起始地址</param>
        /// <param name="writeushort">写入数据</param>
        public Result WriteRegsUShort(ushort startaddr, ushort[] writeushort)
        {
            Result resuir = new Result();
            if (writeushort == null)
            {
                resuir.ErrorCode = ErrorType.ParamIsNull;
                resuir.Message = "参数不能为空";
                return resuir;
            }
            else
            {
                // Each value becomes two bytes, high byte first, matching what ReadRegsUshort
                // decodes.
                byte[] bytes = new byte[writeushort.Length * 2];
                for (int i = 0; i < writeushort.Length; i++)
                {
                    bytes[i * 2] = (byte)(writeushort[i] >> 8);  //高8位非常重要，你在其它地方看到的代码没有这个是不全的
                    // The byte cast keeps only the low 8 bits, and the OR with 0x100 only touches
                    // bit 8, so the stored byte is the value's low byte; e.g. 0xABCD gives 0xAB
                    // then 0xCD.
                    bytes[i * 2 + 1] = (byte)(writeushort[i] | 0x100);
                }
                // All remaining validation (connection, 1–120 registers, address) happens in
                // WriteRegsByte; an empty array yields ObjNumError.
                resuir = WriteRegsByte(startaddr, bytes);
            }
            return resuir;
        }


        /// <summary>
        /// 批量写入短整型数据 <br />
        /// Write short integer data in batches
        /// </summary>
        /// <param name="startaddr">起始地址</param>
        /// <param name="writeshort">写入数据</param>
        public Result WriteRegsShort(ushort startaddr, short[] writeshort)
        {
            Result resuir = new Result();
            if (writeshort == null)
            {
                resuir.ErrorCode = ErrorType.ParamIsNull;
                resuir.Message = "参数不能为空";
                return resuir;
            }
            else
            {
                // Same high-byte-first split as WriteRegsUShort. For a negative value the shift
                // keeps the sign, so -2 (0xFFFE) gives bytes 0xFF then 0xFE, its two's complement
                // form.
                byte[] bytes = new byte[writeshort.Length * 2];
                for (int i = 0; i < writeshort.Length; i++)
                {
                    bytes[i * 2] = (byte)(writeshort[i] >> 8);  //高8位非常重要，你在其它地方看到的代码没有这个是不全的
                    bytes[i * 2 + 1] = (byte)(writeshort[i] | 0x100);
                }
                resuir = WriteRegsByte(startaddr, bytes);
            }
            return resuir;
        }

        /// <summary>
        /// 批量写入单精度的浮点数
        /// </summary>
        /// <param name="startaddr">起始地址</param>
        /// <param name="writefloat">写入数据</param>
        public Result WriteRegsFloat(ushort startaddr, float[] writefloat)
        {
            Result resuir = new Result();
            if (writefloat == null)
            {
                resuir.ErrorCode = ErrorType.ParamIsNull;
                resuir.Message = "参数不能为空";
                return resuir;
            }
            else
            {
                // Four bytes, or two registers, per float.
                byte[] bytes = new byte[writefloat.Length * 4];
                for (int i = 0; i < writefloat.Length; i++)
                {
                    // GetBytes returns the platform's byte order. On a little-endian machine, the
                    // 1,0,3,2 reorder sends the low 16-bit word first, each word high byte first;
                    // e.g. 1.0f (0x3F800000) gives 00 00 3F 80, i.e. register 0x0000 then 0x3F80.
                    var bys = BitConverter.GetBytes(writefloat[i]);
                    bytes[i * 4] = bys[1];
                    bytes[i * 4 + 1] = bys[0];
                    bytes[i * 4 + 2] = bys[3];
                    bytes[i * 4 + 3] = bys[2];
                }
                resuir = WriteRegsByte(startaddr, bytes);
            }
            return resuir;
        }
        #endregion
        /// <summary>
        /// Shared precondition check run before any request is built. It stops at the first failed
        /// rule and only sets IsSuccess when every rule passes.
        /// </summary>
        private Result GeneralErrorCheck(ModbusObjType mobjtype, int regaddr, int objnum, bool isreg)
        {
            Result resuir = new Result();
            try
            {
                // Socket.Connected reflects the last socket operation, so a dropped link is only
                // noticed after a send or receive has failed.
                if (ComSocket == null || !ComSocket.Connected)
                {
                    resuir.ErrorCode = ErrorType.NotConnect;
                    resuir.Message = "通信套接字已经断开连接！";
                    return resuir;
                }
                // Limits are 120 registers or 1920 coils per request.
                int maxnum = 120;   //寄存器的最大数量
                if (!isreg) maxnum = 1920;
                if (1 > objnum || objnum > maxnum)
                {
                    resuir.ErrorCode = ErrorType.ObjNumError;
                    resuir.Message = "通信对象的数量错误，正常取值范围1-120个寄存器，或1-1920个线圈";
                    return resuir;
                }
                // The end address must stay within 65535: start 65500 with 40 registers ends at
                // 65539 and is rejected, while one register at 65535 passes.
                if (0 > regaddr || regaddr + objnum - 1 > 65535)
                {
                    resuir.ErrorCode = ErrorType.ObjAddreError;
                    resuir.Message = "通信对象的地址错误！";
                    return resuir;
                }
                // Register requests need Reg or InReg and coil requests need Coil or InCoil, so a
                // register call cannot be aimed at a coil object or the reverse.
                if (isreg && mobjtype != ModbusObjType.InReg && mobjtype != ModbusObjType.Reg)
                {
                    resuir.ErrorCode = ErrorType.TypeError;
                    resuir.Message = "通信对象的类型错误！";
                    return resuir;
                }
                if (!isreg && mobjtype != ModbusObjType.InCoil && mobjtype != ModbusObjType.Coil)
                {
                    resuir.ErrorCode = ErrorType.TypeError;
                    resuir.Message = "通信对象的类型错误！";
                    return resuir;
                }
            }
            catch (Exception ex)
            {
                resuir.ErrorCode = ErrorType.UnKnown;
                resuir.Message = ex.Message;
                return resuir;
            }
            resuir.IsSuccess = true;
            return resuir;
        }

    }
}
