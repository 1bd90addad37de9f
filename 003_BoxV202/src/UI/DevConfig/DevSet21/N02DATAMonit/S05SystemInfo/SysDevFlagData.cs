/*
 * Builds the list of device links whose heartbeat can be monitored. One shared instance holds an
 * observable collection of SysDevFlagObject, filled from every device in the current topic
 * parameters. The collection is filled when the instance is created and rebuilt on each
 * RefushFlagList call.
 */
using BoxV2_02.Business.ConfigDoc;
using BoxV2_02.Business.ConfigDoc.Config21;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BoxV2_02.UI.DevConfig.DevSet21.N02DATAMonit.S05SystemInfo
{
    /// <summary>
    /// 设备连接心跳监控。
    /// </summary>
    class SysDevFlagData
    {
        private static SysDevFlagData _init;
        /// <summary>
        /// Created on first access; the public constructor still allows other instances.
        /// </summary>
        public static SysDevFlagData Init
        {
            get
            {
                if (_init == null) _init = new SysDevFlagData();
                return _init;
            }
        }

        public SysDevFlagData()
        {
            DevFlagList = new ObservableCollection<SysDevFlagObject>();
            RefushFlagList();
        }

        /// <summary>
        /// 列出可监控的链路数据
        /// </summary>
        public void RefushFlagList()
        {
            DevFlagList.Clear();
            List<ComDevice> totaldev = AboxInfo21.Init.TopicParam.GetTotalDevice();
            foreach (var dev in totaldev)
            {
                SysDevFlagObject flagObject = new SysDevFlagObject
                {
                    DevName=dev.DeviceName,
                    LinkRegist="SD" + dev.LinkFlag,
                };
                // Only devices whose LinkFlagInt converts to int are added; a failing conversion
                // skips the device silently. A LinkFlag of "3" gives the register name "SD3".
                try
                {
                    flagObject.LinkIndex = Convert.ToInt32(dev.LinkFlagInt);
                    DevFlagList.Add(flagObject);
                }
                catch{ }
            }
        }

        public ObservableCollection<SysDevFlagObject> DevFlagList { get; set; }
    }
}
