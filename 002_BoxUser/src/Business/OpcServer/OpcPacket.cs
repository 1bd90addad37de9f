/*
 * Frames and exchanges the JSON messages the tool trades with the local OPC server over TCP. Each
 * message is a 16-byte header followed by a UTF-8 JSON body. CreatTcpSendData builds the header,
 * ReciveTcpPacket reads one whole frame back, and CompareByteArray checks the tag and checks that
 * a reply echoes the request's function code and serial number. The request methods send one frame
 * and wait for exactly one reply on the same socket, so calls on one socket must not overlap;
 * ReadNewLogMsg instead waits for frames the server pushes unasked. Results are written into the
 * OpcServerInfo passed in, and any failed check is thrown as an exception.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Windows.Media.Media3D;

namespace BoxUser.Business.OpcServer
{
    public class OpcPacket
    {
        /// <summary>
        /// Shared by every request on every socket. CreatTcpSendData bumps it before each send so
        /// that a reply can be matched to its request.
        /// </summary>
        private static ushort SerialNo = 0;
        /// <summary>
        /// Six ASCII bytes that begin every frame in both directions; received frames that lack
        /// them are rejected.
        /// </summary>
        private static byte[] PacketTag = { (byte)'O', (byte)'p', (byte)'c', (byte)'C', (byte)'o', (byte)'m' };

        /// <summary>
        /// Compares len bytes starting at index1 and index2. It returns false instead of throwing
        /// when either array is null or too short for the range, so a null reply simply fails the
        /// check.
        /// </summary>
        private static bool CompareByteArray(byte[] bytes1,int index1,byte[] bytes2,int index2,int len)
        {
            try
            {
                if((bytes1==null)||(bytes2==null))
                {
                    return false;
                }
                if (bytes1.Length < index1 + len)
                {
                    return false;
                }
                if (bytes2.Length < index2 + len)
                {
                    return false;
                }
                for (int i = 0; i < len; i++)
                {
                    if (bytes1[index1 + i] != bytes2[index2 + i])
                    {
                        return false;
                    }
                }
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Header layout: bytes 0-5 hold the tag, 6-7 stay zero, 8-9 hold the function code low
        /// byte first, 10-11 the serial number low byte first, and 12-15 the body length, followed
        /// by the body. Example: funcode 0x0002 with a 300-byte body gives ret[8]=2, ret[9]=0 and a
        /// length field of 2C 01 00 00 on little-endian Windows.
        /// </summary>
        private static byte[] CreatTcpSendData(ushort funcode, byte[] content)
        {
            // The serial runs from 1 to 60001: a value of 60000 becomes 60001, and the next call
            // wraps it to 1.
            if (SerialNo > 60000) SerialNo = 1;
            else SerialNo++;
            byte[] ret = new byte[content.Length + 16];
            Array.Copy(PacketTag, ret,6);
            ret[8] = (byte)(funcode % 256);
            ret[9] = (byte)(funcode / 256);
            ret[10] = (byte)(SerialNo % 256);
            ret[11] = (byte)(SerialNo / 256);
            byte[] bLen = BitConverter.GetBytes(content.Length);
            Array.Copy(bLen, 0, ret, 12, 4);
            Array.Copy(content, 0, ret, 16, content.Length);
            return ret;
        }
        /// <summary>
        /// 接受一个TCP报文
        /// </summary>
        /// <param name="socket"></param>
        /// <returns></returns>
        private static byte[] ReciveTcpPacket(Socket socket)
        {
            try
            {

                //接受消息头
                byte[] byheader = new byte[16];
                int sizeRcv = 0;
                int revSize = 0;
                // Receive may return fewer bytes than asked, so this loops until all 16 header
                // bytes are in. A return of 0 means the peer closed the connection.
                while (sizeRcv < 16)
                {
                    revSize = socket.Receive(byheader, sizeRcv, 16 - sizeRcv, SocketFlags.None);
                    sizeRcv += revSize;
                    if (revSize <= 0) throw new Exception("远程主机积极拒绝");
                }
                if (!CompareByteArray(byheader, 0, PacketTag, 0, 6)) throw new Exception("Tcp报文协议标识错误");
                // The body length is read from bytes 12-15 with the same BitConverter byte order
                // the sender used.
                int tagContentLen = BitConverter.ToInt32(byheader, 12);
                byte[] bytcp = new byte[tagContentLen + 16];
                sizeRcv = 0;
                while (sizeRcv < tagContentLen)
                {
                    revSize = socket.Receive(bytcp, sizeRcv + 16, tagContentLen - sizeRcv, SocketFlags.None);
                    sizeRcv += revSize;
                    if (revSize <= 0) throw new Exception("远程主机积极拒绝");
                }
                // The header is copied in front of the body so callers get a full frame and can
                // compare its header bytes against the request.
                Array.Copy(byheader, bytcp, 16);
                return bytcp;
            }
            catch (Exception)
            {
                // Any failure, including a closed socket or a wrong tag, yields null instead of an
                // exception; callers treat null as a broken link.
                return null;
            }
        }

        /// <summary>
        /// 校验指令
        /// </summary>
        /// <param name="socket"></param>
        /// <param name="serverinfo"></param>
        public static void HandsharkInfo(Socket socket, OpcServerInfo serverinfo)
        {
            // Sends function code 2 with a ConnectHandshake object that holds the signed-in
            // account's user name and password.
            JProperty temppro2 = new JProperty("UserName", UserDoc.Init.LoginName);
            JProperty temppro3 = new JProperty("Password", UserDoc.Init.UserPassWord);
            JObject tempobj = new JObject(temppro2);
            tempobj.Add(temppro3);
            JProperty temppro = new JProperty("ConnectHandshake", tempobj);
            JObject sendobj = new JObject(temppro);
            byte[] bytcpcontent = Encoding.UTF8.GetBytes(sendobj.ToString());
            byte[] sendbuff = CreatTcpSendData(0x0002, bytcpcontent);
            socket.Send(sendbuff);

            byte[] rcvbuff = ReciveTcpPacket(socket);
            // Bytes 6-11 of the reply must equal those of the request, so the server has to echo
            // the function code and serial number; a null reply also fails here.
            if (!CompareByteArray(sendbuff,6,rcvbuff,6,6)) throw new Exception("握手请求Tcp报文头错误");
            string st = Encoding.UTF8.GetString(rcvbuff, 16, rcvbuff.Length - 16);
            JObject rcvobj = JsonConvert.DeserializeObject<JObject>(st);
            string sv = rcvobj["ConnectHandshakeReply"].ToString();
            // A reply value of "1" means the password was refused; any other value is taken as
            // success.
            if (sv == "1")
            {
                throw new Exception(MLanguage.Switch("密码错误。", "Password error."));
            }
            // The server reports which user it accepted. OpcServerInfo.IsHandShark later compares
            // this name with the local login name.
            serverinfo.UserName= rcvobj["UserName"].ToString();
        }

        public static void ReadLogInfo(Socket socket, OpcServerInfo serverinfo)
        {
            JProperty temppro = new JProperty("Command", "Read");
            JObject sendobj = new JObject(temppro);
            JProperty temppro2 = new JProperty("HistoryLogInfo", sendobj);
            JObject sendobj2 = new JObject(temppro2);
            byte[] bytcpcontent = Encoding.UTF8.GetBytes(sendobj2.ToString());
            // Function code 4 asks for the history log. Success is a HistoryLogInfoReply of "0"
            // together with a Content array of Time/Message objects.
            byte[] sendbuff = CreatTcpSendData(0x0004, bytcpcontent);
            socket.Send(sendbuff);

            byte[] rcvbuff = ReciveTcpPacket(socket);
            if (!CompareByteArray(sendbuff, 6, rcvbuff, 6, 6)) throw new Exception("读取历史日志Tcp报文头错误");
            string st = Encoding.UTF8.GetString(rcvbuff, 16, rcvbuff.Length - 16);
            JObject rcvobj = JsonConvert.DeserializeObject<JObject>(st);
            string sv = rcvobj["HistoryLogInfoReply"].ToString();
            if (sv != "0")
            {
                throw new Exception("读取历史日志消息失败！");
            }
            JArray conarry = rcvobj["Content"] as JArray;
            List<MsgLog> msglist = new List<MsgLog>();
            foreach (JObject obj in conarry)
            {
                // Time must match yyyy-MM-dd HH:mm:ss exactly, or ParseExact throws and the whole
                // batch is dropped.
                DateTime dt = DateTime.ParseExact(obj["Time"].ToString(), "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture);
                string mv = obj["Message"].ToString();
                MsgLog msg = new MsgLog(dt,mv);
                msglist.Add(msg);
            }
                
            // The batch goes in through one call, so AddShowMsg's duplicate rule applies to the
            // batch as a whole.
            serverinfo.AddShowMsg(msglist);
        }

        public static bool ReadNewLogMsg(Socket socket, OpcServerInfo serverinfo)
        {
            // Blocks until the server pushes a frame on this socket.
            byte[] bytcp = ReciveTcpPacket(socket);
            // False tells the caller's loop to stop, because the link is closed or the frame was
            // bad.
            if (bytcp == null) return false;
            // Only the low byte of the function code is checked. Frames other than code 5 are
            // skipped, but the loop keeps reading.
            if (bytcp[8] != 0x05) return true;//不是新TCP日志则不读取

            string st = Encoding.UTF8.GetString(bytcp, 16, bytcp.Length - 16);
            JObject sobj= JsonConvert.DeserializeObject<JObject>(st);

            DateTime dt = DateTime.ParseExact(sobj["NewLogInfo"]["Time"].ToString(), "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture);
            string mv = sobj["NewLogInfo"]["Message"].ToString();
            MsgLog msg = new MsgLog(dt, mv);

            serverinfo.AddShowMsg(msg);

            return true;
        }

        public static void ReadRunInfo(Socket socket, OpcServerInfo serverinfo)
        {
            JProperty temppro = new JProperty("Command", "Read");
            JObject sendobj = new JObject(temppro);
            JProperty temppro2 = new JProperty("RunInfo", sendobj);
            JObject sendobj2 = new JObject(temppro2);
            byte[] bytcpcontent = Encoding.UTF8.GetBytes(sendobj2.ToString());
            // Function code 3 asks for run status. The reply's Content object carries the counts
            // and the MQTT link flag.
            byte[] sendbuff = CreatTcpSendData(0x0003, bytcpcontent);
            socket.Send(sendbuff);

            byte[] rcvbuff = ReciveTcpPacket(socket);
            if (!CompareByteArray(sendbuff, 6, rcvbuff, 6, 6)) throw new Exception("读取运行信息Tcp报文头错误");
            string st = Encoding.UTF8.GetString(rcvbuff, 16, rcvbuff.Length - 16);
            JObject rcvobj = JsonConvert.DeserializeObject<JObject>(st);
            string sv = rcvobj["RunInfoReply"].ToString();
            if (sv != "0")
            {
                throw new Exception("读取运行状态消息失败！");
            }
            serverinfo.ClientNum = Convert.ToInt32(rcvobj["Content"]["ClientNum"]);
            // The server's DeviceNum is stored as BoxNum.
            serverinfo.BoxNum = Convert.ToInt32(rcvobj["Content"]["DeviceNum"]);
            serverinfo.TagNum = Convert.ToInt32(rcvobj["Content"]["TagNum"]);
            serverinfo.MqttConnect = Convert.ToBoolean(rcvobj["Content"]["MqttUserdataConnect"]);
        }
    }
}
