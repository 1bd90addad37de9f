/*
 * Stand-in for MqttClient of the M2Mqtt client library (not served by any registry): a small MQTT
 * 3.1.1 client over plain TCP with the members the program calls. Connect sends CONNECT
 * and returns the broker's CONNACK code; a reader thread takes the packets the broker sends, answers
 * PUBLISH (PUBACK, or PUBREC/PUBCOMP for QoS 2) and completes the waits for SUBACK and the QoS 2
 * handshake of outgoing messages; received messages are raised as MqttMsgPublishReceived on a
 * dispatch thread, so handlers may publish or subscribe; a keep-alive thread sends PINGREQ and drops
 * the connection when no PINGRESP comes back in a keep-alive period.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using uPLibrary.Networking.M2Mqtt.Exceptions;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt
{
    /// <summary>TLS version of a secure connection; the callers use only None (plain TCP).</summary>
    public enum MqttSslProtocols
    {
        None
    }

    public class MqttClient
    {
        public delegate void MqttMsgPublishEventHandler(object sender, MqttMsgPublishEventArgs e);

        /// <summary>A message arrived on a subscribed topic.</summary>
        public event MqttMsgPublishEventHandler MqttMsgPublishReceived;

        const ushort MQTT_DEFAULT_KEEP_ALIVE = 60;
        /// <summary>Milliseconds to wait for the TCP connection, CONNACK or SUBACK.</summary>
        const int TIMEOUT = 10000;

        readonly string brokerHostName;
        readonly int brokerPort;

        readonly object writeLock = new object();
        readonly object idLock = new object();
        readonly Dictionary<ushort, ManualResetEventSlim> pendingAcks = new Dictionary<ushort, ManualResetEventSlim>();
        readonly HashSet<ushort> receivedQos2 = new HashSet<ushort>();
        TcpClient tcpClient;
        Stream stream;
        BlockingCollection<MqttMsgPublishEventArgs> dispatchQueue;
        ManualResetEvent stopEvent;
        volatile bool isConnected;
        ushort lastMessageId;
        int keepAliveMs;
        int lastSent, lastReceived, pingSentAt;
        bool pingPending;

        public MqttClient(string brokerHostName, int brokerPort, bool secure, X509Certificate caCert, X509Certificate clientCert, MqttSslProtocols sslProtocol)
        {
            this.brokerHostName = brokerHostName;
            this.brokerPort = brokerPort;
        }

        public bool IsConnected
        {
            get { return isConnected; }
        }

        public byte Connect(string clientId)
        {
            return Connect(clientId, null, null, true, MQTT_DEFAULT_KEEP_ALIVE);
        }

        public byte Connect(string clientId, string username, string password)
        {
            return Connect(clientId, username, password, true, MQTT_DEFAULT_KEEP_ALIVE);
        }

        /// <summary>
        /// Opens the connection and sends CONNECT; returns the CONNACK return code (0 = accepted).
        /// A refused connection is closed again. Throws MqttCommunicationException when the broker
        /// cannot be reached or does not answer in time.
        /// </summary>
        byte Connect(string clientId, string username, string password, bool cleanSession, ushort keepAlivePeriod)
        {
            Close();
            TcpClient tcp = new TcpClient();
            Stream netStream;
            try
            {
                IAsyncResult ar = tcp.BeginConnect(brokerHostName, brokerPort, null, null);
                if (!ar.AsyncWaitHandle.WaitOne(TIMEOUT))
                    throw new TimeoutException("Connection to the broker timed out");
                tcp.EndConnect(ar);
                tcp.NoDelay = true;
                tcp.ReceiveTimeout = TIMEOUT;
                netStream = tcp.GetStream();
            }
            catch (Exception e)
            {
                tcp.Close();
                throw new MqttCommunicationException("Exception connecting to the broker", e);
            }

            // CONNECT: protocol name "MQTT", level 4, flags, keep alive; payload client id, user, password.
            List<byte> body = new List<byte>();
            AddString(body, "MQTT");
            body.Add(0x04);
            byte flags = 0;
            if (cleanSession) flags |= 0x02;
            if (username != null)
            {
                flags |= 0x80;
                if (password != null) flags |= 0x40;
            }
            body.Add(flags);
            body.Add((byte)(keepAlivePeriod >> 8));
            body.Add((byte)keepAlivePeriod);
            AddString(body, clientId ?? "");
            if (username != null)
            {
                AddString(body, username);
                if (password != null) AddString(body, password);
            }

            byte code;
            try
            {
                byte[] packet = BuildPacket(MqttMsgBase.MQTT_MSG_CONNECT_TYPE << 4, body);
                netStream.Write(packet, 0, packet.Length);
                netStream.Flush();
                int header = ReadByte(netStream);
                byte[] connack = ReadExact(netStream, ReadRemainingLength(netStream));
                if ((header >> 4) != MqttMsgBase.MQTT_MSG_CONNACK_TYPE || connack.Length < 2)
                    throw new IOException("Broker did not answer with CONNACK");
                code = connack[1];
            }
            catch (Exception e)
            {
                tcp.Close();
                throw new MqttCommunicationException("Exception connecting to the broker", e);
            }
            if (code != 0)
            {
                tcp.Close();
                return code;
            }

            tcp.ReceiveTimeout = 0;
            tcpClient = tcp;
            stream = netStream;
            keepAliveMs = keepAlivePeriod * 1000;
            lastSent = lastReceived = Environment.TickCount;
            pingPending = false;
            receivedQos2.Clear();
            dispatchQueue = new BlockingCollection<MqttMsgPublishEventArgs>();
            stopEvent = new ManualResetEvent(false);
            isConnected = true;

            StartThread(ReceiveLoop, "MQTT receive");
            StartThread(DispatchLoop, "MQTT dispatch");
            if (keepAliveMs > 0)
                StartThread(KeepAliveLoop, "MQTT keep alive");
            return code;
        }

        /// <summary>Sends DISCONNECT and closes the connection.</summary>
        public void Disconnect()
        {
            if (isConnected)
            {
                try
                {
                    Send(BuildPacket(MqttMsgBase.MQTT_MSG_DISCONNECT_TYPE << 4, new List<byte>()));
                }
                catch (MqttCommunicationException)
                {
                }
            }
            Close();
        }

        /// <summary>
        /// Subscribes each topic at the QoS level of the same index and waits for the broker's SUBACK.
        /// Returns the message id.
        /// </summary>
        public ushort Subscribe(string[] topics, byte[] qosLevels)
        {
            if (topics == null || qosLevels == null || topics.Length == 0 || topics.Length != qosLevels.Length)
                throw new ArgumentException("Topics and QoS levels must be non-empty and of the same length");
            ushort id = NextMessageId();
            List<byte> body = new List<byte>();
            body.Add((byte)(id >> 8));
            body.Add((byte)id);
            for (int i = 0; i < topics.Length; i++)
            {
                AddString(body, topics[i]);
                body.Add(qosLevels[i]);
            }
            SendAndWait((MqttMsgBase.MQTT_MSG_SUBSCRIBE_TYPE << 4) | 0x02, body, id);
            return id;
        }

        /// <summary>
        /// Sends PUBLISH. QoS 0 and 1 return once the packet is written (the reader takes the PUBACK);
        /// QoS 2 waits for the PUBREC/PUBREL/PUBCOMP handshake. Returns the message id (0 for QoS 0).
        /// </summary>
        public ushort Publish(string topic, byte[] message, byte qosLevel, bool retain)
        {
            if (qosLevel > MqttMsgBase.QOS_LEVEL_EXACTLY_ONCE)
                throw new ArgumentException("QoS level must be 0, 1 or 2");
            ushort id = qosLevel > 0 ? NextMessageId() : (ushort)0;
            List<byte> body = new List<byte>();
            AddString(body, topic);
            if (qosLevel > 0)
            {
                body.Add((byte)(id >> 8));
                body.Add((byte)id);
            }
            if (message != null)
                body.AddRange(message);
            int header = (MqttMsgBase.MQTT_MSG_PUBLISH_TYPE << 4) | (qosLevel << 1) | (retain ? 1 : 0);
            if (qosLevel == MqttMsgBase.QOS_LEVEL_EXACTLY_ONCE)
                SendAndWait(header, body, id);
            else
                Send(BuildPacket(header, body));
            return id;
        }

        #region connection

        void StartThread(ThreadStart loop, string name)
        {
            Thread t = new Thread(loop);
            t.IsBackground = true;
            t.Name = name;
            t.Start();
        }

        /// <summary>Closes the socket and stops the threads.</summary>
        void Close()
        {
            TcpClient tcp;
            lock (writeLock)
            {
                tcp = tcpClient;
                tcpClient = null;
                if (tcp == null)
                    return;
                isConnected = false;
            }
            stopEvent.Set();
            tcp.Close();
            lock (pendingAcks)
            {
                foreach (ManualResetEventSlim wait in pendingAcks.Values)
                    wait.Set();
                pendingAcks.Clear();
            }
            dispatchQueue.CompleteAdding();
        }

        #endregion

        #region threads

        void ReceiveLoop()
        {
            Stream s = stream;
            try
            {
                while (isConnected)
                {
                    int header = ReadByte(s);
                    byte[] body = ReadExact(s, ReadRemainingLength(s));
                    lastReceived = Environment.TickCount;
                    int type = header >> 4;
                    switch (type)
                    {
                        case MqttMsgBase.MQTT_MSG_PUBLISH_TYPE:
                            OnPublish(header, body);
                            break;
                        case MqttMsgBase.MQTT_MSG_PUBREC_TYPE:
                            Send(BuildPacket((MqttMsgBase.MQTT_MSG_PUBREL_TYPE << 4) | 0x02, new List<byte> { body[0], body[1] }));
                            break;
                        case MqttMsgBase.MQTT_MSG_PUBREL_TYPE:
                            lock (receivedQos2) receivedQos2.Remove(ReadId(body, 0));
                            Send(BuildPacket(MqttMsgBase.MQTT_MSG_PUBCOMP_TYPE << 4, new List<byte> { body[0], body[1] }));
                            break;
                        case MqttMsgBase.MQTT_MSG_PUBCOMP_TYPE:
                        case MqttMsgBase.MQTT_MSG_SUBACK_TYPE:
                            CompleteWait(ReadId(body, 0));
                            break;
                        case MqttMsgBase.MQTT_MSG_PINGRESP_TYPE:
                            pingPending = false;
                            break;
                        // PUBACK needs no answer: QoS 1 messages are not kept for resending.
                    }
                }
            }
            catch (Exception)
            {
            }
            Close();
        }

        void OnPublish(int header, byte[] body)
        {
            byte qos = (byte)((header >> 1) & 0x03);
            int topicLength = ReadId(body, 0);
            string topic = Encoding.UTF8.GetString(body, 2, topicLength);
            int pos = 2 + topicLength;
            ushort id = 0;
            if (qos > 0)
            {
                id = ReadId(body, pos);
                pos += 2;
            }
            byte[] message = new byte[body.Length - pos];
            Buffer.BlockCopy(body, pos, message, 0, message.Length);
            bool isNew = true;
            if (qos == MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE)
            {
                Send(BuildPacket(MqttMsgBase.MQTT_MSG_PUBACK_TYPE << 4, new List<byte> { (byte)(id >> 8), (byte)id }));
            }
            else if (qos == MqttMsgBase.QOS_LEVEL_EXACTLY_ONCE)
            {
                // Raised once: a resent PUBLISH with the same id before PUBREL is only answered.
                lock (receivedQos2) isNew = receivedQos2.Add(id);
                Send(BuildPacket(MqttMsgBase.MQTT_MSG_PUBREC_TYPE << 4, new List<byte> { (byte)(id >> 8), (byte)id }));
            }
            if (isNew)
                dispatchQueue.Add(new MqttMsgPublishEventArgs(topic, message));
        }

        void DispatchLoop()
        {
            BlockingCollection<MqttMsgPublishEventArgs> queue = dispatchQueue;
            foreach (MqttMsgPublishEventArgs e in queue.GetConsumingEnumerable())
            {
                try
                {
                    MqttMsgPublishReceived?.Invoke(this, e);
                }
                catch (Exception)
                {
                    // A failing handler must not stop the delivery of later messages.
                }
            }
        }

        void KeepAliveLoop()
        {
            ManualResetEvent stop = stopEvent;
            while (!stop.WaitOne(Math.Min(1000, keepAliveMs)))
            {
                int now = Environment.TickCount;
                if (pingPending)
                {
                    if (now - pingSentAt > keepAliveMs)
                    {
                        Close();
                        return;
                    }
                }
                else if (now - lastSent >= keepAliveMs || now - lastReceived >= keepAliveMs)
                {
                    pingPending = true;
                    pingSentAt = now;
                    try
                    {
                        Send(BuildPacket(MqttMsgBase.MQTT_MSG_PINGREQ_TYPE << 4, new List<byte>()));
                    }
                    catch (MqttCommunicationException)
                    {
                        return;
                    }
                }
            }
        }

        #endregion

        #region packets

        void Send(byte[] packet)
        {
            lock (writeLock)
            {
                if (tcpClient == null)
                    throw new MqttCommunicationException("Not connected to the broker");
                try
                {
                    stream.Write(packet, 0, packet.Length);
                    stream.Flush();
                    lastSent = Environment.TickCount;
                    return;
                }
                catch (Exception e)
                {
                    tcpClient.Close();
                    throw new MqttCommunicationException("Exception sending to the broker", e);
                }
            }
        }

        /// <summary>Sends a packet and waits until the reader completes its message id (SUBACK, PUBCOMP).</summary>
        void SendAndWait(int header, List<byte> body, ushort id)
        {
            ManualResetEventSlim wait = new ManualResetEventSlim(false);
            lock (pendingAcks) pendingAcks[id] = wait;
            try
            {
                Send(BuildPacket(header, body));
                if (!wait.Wait(TIMEOUT))
                    throw new MqttCommunicationException("The broker did not answer in time");
                if (!isConnected)
                    throw new MqttCommunicationException("Connection to the broker closed");
            }
            finally
            {
                lock (pendingAcks) pendingAcks.Remove(id);
            }
        }

        void CompleteWait(ushort id)
        {
            ManualResetEventSlim wait;
            lock (pendingAcks)
            {
                if (pendingAcks.TryGetValue(id, out wait))
                    wait.Set();
            }
        }

        ushort NextMessageId()
        {
            lock (idLock)
            {
                lastMessageId++;
                if (lastMessageId == 0)
                    lastMessageId = 1;
                return lastMessageId;
            }
        }

        static byte[] BuildPacket(int header, List<byte> body)
        {
            List<byte> packet = new List<byte>(body.Count + 5);
            packet.Add((byte)header);
            int length = body.Count;
            do
            {
                byte digit = (byte)(length % 128);
                length /= 128;
                if (length > 0) digit |= 0x80;
                packet.Add(digit);
            } while (length > 0);
            packet.AddRange(body);
            return packet.ToArray();
        }

        static void AddString(List<byte> body, string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            body.Add((byte)(bytes.Length >> 8));
            body.Add((byte)bytes.Length);
            body.AddRange(bytes);
        }

        static ushort ReadId(byte[] body, int pos)
        {
            return (ushort)((body[pos] << 8) | body[pos + 1]);
        }

        static int ReadByte(Stream s)
        {
            int b = s.ReadByte();
            if (b < 0)
                throw new EndOfStreamException("Connection closed by the broker");
            return b;
        }

        static int ReadRemainingLength(Stream s)
        {
            int value = 0, multiplier = 1, digit;
            do
            {
                digit = ReadByte(s);
                value += (digit & 0x7F) * multiplier;
                multiplier *= 128;
            } while ((digit & 0x80) != 0 && multiplier <= 128 * 128 * 128);
            return value;
        }

        static byte[] ReadExact(Stream s, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = s.Read(buffer, read, count - read);
                if (n <= 0)
                    throw new EndOfStreamException("Connection closed by the broker");
                read += n;
            }
            return buffer;
        }

        #endregion
    }
}
