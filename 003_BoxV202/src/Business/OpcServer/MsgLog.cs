/*
 * Holds one log entry, a timestamp plus its text, and renders it as a single display line through
 * ShowInfoStr.
 */
using System;
using System.Windows;

namespace BoxV2_02.Business.OpcServer
{
    /// <summary>
    /// 日志打印对象
    /// </summary>
    public class MsgLog
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="time"></param>
        /// <param name="content"></param>
        public MsgLog(DateTime time, String content)
        {
            this.Time = time;
            this.Content = content;
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="content"></param>
        public MsgLog(String content)
        {
            // The content-only constructor stamps the entry with the local time at creation.
            this.Time = DateTime.Now;
            this.Content = content;
        }
        /// <summary>
        /// 时间
        /// </summary>
        public DateTime Time { get; set; }
        /// <summary>
        /// 内容
        /// </summary>
        public String Content { get; set; }
        /// <summary>
        /// 获取信息
        /// </summary>
        public string ShowInfoStr
        {
            get
            {
                try
                {
                    // Renders month-day and 24-hour time to the second, with no year, then a space
                    // and colon, the content and CRLF. A null Content adds nothing, so the line
                    // ends right after the colon.
                    return this.Time.ToString("MM-dd HH:mm:ss") + " :" + this.Content + "\r\n";
                }
                catch (Exception)
                {
                }
                return "";
            }
        }
    }
}
