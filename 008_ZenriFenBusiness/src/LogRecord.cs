using System;
using System.IO;

namespace ZenriFen.Business
{
    /// <summary>
    /// 运行日志：按天写入程序目录下的 Log 文件夹
    /// </summary>
    public class LogRecord
    {
        private static object FileLock = new object();

        public static void WriteLog(string msg, LogType type)
        {
            WriteLog(msg, null, type);
        }

        public static void WriteLog(string msg, Exception ex, LogType type)
        {
            try
            {
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + type + "] " + msg;
                if (ex != null)
                    line += Environment.NewLine + ex;
                lock (FileLock)
                {
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log"), line + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
