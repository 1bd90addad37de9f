/*
 * Modbus TCP client with the same validate, send-under-lock and reply-check path as ModbusTcp.
 * Objects are picked by an XNetType value passed to TcpCom's header builders, and no function code
 * or Station is set in this class. Setting AutoReConnect makes calls try Connect again when the
 * socket is missing or disconnected. Typed register reads and writes convert data to and from
 * bytes and route through ReadRegsByte and WriteRegsByte. Every call reports failure through a
 * Result rather than an exception.
 */
namespace BoxV2_02_Aiot.Business
{
    using BoxV2_02_Aiot.Business;
    using BasePublicLib.Comm;
    using System;
    using ErrorType = BasePublicLib.Comm.ModbusErrorType;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;

    /// <summary>
    /// Keeps one socket per device. ComSocket may be replaced by Connect, and all traffic on it is
    /// serialized by ComObjLock.
    /// </summary>
    public class MTcpExtend : IDisposable
    {
        /// <summary>
        /// Port has a private setter, so the port is always 502. The 2000 ms timeout is stored here
        /// and applied once Connect creates the socket, and AutoReConnect starts false.
        /// </summary>
        public MTcpExtend(string deviceip)
        {
            DeviceIP = deviceip;
            Port = 502;
            ReciveTimeout = 2000;
            Station = 1;
            ComObjLock = new object();
        }

        /// <summary>
        /// Errors are swallowed, including the one from a null ComSocket before any Connect.
        /// </summary>
        public void Dispose()
        {
            try
            {
                ComSocket.Disconnect(false);
            }
            catch
            {
            }
            if (ComSocket != null) ComSocket.Dispose();
        }

        #region Connect
        public Result Connect()
        {
            Result ret = new Result();
            try
            {
                // Disposes any earlier socket first, so reconnecting, manually or through
                // AutoReConnect, does not leave the old socket open.
                if (ComSocket != null) ComSocket.Dispose();
                ComSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Needs a literal IP address; anything else throws and becomes a failed Result.
                IPEndPoint endpoint = new IPEndPoint(IPAddress.Parse(DeviceIP), Port);
                IAsyncResult result = ComSocket.BeginConnect(endpoint, null, null);
                // The connect wait is always 2000 ms, independent of ReciveTimeout.
                bool overtime = result.AsyncWaitHandle.WaitOne(2000);
                if (!overtime)
                {
                    throw new Exception("连接服务器超时，未连接到指定服务器");
                }
                else
                {
                    ComSocket.EndConnect(result);
                    // Applies the stored receive timeout to the new socket.
                    ComSocket.ReceiveTimeout = ReciveTimeout;
                    ret.IsSuccess = true;
                    ret.ErrorCode = ErrorType.Succed;
                    ret.Message = "成功";

                    return ret;
                }
            }
            catch (Exception ex)
            {
                ret.IsSuccess = false;
                ret.ErrorCode = ErrorType.TcpConnectError;
                ret.Message = ex.Message;
                return ret;
            }
        }
        #endregion

        #region Public Member


        public string DeviceIP { get; set; }


        /// <summary>
        /// Set only by the constructor, so every connection uses 502.
        /// </summary>
        private int Port { get; set; }

        /// <summary>
        /// When true, coil calls and register byte calls try Connect before sending; the Result of
        /// that Connect is not examined.
        /// </summary>
        public bool AutoReConnect { get; set; }

        private int _recivetimeout = 0;

        public int ReciveTimeout
        {
            get => _recivetimeout;
            set
            {
                // Pushes the change into a live socket. Failures are ignored, and the value still
                // applies at the next Connect.
                try { if (ComSocket != null) ComSocket.ReceiveTimeout = value; }
                catch { }
                _recivetimeout = value;
            }
        }
        public byte Station { get; set; }
        public Socket ComSocket { get; set; }

        private object ComObjLock { get; set; }

        private ushort _serialnum = 0;

        /// <summary>
        /// Same counter as in ModbusTcp: each read returns the next value in 1–60001 and then wraps
        /// to 1, so each request reads it only once.
        /// </summary>
        private ushort SerialNum
        {
            get
            {
                if (_serialnum > 60000)
                    _serialnum = 0;
                _serialnum++;
                return _serialnum;
            }
            set => _serialnum = value;
        }
        #endregion

        #region Coil
        public Result<bool[]> ReadCoil(XNetType mobjtype, int startaddr, ushort length)
        {
            // Reconnects before validation, so a restored link passes the connection check; if
            // Connect fails, the check below reports NotConnect.
            if (AutoReConnect && (ComSocket == null || !ComSocket.Connected)) Connect();
            Result<bool[]> resuir = new Result<bool[]>();
            // Coils: 1–1920 items and an XNetType value below 128.
            var outcheck = GeneralErrorCheck(mobjtype, startaddr, length, false);
            if (!outcheck.IsSuccess)
            {
                resuir.ErrorCode = outcheck.ErrorCode;
                resuir.Message = outcheck.Message;
                return resuir;
            }
            try
            {
                var SerialNum0 = SerialNum;
                // The XNetType goes to TcpCom.CreateReadHeader, which builds the whole request;
                // its byte 7 is compared with the reply below.
                var sendbyte = TcpCom.CreateReadHeader(mobjtype, SerialNum0, startaddr, length);
                byte[] returnbyte;
                // Send and receive under one lock keep each request paired with its reply across
                // threads.
                lock (ComObjLock)
                {
                    ComSocket.Send(sendbyte);
                    returnbyte = TcpCom.ReciveModbusData(ComSocket);
                }
                // The transaction identifier in the first two reply bytes must equal the one sent.
                ushort outserialnum0 = (ushort)(returnbyte[0] * 0x100 + returnbyte[1]);
                if (outserialnum0 != SerialNum0)
                {
                    resuir.ErrorCode = ErrorType.ComIdError;
                    resuir.Message = "通信回复的序列号不一致";
                    return resuir;
                }
                // A differing function code in byte 7 means an exception reply; byte 8 then holds
                // the exception code for TcpCom.ModbusError.
                if (sendbyte[7] != returnbyte[7])
                {
                    TcpCom.ModbusError(resuir, returnbyte[8]);
                    return resuir;
                }
                // 9 header bytes plus the byte count in byte 8; e.g. 16 coils give 2 data bytes
                // and an 11-byte reply.
                int rightlength = 9 + returnbyte[8];
                if (rightlength != returnbyte.Length)
                {
                    resuir.ErrorCode = ErrorType.FormatError;
                    resuir.Message = "未知报文格式";
                    return resuir;
                }
                // Coil i is bit i%8 of data byte i/8, low bit first.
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
            catch (Exception ex)
            {
                resuir.ErrorCode = ErrorType.UnKnown;
                resuir.Message = ex.Message;
                return resuir;
            }
        }


        public Result WriteCoil(XNetType mobjtype, int startaddr, bool[] writebit)
        {
            // Same reconnect-then-validate order as ReadCoil; the null check on the array comes
            // after the reconnect attempt.
            if (AutoReConnect && (ComSocket == null || !ComSocket.Connected)) Connect();
            Result resuir = new Result();
            if (writebit == null)
            {
                resuir.ErrorCode = ErrorType.ParamIsNull;
                resuir.Message = "参数不能为空";
                return resuir;
            }
            // Coil limits apply (1–1920 values), and the XNetType must be below 128.
            var outcheck = GeneralErrorCheck(mobjtype, startaddr, writebit.Length, false);
            if (!outcheck.IsSuccess) return outcheck;
            try
            {
                // Packs bits low-first into (n+7)/8 bytes; e.g. {true,false,true} becomes the
                // single byte 0x05.
                byte[] bytes = new byte[(writebit.Length + 7) / 8];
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
                // No function code is given here; the request is built from mobjtype, the count
                // and the packed bytes by TcpCom.CreateWriteHeader.
                var sendbyte = TcpCom.CreateWriteHeader(mobjtype, SerialNum0,
                    startaddr, (ushort)writebit.Length, bytes);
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
                // Write replies are checked only by transaction identifier and function code.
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
            catch (Exception ex)
            {
                resuir.ErrorCode = ErrorType.UnKnown;
                resuir.Message = ex.Message;
                return resuir;
            }


        }
        #endregion

        #region Reg
        public Result<byte[]> ReadRegsByte(XNetType mobjtype, int startaddr, ushort length)
        {
            Result<byte[]> resuir = new Result<byte[]>();
            // Registers: 1–120 items and an XNetType value of 128 or more. Validation runs before
            // the reconnect attempt.
            Result rs = GeneralErrorCheck(mobjtype, startaddr, length, true);
            if (!rs.IsSuccess)
            {
                resuir.ErrorCode = rs.ErrorCode;
                resuir.Message = rs.Message;
                return resuir;
            }
            try
            {
                // The check above already required a connected socket, so this reconnect only runs
                // if the link drops between that check and here.
                if (AutoReConnect && !ComSocket.Connected) Connect();
                var SerialNum0 = SerialNum;
                var sendbyte = TcpCom.CreateReadHeader(mobjtype, SerialNum0, startaddr, length);
                byte[] returnbyte;
                lock (ComObjLock)
                {
                    ComSocket.Send(sendbyte);
                    returnbyte = TcpCom.ReciveModbusData(ComSocket);
                }
                ushort outserialnum0 = (ushort)(returnbyte[0] * 0x100 + returnbyte[1]);
                // Same numeric comparison of transaction identifiers as elsewhere, done here in
                // uint.
                if (Convert.ToUInt32(outserialnum0) != SerialNum0)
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
                // The reply must be exactly 9 header bytes plus the byte count.
                var rightlength = 9 + returnbyte[8];
                if (rightlength != returnbyte.Length)
                {
                    resuir.ErrorCode = ErrorType.FormatError;
                    resuir.Message = "未知报文格式";
                    return resuir;
                }
                resuir.IsSuccess = true;
                resuir.ErrorCode = ErrorType.Succed;
                resuir.Message = "成功";
                // Returns the register data bytes in wire order, high byte first per register.
                resuir.Content = returnbyte.Skip(9).Take(returnbyte[8]).ToArray();
                return resuir;
            }
            catch (Exception ex)
            {
                resuir.ErrorCode = ErrorType.UnKnown;
                resuir.Message = ex.Message;
                return resuir;
            }


        }
        public Result<ushort[]> ReadRegsUshort(XNetType mobjtype, int startaddr, ushort length)
        {
            // Typed reads inherit every validation and error result from ReadRegsByte.
            Result<byte[]> bytersuir = ReadRegsByte(mobjtype, startaddr, length);
            Result<ushort[]> resuir = new Result<ushort[]>
            {
                IsSuccess = bytersuir.IsSuccess,
                ErrorCode = bytersuir.ErrorCode,
                Message = bytersuir.Message
            };
            if (resuir.IsSuccess)
            {
                ushort[] ushorts = new ushort[length];
                for (int i = 0; i < length; i++)
                {
                    // Registers are read high byte first: bytes 0x01, 0x02 give 258.
                    ushorts[i] = (ushort)(bytersuir.Content[2 * i] * 0x100 + bytersuir.Content[2 * i + 1]);
                }
                resuir.Content = ushorts;
            }
            return resuir;
        }
        public Result<short[]> ReadRegsShort(XNetType mobjtype, int startaddr, ushort length)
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
                // Each short is read with BitConverter in the machine's byte order at offset 2*i
                // of TcpCom.ByteDuanXU's output.
                byte[] bytes = TcpCom.ByteDuanXU(bytersuir.Content);
                for (int i = 0; i < length; i++)
                {
                    shorts[i] = BitConverter.ToInt16(bytes, 0 + 2 * i);
                }
                resuir.Content = shorts;
            }
            return resuir;
        }
        public Result<float[]> ReadRegsFloat(XNetType mobjtype, int startaddr, ushort length)
        {
            // Two registers per float; the 120-register limit caps one call at 60 floats.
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
                    floats[i] = BitConverter.ToSingle(bytes, 0 + 4 * i);
                }
                resuir.Content = floats;
            }
            return resuir;
        }
        /// <summary>
        /// Pads odd-length input with one zero byte to fill whole registers; e.g. 5 bytes become 6
        /// and write 3 registers.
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
        public Result WriteRegsByte(XNetType mobjtype, int startaddr, byte[] writebytes)
        {
            Result resuir = new Result();
            if (writebytes == null)
            {
                resuir.ErrorCode = ErrorType.ParamIsNull;
                resuir.Message = "参数不能为空";
                return resuir;
            }
            // The register count is half the padded byte count; an empty array fails validation
            // with ObjNumError.
            writebytes = BytesQuRou(writebytes);
            ushort length = (ushort)(writebytes.Length / 2);
            Result rs = GeneralErrorCheck(mobjtype, startaddr, length, true);
            if (!rs.IsSuccess) return rs;
            try
            {
                if (AutoReConnect && !ComSocket.Connected) Connect();
                var SerialNum0 = SerialNum;
                // mobjtype, the register count and the bytes all go to TcpCom.CreateWriteHeader,
                // which builds the write request.
                var sendbyte = TcpCom.CreateWriteHeader(mobjtype, SerialNum0, startaddr, length, writebytes);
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
                // A write reply is checked only by identifier and function code.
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
            catch (Exception ex)
            {
                resuir.ErrorCode = ErrorType.UnKnown;
                resuir.Message = ex.Message;
                return resuir;
            }
        }
        public Result WriteRegsUShort(XNetType mobjtype, int startaddr, ushort[] writeushort)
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
                // Two bytes per value, high byte first: 0x1234 gives 0x12, 0x34.
                byte[] bytes = new byte[writeushort.Length * 2];
                for (int i = 0; i < writeushort.Length; i++)
                {
                    bytes[i * 2] = (byte)(writeushort[i] >> 8);  //高8位非常重要，你在其它地方看到的代码没有这个是不全的
                    // The byte cast drops bit 8, so the stored byte is the low byte of the value.
                    bytes[i * 2 + 1] = (byte)(writeushort[i] | 0x100);
                }
                resuir = WriteRegsByte(mobjtype, startaddr, bytes);
            }
            return resuir;
        }
        public Result WriteRegsShort(XNetType mobjtype, int startaddr, short[] writeshort)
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
                // Same split as WriteRegsUShort; -1 gives 0xFF, 0xFF because the shift keeps the
                // sign.
                byte[] bytes = new byte[writeshort.Length * 2];
                for (int i = 0; i < writeshort.Length; i++)
                {
                    bytes[i * 2] = (byte)(writeshort[i] >> 8);  //高8位非常重要，你在其它地方看到的代码没有这个是不全的
                    bytes[i * 2 + 1] = (byte)(writeshort[i] | 0x100);
                }
                resuir = WriteRegsByte(mobjtype, startaddr, bytes);
            }
            return resuir;
        }
        public Result WriteRegsFloat(XNetType mobjtype, int startaddr, float[] writefloat)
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
                byte[] bytes = new byte[writefloat.Length * 4];
                for (int i = 0; i < writefloat.Length; i++)
                {
                    // Reordered 1,0,3,2 from GetBytes' platform order. On a little-endian machine
                    // this sends the low word first, each word high byte first; e.g. 2.0f
                    // (0x40000000) becomes 00 00 40 00.
                    var bys = BitConverter.GetBytes(writefloat[i]);
                    bytes[i * 4] = bys[1];
                    bytes[i * 4 + 1] = bys[0];
                    bytes[i * 4 + 2] = bys[3];
                    bytes[i * 4 + 3] = bys[2];
                }
                resuir = WriteRegsByte(mobjtype, startaddr, bytes);
            }
            return resuir;
        }
        #endregion
        /// <summary>
        /// Stops at the first failing rule; IsSuccess is set only when the connection, the count
        /// and the type all pass.
        /// </summary>
        private Result GeneralErrorCheck(XNetType mobjtype, int regaddr, int objnum, bool isreg)
        {
            Result resuir = new Result();
            try
            {
                if (ComSocket == null || !ComSocket.Connected)
                {
                    resuir.ErrorCode = ErrorType.NotConnect;
                    resuir.Message = "通信套接字已经断开连接！";
                    return resuir;
                }
                int maxnum = 120;
                if (!isreg) maxnum = 1920;
                if (1 > objnum || objnum > maxnum)
                {
                    resuir.ErrorCode = ErrorType.ObjNumError;
                    resuir.Message = "通信对象的数量错误，正常取值范围1-120个寄存器，或1-1920个线圈";
                    return resuir;
                }
                // Coil objects are XNetType values below 128 and register objects are 128 and
                // above; e.g. a value of 130 passes for registers but fails for coils.
                if ((isreg && (int)mobjtype < (int)XNetType.D)
                    || (!isreg && (int)mobjtype >= (int)XNetType.D))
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
