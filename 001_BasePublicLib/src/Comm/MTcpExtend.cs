/*
 * Implements a Modbus TCP client over a raw socket, with one request and one reply per call.
 * Connect opens the socket with a fixed two-second wait. Every read or write then runs the same
 * sequence: an optional reconnect, GeneralErrorCheck, a frame built by TcpCom, then a send and
 * receive under ComObjLock. After that the reply's transaction id, function code and length are
 * checked, and the payload is decoded. The typed register readers and writers only convert values
 * to and from bytes, then delegate to ReadRegsByte or WriteRegsByte. Every failure is returned in
 * a ModbusResult with an error kind and message rather than thrown.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;

/// <summary>Modbus通讯模块</summary>
namespace BasePublicLib.Comm
{
    /// <summary>
    /// 带Modbus通讯协议的Tcp Client类
    /// </summary>
    public class MTcpExtend : IDisposable
    {
        //通讯成员变量
        /// <summary>Tcp通讯IP</summary>
        public string DeviceIP { get; set; }
        /// <summary>Tcp通讯端口</summary>
        int Port { get; set; }

        /// <summary>接收超时时间</summary>
        private int _recivetimeout;
        /// <summary>接收超时时间</summary>
        public int ReciveTimeout
        {
            get
            {
                return _recivetimeout;
            }
            set
            {
                // Exceptions from the socket are swallowed, but the value is still stored, so
                // Connect can apply it to the next socket it creates.
                try
                {
                    if (ComSocket != null)
                        ComSocket.ReceiveTimeout = value;
                }
                catch { }
                _recivetimeout = value;
            }
        }
        /// <summary>连接超时时是否自动重连</summary>
        public bool AutoReConnect { get; set; }

        /// <summary>Modbus从站号，通常使用1</summary>
        public byte Station { get; set; }
        /// <summary>通讯序列号</summary>
        private ushort _serialnum;
        /// <summary>通讯序列号</summary>
        private ushort SerialNum {  get { if (_serialnum > 60000) _serialnum = 0; _serialnum++; return _serialnum; } set {_serialnum = value;  } }
        /// <summary>Modbus 连接套接字</summary>
        public Socket ComSocket { get; set; }
        /// <summary>通讯的锁对象</summary>
        private object ComObjLock { get; set; }

        /// <summary>构造函数</summary>
        /// <param name="deviceip">设备IP</param>
        public MTcpExtend(string deviceip)
        {
            // The port is always 502 and the station is always 1 here; the socket is created only
            // by Connect.
            this.DeviceIP = deviceip;
            this.Port = 502;
            this.ReciveTimeout = 2000;
            this.Station = 1;
            this.ComObjLock = new object();
        }
        /// <summary>断开socket连接</summary>
        public void Dispose()
        {
            // The catch also absorbs the NullReferenceException raised when Connect was never
            // called and ComSocket is still null.
            try
            {
                this.ComSocket.Disconnect(false);
            }
            catch { }
            if (this.ComSocket != null) this.ComSocket.Dispose();
        }
        /// <summary>连接Tcp</summary>
        /// <returns>连接的结果</returns>
        public ModbusResult Connect()
        {
            ModbusResult rt = new ModbusResult();
            try
            {
                // Any previous socket is disposed so that a reconnect always starts on a fresh
                // Socket instance.
                if (this.ComSocket != null) this.ComSocket.Dispose();
                this.ComSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // IPAddress.Parse accepts only a literal address; a host name throws here and is
                // reported as TcpConnectError.
                IPEndPoint ip = new IPEndPoint(IPAddress.Parse(DeviceIP), this.Port);
                IAsyncResult asyncResult = this.ComSocket.BeginConnect(ip, null, null);
                // The connect wait is fixed at 2000 ms and does not depend on ReciveTimeout; on
                // timeout the thrown exception is turned into a TcpConnectError result below.
                bool success = asyncResult.AsyncWaitHandle.WaitOne(2000);
                if (!success) throw new Exception("连接服务器超时，未连接到指定服务器");
                this.ComSocket.EndConnect(asyncResult);
                // The receive timeout is reapplied because the new socket does not carry the value
                // set earlier through the property.
                this.ComSocket.ReceiveTimeout = this.ReciveTimeout;
                rt.IsSuccess = true;
                rt.ErrorCode = ModbusErrorType.Succed;
                rt.Message = "成功";
                return rt;
            }
            catch (Exception ex)
            {
                rt.IsSuccess = false;
                rt.ErrorCode = ModbusErrorType.TcpConnectError;
                rt.Message = ex.Message;
                return rt;
            }
        }
        /// <summary>检查通信条件是否满足</summary>
        /// <param name="mobjtype">寄存器对象类型</param>
        /// <param name="regaddr">寄存器地址</param>
        /// <param name="objnum">通信对象数量</param>
        /// <param name="isreg">标记为寄存器对象</param>
        /// <returns>通信模块执行结果</returns>
        private ModbusResult GeneralErrorCheck(XNetType mobjtype, int regaddr, int objnum, bool isreg)
        {
            // IsSuccess is set to true only at the very end, so every early return below reports
            // failure.
            ModbusResult rt = new ModbusResult();
            try
            {
                if (this.ComSocket == null || this.ComSocket.Connected == false)
                {
                    rt.ErrorCode = ModbusErrorType.NotConnect;
                    rt.Message = "通信套接字已经断开连接！";
                    return rt;
                }
                // Limits are 120 for registers and 1920 for coils; for example, objnum 0 or 121
                // registers gives ObjNumError.
                int maxobjnum = 120;
                if (isreg == false) maxobjnum = 1920;
                if (1 > objnum || objnum > maxobjnum)
                {
                    rt.ErrorCode = ModbusErrorType.ObjNumError;
                    rt.Message = "通信对象的数量错误，正常取值范围1-120个寄存器，或1-1920个线圈";
                    return rt;
                }
                // Register kinds must have an XNetType value of 128 or more and coil kinds a value
                // below 128, so a coil type passed to a register method is rejected here.
                if (isreg == true && (int)mobjtype < (int)XNetType.D)
                {
                    rt.ErrorCode = ModbusErrorType.TypeError;
                    rt.Message = "通信对象的类型错误！";
                    return rt;
                }
                else if (isreg == false && (int)mobjtype >= (int)XNetType.D)
                {
                    rt.ErrorCode = ModbusErrorType.TypeError;
                    rt.Message = "通信对象的类型错误！";
                    return rt;
                }
            }
            catch (Exception ex)
            {
                rt.ErrorCode = ModbusErrorType.UnKnown;
                rt.Message = ex.Message;
                return rt;
            }
            rt.IsSuccess = true;
            return rt;
        }
        /// <summary>读取连续线圈的状态（读）</summary>
        /// <remarks>起始地址为1000,则再发送的1000为起始地址进行读取</remarks>
        /// <param name="mobjtype">线圈寄存器类型</param>
        /// <param name="startaddr">寄存器起始地址</param>
        /// <param name="length">线圈的个数</param>
        /// <returns>通信操作的结果</returns>
        public ModbusResult<bool[]> ReadCoil(XNetType mobjtype, int startaddr, ushort length)
        {
            // The result of Connect is ignored; if reconnecting fails, GeneralErrorCheck finds the
            // socket still disconnected and returns NotConnect.
            if (AutoReConnect && (ComSocket == null || ComSocket.Connected == false)) Connect();
            ModbusResult<bool[]> rt = new ModbusResult<bool[]>();
            ModbusResult commrt = GeneralErrorCheck(mobjtype, startaddr, length, false);
            if (!commrt.IsSuccess)
            {
                rt.ErrorCode = commrt.ErrorCode;
                rt.Message = commrt.Message;
                return rt;
            }
            try
            {
                // Each read of SerialNum advances the counter, so it is read once and kept for
                // comparing against the reply id.
                ushort sendid = this.SerialNum;
                byte[] sendbyte = TcpCom.CreateReadHeader(mobjtype, sendid, startaddr, length);
                byte[] reciveByte;
                // Send and receive share one lock so that concurrent callers cannot interleave
                // frames or take each other's replies.
                lock (this.ComObjLock)
                {
                    ComSocket.Send(sendbyte);

                    reciveByte = TcpCom.ReciveModbusData(ComSocket); //接收寄存器数据的报文
                }
                // In Modbus TCP the first two bytes hold the transaction id, big-endian, and the
                // reply must echo the id of the request.
                ushort reciveid = (ushort)(reciveByte[0] * 256 + reciveByte[1]);
                if (reciveid != sendid)
                {
                    rt.ErrorCode = ModbusErrorType.ComIdError;
                    rt.Message = "通信回复的序列号不一致";
                    return rt;
                }
                // Byte 7 is the function code; a different code in the reply marks a Modbus
                // exception reply, whose exception code sits in byte 8.
                if (sendbyte[7] != reciveByte[7])
                {
                    TcpCom.ModbusError(rt, reciveByte[8]);
                    return rt;
                }
                // Byte 8 is the data byte count, and the data starts at byte 9, so a complete
                // reply is exactly 9 plus that count bytes long.
                int num = 9 + reciveByte[8];
                if (num != reciveByte.Length)
                {
                    rt.ErrorCode = ModbusErrorType.FormatError;
                    rt.Message = "未知报文格式";
                    return rt;
                }
                // Coils arrive packed eight per byte with the lowest bit first; for example, coil
                // 9 is bit 1 of data byte 1, which is reply byte 10.
                bool[] vs = new bool[length];
                for (int i = 0; i < length; i++)
                {
                    int bx = i / 8;
                    int offset = i % 8;
                    vs[i] = Convert.ToBoolean((reciveByte[9 + bx] >> offset) & 0x01);
                }
                rt.IsSuccess = true;
                rt.ErrorCode = ModbusErrorType.Succed;
                rt.Message = "成功";
                rt.Content = vs;
            }
            catch (Exception ex)
            {
                rt.ErrorCode = ModbusErrorType.UnKnown;
                rt.Message = ex.Message;
                return rt;
            }
            return rt;
        }
        /// <summary>连续写线圈</summary>
        /// <param name="mobjtype">线圈寄存器类型</param>
        /// <param name="startaddr">写入的起始位置</param>
        /// <param name="writebit">写入的位数组，长度不能超过1920</param>
        /// <returns>通信操作的结果</returns>
        public ModbusResult WriteCoil(XNetType mobjtype, int startaddr, bool[] writebit)
        {
            if (this.AutoReConnect && (this.ComSocket == null || !this.ComSocket.Connected)) this.Connect();
            ModbusResult rt = new ModbusResult();
            if (writebit == null)
            {
                rt.ErrorCode = ModbusErrorType.ParamIsNull;
                rt.Message = "参数不能为空";
                return rt;
            }
            var commRt = GeneralErrorCheck(mobjtype, startaddr, writebit.Length, false);
            if (!commRt.IsSuccess)
            {
                return commRt;
            }
            try
            {
                // Bits are packed eight per byte with the lowest bit first and rounded up; 9 coils
                // need 2 bytes, and {true,false,true} packs to 0x05.
                byte[] objdata = new byte[(writebit.Length + 7) / 8];

                int byteindex = 0; int bitindex = 0;
                for (int i = 0; i < writebit.Length; i++)
                {
                    byteindex = i / 8;
                    bitindex = i % 8;
                    if (writebit[i]) objdata[byteindex] += (byte)Math.Pow(2, bitindex);
                }

                ushort sendid = this.SerialNum;
                // The coil count, not the byte count, is passed as the quantity, because the
                // device needs the exact number of bits.
                byte[] sendbyte = TcpCom.CreateWriteHeader(mobjtype, sendid, startaddr, (ushort)(writebit.Length), objdata);
                byte[] reciveByte;
                lock (this.ComObjLock)
                {
                    ComSocket.Send(sendbyte);
                    reciveByte = TcpCom.ReciveModbusData(ComSocket); //接收寄存器数据的报文
                }
                ushort reciveid = (ushort)(reciveByte[0] * 256 + reciveByte[1]);
                if (reciveid != sendid)
                {
                    rt.ErrorCode = ModbusErrorType.ComIdError;
                    rt.Message = "通信回复的序列号不一致";
                    return rt;
                }
                // For a write, the normal reply only echoes the address and quantity, so only the
                // id and function code are checked; no length check is done.
                if (sendbyte[7] != reciveByte[7])
                {
                    TcpCom.ModbusError(rt, reciveByte[8]);
                    return rt;
                }
                rt.IsSuccess = true;
                rt.ErrorCode = ModbusErrorType.Succed;
                rt.Message = "成功";
            }
            catch (Exception ex)
            {
                rt.ErrorCode = ModbusErrorType.UnKnown;
                rt.Message = ex.Message;
                return rt;
            }
            return rt;
        }
        /// <summary>读寄存器字节组</summary>
        /// <param name="mobjtype">寄存器对象类型</param>
        /// <param name="startaddr">寄存器起始地址</param>
        /// <param name="length">寄存器个数（上限120）</param>
        /// <returns>通信操作的结果</returns>
        public ModbusResult<byte[]> ReadRegsByte(XNetType mobjtype, int startaddr, ushort length)
        {
            if (AutoReConnect && (ComSocket == null || ComSocket.Connected == false)) Connect();
            ModbusResult<byte[]> rt = new ModbusResult<byte[]>();
            ModbusResult commrt = GeneralErrorCheck(mobjtype, startaddr, length, true);
            if (!commrt.IsSuccess)
            {
                rt.ErrorCode = commrt.ErrorCode;
                rt.Message = commrt.Message;
                return rt;
            }
            try
            {
                ushort sendid = this.SerialNum;
                byte[] sendbyte = TcpCom.CreateReadHeader(mobjtype, sendid, startaddr, length);
                byte[] reciveByte;
                lock (this.ComObjLock)
                {
                    ComSocket.Send(sendbyte);

                    reciveByte = TcpCom.ReciveModbusData(ComSocket); //接收寄存器数据的报文
                }
                ushort reciveid = (ushort)(reciveByte[0] * 256 + reciveByte[1]);
                if (reciveid != sendid)
                {
                    rt.ErrorCode = ModbusErrorType.ComIdError;
                    rt.Message = "通信回复的序列号不一致";
                    return rt;
                }
                if (sendbyte[7] != reciveByte[7])
                {
                    TcpCom.ModbusError(rt, reciveByte[8]);
                    return rt;
                }
                int num = 9 + reciveByte[8];
                if (num != reciveByte.Length)
                {
                    rt.ErrorCode = ModbusErrorType.FormatError;
                    rt.Message = "未知报文格式";
                    return rt;
                }
                rt.IsSuccess = true;
                rt.ErrorCode = ModbusErrorType.Succed;
                rt.Message = "成功";
                // Payload is the data bytes after the header, two per register with the high byte
                // first as Modbus sends them.
                rt.Content = reciveByte.Skip(9).Take(reciveByte[8]).ToArray();
                return rt;
            }
            catch (Exception ex)
            {
                rt.ErrorCode = ModbusErrorType.UnKnown;
                rt.Message = ex.Message;
                return rt;
            }
        }
        /// <summary>读寄存器（ushort[]）</summary>
        /// <param name="mobjtype">寄存器对象类型</param>
        /// <param name="startaddr">寄存器起始地址</param>
        /// <param name="length">寄存器个数（上限120）</param>
        /// <returns>通信操作的结果</returns>
        public ModbusResult<ushort[]> ReadRegsUshort(XNetType mobjtype, int startaddr, ushort length)
        {
            // All validation, reconnecting and error reporting come from ReadRegsByte; this method
            // only converts the bytes on success.
            ModbusResult<byte[]> byteresult = this.ReadRegsByte(mobjtype, startaddr, length);
            ModbusResult<ushort[]> rt = new ModbusResult<ushort[]> { IsSuccess = byteresult.IsSuccess, ErrorCode = byteresult.ErrorCode, Message = byteresult.Message };
            if (rt.IsSuccess)
            {
                ushort[] vs = new ushort[length];
                for (int i = 0; i < length; i++)
                {
                    // Each register is rebuilt as high byte times 256 plus low byte; for example,
                    // 0x01,0x2C gives 300.
                    vs[i] = (ushort)(byteresult.Content[2 * i] * 256 + byteresult.Content[2 * i + 1]);
                }
                rt.Content = vs;
            }
            return rt;
        }
        /// <summary>读寄存器（short[]）</summary>
        /// <param name="mobjtype">寄存器对象类型</param>
        /// <param name="startaddr">寄存器起始地址</param>
        /// <param name="length">寄存器个数（上限120）</param>
        /// <returns>通信操作的结果</returns>
        public ModbusResult<short[]> ReadRegsShort(XNetType mobjtype, int startaddr, ushort length)
        {
            ModbusResult<byte[]> byteresult = this.ReadRegsByte(mobjtype, startaddr, length);
            ModbusResult<short[]> rt = new ModbusResult<short[]> { IsSuccess = byteresult.IsSuccess, ErrorCode = byteresult.ErrorCode, Message = byteresult.Message };
            if (rt.IsSuccess)
            {
                short[] vs = new short[length];
                // Register bytes go through TcpCom.ByteDuanXU before BitConverter.ToInt16 reads
                // each pair at offset 2*i.
                byte[] shortbyte = TcpCom.ByteDuanXU(byteresult.Content);
                for (int i = 0; i < length; i++)
                {
                    vs[i] = (BitConverter.ToInt16(shortbyte, 2 * i));
                }
                rt.Content = vs;
            }
            return rt;
        }
        /// <summary>读寄存器（float[]）</summary>
        /// <param name="mobjtype">寄存器对象类型</param>
        /// <param name="startaddr">寄存器起始地址</param>
        /// <param name="length">寄存器个数（上限120）</param>
        /// <returns>通信操作的结果</returns>
        public ModbusResult<float[]> ReadRegsFloat(XNetType mobjtype, int startaddr, ushort length)
        {
            // Each float spans two registers, so length is doubled; at most 60 floats fit under
            // the 120-register limit.
            ModbusResult<byte[]> byteresult = this.ReadRegsByte(mobjtype, startaddr, (ushort)(length * 2));
            ModbusResult<float[]> rt = new ModbusResult<float[]> { IsSuccess = byteresult.IsSuccess, ErrorCode = byteresult.ErrorCode, Message = byteresult.Message };
            if (rt.IsSuccess)
            {
                float[] vs = new float[length];
                // Bytes are passed through TcpCom.ByteDuanXU, and each float is then read by
                // BitConverter.ToSingle from four bytes at offset 4*i.
                byte[] floatbyte = TcpCom.ByteDuanXU(byteresult.Content);
                for (int i = 0; i < length; i++)
                {
                    vs[i] = (BitConverter.ToSingle(floatbyte, 4 * i));
                }
                rt.Content = vs;
            }
            return rt;
        }
        /// <summary>截取Byte[]这个数组，保证字节的数量为2的倍数</summary>
        /// <param name="sourcebyte">原始数组</param>
        /// <returns>截取后的数组</returns>
        private static byte[] BytesQuRou(byte[] sourcebyte)
        {
            // An odd-length array gets one trailing zero byte so it fills whole registers; for
            // example, 3 bytes become 4, which is 2 registers.
            if (sourcebyte.Length % 2 == 1)
            {
                byte[] newbytes = new byte[sourcebyte.Length + 1];
                Array.Copy(sourcebyte, newbytes, sourcebyte.Length);
                return newbytes;
            }
            else
                return sourcebyte;
        }
        /// <summary>写寄存器（byte[]）</summary>
        /// <param name="mobjtype">寄存器对象类型</param>
        /// <param name="startaddr">寄存器起始地址</param>
        /// <param name="writebytes">写入字节的数组</param>
        /// <returns>通信操作的结果</returns>
        public ModbusResult WriteRegsByte(XNetType mobjtype, int startaddr, byte[] writebytes)
        {
            if (this.AutoReConnect && (this.ComSocket == null || !this.ComSocket.Connected))
                this.Connect();
            ModbusResult rt = new ModbusResult();
            if (writebytes == null)
            {
                rt.ErrorCode = ModbusErrorType.ParamIsNull;
                rt.Message = "参数不能为空";
                return rt;
            }
            // Padding must happen before the register count is derived; otherwise the last odd
            // byte would be dropped by the division below.
            writebytes = BytesQuRou(writebytes);
            // Register count is bytes divided by 2, so an empty array yields 0 and more than 240
            // bytes yield over 120, both rejected by GeneralErrorCheck.
            ushort length = (ushort)(writebytes.Length / 2);
            ModbusResult commrt = this.GeneralErrorCheck(mobjtype, startaddr, length, true);
            if (!commrt.IsSuccess)
            {
                return commrt;
            }
            try
            {
                ushort sendid = this.SerialNum;
                // The padded array is sent, so the data length in the frame always matches two
                // bytes per register.
                byte[] sendbyte = TcpCom.CreateWriteHeader(mobjtype, sendid, startaddr, length, writebytes);
                byte[] reciveByte;
                lock (this.ComObjLock)
                {
                    ComSocket.Send(sendbyte);
                    reciveByte = TcpCom.ReciveModbusData(ComSocket); //接收寄存器数据的报文
                }
                ushort reciveid = (ushort)(reciveByte[0] * 256 + reciveByte[1]);
                if (reciveid != sendid)
                {
                    rt.ErrorCode = ModbusErrorType.ComIdError;
                    rt.Message = "通信回复的序列号不一致";
                    return rt;
                }
                if (sendbyte[7] != reciveByte[7])
                {
                    TcpCom.ModbusError(rt, reciveByte[8]);
                    return rt;
                }
                rt.IsSuccess = true;
                rt.ErrorCode = ModbusErrorType.Succed;
                rt.Message = "成功";
            }
            catch (Exception ex)
            {
                rt.ErrorCode = ModbusErrorType.UnKnown;
                rt.Message = ex.Message;
                return rt;
            }
            return rt;
        }
        /// <summary>写寄存器（ushort[]）</summary>
        /// <param name="mobjtype">寄存器对象类型</param>
        /// <param name="startaddr">写寄存器的起始地址</param>
        /// <param name="writeushort">写入的寄存器数组</param>
        /// <returns>通信操作的结果</returns>
        public ModbusResult WriteRegsUShort(XNetType mobjtype, int startaddr, ushort[] writeushort)
        {
            // There is no reconnect step here, because WriteRegsByte performs it when the bytes
            // are forwarded.
            ModbusResult rt = new ModbusResult();
            if (writeushort == null)
            {
                rt.ErrorCode = ModbusErrorType.ParamIsNull;
                rt.Message = "参数不能为空";
                return rt;
            }
            byte[] sendbytes = new byte[writeushort.Length * 2];
            for (int i = 0; i < writeushort.Length; i++)
            {
                // Each value is written high byte first; casting to byte keeps only the low eight
                // bits, so the second byte is the value's low byte, for example 0x1234 becomes
                // 0x12,0x34.
                sendbytes[i * 2] = (byte)(writeushort[i] >> 8); sendbytes[i * 2 + 1] = (byte)(writeushort[i] | 0x100);
            }
            rt = this.WriteRegsByte(mobjtype, startaddr, sendbytes);
            return rt;
        }
        /// <summary>写寄存器（short[]）</summary>
        /// <param name="mobjtype">寄存器对象类型</param>
        /// <param name="startaddr">寄存器的起始地址</param>
        /// <param name="writeshort">写入寄存器的数组</param>
        /// <returns>通信操作的结果</returns>
        public ModbusResult WriteRegsShort(XNetType mobjtype, int startaddr, short[] writeshort)
        {
            ModbusResult rt = new ModbusResult();
            if (writeshort == null)
            {
                rt.ErrorCode = ModbusErrorType.ParamIsNull;
                rt.Message = "参数不能为空";
                return rt;
            }
            byte[] sendbytes = new byte[writeshort.Length * 2];
            for (int i = 0; i < writeshort.Length; i++)
            {
                // The shifted short is cast to byte, leaving its high byte, and the next line
                // stores the low byte; for example, -2 (0xFFFE) becomes 0xFF,0xFE.
                sendbytes[i * 2] = (byte)(writeshort[i] >> 8);
                sendbytes[i * 2 + 1] = (byte)(writeshort[i] | 0x100);
            }
            rt = this.WriteRegsByte(mobjtype, startaddr, sendbytes);
            return rt;
        }
        /// <summary>写寄存器（float[]）</summary>
        /// <param name="mobjtype">寄存器对象类型</param>
        /// <param name="startaddr">寄存器的起始地址</param>
        /// <param name="writefloat">写入寄存器的数组</param>
        /// <returns>通信操作的结果</returns>
        public ModbusResult WriteRegsFloat(XNetType mobjtype, int startaddr, float[] writefloat)
        {
            ModbusResult rt = new ModbusResult();
            if (writefloat == null)
            {
                rt.ErrorCode = ModbusErrorType.ParamIsNull;
                rt.Message = "参数不能为空";
                return rt;
            }
            // Each float takes four bytes, which is two registers, so 60 floats is the most that
            // passes the 120-register check in WriteRegsByte.
            byte[] sendbytes = new byte[writefloat.Length * 4];
            for (int i = 0; i < writefloat.Length; i++)
            {
                // BitConverter.GetBytes returns bytes in machine order, which on a little-endian
                // machine puts the least significant byte first.
                byte[] temparray = BitConverter.GetBytes(writefloat[i]);
                // The bytes are reordered as 1,0,3,2; on a little-endian machine this sends the
                // low-order register first, each register with its high byte first.
                sendbytes[i * 4] = temparray[1];
                sendbytes[i * 4 + 1] = temparray[0];
                sendbytes[i * 4 + 2] = temparray[3];
                sendbytes[i * 4 + 3] = temparray[2];
            }
            // All validation, the lock and reply checking come from WriteRegsByte; the byte count
            // here is always even, so no padding is added.
            rt = this.WriteRegsByte(mobjtype, startaddr, sendbytes);
            return rt;
        }
    }
}
