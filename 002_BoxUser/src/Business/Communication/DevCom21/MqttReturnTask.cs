/*
 * Lets one thread wait for a JSON reply that another thread delivers by setting RcvJson first and
 * then IsRecived.
 */
using Newtonsoft.Json.Linq;
using System;

namespace BoxUser.Business.Communication.DevCom21
{
    public class MqttReturnTask
    {
        public MqttReturnTask()
        {
            CreateTime = DateTime.Now;
            IsRecived = false;
            IsSucceed = false;
        }
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// Polls about every millisecond, timing from this call rather than CreateTime. A timeout
        /// of zero or less throws at once.
        /// </summary>
        public JObject ReciveJsonMsg(int timeout)
        {
            DateTime StartTime = DateTime.Now;
            while ((DateTime.Now - StartTime).TotalMilliseconds < timeout)
            {
                System.Threading.Thread.Sleep(1);
                if (IsRecived) return RcvJson;
            }
            throw new Exception(MLanguage.Switch("接收信息超时！", "Receiving  timed out!"));
        }
        //数据受信结果
        public JObject RcvJson { get; set; }
        public bool IsRecived { get; set; }
        public bool IsSucceed { get; set; }
    }
}
