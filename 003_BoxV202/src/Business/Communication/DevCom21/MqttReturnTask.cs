/*
 * Holds one broker command awaiting its JSON reply. The constructor stamps CreateTime and clears
 * both flags, and other code stores RcvJson and sets IsRecived. ReciveJsonMsg polls every 1 ms
 * until that flag is set, returning RcvJson, or throws a localized time-out message once the given
 * milliseconds pass.
 */
using System;
using BoxV2_02.Business.ConfigDoc;
using Newtonsoft.Json.Linq;
using System.Net.Sockets;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using uPLibrary.Networking.M2Mqtt.Exceptions;

namespace BoxV2_02.Business.Communication.DevCom21
{
    //Mqtt命令发送处理类
    public class MqttReturnTask
    {
        public MqttReturnTask()
        {
            this.CreateTime = DateTime.Now;
            this.IsRecived = false;
            this.IsSucceed = false;
        }

        public DateTime CreateTime { get; set; }

        public JObject ReciveJsonMsg(int timeout)
        {
            DateTime starttime = DateTime.Now;
            while ((DateTime.Now - starttime).TotalMilliseconds < timeout)
            {
                System.Threading.Thread.Sleep(1);
                if (IsRecived)
                    return RcvJson;
            }
            throw new Exception(MLanguage.Switch("接收信息超时！", "Receiving  timed out!"));
        }

        public JObject RcvJson { get; set; }
        public bool IsRecived { get; set; }
        public bool IsSucceed { get; set; }
    }
}
