/*
 * Frames and reads the binary packets of the TCP interface. Each packet is a 16-byte header
 * followed by a body. Bytes 0 to 5 hold PacketTag, bytes 8 and 9 a function code, bytes 10 and 11
 * a serial number, and bytes 12 to 15 the body length as BitConverter writes an int.
 * CreatTcpSendData builds such a packet, and ReciveTcpPacket reads one from a socket.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace ZenriFen.Business
{
    public class TcpDataPacket
    {
        /// <summary>
        /// Shared by every packet that is built; it counts from 1 to 60001 and then wraps to 1.
        /// </summary>
        private static ushort SerialNo = 0;
        public static byte[] PacketTag = new byte[] { 0x4F, 0x70, 0x63, 0x43, 0x6F, 0x6D,};


        /// <summary>
        /// Any index past the end of either array makes the comparison return false instead of
        /// throwing.
        /// </summary>
        public static bool CompareByteArray(byte[] bytes1, int index1, byte[] bytes2, int index2,int len)
        {
            try
            {
                for (int i = 0; i < len; i++)
                {
                    if (bytes1[index1 + i] != bytes2[index2 + i])
                        return false;
                }
                return true;
            }
            catch
            {
            }
            return false;

        }


        /// <summary>
        /// 生成发送数据
        /// </summary>
        /// <param name="funcode"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static byte[] CreatTcpSendData(ushort funcode, byte[] content)
        {
            // Trace: at 60000 it becomes 60001; the next call sees 60001 > 60000 and resets it to
            // 1.
            if (SerialNo > 60000)
                SerialNo = 1;
            else
                SerialNo++;
            // Bytes 6 and 7 stay zero.
            byte[] packetdata = new byte[content.Length + 16];


            Array.Copy(PacketTag, packetdata, 6);
            // The function code and the serial number are written high byte first.
            packetdata[8] = (byte)(funcode / 256);
            packetdata[9] = (byte)(funcode % 256);
            packetdata[10] = (byte)(SerialNo / 256);
            packetdata[11] = (byte)(SerialNo % 256);

            byte[] lenbyte = BitConverter.GetBytes(content.Length);
            Array.Copy(lenbyte, 0, packetdata, 12, 4);
            Array.Copy(content, 0, packetdata, 16, content.Length);

            return packetdata;
        }

        /// <summary>
        /// Returns the whole packet, header included, or null on any failure: a closed connection,
        /// a wrong tag or a negative length.
        /// </summary>
        public static byte[] ReciveTcpPacket(Socket socket)
        {

            try
            {
                

                byte[] tmpHeadPacket = new byte[16];
                int rev;
                // Receive may return fewer bytes than asked for, so the loop keeps reading until
                // all 16 header bytes have arrived.
                for (int i = 0; i < 16; i = i + rev)
                {
                    rev = socket.Receive(tmpHeadPacket, i, 16 - i, SocketFlags.None);
                    if (rev <= 0)
                        throw new Exception("远程主机积极拒绝");
                }
                if (!CompareByteArray(tmpHeadPacket, 0, PacketTag, 0, 6))
                    throw new Exception();
                           
                int datalen = BitConverter.ToInt32(tmpHeadPacket, 12);
                if (datalen < 0)
                    throw new Exception();

                byte[] allpackedata;
                using (MemoryStream body = new MemoryStream())
                {
                    body.Write(tmpHeadPacket, 0, 16);
                    // The body is read in pieces of at most 8192 bytes, so a length of 20000 needs
                    // at least three reads. With a length of zero the loop does not run and only
                    // the header is returned.
                    byte[] chunk = new byte[Math.Min(datalen, 8192)];
                    int rev2;
                    for (int i = 0; i < datalen; i = i + rev2)
                    {
                        rev2 = socket.Receive(chunk, 0, Math.Min(chunk.Length, datalen - i), SocketFlags.None);
                        if (rev2 <= 0)
                            throw new Exception("远程主机积极拒绝");
                        body.Write(chunk, 0, rev2);
                    }
                    allpackedata = body.ToArray();
                }

                return allpackedata;


            }
            catch (Exception)
            {

            }

            return null;

        }
    }
}
