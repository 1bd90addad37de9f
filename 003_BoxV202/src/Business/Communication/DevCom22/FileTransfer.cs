/*
 * Moves files and folder listings between this tool and the device using one framed, chunked
 * protocol over two transports. The first is a lazily connected TCP socket to port 10000 on the
 * configured device IP; the second is broker messages published to a per-device request topic.
 * WriteFile, ReadFile and ReadFolderInfo pick the transport from GlbObj.Init.IsRemote. A write
 * splits a path-plus-data buffer into packets of at most TcpPacktLen bytes and waits for each
 * reply before sending the next. A read sends one request, receives numbered reply packets,
 * acknowledges each one and joins them. The broker path depends on ReciveMqttMsg storing incoming
 * payloads in shared fields that a polling wait reads.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace BoxV2_02.Business.Communication.DevCom22
{
    public class FileTransfer
    {
        /// <summary>
        /// Latest broker payload, stored by ReciveMqttMsg and read by WaitReciveMsg; it is cleared
        /// whenever IsRecive is set to false.
        /// </summary>
        private byte[] ReciveData;

        private static FileTransfer _init;
        /// <summary>
        /// Process-wide shared instance, created on first access; assigning it replaces the
        /// instance, including its socket and the topic computed at construction.
        /// </summary>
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

        /// <summary>
        /// Milliseconds WaitReciveMsg waits for a matching broker reply before throwing; it is
        /// measured per wait, so each packet gets its own full timeout.
        /// </summary>
        public int MqttTimeout = 5000;
        /// <summary>
        /// The topic is the device ID and password concatenated, followed by /FileManager/Request.
        /// It is computed once when the instance is constructed, so later changes to the device
        /// info only take effect through a new instance.
        /// </summary>
        string PublishMsgTopic = ConfigDoc.AboxInfo21.Init.Basinfo.DeviceID + ConfigDoc.AboxInfo21.Init.Basinfo.Password + "/FileManager/Request";

        private Socket _comsocket;

        /// <summary>
        /// Receive timeout in milliseconds, applied to the socket after each connect; a receive
        /// that exceeds it throws, and the reply readers turn that into error code 50101.
        /// </summary>
        public int LanSocketTimeout = 3000;

        /// <summary>
        /// Maximum content bytes per packet. It is also written into every request frame and, on
        /// TCP, bounds each received packet's announced content length.
        /// </summary>
        public int TcpPacktLen = 102400;

        /// <summary>
        /// Created on first access and then reused across calls; the transfer methods reconnect
        /// through ConnectDeviceByTcp only when Connected reports false.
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
        /// Fetched from DevComm21's shared instance on every access, so publishes always go through
        /// its current connection object.
        /// </summary>
        public MqttComObj MqttObj
        {
            get
            {
                return DevComm21.Init.mqttComObj;
            }
        }

        /// <summary>
        /// Prefixes one chunk with a 23-byte header: marker 1, frame type 1, the 8-byte task
        /// number, the total packet count (two bytes, low first), the total buffer length (4
        /// bytes), the 1-based packet number (two bytes, low first), TcpPacktLen (4 bytes) and a 1
        /// at byte 22. Example: chunk 2 of 3 gets bytes 10-11 = 3,0 and bytes 16-17 = 2,0.
        /// </summary>
        private byte[] CreateWriteLagePacket(byte[] content, long tasknum, int tpkgtnum, int tpkgtlen, int pkgtno)
        {
            byte[] writeLargePacket = new byte[content.Length + 23];
            writeLargePacket[0] = 1;
            writeLargePacket[1] = 1;
            byte[] longbuf = BitConverter.GetBytes(tasknum);
            Array.Copy(longbuf, 0, writeLargePacket, 2, 8);
            // The low/high byte split holds counts up to 65535; for larger values the byte cast
            // drops the high bits.
            writeLargePacket[10] = (byte)(tpkgtnum % 256);
            writeLargePacket[11] = (byte)(tpkgtnum / 256);
            byte[] intbuf = BitConverter.GetBytes(tpkgtlen);
            Array.Copy(intbuf, 0, writeLargePacket, 12, 4);
            writeLargePacket[16] = (byte)(pkgtno % 256);
            writeLargePacket[17] = (byte)(pkgtno / 256);
            intbuf = BitConverter.GetBytes(TcpPacktLen);
            Array.Copy(intbuf, 0, writeLargePacket, 18, 4);
            writeLargePacket[22] = 1;
            Array.Copy(content, 0, writeLargePacket, 23, content.Length);

            return writeLargePacket;
        }

        /// <summary>
        /// Concatenates received chunks in list order. It first checks that their summed length
        /// equals the total length from the reply header and that this total is at least 5, room
        /// for the op byte plus the 4-byte length the callers read next. A mismatch throws error
        /// code 50102; the sum is kept in a long so many large chunks cannot overflow it.
        /// </summary>
        private static byte[] JoinPackets(List<byte[]> packetbts, int tpkgtlen)
        {
            long datalencount = 0;
            foreach (var recvbyts in packetbts)
            {
                datalencount += recvbyts.Length;
            }
            if (tpkgtlen < 5 || datalencount != tpkgtlen)
                throw new Exception("ErrorCode:" + 50102.ToString());
            byte[] returnbuf = new byte[tpkgtlen];
            int offset = 0;
            foreach (var recvbyts in packetbts)
            {
                Array.Copy(recvbyts, 0, returnbuf, offset, recvbyts.Length);
                offset += recvbyts.Length;
            }
            return returnbuf;
        }

        /// <summary>
        /// Decodes a UTF-8 JSON listing whose FolderInfo.Folder is an array of name strings and
        /// whose FolderInfo.File is an array of objects with Name and Size. If either array is
        /// missing, the as-cast yields null and the foreach throws.
        /// </summary>
        private FolderInfo ParseFolderJsonByte(byte[] packtdata)
        {
            JObject recvjson = JObject.Parse(Encoding.UTF8.GetString(packtdata));
            JArray fd = recvjson["FolderInfo"]["Folder"] as JArray;
            JArray fl = recvjson["FolderInfo"]["File"] as JArray;

            FolderInfo mfd = new FolderInfo();
            foreach (string file in fd)
            {
                mfd.FolderList.Add(file);
            }
            foreach (JObject file in fl)
            {
                MySelfFile mfl = new MySelfFile();
                mfl.Name = file["Name"].ToString();
                mfl.Size = Convert.ToInt32(file["Size"]);
                mfd.FileList.Add(mfl);
            }
            return mfd;
        }

        //文件传输总程序

        public void WriteFile(string path, byte[] filebyts)
        {
            // Every transfer path throws an Exception whose message is ErrorCode: plus a number
            // when the device rejects a packet or a reply does not match the request.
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
        /// Returns only the file content; the receive helpers strip the op byte and the 4-byte
        /// length prefix from the joined reply.
        /// </summary>
        public byte[] ReadFile(string path)
        {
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
        /// Uses the same request frame as ReadFile but with op code 4; the reply content is parsed
        /// as a JSON listing.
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

        //Mqtt交互
        public bool IsRecive
        {
            get
            {
                return _isrecive;
            }
            // Setting false also drops ReciveData, so each wait starts from an empty slot and a
            // rejected payload is never returned later.
            set
            {
                if(!value)ReciveData = null;
                _isrecive = value;
            }
        }

        /// <summary>
        /// Has the signature of the broker client's publish-received event. It stores the payload
        /// of any incoming message without checking the topic, leaving all matching to
        /// WaitReciveMsg.
        /// </summary>
        public void ReciveMqttMsg(object sender, MqttMsgPublishEventArgs e)
        {
            ReciveData = e.Message;
            IsRecive = true;
        }

        private volatile bool _isrecive;

        /// <summary>
        /// Polls every 1 ms until a stored payload matches the request's marker at byte 0 and its
        /// task number at bytes 2-9 (the frame type differs between request and reply), then
        /// returns it. A payload that fails is discarded by setting IsRecive to false, and waiting
        /// continues. The call throws once MqttTimeout ms have passed since it started, even if
        /// mismatched messages keep arriving.
        /// </summary>
        public byte[] WaitReciveMsg(byte[] sendbyts)
        {
            bool isr = false;
            DateTime start = DateTime.Now;
            while (!isr)
            {
                if ((DateTime.Now - start).TotalMilliseconds > MqttTimeout)
                {
                    throw new Exception("服务端回复信息超时！");
                }
                if (IsRecive)
                {
                    if (sendbyts[0] == ReciveData[0] && ByteFormat.CompareBytes(sendbyts, 2, ReciveData, 2, 8))
                    {
                        isr = true;
                    }
                    else
                    {
                        IsRecive = false;
                    }
                }
                System.Threading.Thread.Sleep(1);
            }
            return ReciveData;
        }

        /// <summary>
        /// Waits for the broker reply to one write packet and returns 0 or an error code instead of
        /// throwing. A nonzero status at byte 12 maps to 50030 plus the status, so status 2 returns
        /// 50032; otherwise the return code at bytes 13-14 is passed back unchanged.
        /// </summary>
        private int CheckMqttWriteFileReply(byte[] sendbyts)
        {
            byte[] recvsbyts = WaitReciveMsg(sendbyts);
            // The reply must acknowledge the packet just sent: its bytes 10-11 must equal the
            // request's packet number at bytes 16-17.
            if (recvsbyts[10] != sendbyts[16] || recvsbyts[11] != sendbyts[17])  //正确接收序号
            {
                return 50102;
            }
            if (recvsbyts[12] != 0)    //是否正常接收
            {
                return recvsbyts[12] + 50030;
            }
            // Two-byte return code, low byte first: bytes 3 and 1 give 3 + 1*256 = 259.
            int retv = recvsbyts[13] + recvsbyts[14] * 256;
            if (retv!= 0)  //返回码检查
            {
                return retv;
            }
            return 0;
        }

        /// <summary>
        /// Uses the same framing and packet loop as WriteFileByTcp, but publishes each packet to
        /// the request topic with at-least-once delivery. Each reply is checked through
        /// CheckMqttWriteFileReply before the next packet goes out.
        /// </summary>
        public void WriteFileByMqtt(string path, byte[] filebyts)
        {
            //先确保连接
            DevComm21.Init.MqttCheckAndReConnect();

            //合并发送buf
            byte[] pathbuf = Encoding.UTF8.GetBytes(path);
            // Payload layout: byte 0 = 1, bytes 1-2 the UTF-8 path length (low first), the path, a
            // 4-byte file length, then the file bytes. Example: a 7-byte path and a 250000-byte
            // file make 7 + 7 + 250000 = 250014 bytes.
            byte[] sbufer = new byte[7 + pathbuf.Length + filebyts.Length];
            sbufer[0] = 1;
            sbufer[1] = (byte)(pathbuf.Length % 256);
            sbufer[2] = (byte)(pathbuf.Length / 256);
            Array.Copy(pathbuf, 0, sbufer, 3, pathbuf.Length);
            byte[] filelen = BitConverter.GetBytes(filebyts.Length);
            Array.Copy(filelen, 0, sbufer, pathbuf.Length + 3, 4);
            Array.Copy(filebyts, 0, sbufer, pathbuf.Length + 7, filebyts.Length);

            //计算发送包数
            int packcount = sbufer.Length / TcpPacktLen + 1;
            //获取当前任务号
            long tasknum = DateTime.Now.Ticks;
            //循环发送大数据包
            for (int pi = 0; pi < packcount; pi++)
            {
                // Every packet but the last carries exactly TcpPacktLen bytes. For 250014 bytes
                // and TcpPacktLen 102400, packcount is 250014 / 102400 + 1 = 3: two full packets
                // and a last one of 250014 % 102400 = 45214 bytes. When the length is an exact
                // multiple, the last packet carries no content.
                if (pi != packcount - 1)
                {
                    byte[] scontent = new byte[TcpPacktLen];
                    Array.Copy(sbufer, TcpPacktLen * pi, scontent, 0, scontent.Length);
                    // All packets share the task number taken from DateTime.Now.Ticks and the full
                    // buffer length; only the packet number changes from one packet to the next.
                    byte[] sendbyts = CreateWriteLagePacket(scontent, tasknum, packcount, sbufer.Length, pi + 1);
                    IsRecive = false;
                    MqttObj.Client.Publish(PublishMsgTopic, sendbyts,
                        uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                    int checkret = CheckMqttWriteFileReply(sendbyts);
                    if (checkret != 0)
                        throw new Exception("ErrorCode:" + checkret.ToString());
                }
                else
                {
                    byte[] scontent = new byte[sbufer.Length % TcpPacktLen];
                    Array.Copy(sbufer, TcpPacktLen * pi, scontent, 0, scontent.Length);
                    byte[] sendbyts = CreateWriteLagePacket(scontent, tasknum, packcount, sbufer.Length, pi + 1);
                    IsRecive = false;
                    MqttObj.Client.Publish(PublishMsgTopic, sendbyts,
                        uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
                    int checkret = CheckMqttWriteFileReply(sendbyts);
                    // On the last packet a code of 50001 is accepted like 0; any other nonzero
                    // code throws.
                    if (checkret != 50001)
                    {
                        if (checkret != 0)
                            throw new Exception("ErrorCode:" + checkret.ToString());
                    }
                }
            }
        }

        //Mqtt回复
        private byte[] GetFileSecondBytsByMqtt(byte[] requestbuf, int tolpkgnum, int tolpkglen, int pkgno)
        {
            // Receives read-reply packet pkgno (2 or later) and checks its header against the
            // first packet's totals and the request. The 24-byte header holds marker 1, frame type
            // 4, task number, total packets (2 bytes), total length (4), packet number (2),
            // content length (4), op echo and status. Any mismatch throws 50102.
            byte[] recvsbyts = WaitReciveMsg(requestbuf);
            //检查回复是否合适
            if (recvsbyts[0] != 1 || recvsbyts[1] != 4)
                throw new Exception("ErrorCode:" + 50102.ToString());
            //检查任务号
            if (!ByteFormat.CompareBytes(requestbuf, 2, recvsbyts, 2, 8))
                throw new Exception("ErrorCode:" + 50102.ToString());
            int tpkgtnum = recvsbyts[10] + recvsbyts[11] * 256;
            if (tpkgtnum != tolpkgnum)
                throw new Exception("ErrorCode:" + 50102.ToString());
            int tpkgtlen = BitConverter.ToInt32(recvsbyts, 12);
            //检查指定长度
            if (tpkgtlen != tolpkglen)
                throw new Exception("ErrorCode:" + 50102.ToString());
            //第几个包
            int pkgtno = recvsbyts[16] + recvsbyts[17] * 256;
            if (pkgno != pkgtno)
                throw new Exception("ErrorCode:" + 50102.ToString());

            int pklen = BitConverter.ToInt32(recvsbyts, 18);
            // Broker messages carry header and content together, so the announced content length
            // must be non-negative and fit in the message after the 24-byte header.
            if (pklen < 0 || pklen > recvsbyts.Length - 24)
                throw new Exception("ErrorCode:" + 50102.ToString());

            // Byte 22 must echo the op code the request carried at byte 14 (2 for a file read, 4
            // for a folder list).
            if (recvsbyts[22] != requestbuf[14])
                throw new Exception("ErrorCode:" + 50102.ToString());

            // A nonzero status aborts the read with 50030 plus the status.
            if (recvsbyts[23] != 0)
                throw new Exception("ErrorCode:" + (recvsbyts[23]+50030).ToString());
            //构建回复确认信息字符串
            byte[] repcofbuf = new byte[14];
            // 14-byte acknowledgement sent after each accepted packet: marker 1, frame type 3, the
            // task number, the received packet number, the op code and a zero status.
            repcofbuf[0] = 1;
            repcofbuf[1] = 3;
            Array.Copy(requestbuf, 2, repcofbuf, 2, 8);//任务号
            repcofbuf[10] = recvsbyts[16];//第几个包
            repcofbuf[11] = recvsbyts[17];
            repcofbuf[12] = requestbuf[14];
            repcofbuf[13] = 0;
            IsRecive = false;
            MqttObj.Client.Publish(PublishMsgTopic, repcofbuf,
                uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);

            // Returns the pklen content bytes that follow the 24-byte header.
            return recvsbyts.sub(24, pklen);
        }

        /// <summary>
        /// Runs a whole read over the broker. It validates packet 1, whose totals become the
        /// reference for the rest, and acknowledges it. It then fetches packets 2 to the total in
        /// order through GetFileSecondBytsByMqtt, joins them and strips the 5-byte prefix (op echo
        /// plus content length).
        /// </summary>
        private byte[] GetFullPacketBytsByMqtt(byte[] requestbuf)
        {
            byte[] recvsbyts = WaitReciveMsg(requestbuf);
            //检查回复是否合适
            if (recvsbyts[0] != 1 || recvsbyts[1] != 4)
                throw new Exception("ErrorCode:" + 50102.ToString());
            //检查任务号
            if (!ByteFormat.CompareBytes(requestbuf, 2, recvsbyts, 2, 8))
                throw new Exception("ErrorCode:" + 50102.ToString());
            int tpkgtnum = recvsbyts[10] + recvsbyts[11] * 256;
            int tpkgtlen = BitConverter.ToInt32(recvsbyts, 12);
            //检查第几个包必须为1表示第一个包
            int pkgtno = recvsbyts[16] + recvsbyts[17] * 256;
            // The first reply must be packet 1; a packet that arrives out of order is rejected,
            // not reordered.
            if (pkgtno != 1)
                throw new Exception("ErrorCode:" + 50102.ToString());

            int pklen = BitConverter.ToInt32(recvsbyts, 18);
            // A total length below 5 could not hold the op byte and length prefix of the joined
            // data.
            if (pklen < 0 || pklen > recvsbyts.Length - 24 || tpkgtlen < 5)
                throw new Exception("ErrorCode:" + 50102.ToString());

            if (recvsbyts[22] != requestbuf[14])
                throw new Exception("ErrorCode:" + 50102.ToString());

            if (recvsbyts[23] != 0)
                throw new Exception("ErrorCode:" + (recvsbyts[23] + 50030).ToString());

            List<byte[]> packetbts = new List<byte[]>();

            packetbts.Add(recvsbyts.sub(24, pklen));
            //构建回复确认信息字符串
            byte[] repcofbuf = new byte[14];
            repcofbuf[0] = 1;
            repcofbuf[1] = 3;
            Array.Copy(requestbuf, 2, repcofbuf, 2, 8);//任务号
            repcofbuf[10] = recvsbyts[16];//第几个包
            repcofbuf[11] = recvsbyts[17];
            repcofbuf[12] = requestbuf[14];
            repcofbuf[13] = 0;
            IsRecive = false;
            MqttObj.Client.Publish(PublishMsgTopic, repcofbuf,
                uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);

            // A single-packet reply skips the loop; otherwise each later packet is awaited and
            // acknowledged before the next one.
            if (tpkgtnum > 1)
            {
                for (int i = 2; i <= tpkgtnum; i++)
                {
                    byte[] secondpack = GetFileSecondBytsByMqtt(requestbuf, tpkgtnum, tpkgtlen, i);
                    packetbts.Add(secondpack);
                }
            }
            byte[] returnbuf = JoinPackets(packetbts, tpkgtlen);
            //检查正文标志是否正确
            if(returnbuf[0]!=requestbuf[14])
                throw new Exception("ErrorCode:" + 50102.ToString());
            //提取数据包长度字段
            int fbuflen = BitConverter.ToInt32(returnbuf, 1);
            // The announced total must be exactly the 5-byte prefix plus the content. Example: a
            // 1000-byte file arrives with a total length of 1005 and yields 1000 bytes from offset
            // 5.
            if (fbuflen + 5 != tpkgtlen)
                throw new Exception("ErrorCode:" + 50102.ToString());

            return returnbuf.sub(5, fbuflen);
        }

        /// <summary>
        /// Builds a 19-byte request header followed by op 2, the path length and the UTF-8 path,
        /// publishes it once, then collects the reply packets. The header holds marker 1, frame
        /// type 3, task number, TcpPacktLen, op code 2 at byte 14 and the content length. The
        /// request buffer is passed on because every reply must echo its task number and op byte.
        /// </summary>
        public byte[] ReadFileByMqtt(string path)
        {
            //先确保连接
            DevComm21.Init.MqttCheckAndReConnect();
            //确定第一个包的内容
            byte[] pathbuf = Encoding.UTF8.GetBytes(path);
            // The two-byte path length holds paths of up to 65535 UTF-8 bytes.
            byte[] conbuf = new byte[pathbuf.Length + 3];
            //构成第一个包的内容
            conbuf[0] = 2;
            conbuf[1] = (byte)(pathbuf.Length % 256);
            conbuf[2] = (byte)(pathbuf.Length / 256);
            Array.Copy(pathbuf, 0, conbuf, 3, pathbuf.Length);
            //构成第一个报文
            byte[] sbufer = new byte[conbuf.Length + 19];
            sbufer[0] = 1;
            sbufer[1] = 3;
            //任务号
            long tasknum = DateTime.Now.Ticks;
            byte[] tasklong = BitConverter.GetBytes(tasknum);
            Array.Copy(tasklong, 0, sbufer, 2, 8);
            //写入整个包的长度
            byte[] totallen = BitConverter.GetBytes(TcpPacktLen);
            Array.Copy(totallen, 0, sbufer, 10, 4);
            //写入写文件的操作类型为读取
            sbufer[14] = 2;
            //写内容长度
            byte[] conlen = BitConverter.GetBytes(conbuf.Length);
            Array.Copy(conlen, 0, sbufer, 15, 4);
            //写第一个包的内容
            Array.Copy(conbuf, 0, sbufer, 19, conbuf.Length);
            //mqtt获取大包
            IsRecive = false;
            MqttObj.Client.Publish(PublishMsgTopic, sbufer,
                uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);

            //获取完整包内容
            return GetFullPacketBytsByMqtt(sbufer);
        }

        /// <summary>
        /// Identical to ReadFileByMqtt except for op code 4 at byte 14, which every reply must
        /// echo; the returned bytes are a JSON folder listing.
        /// </summary>
        public FolderInfo ReadFolderInfoByMqtt(string path)
        {
            //先确保连接
            DevComm21.Init.MqttCheckAndReConnect();
            //确定第一个包的内容
            byte[] pathbuf = Encoding.UTF8.GetBytes(path);
            byte[] conbuf = new byte[pathbuf.Length + 3];
            //构成第一个包的内容
            conbuf[0] = 2;
            conbuf[1] = (byte)(pathbuf.Length % 256);
            conbuf[2] = (byte)(pathbuf.Length / 256);
            Array.Copy(pathbuf, 0, conbuf, 3, pathbuf.Length);
            //构成第一个报文
            byte[] sbufer = new byte[conbuf.Length + 19];
            sbufer[0] = 1;
            sbufer[1] = 3;
            //任务号
            long tasknum = DateTime.Now.Ticks;
            byte[] tasklong = BitConverter.GetBytes(tasknum);
            Array.Copy(tasklong, 0, sbufer, 2, 8);
            //写入整个包的长度
            byte[] totallen = BitConverter.GetBytes(TcpPacktLen);
            Array.Copy(totallen, 0, sbufer, 10, 4);
            //写入写文件的操作类型为列出文件夹
            sbufer[14] = 4;
            //写内容长度
            byte[] conlen = BitConverter.GetBytes(conbuf.Length);
            Array.Copy(conlen, 0, sbufer, 15, 4);
            //写第一个包的内容
            Array.Copy(conbuf, 0, sbufer, 19, conbuf.Length);
            //mqtt获取大包
            IsRecive = false;
            MqttObj.Client.Publish(PublishMsgTopic, sbufer,
                uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, false);
            //获取完整包内容
            byte[] retbyts = GetFullPacketBytsByMqtt(sbufer);

            return ParseFolderJsonByte(retbyts);
        }


        //LAN交互
        private void ConnectDeviceByTcp()
        {
            // Connects to port 10000 on the configured device IP and waits at most 2500 ms;
            // DeviceIP must parse as an IP address, or IPAddress.Parse throws.
            IPEndPoint ep = new IPEndPoint(IPAddress.Parse(ConfigDoc.AboxInfo21.Init.Basinfo.DeviceIP), 10000);
            IAsyncResult result = ComSocket.BeginConnect(ep, null, null);
            bool success = result.AsyncWaitHandle.WaitOne(2500);
            if (!success)
            {
                ResetComSocket();
                throw new Exception("超时时间已到，未连接到指定服务器");
            }
            try
            {
                ComSocket.EndConnect(result);
            }
            catch (Exception)
            {
                ResetComSocket();
                throw;
            }
            // Applies to later Receive calls only, so it bounds every reply wait in the TCP
            // helpers.
            ComSocket.ReceiveTimeout = LanSocketTimeout;
        }

        private void ResetComSocket()
        {
            if (_comsocket != null)
            {
                _comsocket.Close();
                _comsocket = null;
            }
        }

        /// <summary>
        /// Reads the fixed 15-byte reply to one TCP write packet, looping because Receive may
        /// return fewer bytes than asked. Outcomes map to codes: 50101 for any receive exception
        /// including a timeout, and 50103 when the peer closes. A header that is not type 2 or that
        /// mismatches the task or packet number gives 50102. A nonzero status gives 50030 plus that
        /// status; otherwise the two-byte return code is returned.
        /// </summary>
        private int CheckWriteLagePacketReply(byte[] sendbyts)
        {
            byte[] recvsbyts = new byte[15];
            int recvcount = 0;
            try
            {
                while (recvcount < 15)
                {
                    int rcy = ComSocket.Receive(recvsbyts, recvcount, 15 - recvcount, SocketFlags.None);
                    recvcount += rcy;
                    if (rcy <= 0)
                        return 50103;
                }
            }
            catch (Exception)
            {
                return 50101;
            }
            if (recvsbyts[0] != 1)    //回复正文格式检查
            {
                return 50102;
            }
            if (recvsbyts[1] != 2)    //回复报文类型
            {
                return 50102;
            }
            if (!ByteFormat.CompareBytes(recvsbyts, 2, sendbyts, 2, 8))  //任务号检查
            {
                return 50102;
            }
            if (recvsbyts[10] != sendbyts[16] || recvsbyts[11] != sendbyts[17])  //正确接收序号
            {
                return 50102;
            }
            if (recvsbyts[12] != 0)    //是否正常接收
            {
                return recvsbyts[12] + 50030;
            }
            int retv = recvsbyts[13] + recvsbyts[14] * 256;
            if (retv != 0)  //返回码检查
            {
                return retv;
            }
            return 0;
        }

        /// <summary>
        /// Sends packets strictly one at a time over the shared socket, waiting for each reply
        /// before the next, and connects first if the socket is not connected. Framing, task number
        /// and the last-packet 50001 rule match WriteFileByMqtt.
        /// </summary>
        public void WriteFileByTcp(string path, byte[] filebyts)
        {
            if (!ComSocket.Connected)
            {
                ConnectDeviceByTcp();
            }


            //合并发送buf
            byte[] pathbuf = Encoding.UTF8.GetBytes(path);
            byte[] sbufer = new byte[7 + pathbuf.Length + filebyts.Length];
            sbufer[0] = 1;
            sbufer[1] = (byte)(pathbuf.Length % 256);
            sbufer[2] = (byte)(pathbuf.Length / 256);
            Array.Copy(pathbuf, 0, sbufer, 3, pathbuf.Length);
            byte[] filelen = BitConverter.GetBytes(filebyts.Length);
            Array.Copy(filelen, 0, sbufer, pathbuf.Length + 3, 4);
            Array.Copy(filebyts, 0, sbufer, pathbuf.Length + 7, filebyts.Length);

            //计算发送包数
            int packcount = sbufer.Length / TcpPacktLen + 1;
            //获取当前任务号
            long tasknum = DateTime.Now.Ticks;
            //循环发送大数据包
            try
            {
                for (int pi = 0; pi < packcount; pi++)
                {
                    if (pi != packcount - 1)
                    {
                        byte[] scontent = new byte[TcpPacktLen];
                        Array.Copy(sbufer, TcpPacktLen * pi, scontent, 0, scontent.Length);
                        byte[] sendbyts = CreateWriteLagePacket(scontent, tasknum, packcount, sbufer.Length, pi + 1);
                        ComSocket.Send(sendbyts);
                        int checkret = CheckWriteLagePacketReply(sendbyts);
                        if (checkret != 0)
                            throw new Exception("ErrorCode:" + checkret.ToString());
                    }
                    else
                    {
                        byte[] scontent = new byte[sbufer.Length % TcpPacktLen];
                        Array.Copy(sbufer, TcpPacktLen * pi, scontent, 0, scontent.Length);
                        byte[] sendbyts = CreateWriteLagePacket(scontent, tasknum, packcount, sbufer.Length, pi + 1);
                        ComSocket.Send(sendbyts);
                        int checkret = CheckWriteLagePacketReply(sendbyts);
                        if (checkret != 50001)
                        {
                            if (checkret != 0)
                                throw new Exception("ErrorCode:" + checkret.ToString());
                        }
                    }
                }
            }
            catch (Exception)
            {
                ResetComSocket();
                throw;
            }
        }

        /// <summary>
        /// Reads a TCP read reply: a 24-byte header for packet 1, then exactly the announced
        /// content bytes, which it acknowledges. It then pulls packets 2 to the total through
        /// RecvServiceReadFileSecondByTcp, joins them and returns the content after the 5-byte
        /// prefix.
        /// </summary>
        private byte[] RecvServiceReadLargePacket(byte[] requestbuf)
        {
            byte[] pkghead = new byte[24];//先接收24字节正文
            //接收并分析头部信息
            int recvcount = 0;
            // Because the catch rethrows everything as 50101, a closed connection while reading
            // this header also surfaces as 50101 rather than 50103.
            try
            {
                while (recvcount < 24)
                {
                    int rnum = ComSocket.Receive(pkghead, recvcount, 24 - recvcount, SocketFlags.None);
                    recvcount += rnum;
                    if (rnum <= 0)
                        throw new Exception("ErrorCode:" + 50103.ToString());
                }
            }
            catch (Exception)
            {
                throw new Exception("ErrorCode:" + 50101.ToString());
            }
            if (pkghead[0] != 1 || pkghead[1] != 4)
                throw new Exception("ErrorCode:" + 50102.ToString());
            if (!ByteFormat.CompareBytes(requestbuf, 2, pkghead, 2, 8))//前面的任务号
                throw new Exception("ErrorCode:" + 50102.ToString());
            int tpkgtno = pkghead[10] + pkghead[11] * 256;
            int tpkgtlen = BitConverter.ToInt32(pkghead, 12);
            //检查第几个包必须为1表示第一个包
            int pkgno = pkghead[16] + pkghead[17] * 256;
            if (pkgno != 1)
                throw new Exception("ErrorCode:" + 50102.ToString());

            int pkgcontlen = BitConverter.ToInt32(pkghead, 18);
            // On TCP the content is read from the stream rather than taken from a whole message,
            // so its length is capped at TcpPacktLen.
            if (pkgcontlen < 0 || pkgcontlen > TcpPacktLen || tpkgtlen < 5)
                throw new Exception("ErrorCode:" + 50102.ToString());

            if (pkghead[22] != requestbuf[14])
                throw new Exception("ErrorCode:" + 50102.ToString());

            if (pkghead[23] != 0)
                throw new Exception("ErrorCode:" + (pkghead[23]+50030).ToString());
            
            //接收数据内容
            List<byte[]> packetbts = new List<byte[]>();
            byte[] pctbyts = new byte[pkgcontlen];
            recvcount = 0;
            // This loop is outside the try, so a closed connection here throws 50103 and a receive
            // timeout propagates as the socket's own exception.
            while (recvcount < pkgcontlen)
            {
                int rnum = ComSocket.Receive(pctbyts, recvcount, pkgcontlen - recvcount, SocketFlags.None);
                recvcount += rnum;
                if (rnum <= 0)
                    throw new Exception("ErrorCode:" + 50103.ToString());
            }
            packetbts.Add(pctbyts);
            //构建回复确认信息字符串
            byte[] repcofbuf = new byte[14];
            repcofbuf[0] = 1;
            repcofbuf[1] = 3;
            Array.Copy(requestbuf, 2, repcofbuf, 2, 8);//任务号
            repcofbuf[10] = pkghead[16];//第几个包
            repcofbuf[11] = pkghead[17];
            repcofbuf[12] = requestbuf[14];
            repcofbuf[13] = 0;
            // Packet 1 is acknowledged before packet 2 is read, using the same 14-byte layout as
            // the broker path.
            ComSocket.Send(repcofbuf);
            if (tpkgtno > 1)
            {
                for (int i = 2; i <= tpkgtno; i++)
                {
                    byte[] secondpack = RecvServiceReadFileSecondByTcp(requestbuf, tpkgtno, tpkgtlen, i);
                    packetbts.Add(secondpack);
                }
            }
            byte[] returnbuf = JoinPackets(packetbts, tpkgtlen);
            //检查正文标志是否正确
            if (returnbuf[0] != requestbuf[14])
                throw new Exception("ErrorCode:" + 50102.ToString());
            //提取数据包长度字段
            int fbuflen = BitConverter.ToInt32(returnbuf, 1);
            if (fbuflen + 5 != tpkgtlen)
                throw new Exception("ErrorCode:" + 50102.ToString());

            return returnbuf.sub(5, fbuflen);
        }

        /// <summary>
        /// Reads packet pkgno of a multi-packet TCP reply. Its task number, total count, total
        /// length, packet number and op echo must match the request and the first packet. The
        /// packet is acknowledged and only its content is returned.
        /// </summary>
        private byte[] RecvServiceReadFileSecondByTcp(byte[] requestbuf, int tolpkgnum, int tolpkglen, int pkgno)
        {
            byte[] sbyts = new byte[24];
            int recvcount = 0;
            try
            {
                while (recvcount < 24)
                {
                    int rnum = ComSocket.Receive(sbyts, recvcount, 24 - recvcount, SocketFlags.None);
                    recvcount += rnum;
                    if (rnum <= 0)
                        throw new Exception("ErrorCode:" + 50103.ToString());
                }
            }
            catch (Exception)
            {
                throw new Exception("ErrorCode:" + 50101.ToString());
            }
            if (sbyts[0] != 1 || sbyts[1] != 4)
                throw new Exception("ErrorCode:" + 50102.ToString());
            if (!ByteFormat.CompareBytes(requestbuf, 2, sbyts, 2, 8))
                throw new Exception("ErrorCode:" + 50102.ToString());
            int tpkgtno = sbyts[10] + sbyts[11] * 256;
            if (tpkgtno != tolpkgnum)
                throw new Exception("ErrorCode:" + 50102.ToString());
            int tpkgtlen = BitConverter.ToInt32(sbyts, 12);
            if (tpkgtlen != tolpkglen)
                throw new Exception("ErrorCode:" + 50102.ToString());

            int pkgtno = sbyts[16] + sbyts[17] * 256;
            if (pkgno != pkgtno)
                throw new Exception("ErrorCode:" + 50102.ToString());

            int pklen = BitConverter.ToInt32(sbyts, 18);
            if (pklen < 0 || pklen > TcpPacktLen)
                throw new Exception("ErrorCode:" + 50102.ToString());

            if (sbyts[22] != requestbuf[14])
                throw new Exception("ErrorCode:" + 50102.ToString());

            if (sbyts[23] != 0)
                throw new Exception("ErrorCode:" + (sbyts[23] + 50030).ToString()); 

            //循环重新接收数据包
            byte[] cbyts1 = new byte[pklen];
            // Receive may return partial data, so the loop runs until exactly pklen bytes are
            // read.
            recvcount = 0;
            while (recvcount < pklen)
            {
                int rnum = ComSocket.Receive(cbyts1, recvcount, pklen - recvcount, SocketFlags.None);
                recvcount += rnum;
                if (rnum <= 0)
                    throw new Exception("ErrorCode:" + 50103.ToString());
            }
            //构建回复确认信息字符串
            byte[] repcofbuf = new byte[14];
            repcofbuf[0] = 1;
            repcofbuf[1] = 3;
            Array.Copy(requestbuf, 2, repcofbuf, 2, 8);//任务号
            repcofbuf[10] = sbyts[16];//第几个包
            repcofbuf[11] = sbyts[17];
            repcofbuf[12] = requestbuf[14];
            repcofbuf[13] = 0;
            ComSocket.Send(repcofbuf);


            return cbyts1;
        }

        /// <summary>
        /// Connects if needed, then sends the op-2 request and reads its reply on the same shared
        /// socket in strict sequence.
        /// </summary>
        public byte[] ReadFileByTcp(string path)
        {
            if (!ComSocket.Connected)
            {
                ConnectDeviceByTcp();
            }
            //确定第一个包的内容
            byte[] pathbuf = Encoding.UTF8.GetBytes(path);
            byte[] conbuf = new byte[pathbuf.Length + 3];
            //构成第一个包的内容
            conbuf[0] = 2;
            conbuf[1] = (byte)(pathbuf.Length % 256);
            conbuf[2] = (byte)(pathbuf.Length / 256);
            Array.Copy(pathbuf, 0, conbuf, 3, pathbuf.Length);
            //构成第一个报文
            byte[] sbufer = new byte[conbuf.Length + 19];
            sbufer[0] = 1;
            sbufer[1] = 3;
            //任务号
            long tasknum = DateTime.Now.Ticks;
            byte[] tasklong = BitConverter.GetBytes(tasknum);
            Array.Copy(tasklong, 0, sbufer, 2, 8);
            //写入整个包的长度
            byte[] totallen = BitConverter.GetBytes(TcpPacktLen);
            Array.Copy(totallen, 0, sbufer, 10, 4);
            //写入写文件的操作类型为读取文件
            sbufer[14] = 2;
            //写内容长度
            byte[] conlen = BitConverter.GetBytes(conbuf.Length);
            Array.Copy(conlen, 0, sbufer, 15, 4);
            //写第一个包的内容
            Array.Copy(conbuf, 0, sbufer, 19, conbuf.Length);
            //直接发送指令不用分包获取指令
            try
            {
                ComSocket.Send(sbufer);
                return RecvServiceReadLargePacket(sbufer);
            }
            catch (Exception)
            {
                ResetComSocket();
                throw;
            }
        }

        /// <summary>
        /// Same as ReadFileByTcp but with op code 4; the joined reply is parsed as JSON.
        /// </summary>
        public FolderInfo ReadFolderInfoByTcp(string path)
        {
            if (!ComSocket.Connected)
            {
                ConnectDeviceByTcp();
            }
            //确定第一个包的内容
            byte[] pathbuf = Encoding.UTF8.GetBytes(path);
            byte[] conbuf = new byte[pathbuf.Length + 3];
            //构成第一个包的内容
            conbuf[0] = 2;
            conbuf[1] = (byte)(pathbuf.Length % 256);
            conbuf[2] = (byte)(pathbuf.Length / 256);
            Array.Copy(pathbuf, 0, conbuf, 3, pathbuf.Length);
            //构成第一个报文
            byte[] sbufer = new byte[conbuf.Length + 19];
            sbufer[0] = 1;
            sbufer[1] = 3;
            //任务号
            long tasknum = DateTime.Now.Ticks;
            byte[] tasklong = BitConverter.GetBytes(tasknum);
            Array.Copy(tasklong, 0, sbufer, 2, 8);
            //写入整个包的长度
            byte[] totallen = BitConverter.GetBytes(TcpPacktLen);
            Array.Copy(totallen, 0, sbufer, 10, 4);
            //写入写文件的操作类型为列出文件夹
            sbufer[14] = 4;
            //写内容长度
            byte[] conlen = BitConverter.GetBytes(conbuf.Length);
            Array.Copy(conlen, 0, sbufer, 15, 4);
            //写第一个包的内容
            Array.Copy(conbuf, 0, sbufer, 19, conbuf.Length);
            //直接发送指令不用分包获取指令
            byte[] retbyts;
            try
            {
                ComSocket.Send(sbufer);
                retbyts = RecvServiceReadLargePacket(sbufer);
            }
            catch (Exception)
            {
                ResetComSocket();
                throw;
            }

            return ParseFolderJsonByte(retbyts);
        }
    }

    /// <summary>
    /// One file entry from a folder listing, holding Name and Size as the device's JSON gives them.
    /// </summary>
    public class MySelfFile
    {
        public string Name { get; set; }
        public int Size { get; set; }
    }

    /// <summary>
    /// Result of ReadFolderInfo: subfolder names and file entries in the order of the JSON arrays;
    /// both lists start empty, never null.
    /// </summary>
    public class FolderInfo
    {
        public List<string> FolderList = new List<string>();
        public List<MySelfFile> FileList = new List<MySelfFile>();
    }
}
