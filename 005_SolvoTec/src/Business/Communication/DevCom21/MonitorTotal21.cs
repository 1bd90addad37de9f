/*
 * Keeps the monitored items and builds one read task per item, then copies the read results back
 * into the items. RefrushMonitOrder rebuilds the task map under a lock. CommReadValue copies the
 * task list under the same lock, passes it to DevComm.Init.ReadTaskValue, and then moves each
 * task's words into its item before calling ConvertShowValue. MqttReturnTask is a separate holder
 * that a caller polls until a JSON reply is flagged as received.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Net.Sockets;
using System.IO.Ports;
using SolvoTec.Business.ConfigDoc;
using System.Collections.ObjectModel;

namespace SolvoTec.Business.Communication.DevCom21
{
    public class FMTaskObj
    {
        public String Action { get; set; }
        public String Type { get; set; }
        public int Offest { get; set; }
        public int Count { get; set; }
        public String Result { get; set; }
        public ushort[] Value { get; set; }
    }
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
        /// Polls IsRecived every millisecond for up to timeout ms and throws a localized timeout
        /// message after that. The sender must set RcvJson before IsRecived, or a null JSON may be
        /// returned.
        /// </summary>
        public Newtonsoft.Json.Linq.JObject ReciveJsonMsg(int timeout)
        {
            DateTime timenow = DateTime.Now;
            while ((DateTime.Now - timenow).TotalMilliseconds < timeout)
            {
                System.Threading.Thread.Sleep(1);
                if (IsRecived) return RcvJson;
            }
            throw new Exception(MLanguage.Switch("接收信息超时！","Receiving  timed out!"));
        }
        public Newtonsoft.Json.Linq.JObject RcvJson { get; set; }
        public bool IsRecived { get; set; }
        public bool IsSucceed { get; set; }
    }
    public class MonitorTotal21
    {
        private static MonitorTotal21 _init = null;
        public static MonitorTotal21 Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new MonitorTotal21();
                }
                return _init;
            }
            set { _init = value; }
        }

        public ObservableCollection<TMObj21> TMObjList = new ObservableCollection<TMObj21>();
        /// <summary>
        /// Guards TMOrderList while it is rebuilt or copied.
        /// </summary>
        private object orderlock = new object();
        /// <summary>
        /// Keyed by task object reference, since FMTaskObj does not override equality; each task
        /// maps to the item it reads.
        /// </summary>
        public Dictionary<FMTaskObj, TMObj21> TMOrderList = new Dictionary<FMTaskObj, TMObj21>();
        /// <summary>
        /// 初始化监视对象的值
        /// </summary>
        public void InitMonitObjValue()
        {
            try
            {
                // The 8-word buffer matches the at most 8 words that CommReadValue copies per
                // item.
                foreach (TMObj21 item in TMObjList)
                {
                    item.MonitValue = "";
                    item.ObjValueChar = new UInt16[8];
                }
            }
            catch { }
        }
        /// <summary>
        /// 更新监视指令
        /// </summary>
        /// <param name="tmobjlist"></param>
        public void RefrushMonitOrder(List<TMObj21> tmobjlist)
        {
            try
            {
                lock (orderlock)
                {
                    // A rebuild replaces every task object, so a read already working on an older
                    // copy finds its tasks gone.
                    TMOrderList.Clear();
                    foreach (TMObj21 item in tmobjlist)
                    {
                        FMTaskObj newtask = new FMTaskObj();
                        newtask.Action = "Read";
                        newtask.Type = item.AboxObjType;
                        newtask.Offest = item.ObjOffAddr;
                        newtask.Count = item.NumABox;
                        // Sized to Count to hold the words that are read.
                        newtask.Value = new UInt16[item.NumABox];
                        TMOrderList.Add(newtask, item);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 通讯读取Values值
        /// </summary>
        public void CommReadValue()
        {
            // Any failure is swallowed, and items keep their previous values.
            try
            {
                List<FMTaskObj> taskobjlist = new List<FMTaskObj>();
                lock (orderlock)
                {
                    foreach (KeyValuePair<FMTaskObj, TMObj21> item in TMOrderList)
                    {
                        taskobjlist.Add(item.Key);
                    }
                }
                DevComm.Init.ReadTaskValue(taskobjlist);
                foreach (var item in taskobjlist)
                {
                    // Tasks from a copy taken before a rebuild are no longer keys, so their
                    // results are dropped.
                    TMObj21 tmobj;
                    bool found;
                    lock (orderlock)
                    {
                        found = TMOrderList.TryGetValue(item, out tmobj);
                    }
                    if (found)
                    {
                        // Copies at most 8 words; with a Count of 10, only words 0–7 reach the
                        // item.
                        for (int i = 0; i < item.Count && i < 8; i++)
                        {
                            tmobj.ObjValueChar[i] = item.Value[i];
                        }
                        tmobj.ConvertShowValue();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
