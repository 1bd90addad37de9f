using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net.Sockets;

namespace OnlineCheckClient
{
    internal class TcpHelper
    {
        private static Random RandomObj = new Random();

        private static bool CheckTcpIsConnect(Socket client)
        {
            try
            {
                if (client == null)
                    return false;

                byte[] tmp = new byte[0];

                client.Send(tmp);

                return client.Connected;
            }
            catch (Exception)
            {
                return false;
            }
        }


        internal static bool CheckTcpConnect(ref Socket client, string host, int port)
        {
            if (!CheckTcpIsConnect(client))
            {
                if (client != null)
                    client.Dispose();
                client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IAsyncResult deletateAsyncResult = client.BeginConnect(host, port, null, null);//对应异步操作是EndConnect()
                return deletateAsyncResult.AsyncWaitHandle.WaitOne(5000);
            }
            return true;
        }

        private static byte[] ReciveBytes(Socket socket, int length)
        {
            if (length < 0)
                throw new ArgumentOutOfRangeException("length");

            using (MemoryStream stream = new MemoryStream())
            {
                byte[] chunk = new byte[Math.Min(length, 8192)];

                int offset = 0;

                while (offset < length)
                {
                    int recvsize = socket.Receive(chunk, 0, Math.Min(chunk.Length, length - offset), SocketFlags.None);

                    if (recvsize <= 0)
                        throw new Exception("套接字已经断开连接！");
                    stream.Write(chunk, 0, recvsize);
                    offset = offset + recvsize;
                }
                return stream.ToArray();
            }
        }

        internal static byte[] GetRequestData(HashSet<string> checklist)
        {
            if (checklist.Count < 1)
                return null;
            StringBuilder bodyBuilder = new StringBuilder();
            bodyBuilder.Append(@"{""QueryList"":[");
            foreach (var item in checklist)
            {
                bodyBuilder.Append(@"""" + item + @""",");
            }
            bodyBuilder.Remove(bodyBuilder.Length - 1, 1);
            bodyBuilder.Append("]}");

            byte[] bodybuffer = PeltaroEncrypt.EncryptBytes(Encoding.UTF8.GetBytes(bodyBuilder.ToString()));
            byte[] retBytes = new byte[bodybuffer.Length + 8];
            retBytes[1] = (byte)RandomObj.Next(1, 255);
            retBytes[2] = (byte)RandomObj.Next(1, 255);
            retBytes[3] = 1;
            Array.Copy(BitConverter.GetBytes(bodybuffer.Length), 0, retBytes, 4, 4);
            Array.Copy(bodybuffer, 0, retBytes, 8, bodybuffer.Length);
            return retBytes;
        }

        internal static OnlineResult ReciveAndParseReply(Socket client, byte[] sendbyte)
        {
            OnlineResult queryResult = new OnlineResult();
            try
            {
                byte[] rheadbytes = ReciveBytes(client, 8);
                if (rheadbytes[0] != 0)
                {
                    queryResult.Message = "协议版本校验不匹配！";
                    return queryResult;
                }

                if (rheadbytes[1] != sendbyte[1] || rheadbytes[2] != sendbyte[2])
                {
                    queryResult.Message = "序列号校验不匹配！";
                    return queryResult;
                }

                if (rheadbytes[3] != 1)
                {
                    queryResult.Message = "未知功能码！";
                    return queryResult;
                }

                int bodylength = BitConverter.ToInt32(rheadbytes, 4);

                byte[] recivebuffe = ReciveBytes(client, bodylength);
                byte[] body = PeltaroEncrypt.DecryptBytes(recivebuffe, recivebuffe.Length);

                string bodystr = Encoding.UTF8.GetString(body);

                int indexA = bodystr.IndexOf("[");
                int indexB = bodystr.LastIndexOf("]");
                var contentstr = bodystr.Substring(indexA + 1, indexB - indexA - 1);
                if (contentstr.Length < 10)
                {
                    queryResult.IsSuccess = true;
                    queryResult.OnlineList = new List<DeviceInfo>();
                    return queryResult;
                }

                var deviceitemlist = contentstr.Split(new string[] { "],[" }, StringSplitOptions.None);
                List<DeviceInfo> OnlineDevlist = new List<DeviceInfo>();
                foreach (var item in deviceitemlist)
                {
                    var itemarray = item.Replace("[", "").Replace("]", "").Replace(@"""", "").Split(new char[] { ',' });
                    if (itemarray.Length == 7)
                    {
                        DeviceInfo onlineitem = new DeviceInfo();
                        onlineitem.ID = itemarray[0];
                        onlineitem.Type = Convert.ToInt32(itemarray[1]);
                        onlineitem.State = Convert.ToInt32(itemarray[2]);
                        onlineitem.Password = itemarray[3];
                        onlineitem.LoginIP = itemarray[4];
                        DateTime conntime;
                        bool conttimeisok = DateTime.TryParseExact("20" + itemarray[5], "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out conntime);
                        DateTime lastontime;
                        bool lastontimeisok = DateTime.TryParseExact("20" + itemarray[6], "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out lastontime);
                        if (conttimeisok && lastontimeisok)
                        {
                            onlineitem.ConnectTime = conntime;
                            onlineitem.LastOnTime = lastontime;
                            OnlineDevlist.Add(onlineitem);
                        }
                    }
                }
                queryResult.IsSuccess = true;
                queryResult.OnlineList = OnlineDevlist;
            }
            catch (Exception ex)
            {
                queryResult.Message = "接收、解析服务器回复内容出现异常" + ex.Message;
            }
            return queryResult;
        }
    }
}
