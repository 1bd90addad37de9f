/*
 * Provides a Modbus TCP client over one socket. Connect opens the socket; each read or write then
 * checks its arguments with GeneralErrorCheck, builds a frame with TcpCom, and sends it and reads
 * the whole reply under ComObjLock so concurrent callers cannot interleave requests and replies.
 * Replies are checked in a fixed order: transaction id, then function code (a mismatch means an
 * exception reply), then the byte count for reads. Failures do not throw; they come back as a
 * ModbusResult carrying an error code and a message. The typed reads and writes convert to and
 * from ReadRegsByte and WriteRegsByte, with registers high byte first and floats sent low word
 * first.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BasePublicLib.Comm
{
    public class ModbusTcp : IDisposable
    {
        /// <summary>
        /// 设备IP地址
        /// </summary>
        public string DeviceIP { get; set; }
        /// <summary>
        /// 通信端口
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Kept separately so that a value set before Connect is applied when the socket is
        /// created; the constructors set it to 2000 ms while ComSocket is still null.
        /// </summary>
        private int _recivetimeout;
        /// <summary>
        /// 接受数据超时时间
        /// </summary>
        public int ReciveTimeout { get { return _recivetimeout; }
            set
            {
                try
                {
                    // Socket errors are swallowed and the value is still stored, so the property
                    // always returns the last value set.
                    if(ComSocket != null)
                        ComSocket.ReceiveTimeout = value;
                }
                catch { }
                _recivetimeout = value;
            } }
        /// <summary>
        /// ModbusTcp的报文头有个站号属性，默认写1
        /// </summary>
        public Byte Station { get; set; }

        public Socket ComSocket { get; set; }

        /// <summary>
        /// Serializes each send-and-receive pair on ComSocket so that one caller's reply is not
        /// read by another.
        /// </summary>
        private object ComObjLock { get; set; }

        private ushort _serialnum;
        /// <summary>
        /// 流水号，用于配置
        /// </summary>
        private ushort SerialNum { get {
                // Increments before returning and wraps after 60000: a stored 60000 yields 60001,
                // the next read resets to 0 and yields 1. Ids therefore run from 1 to 60001 and
                // are never 0.
                if (_serialnum > 60000) { _serialnum = 0; }
                _serialnum++;
                return _serialnum; } set { _serialnum = value; } }

        /// <summary>
        /// Defaults are port 502, a 2000 ms receive timeout and station 1; no socket is opened
        /// until Connect.
        /// </summary>
        public ModbusTcp(string deviceip)
        {
            DeviceIP = deviceip;
            Port = 502;
            ReciveTimeout = 2000;
            Station = 1;
            ComObjLock = new object();
        }
        public ModbusTcp(string deviceip,int port)
        {
            DeviceIP = deviceip;
            Port = port;
            ReciveTimeout = 2000;
            Station = 1;
            ComObjLock = new object();
        }

        /// <summary>
        /// Exceptions from Disconnect are ignored, including the one raised when ComSocket is null.
        /// </summary>
        public void Dispose()
        {
            try
            {
                ComSocket.Disconnect(false);
            }catch { }            
            try
            {
                ComSocket.Close();
            }catch { }
        }
        /// <summary>
        ///  连接Modbus服务器
        /// </summary>
        /// <returns></returns>
        public ModbusResult Connect()
        {
            ModbusResult nresult = new ModbusResult();
            try
            {
                // Each call replaces ComSocket with a new socket. IPAddress.Parse accepts only an
                // address literal, so a host name fails here and is reported as TcpConnectError.
                if (ComSocket != null)
                {
                    try { ComSocket.Close(); } catch { }
                }
                ComSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint remoteep = new IPEndPoint(IPAddress.Parse(this.DeviceIP), this.Port);
                IAsyncResult connresult = ComSocket.BeginConnect(remoteep, null, null);
                // The connect wait is a fixed 2000 ms, independent of ReciveTimeout; on timeout
                // the thrown message becomes the result message.
                bool sucess = connresult.AsyncWaitHandle.WaitOne(2000);
                if (!sucess)
                {
                    throw new Exception("连接服务器超时，未连接到指定服务器");
                }
                ComSocket.EndConnect(connresult);
                // Applies the stored receive timeout, so a blocked reply read fails after
                // ReciveTimeout ms and the calling method reports it as UnKnown.
                this.ComSocket.ReceiveTimeout = ReciveTimeout;
                nresult.IsSuccess = true;
                nresult.ErrorCode = ModbusErrorType.Succed;
                nresult.Message = "成功";
                return nresult;
            }
            catch (Exception ex)
            {
                if (ComSocket != null)
                {
                    try { ComSocket.Close(); } catch { }
                }
                nresult.IsSuccess = false;
                nresult.ErrorCode = ModbusErrorType.TcpConnectError;
                nresult.Message = ex.Message;
                return nresult;
            }
        }
        /// <summary>
        /// Checks run in this order and the first failure is returned: connection, count (1-120
        /// registers or 1-1920 coils), address range, then object type against isreg. Example:
        /// regaddr 65500 with 40 registers ends at 65539, which is over 65535, so it fails as
        /// ObjAddreError. IsSuccess is set only when every check passes.
        /// </summary>
        private ModbusResult GeneralErrorCheck(ModbusObjType mobjtype, int regaddr, int objnum,bool isreg)
        {
            ModbusResult nresult = new ModbusResult();
            try
            {
                // A null socket (for example before Connect) or one that reports not Connected
                // fails as NotConnect without anything being sent.
                if (ComSocket == null || !ComSocket.Connected)
                {
                    nresult.ErrorCode = ModbusErrorType.NotConnect;
                    nresult.Message = "通信套接字已经断开连接！";
                    return nresult;
                }
                int nlimitnum = 120;
                if (!isreg) { nlimitnum = 1920; }
                if (1 > objnum || objnum > nlimitnum)
                {
                    nresult.ErrorCode = ModbusErrorType.ObjNumError;
                    nresult.Message = "通信对象的数量错误，正常取值范围1-120个寄存器，或1-1920个线圈";
                    return nresult;
                }
                if(0 > regaddr || regaddr + objnum - 1 > ushort.MaxValue)
                {
                    nresult.ErrorCode = ModbusErrorType.ObjAddreError;
                    nresult.Message = "通信对象的地址错误！";
                    return nresult;
                }
                if (isreg && mobjtype != ModbusObjType.InReg && mobjtype != ModbusObjType.Reg)
                {
                    nresult.ErrorCode = ModbusErrorType.TypeError;
                    nresult.Message = "通信对象的类型错误！";
                    return nresult;
                }
                if (!isreg && mobjtype != ModbusObjType.Coil && mobjtype != ModbusObjType.InCoil)
                {
                    nresult.ErrorCode = ModbusErrorType.TypeError;
                    nresult.Message = "通信对象的类型错误！";
                    return nresult;
                }
            }
            catch (Exception ex)
            {
                nresult.ErrorCode = ModbusErrorType.UnKnown;
                nresult.Message = ex.Message;
                return nresult;
            }
            nresult.IsSuccess = true;
            return nresult;
        }
        /// <summary>
        /// 读线圈
        /// </summary>
        /// <param name="mobjtype">对象类型</param>
        /// <param name="startaddr">起始地址</param>
        /// <param name="length">读取个数</param>
        /// <returns></returns>
        public ModbusResult<bool[]> ReadCoil(ModbusObjType mobjtype,ushort startaddr, ushort length)
        {
            ModbusResult<bool[]> nresult = new ModbusResult<bool[]>();
            ModbusResult generalresult = GeneralErrorCheck(mobjtype, startaddr, length,false);
            if(!generalresult.IsSuccess)
            {
                nresult.ErrorCode = generalresult.ErrorCode;
                nresult.Message = generalresult.Message;
                return nresult;
            }
            try
            {
                byte nfunction = 0x01;
                // Coil uses function 0x01 and InCoil uses 0x02; GeneralErrorCheck has already
                // rejected register types.
                if(mobjtype == ModbusObjType.InCoil){ nfunction = 0x02; }
                //首先打包发送数组
                ushort nid = SerialNum;
                byte[] nreadbytes = TcpCom.CreateReadHeader(nid, this.Station, startaddr, length, nfunction);
                byte[] nrecbytes;
                // The send and the full reply read stay together under the lock. A receive timeout
                // or a closed connection throws here and becomes an UnKnown result in the catch.
                lock (ComObjLock)
                {
                    this.ComSocket.Send(nreadbytes);
                    nrecbytes = TcpCom.ReciveModbusData(this.ComSocket);
                }
                // 获取返回数据的流水号
                ushort nreaflowno = (ushort)(nrecbytes[0] * 256 + nrecbytes[1]);
                if (nreaflowno != nid)
                {
                    nresult.ErrorCode = ModbusErrorType.ComIdError;
                    nresult.Message = "通信回复的序列号不一致";
                    return nresult;
                }
                //判断是否产生Modbus错误
                if (nreadbytes[7] != nrecbytes[7])
                {
                    // An exception reply carries a different function code and puts the exception
                    // code in byte 8, so any mismatch passes that byte to ModbusError.
                    TcpCom.ModbusError(nresult, nrecbytes[8]);
                    return nresult;
                }
                //判断接受到的数据长度是否正确
                int nrecbytelength = 9 + nrecbytes[8];
                // A normal read reply is 9 bytes (6 header, station, function, byte count) plus
                // the count in byte 8; any other total is a FormatError.
                if (nrecbytelength != nrecbytes.Length)
                {
                    nresult.ErrorCode = ModbusErrorType.FormatError;
                    nresult.Message = "未知报文格式";
                    return nresult;
                }
                //获取最后读取的线圈数组
                bool[] nreadcoil = new bool[length];
                for (int i = 0; i < length; i++)
                {
                    // Coils are packed eight per byte, lowest bit first. Example: coil 10 is bit
                    // 10 % 8 = 2 of data byte 10 / 8 = 1, which is reply byte 10.
                    int nbirow = i / 8;
                    int narow = i % 8;//读取指定位置数据

                    nreadcoil[i] = Convert.ToBoolean((nrecbytes[9 + nbirow] >> narow) & 0x01);
                }
                nresult.IsSuccess = true;
                nresult.ErrorCode = ModbusErrorType.Succed;
                nresult.Message = "成功";
                nresult.Content = nreadcoil;
                return nresult;
            }catch(Exception ex)
            {
                nresult.ErrorCode = ModbusErrorType.UnKnown;
                nresult.Message = ex.Message;
                return nresult;
            }
        }


        /// <summary>
        /// Writes coils with function 0x0F, packing writebit into bytes; only ModbusObjType.Coil is
        /// addressed.
        /// </summary>
        public ModbusResult WriteCoil(ushort startaddr, bool[] writebit)
        {
            ModbusResult nresult = new ModbusResult();
            if(writebit == null)
            {
                nresult.ErrorCode = ModbusErrorType.ParamIsNull;
                nresult.Message = "参数不能为空";
                return nresult;
            }
            // An empty array fails here with ObjNumError because the count must be at least 1.
            ModbusResult generalresult = GeneralErrorCheck(ModbusObjType.Coil, startaddr, writebit.Length, false);
            if (!generalresult.IsSuccess)
            {
                return generalresult;
            }
            try
            {
                // (n + 7) / 8 rounds up, so 9 coils take 2 bytes; the unused high bits of the last
                // byte stay zero.
                byte[] nwritebyte = new byte[(writebit.Length + 7) / 8];
                //首先转换需要写入的字节数组,8个线圈为1个字节
                int arow = 0;
                int brow = 0;
                for (int i = 0; i < writebit.Length; i++)
                {
                    arow = i / 8;
                    brow = i % 8;
                    // Each true value sets bit i % 8 of byte i / 8. Example: [true, false, true]
                    // gives byte 0 = 1 + 4 = 5.
                    if (writebit[i])
                        nwritebyte[arow] += (byte)Math.Pow(2, brow);
                }
                //获取流水号
                ushort nid = SerialNum;
                //再打包报文
                byte[] nreadbytes = TcpCom.CreateWriteHeader(nid, this.Station, startaddr, 0x0f, (ushort)writebit.Length, nwritebyte);
                byte[] nrecbytes;
                lock (ComObjLock)
                {
                    this.ComSocket.Send(nreadbytes);
                    nrecbytes = TcpCom.ReciveModbusData(this.ComSocket);
                }
                // 获取返回数据的流水号
                ushort nreaflowno = (ushort)(nrecbytes[0] * 256 + nrecbytes[1]);
                if (nreaflowno != nid)
                {
                    nresult.ErrorCode = ModbusErrorType.ComIdError;
                    nresult.Message = "通信回复的序列号不一致";
                    return nresult;
                }
                //判断是否产生Modbus错误
                if (nreadbytes[7] != nrecbytes[7])
                {
                    TcpCom.ModbusError(nresult, nrecbytes[8]);
                    return nresult;
                }
                nresult.IsSuccess = true;
                nresult.ErrorCode = ModbusErrorType.Succed;
                nresult.Message = "成功";
                return nresult;
            }
            catch (Exception ex)
            {
                nresult.ErrorCode = ModbusErrorType.UnKnown;
                nresult.Message = ex.Message;
                return nresult;
            }
        }


        public ModbusResult<byte[]> ReadRegsByte(ModbusObjType mobjtype, ushort startaddr, ushort length)
        {
            ModbusResult<byte[]> nresult = new ModbusResult<byte[]>();
            ModbusResult generalresult = GeneralErrorCheck(mobjtype, startaddr, length, true);
            if (!generalresult.IsSuccess)
            {
                nresult.ErrorCode = generalresult.ErrorCode;
                nresult.Message = generalresult.Message;
                return nresult;
            }
            try
            {
                byte nfunction = 0x03;
                // Reg uses function 0x03 and InReg uses 0x04.
                if (mobjtype == ModbusObjType.InReg) { nfunction = 0x04; }
                //首先打包发送数组
                ushort nid = SerialNum;
                byte[] nreadbytes = TcpCom.CreateReadHeader(nid, this.Station, startaddr, length, nfunction);
                byte[] nrecbytes;
                lock (ComObjLock)
                {
                    this.ComSocket.Send(nreadbytes);
                    nrecbytes = TcpCom.ReciveModbusData(this.ComSocket);
                }
                // 获取返回数据的流水号
                ushort nreaflowno = (ushort)(nrecbytes[0] * 256 + nrecbytes[1]);
                if (nreaflowno != nid)
                {
                    nresult.ErrorCode = ModbusErrorType.ComIdError;
                    nresult.Message = "通信回复的序列号不一致";
                    return nresult;
                }
                //判断是否产生Modbus错误
                if (nreadbytes[7] != nrecbytes[7])
                {
                    TcpCom.ModbusError(nresult, nrecbytes[8]);
                    return nresult;
                }
                //判断接受到的数据长度是否正确
                int nrecbytelength = 9 + nrecbytes[8];
                // Example: a 10-register reply has a byte count of 20, so its total length must be
                // 9 + 20 = 29.
                if (nrecbytelength !=nrecbytes.Length)
                {
                    nresult.ErrorCode = ModbusErrorType.FormatError;
                    nresult.Message = "未知报文格式";
                    return nresult;
                }
                nresult.IsSuccess = true;
                nresult.ErrorCode = ModbusErrorType.Succed;
                nresult.Message = "成功";
                // Content holds only the data bytes after byte 8, two per register, high byte
                // first as received.
                nresult.Content = nrecbytes.Skip(9).Take(nrecbytes[8]).ToArray();
                return nresult;
            }
            catch (Exception ex)
            {
                nresult.ErrorCode = ModbusErrorType.UnKnown;
                nresult.Message = ex.Message;
                return nresult;
            }
        }
        public ModbusResult<ushort[]> ReadRegsUshort(ModbusObjType mobjtype, ushort startaddr, ushort length)
        {
            ModbusResult<byte[]> bresult = ReadRegsByte(mobjtype, startaddr, length);
            ModbusResult<ushort[]> uresult = new ModbusResult<ushort[]>() {
                IsSuccess = bresult.IsSuccess,
                ErrorCode = bresult.ErrorCode,
                Message = bresult.Message };
            // On failure Content is left unset, so callers must check IsSuccess first.
            if (uresult.IsSuccess)
            {
                ushort[] transresult =  new ushort[length];
                for(int i = 0; i < length; i++)
                {
                    // Combines each pair high byte first: bytes 12 34 give 0x1234 = 4660.
                    transresult[i] = (ushort)(bresult.Content[2 * i] * 256 + bresult.Content[2 * i + 1]);
                }
                uresult.Content = transresult;
            }
            return uresult;
        }
        public ModbusResult<short[]> ReadRegsShort(ModbusObjType mobjtype, ushort startaddr, ushort length)
        {
            ModbusResult<byte[]> bresult = ReadRegsByte(mobjtype, startaddr, length);
            ModbusResult<short[]> uresult = new ModbusResult<short[]>()
            {
                IsSuccess = bresult.IsSuccess,
                ErrorCode = bresult.ErrorCode,
                Message = bresult.Message
            };
            if (uresult.IsSuccess)
            {
                short[] transresult = new short[length];
                // Swaps each register's bytes in place so that BitConverter.ToInt16 on a
                // little-endian host reads them correctly. Example: FF FE becomes FE FF and
                // decodes as -2.
                byte[] byteresult = TcpCom.ByteDuanXU(bresult.Content);
                for (int i = 0; i < length; i++)
                {
                    transresult[i] = BitConverter.ToInt16(byteresult, 2 * i);
                }
                uresult.Content = transresult;
            }
            return uresult;
        }
        public ModbusResult<float[]> ReadRegsFloat(ModbusObjType mobjtype, ushort startaddr, ushort length)
        {
            // Each float spans two registers, so twice as many registers are read; with the
            // 120-register limit, at most 60 floats fit in one call.
            ModbusResult<byte[]> bresult = ReadRegsByte(mobjtype, startaddr, (ushort)(length * 2));
            ModbusResult<float[]> uresult = new ModbusResult<float[]>()
            {
                IsSuccess = bresult.IsSuccess,
                ErrorCode = bresult.ErrorCode,
                Message = bresult.Message
            };
            if (uresult.IsSuccess)
            {
                float[] transresult = new float[length];
                // After the per-register swap, ToSingle treats the first register as the low word.
                // Example: registers 0000 and 3F80 arrive as 00 00 3F 80, swap to 00 00 80 3F and
                // decode as 1.0.
                byte[] byteresult = TcpCom.ByteDuanXU(bresult.Content);
                for (int i = 0; i < length; i++)
                {
                    transresult[i] =  BitConverter.ToSingle(byteresult, i * 4);
                }
                uresult.Content = transresult;
            }
            return uresult;
        }
        /// <summary>
        /// 字节补齐（偶数）
        /// </summary>
        /// <param name="sourcebyte"></param>
        /// <returns></returns>
        private static byte[] BytesQuRou(byte[] sourcebyte)
        {
            // Appends one zero byte to an odd-length array and returns a new copy; an even-length
            // array is returned unchanged. Example: 3 bytes become 4, with the last byte zero.
            if (sourcebyte.Length % 2 == 1)
            {
                byte[] ncalcbytes = new byte[sourcebyte.Length + 1];
                Array.Copy(sourcebyte, ncalcbytes, sourcebyte.Length);

                return ncalcbytes;
            }
            return sourcebyte;
        }
        /// <summary>
        /// Writes holding registers with function 0x10. The bytes are sent as given, so each
        /// register's pair must already be high byte first.
        /// </summary>
        public ModbusResult WriteRegsByte(ushort startaddr, byte[] writebytes)
        {
            ModbusResult nresult = new ModbusResult();
            if (writebytes == null)
            {
                nresult.ErrorCode = ModbusErrorType.ParamIsNull;
                nresult.Message = "参数不能为空";
                return nresult;
            }
            //如果字节的长度不是偶数，则进行补齐
            writebytes = BytesQuRou(writebytes);
            //寄存器数量
            ushort nreglength = (ushort)(writebytes.Length/2);
            //通用性错误检查
            ModbusResult generalresult = GeneralErrorCheck(ModbusObjType.Reg, startaddr, nreglength, true);
            // Example: 5 input bytes were padded to 6 and checked as 3 registers. An empty array
            // gives 0 registers and fails the count check.
            if (!generalresult.IsSuccess)
            {
                return generalresult;
            }
            try
            {
                //获取流水号
                ushort nid = SerialNum;
                //再打包报文
                byte[] nreadbytes = TcpCom.CreateWriteHeader(nid, this.Station, startaddr, 0x10, nreglength, writebytes);
                byte[] nrecbytes;
                lock (ComObjLock)
                {
                    this.ComSocket.Send(nreadbytes);
                    nrecbytes = TcpCom.ReciveModbusData(this.ComSocket);
                }
                // 获取返回数据的流水号
                ushort nreaflowno = (ushort)(nrecbytes[0] * 256 + nrecbytes[1]);
                if (nreaflowno != nid)
                {
                    nresult.ErrorCode = ModbusErrorType.ComIdError;
                    nresult.Message = "通信回复的序列号不一致";
                    return nresult;
                }
                //判断是否产生Modbus错误
                if (nreadbytes[7] != nrecbytes[7])
                {
                    TcpCom.ModbusError(nresult, nrecbytes[8]);
                    return nresult;
                }
                nresult.IsSuccess = true;
                nresult.ErrorCode = ModbusErrorType.Succed;
                nresult.Message = "成功";
                return nresult;
            }
            catch (Exception ex)
            {
                nresult.ErrorCode = ModbusErrorType.UnKnown;
                nresult.Message = ex.Message;
                return nresult;
            }
        }
        public ModbusResult WriteRegsUShort(ushort startaddr, ushort[] writeushort)
        {
            ModbusResult nresult = new ModbusResult();
            if (writeushort == null)
            {
                nresult.ErrorCode = ModbusErrorType.ParamIsNull;
                nresult.Message = "参数不能为空";
                return nresult;
            }
            // Each value goes out high byte first: 0x1234 becomes 12 34.
            byte[] nwritebytes = new byte[writeushort.Length*2];
            for(int i = 0; i < writeushort.Length; i++)
            {
                nwritebytes[i * 2] = (byte)(writeushort[i] >> 8);
                // The byte cast keeps only bits 0 to 7, which the OR with 0x0100 does not touch,
                // so this stores the low byte.
                nwritebytes[i * 2 + 1] = (byte)(writeushort[i] | 0x0100);
            }
            // Padding, validation and sending are left to WriteRegsByte; an empty array fails its
            // count check.
            nresult = WriteRegsByte(startaddr,nwritebytes);
            return nresult;
        }
        public ModbusResult WriteRegsShort(ushort startaddr, short[] writeshort)
        {
            ModbusResult nresult = new ModbusResult();
            if (writeshort == null)
            {
                nresult.ErrorCode = ModbusErrorType.ParamIsNull;
                nresult.Message = "参数不能为空";
                return nresult;
            }
            byte[] nwritebytes = new byte[writeshort.Length * 2];
            for (int i = 0; i < writeshort.Length; i++)
            {
                // Shifting a negative short sign-extends it, but the byte cast keeps bits 8 to 15.
                // Example: -2 = 0xFFFE is written as FF FE.
                nwritebytes[i * 2] = (byte)(writeshort[i] >> 8);
                nwritebytes[i * 2 + 1] = (byte)(writeshort[i] | 0x0100);
            }
            nresult = WriteRegsByte(startaddr, nwritebytes);
            return nresult;
        }
        public ModbusResult WriteRegsFloat(ushort startaddr, float[] writefloat)
        {
            ModbusResult nresult = new ModbusResult();
            if (writefloat == null)
            {
                nresult.ErrorCode = ModbusErrorType.ParamIsNull;
                nresult.Message = "参数不能为空";
                return nresult;
            }
            // Four bytes per float, so each value occupies two registers.
            byte[] nwritebytes = new byte[writefloat.Length * 4];
            for (int i = 0; i < writefloat.Length; i++)
            {
                byte[] nsourcebytes = BitConverter.GetBytes(writefloat[i]);
                // Host bytes b0 to b3 (low first) go out as b1 b0 b3 b2: the low word goes in the
                // first register and each word is high byte first, matching ReadRegsFloat.
                // Example: 1.0f has host bytes 00 00 80 3F and is written as registers 0000 and
                // 3F80.
                nwritebytes[i * 4] = nsourcebytes[1];
                nwritebytes[i * 4 + 1] = nsourcebytes[0];
                nwritebytes[i * 4 + 2] = nsourcebytes[3];
                nwritebytes[i*4+3] = nsourcebytes[2];
            }
            nresult = WriteRegsByte(startaddr, nwritebytes);
            return nresult;
        }
    }

}
