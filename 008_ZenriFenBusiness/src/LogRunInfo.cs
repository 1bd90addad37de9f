/*
 * Reports runtime messages. Each one is sent to connected clients through TcpServerTask. When
 * saving is requested, it is also appended as a {Time, Message} JSON object to the shared
 * in-memory HistoryLog array.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace ZenriFen.Business
{
    public class MsgLog
    {
        public MsgLog(DateTime time, string content)
        {
            this.Time = time;
            this.Content = content;
        }
        public MsgLog(string content)
        {
            this.Time = DateTime.Now;
            this.Content = content;
        }
        public DateTime Time { get; set; }
        public string Content { get; set; }
    }

    public class LogRunInfo
    {
        private static object LogLock = new object();
        public static JArray HistoryLog = new JArray();
        public static void CreateNotifyMsg(MsgLog msg)
        {
            CreateNotifyMsg(msg, true);
        }

        public static void CreateNotifyMsg(MsgLog msg, bool issave)
        {
            // The send happens first and regardless of issave, so unsaved messages still reach
            // clients.
            TcpServerTask.Init.SendNewLogMsg(msg);

            if (issave)
            {
                // Time is kept to the second on a 24-hour clock.
                JProperty jpTime = new JProperty("Time", msg.Time.ToString("yyyy-MM-dd HH:mm:ss"));
                JProperty jpMessage = new JProperty("Message", msg.Content);

                JObject ja = new JObject(jpTime);
                ja.Add(jpMessage);
                // LogLock serializes appends from concurrent callers, such as the OPC background
                // thread.
                lock (LogLock)
                {
                    HistoryLog.Add(ja);
                }
            }
        }
    }
}
