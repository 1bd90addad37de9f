/*
 * Builds request frames for two protocols and reads their responses; both protocols share the same
 * 6-byte TCP header. It covers standard Modbus read and write requests, and XNET requests, which
 * add an area-type byte and a 3-byte address. Multi-byte fields are written high byte first by
 * taking BitConverter's bytes in reverse order, which relies on a little-endian host.
 * ReciveModbusData reads one whole reply: first the header, then exactly the number of bytes its
 * length field announces. ModbusError turns a device exception code into a failed result, and
 * ByteDuanXU reorders register bytes so BitConverter can decode them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace BasePublicLib.Comm
{
    internal static class TcpCom
    {
        /// <summary>
        /// 打包modbus报文头
        /// </summary>
        /// <returns></returns>
        public static byte[] CreateReadHeader(ushort id, byte station, ushort startAddress, ushort length, byte function)
        {
            // The new array leaves bytes 2 and 3 (the protocol identifier) and byte 4 at zero.
            // Example: id 1, station 1, start 100, length 10 and function 3 give 00 01 00 00 00 06
            // 01 03 00 64 00 0A.
            byte[] nbytes = new byte[12];
            byte[] rtubytes = BitConverter.GetBytes(id);
            // On a little-endian host GetBytes puts the low byte first, so copying index 1 and
            // then index 0 writes the id high byte first.
            nbytes[0] = rtubytes[1];
            nbytes[1] = rtubytes[0];
            nbytes[4] = 0;
            // Six bytes follow the length field: station, function, two address bytes and two
            // count bytes.
            nbytes[5] = 6;//长度
            nbytes[6] = station;
            nbytes[7] = function;
            byte[] rtubytes2 = BitConverter.GetBytes(startAddress);
            nbytes[8] = rtubytes2[1];
            nbytes[9] = rtubytes2[0];
            byte[] rtubytes3 = BitConverter.GetBytes(length);
            nbytes[10] = rtubytes3[1];
            nbytes[11] = rtubytes3[0];
            return nbytes;
        }
        /// <summary>
        /// 打包XNET报文头
        /// </summary>
        /// <returns></returns>
        public static byte[] CreateReadHeader(XNetType mobjtype, ushort id, int startAddress, ushort length)
        {
            byte[] nbytes = new byte[14];
            byte[] rtubytes = BitConverter.GetBytes(id);
            nbytes[0] = rtubytes[1];
            nbytes[1] = rtubytes[0];
            nbytes[4] = 0;
            // Eight bytes follow the length field: station, function, area type, three address
            // bytes and two count bytes.
            nbytes[5] = 8;//长度
            nbytes[6] = 1;//站号，固定为1
            // Area type codes below 128 use function 0x1E and the rest use 0x20; the write header
            // chooses 0x1F or 0x21 the same way.
            if ((int)mobjtype < (int)XNetType.D) { nbytes[7] = 0x1e; } else { nbytes[7] = 0x20; }
            nbytes[8] = (byte)(int)mobjtype;
            byte[] rtubytes2 = BitConverter.GetBytes(startAddress);
            // Only the low 24 bits of the address are sent, high byte first; the int's top byte is
            // dropped.
            nbytes[9] = rtubytes2[2];
            nbytes[10] = rtubytes2[1];
            nbytes[11] = rtubytes2[0];
            byte[] rtubytes3 = BitConverter.GetBytes(length);
            nbytes[12] = rtubytes3[1];
            nbytes[13] = rtubytes3[0];
            return nbytes;
        }
        /// <summary>
        /// 打包modbus报文头
        /// </summary>
        /// <returns></returns>
        public static byte[] CreateWriteHeader(ushort id, byte station, ushort startAddress, byte function,ushort writelength, byte[] writebytes)
        {
            // Thirteen header bytes come before the data: the 12-byte read layout plus one
            // byte-count byte.
            byte[] nbytes = new byte[13 + writebytes.Length];
            byte[] rtubytes = BitConverter.GetBytes(id);
            nbytes[0] = rtubytes[1];
            nbytes[1] = rtubytes[0];
            nbytes[4] = 0;
            // Byte 4 stays zero, so the length has to fit in one byte. ModbusTcp's limits cap the
            // data at 240 bytes (120 registers or 1920 coils), which gives at most 247.
            nbytes[5] = (byte)(7 + writebytes.Length);//长度
            nbytes[6] = station;
            nbytes[7] = function;
            byte[] rtubytes2 = BitConverter.GetBytes(startAddress);
            nbytes[8] = rtubytes2[1];
            nbytes[9] = rtubytes2[0];
            byte[] rtubytes3 = BitConverter.GetBytes(writelength);
            nbytes[10] = rtubytes3[1];
            nbytes[11] = rtubytes3[0];
            // This is the byte count of the data itself. It is separate from the quantity in bytes
            // 10-11, which counts coils or registers.
            nbytes[12] = (byte)writebytes.Length;
            Array.Copy(writebytes, 0, nbytes, 13, writebytes.Length);
            return nbytes;
        }
        /// <summary>
        /// 打包XNET报文头
        /// </summary>
        /// <returns></returns>
        public static byte[] CreateWriteHeader(XNetType mobjtype,ushort id, int startAddress,ushort writelength, byte[] writebytes)
        {
            byte[] nbytes = new byte[15 + writebytes.Length];
            byte[] rtubytes = BitConverter.GetBytes(id);
            nbytes[0] = rtubytes[1];
            nbytes[1] = rtubytes[0];
            nbytes[4] = 0;
            nbytes[5] = (byte)(9 + writebytes.Length);//长度
            nbytes[6] = 1;//站号，固定为1
            if ((int)mobjtype < (int)XNetType.D) { nbytes[7] = 0x1f; } else { nbytes[7] = 0x21; }
            nbytes[8] = (byte)(int)mobjtype;
            byte[] rtubytes2 = BitConverter.GetBytes(startAddress);
            nbytes[9] = rtubytes2[2];
            nbytes[10] = rtubytes2[1];
            nbytes[11] = rtubytes2[0];
            byte[] rtubytes3 = BitConverter.GetBytes(writelength);
            nbytes[12] = rtubytes3[1];
            nbytes[13] = rtubytes3[0];
            nbytes[14] = (byte)writebytes.Length;
            Array.Copy(writebytes, 0, nbytes, 15, writebytes.Length);
            return nbytes;
        }

        /// <summary>
        /// Receive may return fewer bytes than asked for, so this loops until exactly length bytes
        /// have arrived. A return of 0 means the peer closed the connection and is raised as
        /// ConnectionReset. A receive timeout surfaces as a SocketException from Receive.
        /// </summary>
        public static byte[] ReciveBytes(Socket socket, int length)
        {
            byte[] nrecbytes = new byte[length];
            int nhaverecnum = 0;//已经接收的字节数

            while (nhaverecnum < length)
            {
                int onercenum = socket.Receive(nrecbytes, nhaverecnum, length - nhaverecnum, SocketFlags.None);
                if (onercenum == 0)
                {
                    throw new SocketException((int)SocketError.ConnectionReset);
                }
                nhaverecnum += onercenum;
            }
            return nrecbytes;
        }
        /// <summary>
        /// 接收一个Modbus数据
        /// </summary>
        /// <param name="socket"></param>
        /// <returns></returns>
        public static byte[] ReciveModbusData(Socket socket)
        {
            //先接收报文头
            byte[] nheadbytes = ReciveBytes(socket,6);
            //获取需要接受的数据长度
            int nreclen = nheadbytes[4] * 256 + nheadbytes[5];
            //再接受真实数据
            byte[] nrecbytes = ReciveBytes(socket, nreclen);
            // The header stays in front of the body, so callers index fields from byte 0. Example:
            // length bytes 00 17 mean 23 more bytes; a 10-register read reply (station, function,
            // byte count and 20 data bytes) returns 29 bytes in total.
            List<byte> nbytes = new List<byte>();
            nbytes.AddRange(nheadbytes);
            nbytes.AddRange(nrecbytes);
            return nbytes.ToArray();
        }
        /// <summary>
        /// 对Modbus错误进行解析
        /// </summary>
        /// <param name="result"></param>
        /// <param name="errorcode"></param>
        public static void ModbusError(ModbusResult result, byte errorcode)
        {
            // ErrorCode receives the raw exception code cast to ModbusErrorType. Codes with no
            // case below get the same cast plus the unknown-error message.
            result.IsSuccess = false;
            result.ErrorCode = (ModbusErrorType)errorcode;
            switch (errorcode)
            {
                case 0x01:
                    result.Message = "非法功能";
                    break;
                case 0x02:
                    result.Message = "非法数据地址";
                    break;
                case 0x03:
                    result.Message = "非法数据值";
                    break;
                case 0x04:
                    result.Message = "从站设备故障";
                    break;
                case 0x05:
                    result.Message = "确认";
                    break;
                case 0x06:
                    result.Message = "从属设备忙";
                    break;
                case 0x08:
                    result.Message = "存储奇偶性差错";
                    break;
                case 0x0A:
                    result.Message = "不可用网关路径";
                    break;
                case 0x0B:
                    result.Message = "网关目标设备响应失败";
                    break;
                default:
                    result.Message = "Modbus未知错误码";
                    break;
            }
        }
        /// <summary>
        /// 字节交换
        /// </summary>
        /// <param name="sourcebyte"></param>
        /// <returns></returns>
        public static byte[] ByteDuanXU(byte[] sourcebyte)
        {
            // Swaps each byte pair in place and returns the same array; a trailing odd byte stays
            // where it is. Example: 01 02 03 04 05 becomes 02 01 04 03 05.
            int n = sourcebyte.Length / 2;
            byte temp = 0;
            for (int i = 0; i < n; i++)
            {
                temp = sourcebyte[2 * i];
                sourcebyte[2 * i] = sourcebyte[2 * i + 1];
                sourcebyte[2 * i + 1] = temp;
            }
            return sourcebyte;
        }
    }
}
