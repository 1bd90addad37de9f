/*
 * Tracks whether known boxes are online by polling the UDP checker in the background. StartTask
 * copies the keys of GlobalBase.BoxInfoList and creates the shared UdpCheckOnLine on port 602 of
 * ConfigInfo.Init.MqttSysHost if absent. It then starts a thread that polls every 20 seconds and
 * writes IsOnLine on each BoxInfo. CheckNetStatue reuses the same checker for a one-off
 * reachability probe, and OnLineCode carries the outcome of each check.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace ZenriFen.Business
{
    /// <summary>
    /// Values 1 and 2 match the Code strings the server returns, which CheckOnLineList maps onto
    /// these members.
    /// </summary>
    public enum OnLineCode
    {
        /// <summary>
        /// 成功
        /// </summary>
        Success = 0,
        /// <summary>
        /// XNET服务器未创建或未准备好数据
        /// </summary>
        XNetServerError = 1,
        /// <summary>
        /// Mqtt服务器未创建或未准备好数据
        /// </summary>
        MqttServerError = 2,
        /// <summary>
        /// 接收超时
        /// </summary>
        TimeOut = 3,
        /// <summary>
        /// 一次检测设备数超出1000
        /// </summary>
        TooMuchDevs = 4,
        /// <summary>
        /// 串号不一致
        /// </summary>
        SerialError = 5,
        OtherState = 6
    }

    public class UdpOnLine
    {
        private static UdpOnLine _init;

        /// <summary>
        /// Creates the instance on first read; the setter can replace it.
        /// </summary>
        public static UdpOnLine Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new UdpOnLine();
                }
                return _init;
            }
            set
            {
                _init = value;
            }
        }

        private UdpCheckOnLine OnLineObj;
        /// <summary>
        /// Box IDs polled by the background thread, filled from GlobalBase.BoxInfoList in
        /// StartTask.
        /// </summary>
        private List<string> CheckIdList = new List<string>();
        /// <summary>
        /// Holds one fixed device ID that CheckNetStatue sends only as a probe payload.
        /// </summary>
        private List<string> TempList = new List<string>();

        public UdpOnLine()
        {

        }

        /// <summary>
        /// Returns true only when the server answers the probe with Success; timeouts, server error
        /// codes and exceptions all yield false.
        /// </summary>
        public bool CheckNetStatue()
        {
            try
            {
                if (OnLineObj == null)
                {
                    if (TempList.Count < 1)
                        TempList.Add("02011202312341122");
                    OnLineObj = new UdpCheckOnLine(ConfigInfo.Init.MqttSysHost, 602);
                }
                var ret = OnLineObj.CheckOnLineList(TempList);
                if (ret.ResultCode == OnLineCode.Success)
                    return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        public void StartTask()
        {
           
            //添加要检测的boxid
            foreach (KeyValuePair<string, BoxInfo> i in GlobalBase.BoxInfoList)
            {
                CheckIdList.Add(i.Key);
            }

            if (OnLineObj == null)
                OnLineObj = new UdpCheckOnLine(ConfigInfo.Init.MqttSysHost, 602);
            Thread thd = new Thread(BackDoneTask);
            thd.IsBackground = true;
            thd.Start();
        }

        void BackDoneTask()
        {
            int state_cnt = 0;
            while (true)
            {
                try
                {
                    // The 10000-ID limit of CheckOnLineListLarge applies to CheckIdList here.
                    ResultOnLine reob = OnLineObj.CheckOnLineListLarge(CheckIdList);
                    if (reob.ResultCode == OnLineCode.Success)
                    {
                        state_cnt = 0;
                        //找出非xnet协议的设备
                        List<string> getmqttonls = new List<string>();
                        foreach (var vl in reob.OnLineList)
                        {
                            // A box counts as online only if the server lists it and its flag is
                            // not XNet; every other polled box is set offline.
                            if (!vl.IsXnet)
                                getmqttonls.Add(vl.DeviceID);
                        }

                        foreach (string _id in CheckIdList)
                        {
                            BoxInfo b = GlobalBase.BoxInfoList[_id];
                            if (getmqttonls.Contains(_id))
                            {
                                b.IsOnLine = true;
                            }
                            else
                            {
                                b.IsOnLine = false;
                            }
                        }
                    }
                    else
                    {
                        // Each failure adds a 10-second wait before the usual 20 seconds. A single
                        // failure leaves box states unchanged, while the second consecutive
                        // failure marks every box offline; a success resets the count.
                        state_cnt++;
                        System.Threading.Thread.Sleep(10000);
                        LogRecord.WriteLog("UDP查询设备在线状态失败", LogType.DEBUG);
                        if (state_cnt >=2 )
                        {
                            foreach (var vs in GlobalBase.BoxInfoList)
                            {
                                vs.Value.IsOnLine = false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged without changing state_cnt.
                    LogRecord.WriteLog("UDP处理设备在线状态异常:" + ex.Message, LogType.DEBUG);
                }
                Thread.Sleep(20000);
            }
        }
    }
}
