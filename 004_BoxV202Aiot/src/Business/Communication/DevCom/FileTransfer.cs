/*
 * Moves a file or a folder listing between this tool and the device, using the broker or a direct
 * TCP connection as GlbObj.Init.IsRemote decides. A write wraps the path and the file into one
 * payload and cuts it into numbered chunks that share one task number. Each chunk must be
 * acknowledged before the next is sent. A read sends one request that names the largest allowed
 * chunk, then receives the chunks in order, acknowledges each and joins them. On the broker path,
 * one message slot is shared between the receive handler and the waiting loops; the TCP path
 * reuses one socket and drains stale bytes before each request.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.IO.Ports;
using uPLibrary.Networking.M2Mqtt;
using System.IO;
using Newtonsoft.Json.Linq;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace BoxV2_02_Aiot.Business.Communication.DevCom
{
    public class FileTransfer
    {
        /// <summary>
        /// Created on first read of Init; the setter lets callers replace or reset the shared
        /// instance.
        /// </summary>
        private static FileTransfer _init = null;
        public static FileTransfer Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new FileTransfer();
                }
                return _init;
            }
            set
            {
                _init = value;
            }
        }
        Socket _comsocket = null;
        /// <summary>
        /// The getter creates an unconnected IPv4 TCP socket on first use, so the TCP methods see
        /// Connected false and call ConnectDeviceByTcp before sending.
        /// </summary>
        public Socket ComSocket
        {
            get
            {
                if (_comsocket == null)
                {
                    _comsocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                }
                return _comsocket;
            }
            set
            {
                _comsocket = value;
            }
        }
        /// <summary>
        /// Milliseconds a broker wait may run before it throws; the final write chunk uses 60000
        /// instead.
        /// </summary>
        public int MqttTimeout = 10000;
        /// <summary>
        /// Broker chunk size of 102400 bytes: the payload size of each write chunk, and the read
        /// limit sent to the device at offset 10 of the request.
        /// </summary>
        public int MqttPacktLen = 1024 * 100;
        /// <summary>
        /// A field initializer runs once, when the instance is constructed, so the topic keeps the
        /// device ID and password configured at that moment.
        /// </summary>
        private string PublishMsgTopic = ConfigDoc.AboxInfo.Init.Basinfo.DeviceID
                                       + ConfigDoc.AboxInfo.Init.Basinfo.Password + @"/FileManager/Request";
        /// <summary>
        /// Receive timeout in milliseconds set after connecting and set again after the long
        /// final-write wait.
        /// </summary>
        public int LanSocketTimeout = 9000;
        /// <summary>
        /// TCP chunk size of 10240 bytes, used both for write chunks and as the read limit in TCP
        /// requests.
        /// </summary>
        public int TcpPacktLen = 1024 * 10;

        public MqttComObj MqttObj { get { return DevComm.Init.mqttComObj; } }
        public FileTransfer()
        {
        }
        /// <summary>
        /// Builds one write chunk as a 23-byte header followed by the content. Bytes 0–1 are 0x01
        /// 0x01, 2–9 hold the task number, 10–11 the chunk count (low byte first), 12–15 the total
        /// payload length, 16–17 this chunk's 1-based number, 18–21 the chunk length, and byte 22
        /// is 0x01. A 10240-byte chunk becomes a 10263-byte packet. Replies are matched to it by
        /// the echoed task number and chunk number.
        /// </summary>
        private byte[] CreateWriteLagePacket(byte[] content, Int64 tasknum, int tpkgtnum, int tpkgtlen, int pkgtno)
        {
            byte[] mysendbuf = new byte[content.Length + 23];
            mysendbuf[0] = 0x01;
            mysendbuf[1] = 0x01;
            byte[] tempbyts = BitConverter.GetBytes(tasknum);
            Array.Copy(tempbyts, 0, mysendbuf, 2, 8);
            mysendbuf[10] = (byte)(tpkgtnum % 256);
            mysendbuf[11] = (byte)(tpkgtnum / 256);
            tempbyts = BitConverter.GetBytes(tpkgtlen);
            Array.Copy(tempbyts, 0, mysendbuf, 12, 4);
            mysendbuf[16] = (byte)(pkgtno % 256);
            mysendbuf[17] = (byte)(pkgtno / 256);
            tempbyts = BitConverter.GetBytes(content.Length);
            Array.Copy(tempbyts, 0, mysendbuf, 18, 4);
            mysendbuf[22] = 0x01;
            Array.Copy(content, 0, mysendbuf, 23, content.Length);
            return mysendbuf;
        }
        /// <summary>
        /// Checks a read response's lengths against the chunk limit that the client put at offset
        /// 10 of its request. It rejects a negative or over-limit chunk, a negative total, a chunk
        /// longer than the total, and a total that the announced chunk count cannot hold. With
        /// limit 10240 and total 25000, 2 chunks give 20480 &lt; 25000 and throw, while 3 pass. The
        /// long cast keeps the product from overflowing int.
        /// </summary>
        private static void CheckPacketLength(byte[] requestbuf, int pkgnum, int pktlen, int pkglen)
        {
            int maxpkglen = BitConverter.ToInt32(requestbuf, 10);
            if (pkglen < 0 || pkglen > maxpkglen || pktlen < 0 || pkglen > pktlen || (long)pkgnum * maxpkglen < pktlen)
                throw new Exception("ErrorCode:" + 50102.ToString());
        }
        /// <summary>
        /// Expects UTF-8 JSON in which FolderInfo.Folder is an array of names and FolderInfo.File
        /// is an array of objects with Name and Size. Both arrays must be present for the loops to
        /// run.
        /// </summary>
        private FolderInfo ParseFolderJsonByte(byte[] packtdata)
        {
            JObject lfilenameobj = JObject.Parse(Encoding.UTF8.GetString(packtdata));
            JArray folderjarray = lfilenameobj["FolderInfo"]["Folder"] as JArray;
            JArray filejarray = lfilenameobj["FolderInfo"]["File"] as JArray;
            FolderInfo folobj = new FolderInfo();
            foreach (var item in folderjarray)
            {
                string newfolder = (string)item;
                folobj.FolderList.Add(newfolder);
            }
            foreach (var item in filejarray)
            {
                var obj = (JObject)item;
                MySelfFile filesize = new MySelfFile();
                filesize.Name = obj["Name"].ToString();
                filesize.Size = Convert.ToInt32(obj["Size"]);
                folobj.FileList.Add(filesize);
            }
            return folobj;
        }
        /// <summary>
        /// Resets the progress counters, then sends over the broker or over TCP. Failures surface
        /// as exceptions whose message is "ErrorCode:" followed by a number.
        /// </summary>
        public void WriteFile(string path, byte[] filebyts)
        {
            this.PackageTotal = 0;
            this.PackageNow = 0;
            if (GlbObj.Init.IsRemote)
            {
                WriteFileByMqtt(path, filebyts);
            }
            else
            {
                WriteFileByTcp(path, filebyts);
            }
        }
        /// <summary>
        /// Same dispatch for reads; the receive routines strip the request-kind byte and the length
        /// prefix, so only the file contents come back.
        /// </summary>
        public byte[] ReadFile(string path)
        {
            this.PackageTotal = 0;
            this.PackageNow = 0;
            if (GlbObj.Init.IsRemote)
            {
                return ReadFileByMqtt(path);
            }
            else
            {
                return ReadFileByTcp(path);
            }
        }
        /// <summary>
        /// Unlike the file methods, this does not reset PackageNow or PackageTotal, although the
        /// receive routines still update them.
        /// </summary>
        public FolderInfo ReadFolderInfo(string path)
        {
            if (GlbObj.Init.IsRemote)
            {
                return ReadFolderInfoByMqtt(path);
            }
            else
            {
                return ReadFolderInfoByTcp(path);
            }
        }
        #region Mqtt通信  
        /// <summary>
        /// Single-slot mailbox shared by the broker receive handler and the waiting loops; only the
        /// latest message is kept.
        /// </summary>
        private volatile bool _isrecive = false;
        private byte[] ReciveData;
        public bool IsRecive
        {
            get
            {
                return _isrecive;
            }
            set
            {
                // Clearing the flag also drops the stored message, so a discarded message is never
                // returned later.
                if(value ==false )ReciveData=null;
                _isrecive = value;
            }
        }
        /// <summary>
        /// Has the M2Mqtt publish-received handler signature; each incoming message replaces
        /// whatever the slot held.
        /// </summary>
        public void ReciveMqttMsg(object sender, MqttMsgPublishEventArgs e)
        {
            this.ReciveData = e.Message;
            this.IsRecive = true;
        }
        /// <summary>
        /// Polls every millisecond until a message arrives whose task number at bytes 2–9 matches
        /// the request's, or until MqttTimeout has passed since the call began. A message for
        /// another task is discarded by clearing the flag. The clock is not restarted, so stray
        /// traffic uses up the same timeout.
        /// </summary>
        public byte[] WaitReciveMsg(byte[] sendbyts)
        {
            bool isgetdata = false;
            DateTime timenow = DateTime.Now;
            while (!isgetdata)
            {
                TimeSpan ts = DateTime.Now - timenow;
                if (ts.TotalMilliseconds > MqttTimeout)
                {
                    throw new Exception("服务端回复信息超时！");
                }
                else if (IsRecive)
                {
                    if (ByteFormat.CompareBytes(sendbyts, 2, ReciveData, 2, 8))
                    {
                        isgetdata = true;
                    }
                    else //任务号不匹配，重新接收
                    {
                        IsRecive = false;
                    }
                }
                Thread.Sleep(1);
            }
            return ReciveData;
        }
        /// <summary>
        /// Same loop with a timeout chosen by the caller; CheckMqttWriteFileReply passes 60000 for
        /// the final chunk.
        /// </summary>
        public byte[] WaitReciveMsg(byte[] sendbyts, int timeOut)
        {
            bool isgetdata = false;
            DateTime timenow = DateTime.Now;
            while (!isgetdata)
            {
                TimeSpan ts = DateTime.Now - timenow;
                if (ts.TotalMilliseconds > timeOut)
                {
                    throw new Exception("服务端回复信息超时！");
                }
                else if (IsRecive)
                {
                    if (ByteFormat.CompareBytes(sendbyts, 2, ReciveData, 2, 8))
                    {
                        isgetdata = true;
                    }
                    else //任务号不匹配，重新接收
                    {
                        IsRecive = false;
                    }
                }
                Thread.Sleep(1);
            }
            return ReciveData;
        }

        /// <summary>
        /// Waits for the acknowledgment of one write chunk and accepts a reply only when its bytes
        /// 10–11 equal the chunk number at bytes 16–17 of the sent packet. Returns 0 on success. If
        /// status byte 12 is nonzero it returns 50030 plus that byte, so 3 gives 50033. Otherwise
        /// it returns the error word at bytes 13–14, low byte first, so 0x01 0x02 gives 513.
        /// </summary>
        private int CheckMqttWriteFileReply(byte[] sendbyts, int timeOut)
        {
            byte[] revbyts = WaitReciveMsg(sendbyts, timeOut);
            bool isgetdata = true;
            while (isgetdata)
            {
                if ((revbyts[10] == sendbyts[16]) && (revbyts[11] == sendbyts[17]))
                    isgetdata = false;
                else revbyts = WaitReciveMsg(sendbyts, timeOut);
            }
            if (revbyts[12] != 0x00)
            {
                int errorcode = revbyts[12] + 50030;
                return errorcode;
            }
            else
            {
                int errcode = revbyts[13] + revbyts[14] * 0x100;
                if (errcode != 0) return errcode;
            }
            return 0;
        }
        /// <summary>
        /// The payload is 0x01, the path length in two bytes (low byte first), the UTF-8 path, the
        /// file length in four bytes, then the file, so its size is 7 + path + file. Each chunk is
        /// published at QoS 1 and must be acknowledged before the next one. All chunks share a task
        /// number taken from the current tick count.
        /// </summary>
        public void WriteFileByMqtt(string path, byte[] filebyts)
        {
            DevComm.Init.MqttCheckAndReConnect();
            byte[] pathbyts = Encoding.UTF8.GetBytes(path);
            byte[] fullcontent = new byte[7 + pathbyts.Length + filebyts.Length];
            fullcontent[0] = 0x01;//If
            fullcontent[1] = (byte)(pathbyts.Length % 256);
            fullcontent[2] = (byte)(pathbyts.Length / 256);
            Array.Copy(pathbyts, 0, fullcontent, 3, pathbyts.Length);
            byte[] flenbyts = BitConverter.GetBytes(filebyts.Length);
            Array.Copy(flenbyts, 0, fullcontent, pathbyts.Length + 3, 4);
            Array.Copy(filebyts, 0, fullcontent, pathbyts.Length + 7, filebyts.Length);
            // Integer division plus one always gives at least one chunk. A 10-byte path and a
            // 250000-byte file make 250017 bytes, and 250017 / 102400 = 2, so 3 chunks of 102400,
            // 102400 and 45217 bytes. When the size is an exact multiple of the chunk length, the
            // last chunk carries no data.
            int pktnum = fullcontent.Length / MqttPacktLen + 1;
            this.PackageTotal = pktnum;
            Int64 tasknum = DateTime.Now.Ticks;
            for (int i = 0; i < pktnum; i++)
            {
                // Progress holds the 0-based index of the chunk being sent.
                PackageNow = i;
                //最后一个分包单独处理
                if (i != pktnum - 1)
                {
                    byte[] pktcont = new byte[MqttPacktLen];
                    Array.Copy(fullcontent, MqttPacktLen * i, pktcont, 0, pktcont.Length);
                    byte[] mysendbuf = CreateWriteLagePacket(pktcont, tasknum, pktnum, fullcontent.Length, i + 1);
                    IsRecive = false;
                    MqttObj.Client.Publish(PublishMsgTopic, mysendbuf, 1, false);
                    int errorcode = CheckMqttWriteFileReply(mysendbuf, MqttTimeout);
                    if (errorcode != 0) throw new Exception("ErrorCode:" + errorcode.ToString());
                }
                else
                {
                    // The last chunk carries the remainder of the payload.
                    byte[] pktcont = new byte[fullcontent.Length % MqttPacktLen];
                    Array.Copy(fullcontent, MqttPacktLen * i, pktcont, 0, pktcont.Length);
                    byte[] mysendbuf = CreateWriteLagePacket(pktcont, tasknum, pktnum, fullcontent.Length, i + 1);
                    IsRecive = false;
                    MqttObj.Client.Publish(PublishMsgTopic, mysendbuf, 1, false);
                    // The final acknowledgment gets 60000 ms instead of MqttTimeout.
                    int timeout = 60000;
                    int errorcode = CheckMqttWriteFileReply(mysendbuf, timeout);
                    //错误码50001表示extenddevice超时，是可能有未知故障，但写文件动作已经执行完成
                    if ((errorcode != 0) && (errorcode != 50001))
                        throw new Exception("ErrorCode:" + errorcode.ToString());
                }
            }
        }
        /// <summary>
        /// Receives chunk pkgno (2 or later) of a broker read. The 25-byte header must show
        /// function 0x01 0x04, the request number at bytes 2–9, and the same chunk count and total
        /// as chunk 1. It must also hold the expected chunk number, a length that passes
        /// CheckPacketLength and fits in the message, the request kind at byte 22, and a zero
        /// status at 23–24. A nonzero status is thrown as its own code; any other mismatch is
        /// thrown as 50102.
        /// </summary>
        private byte[] GetFileSecondBytsByMqtt(byte[] requestbuf, int tolpkgnum, int tolpkglen, int pkgno)
        {
            byte[] revbyts = WaitReciveMsg(requestbuf);
            if (revbyts[0] != 0x01 || revbyts[1] != 0x04) throw new Exception("ErrorCode:" + 50102.ToString());
            if (!ByteFormat.CompareBytes(requestbuf, 2, revbyts, 2, 8)) throw new Exception("ErrorCode:" + 50102.ToString());
            int tpkgnum = revbyts[10] + revbyts[11] * 0x100;
            if (tpkgnum != tolpkgnum) throw new Exception("ErrorCode:" + 50102.ToString());
            int tpktlen = BitConverter.ToInt32(revbyts, 12);
            if (tpktlen != tolpkglen) throw new Exception("ErrorCode:" + 50102.ToString());

            int pkgnum = revbyts[16] + revbyts[17] * 0x100;
            if (pkgno != pkgnum) throw new Exception("ErrorCode:" + 50102.ToString());
            int pkglen = BitConverter.ToInt32(revbyts, 18);
            CheckPacketLength(requestbuf, tolpkgnum, tolpkglen, pkglen);
            if (pkglen > revbyts.Length - 25) throw new Exception("ErrorCode:" + 50102.ToString());
            if (revbyts[22] != requestbuf[14]) throw new Exception("ErrorCode:" + 50102.ToString());
            int revcode = revbyts[23] + revbyts[24] * 0x100;
            if (revcode != 0) throw new Exception("ErrorCode:" + revcode.ToString());

            //回复确认
            byte[] requestreply = new byte[14];
            // The 14-byte acknowledgment is 0x01 0x05, the request number, the number of the chunk
            // just received and the request kind, then 0x00.
            requestreply[0] = 0x01;//If
            requestreply[1] = 0x05;//Function 读文件软文件
            Array.Copy(requestbuf, 2, requestreply, 2, 8);//读文件序列号
            requestreply[10] = revbyts[16];//包序号
            requestreply[11] = revbyts[17];//包序号
            requestreply[12] = requestbuf[14];//Request:读文件软件文件
            requestreply[13] = 0x00;
            IsRecive = false;
            MqttObj.Client.Publish(PublishMsgTopic, requestreply, 1, false);
            return revbyts.sub(25, pkglen);

        }
        /// <summary>
        /// Receives a whole broker read. Chunk 1 sets the chunk count (also stored in PackageTotal)
        /// and the total length. Later chunks come in order through GetFileSecondBytsByMqtt and
        /// must repeat both values. The joined payload must match the total exactly, start with the
        /// request kind, and carry a four-byte content length equal to the total minus 5; only the
        /// content after those 5 bytes is returned.
        /// </summary>
        private byte[] GetFullPacketBytsByMqtt(byte[] requestbuf)
        {
            byte[] revbyts = WaitReciveMsg(requestbuf);
            if (revbyts[0] != 0x01 || revbyts[1] != 0x04) throw new Exception("ErrorCode:" + 50102.ToString());
            if (!ByteFormat.CompareBytes(requestbuf, 2, revbyts, 2, 8)) throw new Exception("ErrorCode:" + 50102.ToString());
            int pkgnum = revbyts[10] + revbyts[11] * 0x100;
            PackageTotal = pkgnum;
            int pktlen = BitConverter.ToInt32(revbyts, 12);
            int pkgno = revbyts[16] + revbyts[17] * 0x100;
            // A response always begins with chunk 1; any other number means it does not answer
            // this request.
            if (pkgno != 1) throw new Exception("ErrorCode:" + 50102.ToString());
            int pkglen = BitConverter.ToInt32(revbyts, 18);
            CheckPacketLength(requestbuf, pkgnum, pktlen, pkglen);
            if (pkglen > revbyts.Length - 25) throw new Exception("ErrorCode:" + 50102.ToString());
            if (revbyts[22] != requestbuf[14]) throw new Exception("ErrorCode:" + 50102.ToString());
            int revcode = revbyts[23] + revbyts[24] * 0x100;
            if (revcode != 0) throw new Exception("ErrorCode:" + revcode.ToString());
            //合并数据
            List<byte[]> totalfilepkt = new List<byte[]>();
            totalfilepkt.Add(revbyts.sub(25, pkglen));

            byte[] requestreply = new byte[14];
            requestreply[0] = 0x01;
            requestreply[1] = 0x05;
            Array.Copy(requestbuf, 2, requestreply, 2, 8);
            requestreply[10] = revbyts[16];
            requestreply[11] = revbyts[17];
            requestreply[12] = requestbuf[14];
            requestreply[13] = 0x00;
            
            // Chunk 1 is acknowledged before any later chunk is awaited.
            IsRecive = false;
            MqttObj.Client.Publish(PublishMsgTopic, requestreply, 1, false);
            if (pkgnum > 1)
            {
                //循环读取文件剩余包内容
                for (int i = 2; i <= pkgnum; i++)
                {
                    PackageNow = i - 1;
                    byte[] newbytbuf = this.GetFileSecondBytsByMqtt(requestbuf, pkgnum, pktlen, i);
                    totalfilepkt.Add(newbytbuf);
                }
            }
            // Copies the chunks back to back and rejects any chunk that would run past the total.
            // With a total of 25000 and chunks of 10240, 10240 and 4520, copiedlen ends at exactly
            // 25000.
            int copiedlen = 0;
            byte[] fullbytes = new byte[pktlen];
            foreach (var item in totalfilepkt)
            {
                if (item.Length > pktlen - copiedlen) throw new Exception("ErrorCode:" + 50102.ToString());
                Array.Copy(item, 0, fullbytes, copiedlen, item.Length);
                copiedlen += item.Length;
            }
            // The payload needs at least the 5-byte prefix of kind byte plus content length.
            if (copiedlen != pktlen || pktlen < 5) throw new Exception("ErrorCode:" + 50102.ToString());
            if (fullbytes[0] != requestbuf[14]) throw new Exception("ErrorCode:" + 50102.ToString());
            int contentlen = BitConverter.ToInt32(fullbytes, 1);
            if (contentlen + 5 != pktlen) throw new Exception("ErrorCode:" + 50102.ToString());
            return fullbytes.sub(5, contentlen);
        }
        /// <summary>
        /// The request is 0x01 0x03, an 8-byte request number from the tick count, MqttPacktLen as
        /// the largest chunk the device may send, kind 0x02 at byte 14, and the content length at
        /// 15–18. The content follows: 0x02, the path length in two bytes and the UTF-8 path. Every
        /// response chunk is tied to this request by the request number.
        /// </summary>
        public byte[] ReadFileByMqtt(string path)
        {
            DevComm.Init.MqttCheckAndReConnect();
            byte[] pathbyts = Encoding.UTF8.GetBytes(path);
            //ReadFileReqContent
            //*0x02表示读文件操作码  2
            //*文件名长度  2
            //*文件名变量区  filenamelen
            byte[] readcontent = new byte[pathbyts.Length + 3];
            readcontent[0] = 0x02;//Function  读文件操作
            readcontent[1] = (byte)(pathbyts.Length % 256);
            readcontent[2] = (byte)(pathbyts.Length / 256);
            //文件名
            Array.Copy(pathbyts, 0, readcontent, 3, pathbyts.Length);
            byte[] lfullpack = new byte[readcontent.Length + 19];
            lfullpack[0] = 0x01;//If
            lfullpack[1] = 0x03;//Function 读文件软文件
            Int64 lrequestnum = DateTime.Now.Ticks;
            byte[] lrequestnumbyts = BitConverter.GetBytes(lrequestnum);
            Array.Copy(lrequestnumbyts, 0, lfullpack, 2, 8);//读文件序列号
            byte[] pktlenbytes = BitConverter.GetBytes(MqttPacktLen);
            Array.Copy(pktlenbytes, 0, lfullpack, 10, 4);
            lfullpack[14] = 0x02;
            byte[] readconlen = BitConverter.GetBytes(readcontent.Length);
            Array.Copy(readconlen, 0, lfullpack, 15, 4);
            Array.Copy(readcontent, 0, lfullpack, 19, readcontent.Length);
            IsRecive = false;
            MqttObj.Client.Publish(PublishMsgTopic, lfullpack, 1, false);
            return GetFullPacketBytsByMqtt(lfullpack);
        }
        /// <summary>
        /// Builds the same request as ReadFileByMqtt except that byte 14 is 0x04, and parses the
        /// returned content as folder JSON.
        /// </summary>
        public FolderInfo ReadFolderInfoByMqtt(string path)
        {
            DevComm.Init.MqttCheckAndReConnect();
            byte[] pathbyts = Encoding.UTF8.GetBytes(path);
            //ReadFileReqContent
            //*路径长度  2
            //*路径变量区  pathlen
            byte[] readcontent = new byte[pathbyts.Length + 3];
            readcontent[0] = 0x02;//Function 读文件操作
            readcontent[1] = (byte)(pathbyts.Length % 256);
            readcontent[2] = (byte)(pathbyts.Length / 256);
            //文件名
            Array.Copy(pathbyts, 0, readcontent, 3, pathbyts.Length);
            byte[] lfullpack = new byte[readcontent.Length + 19];
            lfullpack[0] = 0x01;//If
            lfullpack[1] = 0x03;//Function 读文件软文件
            Int64 lrequestnum = DateTime.Now.Ticks;
            byte[] lrequestnumbyts = BitConverter.GetBytes(lrequestnum);
            Array.Copy(lrequestnumbyts, 0, lfullpack, 2, 8);//读文件序列号
            byte[] pktlenbytes = BitConverter.GetBytes(MqttPacktLen);
            Array.Copy(pktlenbytes, 0, lfullpack, 10, 4);
            lfullpack[14] = 0x04;//Request 读文件夹
            byte[] readconlen = BitConverter.GetBytes(readcontent.Length);
            Array.Copy(readconlen, 0, lfullpack, 15, 4);
            Array.Copy(readcontent, 0, lfullpack, 19, readcontent.Length);
            IsRecive = false;
            MqttObj.Client.Publish(PublishMsgTopic, lfullpack, 1, false);
            byte[] revcont = GetFullPacketBytsByMqtt(lfullpack);
            return ParseFolderJsonByte(revcont);
        }
        #endregion
        #region Tcp通信

        /// <summary>
        /// Disposes the old socket, which the getter never leaves null, then connects a new one to
        /// the configured device IP on port 10010. It waits at most 2500 ms, then applies
        /// LanSocketTimeout to receives.
        /// </summary>
        private void ConnectDeviceByTcp()
        {
            //建立Socket无连接，建立Socket连接
            if (ComSocket != null) ComSocket.Dispose();
            ComSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IPEndPoint lhostIpEndPoint = new IPEndPoint(IPAddress.Parse(ConfigDoc.AboxInfo.Init.Basinfo.DeviceIP), 10010);
            var result = ComSocket.BeginConnect(lhostIpEndPoint, null, null);
            bool isconnetted = result.AsyncWaitHandle.WaitOne(2500);
            if (!isconnetted)
            {
                throw new Exception("超时时间已到，未连接到指定服务器");
            }
            ComSocket.ReceiveTimeout = LanSocketTimeout;
        }
        /// <summary>
        /// Throws away bytes left from an earlier exchange so that the next reply starts on a
        /// packet boundary. With a 10 ms timeout it reads 1000-byte blocks until a read returns
        /// fewer bytes or times out. The timeout exception is swallowed and the original timeout is
        /// restored.
        /// </summary>
        public static void ClearSocketReciveBuff(Socket socketobj)
        {
            int orgTimeout = socketobj.ReceiveTimeout;
            socketobj.ReceiveTimeout = 10;
            try
            {
                while (true)
                {
                    byte[] bt = new byte[1000];
                    int len = socketobj.Receive(bt);
                    if (len != bt.Length)
                    {
                        break;
                    }
                }
            }
            catch
            { }
            socketobj.ReceiveTimeout = orgTimeout;
        }
        /// <summary>
        /// Progress counters read during a transfer: PackageNow is a 0-based chunk index and
        /// PackageTotal is the chunk count.
        /// </summary>
        public int PackageNow        {            get;            set;        }
        public int PackageTotal { get; set; }
        /// <summary>
        /// Reads the fixed 15-byte TCP write acknowledgment in a loop, because Receive may return
        /// fewer bytes than asked. It returns a code rather than throwing: 50101 when Receive
        /// throws (including on timeout), 50103 when Receive returns 0, and 50102 when the bytes
        /// are not 0x01 0x02 or the task or chunk number differs. Otherwise it decodes the status
        /// as CheckMqttWriteFileReply does.
        /// </summary>
        private int CheckWriteLagePacketReply(byte[] sendbyts)
        {
            byte[] mysendbuf = new byte[15];
            int recbytes = 0;
            try
            {
                while (recbytes < 15)
                {
                    int cbytes = (ComSocket.Receive(mysendbuf, recbytes, 15 - recbytes, SocketFlags.None));
                    recbytes += cbytes;
                    if (cbytes <= 0)  return 50103;
                }
            }
            catch (Exception)
            {
                return 50101;
            }
            if (mysendbuf[0] != 0x01) return 50102;
            if (mysendbuf[1] != 0x02) return 50102;
            if (!ByteFormat.CompareBytes(mysendbuf, 2, sendbyts, 2, 8)) return 50102;
            if ((mysendbuf[10] != sendbyts[16]) || (mysendbuf[11] != sendbyts[17])) return 50102;
            if (mysendbuf[12] != 0x00)
            {
                int errorcode = mysendbuf[12] + 50030;
                return errorcode;
            }
            else
            {
                int errcode = mysendbuf[13] + mysendbuf[14] * 0x100;
                if (errcode != 0) return errcode;
            }
            return 0;
        }
        /// <summary>
        /// Connects if needed and drains stale input, then builds the same payload and chunks as
        /// WriteFileByMqtt, using TcpPacktLen. A 10-byte path and a 25000-byte file make 25017
        /// bytes, which is 25017 / 10240 = 2 plus one, so 3 chunks of 10240, 10240 and 4537 bytes.
        /// Each Send is followed by reading its acknowledgment.
        /// </summary>
        public void WriteFileByTcp(string path, byte[] filebyts)
        {
            if (ComSocket.Connected == false)
            {
                ConnectDeviceByTcp();
            }
            ClearSocketReciveBuff(ComSocket);

            byte[] pathbyts = Encoding.UTF8.GetBytes(path);
            byte[] fullcontent = new byte[7 + pathbyts.Length + filebyts.Length];
            fullcontent[0] = 0x01;//If
            fullcontent[1] = (byte)(pathbyts.Length%256);
            fullcontent[2] = (byte)(pathbyts.Length / 256);
            Array.Copy(pathbyts, 0, fullcontent, 3, pathbyts.Length);
            byte[] flenbyts = BitConverter.GetBytes(filebyts.Length);
            Array.Copy(flenbyts, 0, fullcontent, pathbyts.Length + 3, 4);
            Array.Copy(filebyts, 0, fullcontent, pathbyts.Length + 7, filebyts.Length);

            int pktnum = fullcontent.Length / TcpPacktLen + 1;
            this.PackageTotal = pktnum;
            Int64 tasknum = DateTime.Now.Ticks;
            for (int i = 0; i < pktnum; i++)
            {
                PackageNow = i;
                //最后一个分包单独处理
                if (i != pktnum - 1)
                {
                    byte[] pktcont = new byte[TcpPacktLen];
                    Array.Copy(fullcontent, TcpPacktLen * i, pktcont, 0, pktcont.Length);
                    byte[] mysendbuf = CreateWriteLagePacket(pktcont, tasknum, pktnum, fullcontent.Length, i + 1);
                    ComSocket.Send(mysendbuf);
                    int errorcode = CheckWriteLagePacketReply(mysendbuf);
                    if (errorcode != 0) throw new Exception("ErrorCode:" + errorcode.ToString());
                }
                else
                {
                    byte[] pktcont = new byte[fullcontent.Length % TcpPacktLen];
                    Array.Copy(fullcontent, TcpPacktLen * i, pktcont, 0, pktcont.Length);
                    byte[] mysendbuf = CreateWriteLagePacket(pktcont, tasknum, pktnum, fullcontent.Length, i + 1);
                    ComSocket.Send(mysendbuf);
                    //最后一包，接下来会调用extenddevice，超时时间延长至1分钟
                    ComSocket.ReceiveTimeout = 60000;
                    int errorcode = CheckWriteLagePacketReply(mysendbuf);
                    // CheckWriteLagePacketReply returns codes and does not throw, so this restore
                    // always runs before any error is raised.
                    ComSocket.ReceiveTimeout = LanSocketTimeout;

                    //错误码50001表示extenddevice超时，是可能有未知故障，但写文件动作已经执行完成
                    if ((errorcode != 0) && (errorcode != 50001))
                        throw new Exception("ErrorCode:" + errorcode.ToString());
                }
            }
        }
        /// <summary>
        /// Receives a whole TCP read. The 25-byte header of chunk 1 gets the same checks as on the
        /// broker path; any failure while reading it, including a closed connection, is rethrown as
        /// 50101. Exactly pkglen data bytes are then read, chunk 1 is acknowledged, and the
        /// remaining chunks are fetched in order. The joined payload is checked and its 5-byte
        /// prefix removed as in GetFullPacketBytsByMqtt.
        /// </summary>
        private byte[] RecvServiceReadLargePacket(byte[] requestbuf)
        {
            byte[] lrevbytes = new byte[25];
            int lreccounter = 0;
            try
            {
                while (lreccounter < 25)
                {
                    int rcbytes = (ComSocket.Receive(lrevbytes, lreccounter, 25 - lreccounter, SocketFlags.None));
                    lreccounter += rcbytes;
                    if (rcbytes <= 0) throw new Exception("ErrorCode:" + 50103.ToString());
                }
            }
            catch (Exception)
            {
                throw new Exception("ErrorCode:" + 50101.ToString());
            }
            if (lrevbytes[0] != 0x01 || lrevbytes[1] != 0x04) throw new Exception("ErrorCode:" + 50102.ToString());
            if (!ByteFormat.CompareBytes(requestbuf, 2, lrevbytes, 2, 8)) throw new Exception("ErrorCode:" + 50102.ToString());
            int pkgnum = lrevbytes[10] + lrevbytes[11] * 0x100;
            PackageTotal = pkgnum;
            int pktlen = BitConverter.ToInt32(lrevbytes, 12);
            int pkgno = lrevbytes[16] + lrevbytes[17] * 0x100;
            if (pkgno != 1) throw new Exception("ErrorCode:" + 50102.ToString());
            int pkglen = BitConverter.ToInt32(lrevbytes, 18);
            CheckPacketLength(requestbuf, pkgnum, pktlen, pkglen);
            if (lrevbytes[22] != requestbuf[14]) throw new Exception("ErrorCode:" + 50102.ToString());
            int revcode = lrevbytes[23] + lrevbytes[24] * 0x100;
            if (revcode != 0) throw new Exception("ErrorCode:" + revcode.ToString());
            //合并数据
            List<byte[]> totalfilepkt = new List<byte[]>();
            byte[] firstbunch = new byte[pkglen];
            lreccounter = 0;
            // The data follows the header on the stream, so it is read in a loop until pkglen
            // bytes arrive; this loop is outside the try, so a zero-byte read reports 50103.
            while (lreccounter < pkglen)
            {
                int rcbytes = ComSocket.Receive(firstbunch, lreccounter, pkglen - lreccounter, SocketFlags.None);
                lreccounter += rcbytes;
                if (rcbytes <= 0) throw new Exception("ErrorCode:" + 50103.ToString());
            }
            totalfilepkt.Add(firstbunch);
            byte[] requestreply = new byte[14];
            requestreply[0] = 0x01;//If
            requestreply[1] = 0x05;//Function 读文件软文件
            Array.Copy(requestbuf, 2, requestreply, 2, 8);//读文件序列号
            requestreply[10] = lrevbytes[16];//包序号
            requestreply[11] = lrevbytes[17];//包序号
            requestreply[12] = requestbuf[14];//Request:读文件软件文件
            requestreply[13] = 0x00;
            ComSocket.Send(requestreply);
            if (pkgnum > 1)
            {
                for (int i = 2; i <= pkgnum; i++)
                {
                    PackageNow = i - 1;
                    byte[] newbytbuf = this.RecvServiceReadFileSecondByTcp(requestbuf, pkgnum, pktlen, i);
                    totalfilepkt.Add(newbytbuf);
                }
            }
            int copiedlen = 0;
            byte[] fullbytes = new byte[pktlen];
            foreach (var item in totalfilepkt)
            {
                if (item.Length > pktlen - copiedlen) throw new Exception("ErrorCode:" + 50102.ToString());
                Array.Copy(item, 0, fullbytes, copiedlen, item.Length);
                copiedlen += item.Length;
            }
            if (copiedlen != pktlen || pktlen < 5) throw new Exception("ErrorCode:" + 50102.ToString());
            if (fullbytes[0] != requestbuf[14]) throw new Exception("ErrorCode:" + 50102.ToString());
            int contentlen = BitConverter.ToInt32(fullbytes, 1);
            if (contentlen + 5 != pktlen) throw new Exception("ErrorCode:" + 50102.ToString());
            return fullbytes.sub(5, contentlen);
        }

        /// <summary>
        /// Reads chunk pkgno of a TCP read: the header, checked against the count and total from
        /// chunk 1, then the data, then sends the acknowledgment; only the data is returned.
        /// </summary>
        private byte[] RecvServiceReadFileSecondByTcp(byte[] requestbuf, int tolpkgnum, int tolpkglen, int pkgno)
        {
            byte[] lrevbytes = new byte[25];
            int recbytes = 0;
            try
            {
                while (recbytes < 25)
                {
                    int cbytes = (ComSocket.Receive(lrevbytes, recbytes, 25 - recbytes, SocketFlags.None));
                    recbytes += cbytes;
                    if (cbytes <= 0) throw new Exception("ErrorCode:" + 50103.ToString());
                }
            }
            catch (Exception)
            {
                throw new Exception("ErrorCode:" + 50101.ToString());
            }
            if (lrevbytes[0] != 0x01 || lrevbytes[1] != 0x04) throw new Exception("ErrorCode:" + 50102.ToString());
            if (!ByteFormat.CompareBytes(requestbuf, 2, lrevbytes, 2, 8)) throw new Exception("ErrorCode:" + 50102.ToString());
            int pkgnum = lrevbytes[10] + lrevbytes[11] * 0x100;
            if (pkgnum != tolpkgnum) throw new Exception("ErrorCode:" + 50102.ToString());
            int pktlen = BitConverter.ToInt32(lrevbytes, 12);
            if (pktlen != tolpkglen) throw new Exception("ErrorCode:" + 50102.ToString());
            int pkgnum1 = lrevbytes[16] + lrevbytes[17] * 0x100;
            if (pkgno != pkgnum1) throw new Exception("ErrorCode:" + 50102.ToString());
            int pkglen = BitConverter.ToInt32(lrevbytes, 18);
            CheckPacketLength(requestbuf, tolpkgnum, tolpkglen, pkglen);
            if (lrevbytes[22] != requestbuf[14]) throw new Exception("ErrorCode:" + 50102.ToString());
            int revcode = lrevbytes[23] + lrevbytes[24] * 0x100;
            if (revcode != 0) throw new Exception("ErrorCode:" + revcode.ToString());
            byte[] firstbunch = new byte[pkglen];
            recbytes = 0;
            while (recbytes < pkglen)
            {
                int cbytes = ComSocket.Receive(firstbunch, recbytes, pkglen - recbytes, SocketFlags.None);
                recbytes += cbytes;
                if (cbytes <= 0) throw new Exception("ErrorCode:" + 50103.ToString());
            }
            byte[] requestreply = new byte[14];
            requestreply[0] = 0x01;//If
            requestreply[1] = 0x05;//Function 读文件软文件
            Array.Copy(requestbuf, 2, requestreply, 2, 8);//读文件序列号
            requestreply[10] = lrevbytes[16];//包序号
            requestreply[11] = lrevbytes[17];//包序号
            requestreply[12] = requestbuf[14];//Request:读文件软件文件
            requestreply[13] = 0x00;
            ComSocket.Send(requestreply);
            return firstbunch;
        }
        /// <summary>
        /// Sends the same request as ReadFileByMqtt but offers TcpPacktLen as the limit, so no
        /// chunk may exceed 10240 bytes.
        /// </summary>
        public byte[] ReadFileByTcp(string path)
        {
            if (ComSocket.Connected == false)
            {
                ConnectDeviceByTcp();
            }

            ClearSocketReciveBuff(ComSocket);
            byte[] pathbyts = Encoding.UTF8.GetBytes(path);
            //ReadFileReqContent
            //*0x02表示读文件操作码  2
            //*文件名长度  2
            //*文件名变量区  filenamelen
            byte[] readcontent = new byte[pathbyts.Length + 3];
            readcontent[0] = 0x02;//Function 读文件操作
            readcontent[1] = (byte)(pathbyts.Length % 256);
            readcontent[2] = (byte)(pathbyts.Length / 256);
            //文件名
            Array.Copy(pathbyts, 0, readcontent, 3, pathbyts.Length);
            byte[] lfullpack = new byte[readcontent.Length + 19];
            lfullpack[0] = 0x01;//If
            lfullpack[1] = 0x03;//Function 读文件软文件
            Int64 lrequestnum = DateTime.Now.Ticks;
            byte[] lrequestnumbyts = BitConverter.GetBytes(lrequestnum);
            Array.Copy(lrequestnumbyts, 0, lfullpack, 2, 8);//读文件序列号
            byte[] pktlenbytes = BitConverter.GetBytes(TcpPacktLen);
            Array.Copy(pktlenbytes, 0, lfullpack, 10, 4);
            lfullpack[14] = 0x02;//Request 读文件软件文件
            byte[] readconlen = BitConverter.GetBytes(readcontent.Length);
            Array.Copy(readconlen, 0, lfullpack, 15, 4);
            Array.Copy(readcontent, 0, lfullpack, 19, readcontent.Length);
            ComSocket.Send(lfullpack);
            return RecvServiceReadLargePacket(lfullpack);
        }
        /// <summary>
        /// Folder listing over TCP; kind 0x04 is at byte 14 and the content is parsed as folder
        /// JSON.
        /// </summary>
        public FolderInfo ReadFolderInfoByTcp(string path)
        {
            if (ComSocket.Connected == false)
            {
                ConnectDeviceByTcp();
            }
            
            ClearSocketReciveBuff(ComSocket);
            byte[] pathbyts = Encoding.UTF8.GetBytes(path);
            //ReadFileReqContent
            //*路径长度  2
            //*路径变量区  pathlen
            byte[] readcontent = new byte[pathbyts.Length + 3];
            readcontent[0] = 0x02;//Function 读文件操作
            readcontent[1] = (byte)(pathbyts.Length % 256);
            readcontent[2] = (byte)(pathbyts.Length/256);
            //文件名
            Array.Copy(pathbyts, 0, readcontent, 3, pathbyts.Length); 
            byte[] lfullpack = new byte[readcontent.Length +19];
            lfullpack[0] = 0x01;//If
            lfullpack[1] = 0x03;//Function 读文件软文件
            Int64 lrequestnum = DateTime.Now.Ticks;
            byte[] lrequestnumbyts = BitConverter.GetBytes(lrequestnum);
            Array.Copy(lrequestnumbyts, 0, lfullpack, 2, 8);//读文件序列号
            byte[] pktlenbytes = BitConverter.GetBytes(TcpPacktLen);
            Array.Copy(pktlenbytes, 0, lfullpack, 10, 4);
            lfullpack[14] = 0x04;//Request 读文件夹
            byte[] readconlen = BitConverter.GetBytes(readcontent.Length);
            Array.Copy(readconlen, 0, lfullpack, 15, 4);
            Array.Copy(readcontent, 0, lfullpack, 19, readcontent.Length);
            ComSocket.Send(lfullpack);
            byte[] revcont = RecvServiceReadLargePacket(lfullpack);
            return ParseFolderJsonByte(revcont);
        }
        #endregion
    }
    public class MySelfFile
    {
        public string Name { get; set; }
        public int Size { get; set; }
    }
    /// <summary>
    /// Result of a folder listing: subfolder names and file entries, in the order they appear in
    /// the JSON arrays.
    /// </summary>
    public class FolderInfo
    {
        public List<string> FolderList = new List<string>();
        public List<MySelfFile> FileList = new List<MySelfFile>();
    }
}
