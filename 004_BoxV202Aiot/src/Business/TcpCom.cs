/*
 * Builds request frames, and reads reply frames, in the Modbus-TCP layout given above ReciveBytes.
 * The station-and-function overloads build standard read and write requests. The XNetType
 * overloads fix the station at 1, insert a type byte and a 3-byte address, and pick function 30/31
 * or 32/33 by whether the type's value is below 128. Multi-byte fields are written big-endian by
 * picking bytes from BitConverter's little-endian output, and only byte 5 of the length field is
 * ever written.
 */
using BasePublicLib.Comm;
using System;
using ErrorType = BasePublicLib.Comm.ModbusErrorType;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

namespace BoxV2_02_Aiot.Business
{
    internal static class TcpCom
    {

        /// <summary>
        /// Builds a 12-byte read request. Length byte 5 is 6, counting station, function and the
        /// four address and quantity bytes. For id 0x0102 and start 0x0010, bytes 0–1 are 01 02 and
        /// bytes 8–9 are 00 10.
        /// </summary>
        public static byte[] CreateReadHeader(ushort id, byte station, ushort startAddress, ushort length, byte function)
        {
            byte[] buffer = new byte[12];
            byte[] tidBytes = BitConverter.GetBytes(id);
            buffer[0] = tidBytes[1];
            buffer[1] = tidBytes[0];
            buffer[5] = 6;
            buffer[6] = station;
            buffer[7] = function;
            byte[] startAddressBytes = BitConverter.GetBytes(startAddress);
            buffer[8] = startAddressBytes[1];
            buffer[9] = startAddressBytes[0];
            byte[] lengthBytes = BitConverter.GetBytes(length);
            buffer[10] = lengthBytes[1];
            buffer[11] = lengthBytes[0];
            return buffer;
        }

        /// <summary>
        /// Builds a 14-byte read request by PLC type, with length 8 counting station, function,
        /// type byte, three address bytes and two quantity bytes. Only the low three bytes of
        /// startAddress are sent, so 0x012345 goes out as 01 23 45 and anything above 0xFFFFFF
        /// loses its top byte.
        /// </summary>
        public static byte[] CreateReadHeader(XNetType mobjtype, ushort id, int startAddress, ushort length)
        {
            byte[] buffer = new byte[14];
            byte[] tidBytes = BitConverter.GetBytes(id);
            buffer[0] = tidBytes[1];
            buffer[1] = tidBytes[0];
            buffer[5] = 8;
            buffer[6] = 1;
            if ((int)mobjtype < (int)XNetType.D) //128起为字类型数据
                buffer[7] = 30; //读取线圈命令
            else
                buffer[7] = 32; //读取寄存器命令
            buffer[8] = (byte)mobjtype;//数据类型
            byte[] startAddressBytes = BitConverter.GetBytes(startAddress);
            buffer[9] = startAddressBytes[2];//地址高字节
            buffer[10] = startAddressBytes[1];
            buffer[11] = startAddressBytes[0];
            byte[] lengthBytes = BitConverter.GetBytes(length);
            buffer[12] = lengthBytes[1];
            buffer[13] = lengthBytes[0];
            return buffer;
        }

        /// <summary>
        /// Builds a write request of 13 + n bytes for n data bytes. writelength is the item count
        /// and byte 12 the byte count, so two registers give writelength 2 and n 4. The length byte
        /// holds 7 + n, so n must be at most 248 to fit.
        /// </summary>
        public static byte[] CreateWriteHeader(ushort id, byte station, ushort startAddress, byte function, ushort writelength, byte[] writebytes)
        {
            byte[] buffer = new byte[13 + writebytes.Length];
            byte[] tidBytes = BitConverter.GetBytes(id);
            buffer[0] = tidBytes[1];
            buffer[1] = tidBytes[0];//2字节事务标识
            buffer[5] = (byte)(7 + writebytes.Length);//数据长度
            buffer[6] = station;//1字节本机站号
            buffer[7] = function;//1字节功能码
            byte[] startAddressBytes = BitConverter.GetBytes(startAddress);
            buffer[8] = startAddressBytes[1];//2字节寄存器地址高字节
            buffer[9] = startAddressBytes[0];//2字节寄存器地址低字节
            byte[] lengthBytes = BitConverter.GetBytes(writelength);
            buffer[10] = lengthBytes[1];//2字节写入个数
            buffer[11] = lengthBytes[0];
            buffer[12] = (byte)writebytes.Length;//1字节write后续字节数
            Array.Copy(writebytes, 0, buffer, 13, writebytes.Length);
            return buffer;
        }

        /// <summary>
        /// Builds a write by PLC type, laid out like the typed read: 15 + n bytes with length 9 +
        /// n, so n must be at most 246.
        /// </summary>
        public static byte[] CreateWriteHeader(XNetType mobjtype, ushort id, int startAddress, ushort writelength, byte[] writebytes)
        {
            byte[] buffer = new byte[15 + writebytes.Length];
            byte[] tidBytes = BitConverter.GetBytes(id);
            buffer[0] = tidBytes[1];
            buffer[1] = tidBytes[0];//2字节事务标识
            buffer[5] = (byte)(9 + writebytes.Length);//数据长度
            buffer[6] = 1;//1字节本机站号
            if ((int)mobjtype < (int)XNetType.D) //128起为字类型数据
                buffer[7] = 31; //写入线圈命令
            else
                buffer[7] = 33; //写入寄存器命令
            buffer[8] = (byte)mobjtype;
            byte[] startAddressBytes = BitConverter.GetBytes(startAddress);
            buffer[9] = startAddressBytes[2];//3字节地址高字节
            buffer[10] = startAddressBytes[1];
            buffer[11] = startAddressBytes[0];
            byte[] lengthBytes = BitConverter.GetBytes(writelength);
            buffer[12] = lengthBytes[1];//2字节写入个数
            buffer[13] = lengthBytes[0];
            buffer[14] = (byte)writebytes.Length;//1字节write后续字节数
            Array.Copy(writebytes, 0, buffer, 15, writebytes.Length);
            return buffer;
        }

        //modbus_TCP协议报文为yy yy 00 00 ll ll zz qq ...，yy：事务处理标识，00 00：modbus协议标识，ll ll：长度标识，zz：单元标识（站号），qq：功能码，...：数据
        public static byte[] ReciveBytes(Socket socket, int length)
        {
            byte[] data = new byte[length];
            int reciveLength = 0;
            // Keeps reading until length bytes are in, because Receive may return fewer than
            // requested.
            while (reciveLength < length)
            {
                int num = socket.Receive(data, reciveLength, length - reciveLength, SocketFlags.None);
                reciveLength += num;
            }
            return data;
        }

        public static byte[] ReciveModbusData(Socket socket)
        {
            byte[] head = ReciveBytes(socket, 6);
            // Bytes 4–5 are the big-endian count of bytes after the header. A header ending 00 06
            // makes it read 6 more and return a 12-byte frame with the header kept at the front.
            int offset = head[4] * 256 + head[5];
            byte[] body = ReciveBytes(socket, offset);
            List<byte> buffer = new List<byte>();
            buffer.AddRange(head);
            buffer.AddRange(body);
            return buffer.ToArray();
        }

        /// <summary>
        /// Marks the result failed and stores the raw exception code as ErrorCode along with a
        /// message. Codes outside the listed Modbus exception values get a generic message.
        /// </summary>
        public static void ModbusError(Result result, byte errorcode)
        {
            result.IsSuccess = false;
            result.ErrorCode = (ErrorType)errorcode;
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

        //每两个字节交换顺序
        public static byte[] ByteDuanXU(byte[] sourcebyte)
        {
            // Swaps each byte pair in place and returns the same array, not a copy. With an odd
            // length the last byte stays put, so {1,2,3,4,5} becomes {2,1,4,3,5}.
            int length = sourcebyte.Length / 2;
            byte temp = 0;
            for (int i = 0; i < length; i++)
            {
                temp = sourcebyte[2 * i];
                sourcebyte[2 * i] = sourcebyte[2 * i + 1];
                sourcebyte[2 * i + 1] = temp;
            }
            return sourcebyte;
        }

    }

}
