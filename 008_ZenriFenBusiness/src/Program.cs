using System;
using System.Threading;
using ZenriFen.Business;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ZenriFen.Tests")]

namespace ZenriFen
{
    class Program
    {
        static void Main(string[] args)
        {
            ConfigInfo.Init.ReadConfigParam();
            Start(TcpServerTask.Init.StartTask);
            Start(() => UserManager.GetUserInfo(ConfigInfo.Init.UserName, ConfigInfo.Init.LoginPassword));
            Start(MqttComTask.Init.StartTask);
            Start(UdpOnLine.Init.StartTask);
            Start(OpcManager.Init.StartTask);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// 启动一项任务；失败记入日志，其余任务照常运行
        /// </summary>
        static void Start(Action task)
        {
            try
            {
                task();
            }
            catch (Exception ex)
            {
                LogRunInfo.CreateNotifyMsg(new MsgLog(ex.Message));
                LogRecord.WriteLog(ex.Message, ex, LogType.ERROR);
            }
        }
    }
}
