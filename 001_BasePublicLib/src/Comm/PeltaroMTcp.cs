/*
 * Reads and writes controller memory over Modbus TCP, one blocking request and reply at a time on
 * a single socket. Public methods take a controller area type and address, validate them, and ask
 * XNetToModbus for a Modbus address. When the answer is ushort.MaxValue, the area-typed path
 * builds the frame from the area type itself. Otherwise the standard coil or register path is
 * used, with Station as the unit id. Each request takes a fresh serial number, sends and receives
 * under ComObjLock, and then checks serial, function code and length before decoding. Connect must
 * succeed first, because every request checks that ComSocket is connected.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BasePublicLib.Comm
{
    public class PeltaroMTcp
    {
        /// <summary>
        /// Backing value in milliseconds; it is kept even when no socket exists yet, so Connect can
        /// apply it later.
        /// </summary>
        private int _recivetimeout = 0;
        /// <summary>
        /// Last serial number handed out; SerialNum advances it before each request.
        /// </summary>
        private ushort _serialnum = 0;

        public string DeviceIP { get; set; }
        /// <summary>
        /// Has no access modifier, so it is private; the constructor fixes it at 502, the standard
        /// Modbus TCP port, and Connect uses it.
        /// </summary>
        int Port { get; set; }
        public int ReciveTimeout
        {
            get { return _recivetimeout; }
            // Applies the value to the live socket when there is one and ignores any failure doing
            // so, then always stores it so a later Connect picks it up.
            set
            {
                try
                {
                    if (ComSocket != null)
                        ComSocket.ReceiveTimeout = value;
                }
                catch { }

                _recivetimeout = value;
            }
        }
        /// <summary>
        /// Modbus unit id, 1 by default, written into frames on the ModbusObjType request path; the
        /// XNetType frame builders are not given it.
        /// </summary>
        public byte Station { get; set; }

        /// <summary>
        /// Replaced by a new socket on every Connect call and shared by all requests.
        /// </summary>
        private Socket ComSocket { get; set; }
        /// <summary>
        /// Held around each send and its receive, so concurrent callers cannot read each other's
        /// replies.
        /// </summary>
        private object ComObjLock { get; set; }

        private ushort SerialNum
        {
            // Hands out values from 1 upward: the counter is bumped before it is returned, and
            // once it has passed 60000 it restarts at 0. So after 60001 the next value is 1.
            // Replies are matched against this value through their first two bytes.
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

        /// <summary>
        /// Only stores settings; no socket exists until Connect, so the timeout set here is merely
        /// kept and applied when connecting.
        /// </summary>
        public PeltaroMTcp(string deviceip)
        {
            DeviceIP = deviceip;
            Port = 502;
            ReciveTimeout = 2000;
            Station = 1;
            ComObjLock = new object();

        }

        /// <summary>
        /// Disconnects without allowing the socket to be reused; if Connect never ran, ComSocket is
        /// null and the resulting exception is swallowed like any other.
        /// </summary>
        public void Dispose()
        {
            try
            {
                ComSocket.Disconnect(false);
            }
            catch { }
            if (ComSocket != null)
                ComSocket.Close();

        }

        /// <summary>
        /// Opens a fresh IPv4 TCP socket to DeviceIP on Port and waits at most 2000 ms for the
        /// connection, whatever ReciveTimeout is. A timeout, an unparsable address string or any
        /// socket failure ends in TcpConnectError carrying the exception message.
        /// </summary>
        public ModbusResult Connect()
        {
            ModbusResult result = new ModbusResult();

            try
            {
                if (this.ComSocket != null)
                    this.ComSocket.Close();
                this.ComSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // IPAddress.Parse throws on a malformed address string; the catch below turns that
                // into TcpConnectError.
                IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Parse(this.DeviceIP), this.Port);
                IAsyncResult asyncResult = ComSocket.BeginConnect(ipEndPoint, null, null);

                // WaitOne returns false when the 2000 ms run out first; the exception thrown next
                // becomes the TcpConnectError result.
                bool success = asyncResult.AsyncWaitHandle.WaitOne(2000);
                if (!success) { ComSocket.Close(); throw new Exception("连接服务器超时，未连接到指定服务器"); }
                ComSocket.EndConnect(asyncResult);

                // The value stored by the ReciveTimeout setter is only applied here, once a socket
                // exists.
                ComSocket.ReceiveTimeout = ReciveTimeout;

                result.IsSuccess = true;
                result.ErrorCode = ModbusErrorType.Succed;
                result.Message = "成功";
                return result;
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.ErrorCode = ModbusErrorType.TcpConnectError;
                result.Message = ex.Message;
                return result;
            }

        }

        #region 私有方法
        /// <summary>
        /// Validation for area-typed requests. The socket must be connected, and the count must be
        /// 1–120 for registers or 1–1920 for bits. The area must also lie on the matching side of
        /// XNetType.D (0x80), since word areas are numbered from 0x80 and bit areas below it. No
        /// address range is checked here; the ModbusObjType overload checks it on the converted
        /// path.
        /// </summary>
        private ModbusResult GeneralErrorCheck(XNetType mobjtype, int regaddr, int objnum, bool isreg)
        {

            ModbusResult result = new ModbusResult();

            try
            {
                if (ComSocket == null || ComSocket.Connected == false)
                {
                    result.ErrorCode = ModbusErrorType.NotConnect;
                    result.Message = "通信套接字已经断开连接！";
                    return result;
                }
                // Per-request limits: 120 registers, or 1920 bits when isreg is false; a count of
                // 0 or one above the limit fails with ObjNumError.
                int num = 120;
                if (isreg == false)
                    num = 1920;

                if (1 > objnum || objnum > num)
                {
                    result.ErrorCode = ModbusErrorType.ObjNumError;
                    result.Message = "通信对象的数量错误，正常取值范围1-120个寄存器，或1-1920个线圈";
                    return result;
                }
                // Register calls need a word area, one valued at least 0x80 such as D or HD;
                // passing M (0x03) here gives TypeError.
                if (isreg && ((int)mobjtype) < ((int)XNetType.D))
                {
                    result.ErrorCode = ModbusErrorType.TypeError;
                    result.Message = "通信对象的类型错误！";
                    return result;
                }
                if (!isreg && ((int)mobjtype) >= ((int)XNetType.D))
                {
                    result.ErrorCode = ModbusErrorType.TypeError;
                    result.Message = "通信对象的类型错误！";
                    return result;
                }

            }
            catch (Exception ex)
            {
                result.ErrorCode = ModbusErrorType.UnKnown;
                result.Message = ex.Message;
                return result;
            }

            result.IsSuccess = true;
            return result;
        }
        /// <summary>
        /// Same connection, count and type checks for plain Modbus object kinds, plus an address
        /// range. regaddr must be at least 1, and regaddr plus objnum must not pass 0xFFFF, so
        /// address 0 is rejected. For example, start 65530 with 10 registers gives 65540 and fails
        /// with ObjAddreError.
        /// </summary>
        private ModbusResult GeneralErrorCheck(ModbusObjType mobjtype, int regaddr, int objnum, bool isreg)
        {

            ModbusResult result = new ModbusResult();

            try
            {
                if (ComSocket == null || ComSocket.Connected == false)
                {
                    result.ErrorCode = ModbusErrorType.NotConnect;
                    result.Message = "通信套接字已经断开连接！";
                    return result;
                }
                int num = 120;
                if (isreg == false)
                    num = 1920;

                if (1 > objnum || objnum > num)
                {
                    result.ErrorCode = ModbusErrorType.ObjNumError;
                    result.Message = "通信对象的数量错误，正常取值范围1-120个寄存器，或1-1920个线圈";
                    return result;
                }
                if (1 > regaddr || regaddr + objnum > 0xffff)
                {
                    result.ErrorCode = ModbusErrorType.ObjAddreError;
                    result.Message = "通信对象的地址错误！";
                    return result;
                }
                // Registers must be Reg or InReg and bits must be Coil or InCoil; the enum values
                // are not grouped by kind, so each member is named.
                if (isreg && (mobjtype != ModbusObjType.InReg && mobjtype != ModbusObjType.Reg))
                {
                    result.ErrorCode = ModbusErrorType.TypeError;
                    result.Message = "通信对象的类型错误！";
                    return result;
                }
                if (!isreg && (mobjtype != ModbusObjType.Coil && mobjtype != ModbusObjType.InCoil))
                {
                    result.ErrorCode = ModbusErrorType.TypeError;
                    result.Message = "通信对象的类型错误！";
                    return result;
                }

            }
            catch (Exception ex)
            {
                result.ErrorCode = ModbusErrorType.UnKnown;
                result.Message = ex.Message;
                return result;
            }

            result.IsSuccess = true;
            return result;
        }

        /// <summary>
        /// Reads bits from an area that XNetToModbus gave no Modbus address for;
        /// TcpCom.CreateReadHeader builds the whole frame from the area type. BitRead has already
        /// validated the request, so nothing is checked again here.
        /// </summary>
        private ModbusResult<bool[]> ReadCoil(XNetType mobjtype, int startaddr, ushort length)
        {
            ModbusResult<bool[]> result = new ModbusResult<bool[]>();

            try
            {

                // Taken once, so the frame carries the same number the reply is later compared
                // with.
                ushort serialnum = this.SerialNum;
                byte[] header = TcpCom.CreateReadHeader(mobjtype, serialnum, startaddr, length);
                byte[] recivebytes;
                // Send and receive stay inside one lock, so this thread reads the reply to its own
                // request.
                lock (ComObjLock)
                {
                    this.ComSocket.Send(header);
                    recivebytes = TcpCom.ReciveModbusData(ComSocket);
                }

                // Bytes 0–1 of a Modbus TCP reply hold the transaction id, high byte first; a
                // mismatch means the reply does not answer this request.
                ushort reciveserial = (ushort)(recivebytes[0] * 256 + recivebytes[1]);
                if (reciveserial != serialnum)
                {
                    result.ErrorCode = ModbusErrorType.ComIdError;
                    result.Message = "通信回复的序列号不一致";
                    return result;
                }

                // Byte 7 is the function code. A device reporting an exception returns a different
                // code there and puts the exception code in byte 8, which TcpCom.ModbusError turns
                // into the result.
                if (header[7] != recivebytes[7])
                {
                    TcpCom.ModbusError(result, recivebytes[8]);
                    return result;
                }

                // A normal reply is 9 header bytes plus the byte count given in byte 8; reading 10
                // bits gives a count of 2 and a total of 11 bytes, and anything else is
                // FormatError.
                int reallength = 9 + recivebytes[8];
                if (reallength != recivebytes.Length)
                {
                    result.ErrorCode = ModbusErrorType.FormatError;
                    result.Message = "未知报文格式";
                    return result;
                }

                // Bits arrive packed low bit first: bit i is bit i % 8 of data byte i / 8, and the
                // data starts at index 9, so bit 10 is bit 2 of recivebytes[10].
                bool[] data = new bool[length];
                for (int i = 0; i < length; i++)
                {
                    int bytenum = i / 8;
                    int bitnum = i % 8;
                    data[i] = Convert.ToBoolean((recivebytes[bytenum + 9] >> bitnum) & 0x01);
                }


                result.IsSuccess = true;
                result.ErrorCode = ModbusErrorType.Succed;
                result.Message = "成功";
                result.Content = data;
                return result;
            }
            catch (Exception ex)
            {
                result.ErrorCode = ModbusErrorType.UnKnown;
                result.Message = ex.Message;
                return result;
            }

        }
        /// <summary>
        /// Writes bits to an area without a Modbus address, framed by TcpCom.CreateWriteHeader from
        /// the area type; BitWrite checks null, count and type first.
        /// </summary>
        private ModbusResult WriteCoil(XNetType mobjtype, int startaddr, bool[] writebit)
        {
            ModbusResult result = new ModbusResult();
            try
            {

                // Packs bits eight to a byte, low bit first, rounding up: 10 bits need 2 bytes,
                // and with bits 0 and 9 set they become 0x01 and 0x02. Each set bit adds its power
                // of two once to a zeroed byte, so the sum equals setting that bit.
                byte[] writedata = new byte[(writebit.Length + 7) / 8];
                int bytenum = 0;
                int bitenum = 0;
                for (int i = 0; i < writebit.Length; i++)
                {
                    bytenum = i / 8;
                    bitenum = i % 8;
                    if (writebit[i] == true)
                        writedata[bytenum] += (byte)Math.Pow(2, bitenum);
                }

                ushort serialnum = this.SerialNum;
                byte[] sendbytes = TcpCom.CreateWriteHeader(mobjtype, serialnum, startaddr, (ushort)writebit.Length, writedata);
                byte[] receivebytes;
                lock (ComObjLock)
                {
                    this.ComSocket.Send(sendbytes);
                    receivebytes = TcpCom.ReciveModbusData(ComSocket);
                }

                ushort reciveserial = (ushort)(receivebytes[0] * 256 + receivebytes[1]);
                if (reciveserial != serialnum)
                {
                    result.ErrorCode = ModbusErrorType.ComIdError;
                    result.Message = "通信回复的序列号不一致";
                    return result;
                }

                // A write reply is judged only by its serial and by the function code echoed in
                // byte 7; no payload is decoded.
                if (sendbytes[7] != receivebytes[7])
                {
                    TcpCom.ModbusError(result, receivebytes[8]);
                    return result;
                }


                result.IsSuccess = true;
                result.ErrorCode = ModbusErrorType.Succed;
                result.Message = "成功";
                return result;
            }
            catch (Exception ex)
            {
                result.ErrorCode = ModbusErrorType.UnKnown;
                result.Message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// Reads registers from a word area without a Modbus address and returns the raw data
        /// bytes, two per register, in the order the device sent them.
        /// </summary>
        private ModbusResult<byte[]> ReadRegsByte(XNetType mobjtype, int startaddr, ushort length)
        {
            ModbusResult<byte[]> result = new ModbusResult<byte[]>();
            try
            {

                ushort serialnum = this.SerialNum;
                byte[] header = TcpCom.CreateReadHeader(mobjtype, serialnum, startaddr, length);
                byte[] recivebytes;
                lock (ComObjLock)
                {
                    this.ComSocket.Send(header);
                    recivebytes = TcpCom.ReciveModbusData(ComSocket);
                }

                ushort reciveserial = (ushort)(recivebytes[0] * 256 + recivebytes[1]);
                if (reciveserial != serialnum)
                {
                    result.ErrorCode = ModbusErrorType.ComIdError;
                    result.Message = "通信回复的序列号不一致";
                    return result;
                }
                if (header[7] != recivebytes[7])
                {
                    TcpCom.ModbusError(result, recivebytes[8]);
                    return result;
                }

                int reallength = 9 + recivebytes[8];
                if (reallength != recivebytes.Length)
                {
                    result.ErrorCode = ModbusErrorType.FormatError;
                    result.Message = "未知报文格式";
                    return result;
                }

                result.IsSuccess = true;
                result.ErrorCode = ModbusErrorType.Succed;
                result.Message = "成功";
                // Keeps only the data bytes after the 9-byte header, as many as byte 8 states; 3
                // registers yield 6 bytes.
                result.Content = recivebytes.Skip(9).Take(recivebytes[8]).ToArray();
                return result;
            }
            catch (Exception ex)
            {
                result.ErrorCode = ModbusErrorType.UnKnown;
                result.Message = ex.Message;
                return result;
            }

        }
        /// <summary>
        /// Pads an odd-length array with a trailing zero so it fills whole 16-bit registers: 3
        /// bytes become 4, that is 2 registers. An even-length array is returned as the same
        /// instance.
        /// </summary>
        private static byte[] BytesQuRou(byte[] sourcebyte)
        {
            if (sourcebyte.Length % 2 == 1)
            {
                byte[] newbytes = new byte[sourcebyte.Length + 1];
                Array.Copy(sourcebyte, newbytes, sourcebyte.Length);
                return newbytes;
            }
            else
                return sourcebyte;
        }

        private ModbusResult WriteRegsByte(XNetType mobjtype, int startaddr, byte[] writebytes)
        {
            ModbusResult result = new ModbusResult();
            try
            {

                writebytes = BytesQuRou(writebytes);

                // The register count is half the padded length, so 5 bytes become 6 and then 3
                // registers, and the lone last byte is sent as the high byte of a register whose
                // low byte is 0.
                ushort length1 = (ushort)(writebytes.Length / 2);

                ushort serialnum = this.SerialNum;
                byte[] sendbytes = TcpCom.CreateWriteHeader(mobjtype, serialnum, startaddr, length1, writebytes);
                byte[] recivebytes;
                lock (ComObjLock)
                {
                    this.ComSocket.Send(sendbytes);
                    recivebytes = TcpCom.ReciveModbusData(ComSocket);
                }

                ushort reciveserial = (ushort)(recivebytes[0] * 256 + recivebytes[1]);
                if (reciveserial != serialnum)
                {
                    result.ErrorCode = ModbusErrorType.ComIdError;
                    result.Message = "通信回复的序列号不一致";
                    return result;
                }

                if (sendbytes[7] != recivebytes[7])
                {
                    TcpCom.ModbusError(result, recivebytes[8]);
                    return result;
                }


                result.IsSuccess = true;
                result.ErrorCode = ModbusErrorType.Succed;
                result.Message = "成功";
                return result;
            }
            catch (Exception ex)
            {
                result.ErrorCode = ModbusErrorType.UnKnown;
                result.Message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// Standard Modbus bit read. It re-checks the converted address and count, then builds the
        /// frame with Station as the unit id; decoding matches the area-typed ReadCoil.
        /// </summary>
        private ModbusResult<bool[]> ReadCoil(ModbusObjType mobjtype, ushort startaddr, ushort length)
        {
            ModbusResult<bool[]> result = new ModbusResult<bool[]>();

            ModbusResult checkresult = GeneralErrorCheck(mobjtype, startaddr, length, false);
            if (checkresult.IsSuccess == false)
            {
                result.ErrorCode = checkresult.ErrorCode;
                result.Message = checkresult.Message;
                return result;
            }

            try
            {
                // Function 1 reads coils; InCoil switches to function 2, which reads discrete
                // inputs.
                byte functionbyte = 1;
                if (mobjtype == ModbusObjType.InCoil)
                    functionbyte = 2;

                ushort serialnum = this.SerialNum;
                byte[] header = TcpCom.CreateReadHeader(serialnum, Station, startaddr, length, functionbyte);
                byte[] recivebytes;
                lock (ComObjLock)
                {
                    this.ComSocket.Send(header);
                    recivebytes = TcpCom.ReciveModbusData(ComSocket);
                }

                ushort reciveserial = (ushort)(recivebytes[0] * 256 + recivebytes[1]);
                if (reciveserial != serialnum)
                {
                    result.ErrorCode = ModbusErrorType.ComIdError;
                    result.Message = "通信回复的序列号不一致";
                    return result;
                }

                if (header[7] != recivebytes[7])
                {
                    TcpCom.ModbusError(result, recivebytes[8]);
                    return result;
                }

                int reallength = 9 + recivebytes[8];
                if (reallength != recivebytes.Length)
                {
                    result.ErrorCode = ModbusErrorType.FormatError;
                    result.Message = "未知报文格式";
                    return result;
                }

                bool[] data = new bool[length];
                for (int i = 0; i < length; i++)
                {
                    int bytenum = i / 8;
                    int bitnum = i % 8;
                    data[i] = Convert.ToBoolean((recivebytes[bytenum + 9] >> bitnum) & 0x01);
                }


                result.IsSuccess = true;
                result.ErrorCode = ModbusErrorType.Succed;
                result.Message = "成功";
                result.Content = data;
                return result;
            }
            catch (Exception ex)
            {
                result.ErrorCode = ModbusErrorType.UnKnown;
                result.Message = ex.Message;
                return result;
            }

        }
        /// <summary>
        /// Writes coils at a converted address; the address and count are re-checked against the
        /// Coil limits before the bits are packed.
        /// </summary>
        private ModbusResult WriteCoil(ushort startaddr, bool[] writebit)
        {
            ModbusResult result = new ModbusResult();

            if (writebit == null)
            {
                result.ErrorCode = ModbusErrorType.ParamIsNull;
                result.Message = "参数不能为空";
                return result;
            }

            ModbusResult checkresult = GeneralErrorCheck(ModbusObjType.Coil, startaddr, writebit.Length, false);
            if (checkresult.IsSuccess == false)
                return checkresult;

            try
            {

                byte[] writedata = new byte[(writebit.Length + 7) / 8];
                int bytenum = 0;
                int bitenum = 0;
                for (int i = 0; i < writebit.Length; i++)
                {
                    bytenum = i / 8;
                    bitenum = i % 8;
                    if (writebit[i] == true)
                        writedata[bytenum] += (byte)Math.Pow(2, bitenum);
                }

                ushort serialnum = this.SerialNum;
                // 15 is the Modbus write-multiple-coils function; the quantity sent is the bit
                // count, while writedata holds the packed bytes.
                byte[] sendbytes = TcpCom.CreateWriteHeader(serialnum, Station, startaddr, 15, (ushort)writebit.Length, writedata);
                byte[] receivebytes;
                lock (ComObjLock)
                {
                    this.ComSocket.Send(sendbytes);
                    receivebytes = TcpCom.ReciveModbusData(ComSocket);
                }

                ushort reciveserial = (ushort)(receivebytes[0] * 256 + receivebytes[1]);
                if (reciveserial != serialnum)
                {
                    result.ErrorCode = ModbusErrorType.ComIdError;
                    result.Message = "通信回复的序列号不一致";
                    return result;
                }

                if (sendbytes[7] != receivebytes[7])
                {
                    TcpCom.ModbusError(result, receivebytes[8]);
                    return result;
                }


                result.IsSuccess = true;
                result.ErrorCode = ModbusErrorType.Succed;
                result.Message = "成功";
                return result;
            }
            catch (Exception ex)
            {
                result.ErrorCode = ModbusErrorType.UnKnown;
                result.Message = ex.Message;
                return result;
            }
        }
        /// <summary>
        /// Standard register read that returns the raw data bytes as the device sent them.
        /// </summary>
        private ModbusResult<byte[]> ReadRegsByte(ModbusObjType mobjtype, ushort startaddr, ushort length)
        {
            ModbusResult<byte[]> result = new ModbusResult<byte[]>();

            ModbusResult checkresult = GeneralErrorCheck(mobjtype, startaddr, length, true);
            if (checkresult.IsSuccess == false)
            {
                result.ErrorCode = checkresult.ErrorCode;
                result.Message = checkresult.Message;
                return result;
            }


            try
            {
                // Function 3 reads holding registers; InReg switches to function 4, which reads
                // input registers.
                byte functionbyte = 3;
                if (mobjtype == ModbusObjType.InReg)
                    functionbyte = 4;

                ushort serialnum = this.SerialNum;
                byte[] header = TcpCom.CreateReadHeader(serialnum, Station, startaddr, length, functionbyte);
                byte[] recivebytes;
                lock (ComObjLock)
                {
                    this.ComSocket.Send(header);
                    recivebytes = TcpCom.ReciveModbusData(ComSocket);
                }

                ushort reciveserial = (ushort)(recivebytes[0] * 256 + recivebytes[1]);
                if (reciveserial != serialnum)
                {
                    result.ErrorCode = ModbusErrorType.ComIdError;
                    result.Message = "通信回复的序列号不一致";
                    return result;
                }
                if (header[7] != recivebytes[7])
                {
                    TcpCom.ModbusError(result, recivebytes[8]);
                    return result;
                }

                int reallength = 9 + recivebytes[8];
                if (reallength != recivebytes.Length)
                {
                    result.ErrorCode = ModbusErrorType.FormatError;
                    result.Message = "未知报文格式";
                    return result;
                }

                result.IsSuccess = true;
                result.ErrorCode = ModbusErrorType.Succed;
                result.Message = "成功";
                result.Content = recivebytes.Skip(9).Take(recivebytes[8]).ToArray();
                return result;
            }
            catch (Exception ex)
            {
                result.ErrorCode = ModbusErrorType.UnKnown;
                result.Message = ex.Message;
                return result;
            }

        }
        /// <summary>
        /// Writes registers at a converted address: pads an odd byte array, takes half its length
        /// as the register count and re-checks the range before sending.
        /// </summary>
        private ModbusResult WriteRegsByte(ushort startaddr, byte[] writebytes)
        {
            ModbusResult result = new ModbusResult();
            if (writebytes == null)
            {
                result.ErrorCode = ModbusErrorType.ParamIsNull;
                result.Message = "参数不能为空";
                return result;
            }
            writebytes = BytesQuRou(writebytes);


            ushort length1 = (ushort)(writebytes.Length / 2);
            ModbusResult checkresult = GeneralErrorCheck(ModbusObjType.Reg, startaddr, length1, true);
            if (checkresult.IsSuccess == false)
                return checkresult;


            try
            {
                ushort serialnum = this.SerialNum;
                // 16 is the Modbus write-multiple-registers function; length1 is the register
                // count and writebytes the padded data.
                byte[] sendbytes = TcpCom.CreateWriteHeader(serialnum, Station, startaddr, 16, length1, writebytes);
                byte[] receivebytes;
                lock (ComObjLock)
                {
                    this.ComSocket.Send(sendbytes);
                    receivebytes = TcpCom.ReciveModbusData(ComSocket);
                }

                ushort reciveserial = (ushort)(receivebytes[0] * 256 + receivebytes[1]);
                if (reciveserial != serialnum)
                {
                    result.ErrorCode = ModbusErrorType.ComIdError;
                    result.Message = "通信回复的序列号不一致";
                    return result;
                }

                if (sendbytes[7] != receivebytes[7])
                {
                    TcpCom.ModbusError(result, receivebytes[8]);
                    return result;
                }


                result.IsSuccess = true;
                result.ErrorCode = ModbusErrorType.Succed;
                result.Message = "成功";
                return result;
            }
            catch (Exception ex)
            {
                result.ErrorCode = ModbusErrorType.UnKnown;
                result.Message = ex.Message;
                return result;
            }
        }

        #endregion

        #region 公共方法

        #region Bit
        /// <summary>
        /// Validates the area and count, then asks XNetToModbus.XNetBitConvert for a Modbus coil
        /// address. ushort.MaxValue sends the read down the area-typed path with the original
        /// address. Any other value is read as coils at that address, where the second check
        /// rejects address 0.
        /// </summary>
        public ModbusResult<bool[]> BitRead(XNetType mobjtype, int startaddr, ushort length)/*(线圈、输出线圈，从0开始编址)*/
        {
            ModbusResult<bool[]> result = new ModbusResult<bool[]>();

            ModbusResult checkresult = GeneralErrorCheck(mobjtype, startaddr, length, false);
            if (checkresult.IsSuccess == false)
            {
                result.ErrorCode = checkresult.ErrorCode;
                result.Message = checkresult.Message;
                return result;
            }

            // The converter receives the area, the original address and the bit count.
            ushort startaddr1 = XNetToModbus.XNetBitConvert(mobjtype, startaddr, length);
            if (startaddr1 == ushort.MaxValue)
                return ReadCoil(mobjtype, startaddr, length);
            else
                return ReadCoil(ModbusObjType.Coil, startaddr1, length);
        }
        /// <summary>
        /// Routes writes in the same way as BitRead; a null array gives ParamIsNull, and an empty
        /// one fails the count check with ObjNumError.
        /// </summary>
        public ModbusResult BitWrite(XNetType mobjtype, int startaddr, bool[] writebit)/*(线圈、输出线圈，从0开始编址)*/
        {
            ModbusResult result = new ModbusResult();

            if (writebit == null)
            {
                result.ErrorCode = ModbusErrorType.ParamIsNull;
                result.Message = "参数不能为空";
                return result;
            }

            ModbusResult checkresult = GeneralErrorCheck(mobjtype, startaddr, writebit.Length, false);
            if (checkresult.IsSuccess == false)
                return checkresult;

            ushort startaddr1 = XNetToModbus.XNetBitConvert(mobjtype, startaddr, (ushort)writebit.Length);
            if (startaddr1 == ushort.MaxValue)
                return WriteCoil(mobjtype,startaddr, writebit);
            else
                return WriteCoil(startaddr1, writebit);
        }
        #endregion

        #region Byte
        /// <summary>
        /// Reads length registers and returns their bytes, two per register; validation and
        /// fallback work as in BitRead, using XNetRegConvert and the register limit of 1–120.
        /// </summary>
        public ModbusResult<byte[]> RegRead_Byte(XNetType mobjtype, int startaddr, ushort length)
        {

            ModbusResult<byte[]> result = new ModbusResult<byte[]>();

            ModbusResult checkresult = GeneralErrorCheck(mobjtype, startaddr, length, true);
            if (checkresult.IsSuccess == false)
            {
                result.ErrorCode = checkresult.ErrorCode;
                result.Message = checkresult.Message;
                return result;
            }


            ushort startaddr1 = XNetToModbus.XNetRegConvert(mobjtype, startaddr, length);
            if(startaddr1==ushort.MaxValue)
                return ReadRegsByte(mobjtype, startaddr, length);
            else
                return ReadRegsByte(ModbusObjType.Reg, startaddr1, length);

        }
        /// <summary>
        /// Builds each value from a byte pair, high byte first: bytes 0x12 and 0x34 give 0x1234,
        /// which is 4660. Status and message are copied from the byte read, and Content is set only
        /// on success.
        /// </summary>
        public ModbusResult<ushort[]> RegRead_Ushort(XNetType mobjtype, int startaddr, ushort length)
        {
            ModbusResult<byte[]> reg1 = RegRead_Byte(mobjtype, startaddr, length);
            ModbusResult<ushort[]> result = new ModbusResult<ushort[]>() { IsSuccess = reg1.IsSuccess, ErrorCode = reg1.ErrorCode, Message = reg1.Message };


            if (result.IsSuccess)
            {
                ushort[] ushortarr = new ushort[length];

                for (int i = 0; i < length; i++)
                {
                    ushortarr[i] = (ushort)(reg1.Content[2 * i] * 256 + reg1.Content[2 * i + 1]);
                }

                result.Content = ushortarr;
            }

            return result;
        }
        /// <summary>
        /// Reads length registers, passes their bytes through TcpCom.ByteDuanXU and takes a 16-bit
        /// signed value from every 2 bytes of its output.
        /// </summary>
        public ModbusResult<short[]> RegRead_Short(XNetType mobjtype, int startaddr, ushort length)
        {

            ModbusResult<byte[]> reg1 = RegRead_Byte(mobjtype, startaddr, length);
            ModbusResult<short[]> ret = new ModbusResult<short[]>() { IsSuccess = reg1.IsSuccess, ErrorCode = reg1.ErrorCode, Message = reg1.Message };

            if (ret.IsSuccess)
            {
                short[] shortret = new short[length];
                byte[] bys1 = TcpCom.ByteDuanXU(reg1.Content);
                for (int i = 0; i < length; i++)
                {
                    shortret[i] = BitConverter.ToInt16(bys1, 2 * i);
                }
                ret.Content = shortret;
            }
            return ret;
        }
        /// <summary>
        /// Every 4 bytes of TcpCom.ByteDuanXU's output become one float, read with
        /// BitConverter.ToSingle.
        /// </summary>
        public ModbusResult<float[]> RegRead_Float(XNetType mobjtype, int startaddr, ushort length)
        {

            // Each float spans two 16-bit registers, so twice as many registers are requested as
            // floats.
            ModbusResult<byte[]> reg1 = RegRead_Byte(mobjtype, startaddr, (ushort)(length * 2));
            ModbusResult<float[]> ret = new ModbusResult<float[]>() { IsSuccess = reg1.IsSuccess, ErrorCode = reg1.ErrorCode, Message = reg1.Message };

            if (ret.IsSuccess)
            {
                float[] floatret = new float[length];
                byte[] bys1 = TcpCom.ByteDuanXU(reg1.Content);
                for (int i = 0; i < length; i++)
                {
                    floatret[i] = BitConverter.ToSingle(bys1, 4 * i);
                }

                ret.Content = floatret;
            }
            return ret;
        }
        /// <summary>
        /// Pads the bytes to whole registers and checks the register count, 1–120 or up to 240
        /// bytes. It then routes as BitWrite does: ushort.MaxValue from XNetRegConvert selects the
        /// area-typed write, and any other value a function 16 write at that address.
        /// </summary>
        public ModbusResult RegWrite_Byte(XNetType mobjtype, int startaddr, byte[] writebytes)
        {
            ModbusResult result = new ModbusResult();
            if (writebytes == null)
            {
                result.ErrorCode = ModbusErrorType.ParamIsNull;
                result.Message = "参数不能为空";
                return result;
            }
            writebytes = BytesQuRou(writebytes);

            ushort length1 = (ushort)(writebytes.Length / 2);
            ModbusResult checkresult = GeneralErrorCheck(mobjtype, startaddr, length1, true);
            if (checkresult.IsSuccess == false)
                return checkresult;

            ushort startaddr1 = XNetToModbus.XNetRegConvert(mobjtype, startaddr, length1);
            if (startaddr1 == ushort.MaxValue)
                return WriteRegsByte(mobjtype, startaddr, writebytes);
            else
                return WriteRegsByte(startaddr1, writebytes);
        }
        #endregion

        #region UShort
        /// <summary>
        /// Splits each value high byte first, the same order RegRead_Ushort combines on reading, so
        /// 0x1234 becomes 0x12, 0x34. The result then goes through RegWrite_Byte, including its
        /// null, count and routing rules.
        /// </summary>
        public ModbusResult RegWrite_UShort(XNetType mobjtype, int startaddr, ushort[] writeushort)
        {
            ModbusResult result = new ModbusResult();
            if (writeushort == null)
            {
                result.ErrorCode = ModbusErrorType.ParamIsNull;
                result.Message = "参数不能为空";
                return result;
            }

            byte[] writebytes = new byte[writeushort.Length * 2];
            for (int i = 0; i < writeushort.Length; i++)
            {
                writebytes[i * 2] = (byte)(writeushort[i] >> 8);
                // OR-ing with 0xFF00 only changes the high byte, which the cast to byte drops, so
                // this stores the low byte.
                writebytes[i * 2 + 1] = (byte)(writeushort[i] | 0xff00);
            }

            result = RegWrite_Byte(mobjtype, startaddr, writebytes);

            return result;
        }
        #endregion

        #region Short
        /// <summary>
        /// Uses the same high-byte-first split as RegWrite_UShort.
        /// </summary>
        public ModbusResult RegWrite_Short(XNetType mobjtype, int startaddr, short[] writeshort)
        {
            ModbusResult result = new ModbusResult();
            if (writeshort == null)
            {
                result.ErrorCode = ModbusErrorType.ParamIsNull;
                result.Message = "参数不能为空";
                return result;
            }

            byte[] writebytes = new byte[writeshort.Length * 2];
            for (int i = 0; i < writeshort.Length; i++)
            {
                writebytes[i * 2] = (byte)(writeshort[i] >> 8);
                // For negative values the shift keeps the sign bits, but the byte cast keeps only
                // 8 bits, so -2 (0xFFFE) becomes 0xFF, 0xFE.
                writebytes[i * 2 + 1] = (byte)(writeshort[i] | 0xff00);
            }

            result = RegWrite_Byte(mobjtype, startaddr, writebytes);

            return result;
        }
        #endregion

        #region Float
        /// <summary>
        /// Writes each float as two registers, low word first, each register high byte first; the
        /// bytes then go through RegWrite_Byte.
        /// </summary>
        public ModbusResult RegWrite_Float(XNetType mobjtype, int startaddr, float[] writefloat)
        {
            ModbusResult result = new ModbusResult();
            if (writefloat == null)
            {
                result.ErrorCode = ModbusErrorType.ParamIsNull;
                result.Message = "参数不能为空";
                return result;
            }

            byte[] writebytes = new byte[writefloat.Length * 4];//浮点数占用4个字节
            for (int i = 0; i < writefloat.Length; i++)
            {
                // BitConverter gives the least significant byte first on a little-endian host, so
                // b0 b1 b2 b3 are stored as b1 b0 b3 b2. For 1.0f (0x3F800000) that is 0x00 0x00
                // 0x3F 0x80: the first register is 0x0000 and the second 0x3F80.
                byte[] floatbytes = BitConverter.GetBytes(writefloat[i]);
                writebytes[i * 4] = floatbytes[1];
                writebytes[i * 4 + 1] = floatbytes[0];
                writebytes[i * 4 + 2] = floatbytes[3];
                writebytes[i * 4 + 3] = floatbytes[2];

            }

            result = RegWrite_Byte(mobjtype, startaddr, writebytes);

            return result;
        }
        #endregion

        #endregion

    }
}
