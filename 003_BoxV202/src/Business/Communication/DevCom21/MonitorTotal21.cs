/*
 * Keeps the monitored data points and refreshes their displayed values from the device.
 * RefrushMonitOrder turns a list of points into read tasks in TMOrderList under orderlock.
 * CommReadValue snapshots those tasks under the same lock and passes them to
 * DevComm21.Init.ReadTaskValue. It then copies each task's Value words into its point and calls
 * ConvertShowValue. Every method swallows exceptions, so a failed cycle leaves the values
 * unchanged.
 */
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Properties;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace BoxV2_02.Business.Communication.DevCom21
{
    public class MonitorTotal21
    {
        /// <summary>
        /// 对象列表
        /// </summary>
        public ObservableCollection<TMObj21> TMObjList = new ObservableCollection<TMObj21>();

        private static MonitorTotal21 _init;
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
            set
            {
                _init = value;
            }
        }

        /// <summary>
        /// 读数据初始化
        /// </summary>
        public void InitMonitObjValue()
        {
            try
            {
                foreach (TMObj21 tmobj in this.TMObjList)
                {
                    tmobj.MonitValue = "";
                    // Eight words matches the cap in CommReadValue's copy loop.
                    tmobj.ObjValueChar = new ushort[8];
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 确定读指令
        /// </summary>
        /// <param name="tmobjlist"></param>
        public void RefrushMonitOrder(List<TMObj21> tmobjlist)
        {
            try
            {
                lock (orderlock)
                {
                    TMOrderList.Clear();
                    foreach (TMObj21 tmobj in tmobjlist)
                    {
                        FMTaskObj fmt = new FMTaskObj();
                        fmt.Action = "Read";
                        fmt.Type = tmobj.AboxObjType;
                        fmt.Offest = tmobj.ObjOffAddr;
                        fmt.Count = tmobj.NumABox;
                        fmt.Value = new ushort[tmobj.NumABox];
                        TMOrderList.Add(fmt, tmobj);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void CommReadValue()
        {
            try
            {
                // Copying the tasks under the lock lets the slow device read run without blocking
                // RefrushMonitOrder.
                List<FMTaskObj> fmtlist = new List<FMTaskObj>();
                lock (orderlock)
                {
                    foreach (KeyValuePair<FMTaskObj, TMObj21> kvpair in TMOrderList)
                    {
                        fmtlist.Add(kvpair.Key);
                    }
                }
                DevComm21.Init.ReadTaskValue(fmtlist);
                foreach (FMTaskObj fmt in fmtlist)
                {
                    // FMTaskObj uses reference equality, so a task removed by a concurrent
                    // RefrushMonitOrder is skipped and its result dropped.
                    TMObj21 tmobj;
                    bool found;
                    lock (orderlock)
                    {
                        found = TMOrderList.TryGetValue(fmt, out tmobj);
                    }
                    if (found)
                    {
                        // Copies at most 8 words, the size of ObjValueChar; with NumABox 10, only
                        // the first 8 reach the point.
                        for (int i = 0; i < fmt.Count && i < 8; i++)
                        {
                            tmobj.ObjValueChar[i] = fmt.Value[i];
                        }
                        tmobj.ConvertShowValue();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private object orderlock = new object();
        /// <summary>
        /// Maps each read task to the point it refreshes; orderlock guards its rebuild and its
        /// snapshot.
        /// </summary>
        public Dictionary<FMTaskObj, TMObj21> TMOrderList = new Dictionary<FMTaskObj, TMObj21>();
    }


}
