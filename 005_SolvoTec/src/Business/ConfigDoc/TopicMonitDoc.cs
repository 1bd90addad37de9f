/*
 * Uses the same 100-address order grouping and word copying as the free-monitor list, but for
 * topic monitoring objects (TMObject). Objects are matched to orders through AboxObjType, and
 * there is no file storage. RefrushMonitOrder rebuilds TMOrderList from TMObjList. Once each
 * order's ReadValue is filled, RefrushMonitObjValue copies the words into the objects and
 * refreshes their display values. InitMonitObjValue resets every object's raw and shown value. One
 * shared instance is reached through Init.
 */
using System.Windows;
using System.Collections.ObjectModel;
using SolvoTec.Business.ConfigDoc.DevConfig;
using Newtonsoft.Json.Linq;

namespace SolvoTec.Business.ConfigDoc
{
    class TopicMonitDoc
    {
        private static TopicMonitDoc _init = null;
        public static TopicMonitDoc Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new TopicMonitDoc();
                }
                return _init;
            }
            set
            {
                _init = value;
            }
        }
        /// <summary>
        /// Topic monitoring objects; AboxObjType names the address space used to group them into
        /// orders.
        /// </summary>
        public ObservableCollection<TMObject> TMObjList = new ObservableCollection<TMObject>();
        public ObservableCollection<TMOrder> TMOrderList = new ObservableCollection<TMOrder>();
        /// <summary>
        /// 【刷新主题监控指令集合】
        /// </summary>
        public void RefrushMonitOrder()
        {
            // Orders are rebuilt on each call, dropping any read data held by the old ones. An
            // object is covered when the orders of its type hold both its ends; otherwise the
            // flags from all orders examined decide which orders are added.
            TMOrderList.Clear();
            foreach (var itemobj in TMObjList)
            {
                bool isstartin = false;
                bool isendin = false;
                foreach (var itemorder in TMOrderList)
                {
                    if (itemorder.ObjType == itemobj.AboxObjType)
                    {
                        if (itemobj.ObjOffAddr >= itemorder.StartAddr && itemobj.ObjOffAddr <= itemorder.StartAddr + 99)
                        {
                            isstartin = true;
                        }
                        if (itemobj.ObjOffAddr + itemobj.ObjLength - 1 >= itemorder.StartAddr && itemobj.ObjOffAddr + itemobj.ObjLength - 1 <= itemorder.StartAddr + 99)
                        {
                            isendin = true;
                        }
                    }
                    if (isstartin && isendin)
                    {
                        break;
                    }
                }
                if (!(isstartin && isendin))
                {
                    // For example, address 30 with length 5 stays inside block 0 and gets one
                    // order at 0. Address 98 with length 4 ends at 101, so it gets orders at 0 and
                    // at 100, each added only if that end was not already found.
                    if (itemobj.ObjOffAddr / 100 == (itemobj.ObjOffAddr + itemobj.ObjLength - 1) / 100)
                    {
                        var tmOrder = new TMOrder();
                        tmOrder.ObjType = itemobj.AboxObjType;
                        tmOrder.StartAddr = itemobj.ObjOffAddr / 100 * 100;
                        TMOrderList.Add(tmOrder);
                    }
                    else
                    {
                        if (!isstartin)
                        {
                            var tmOrder = new TMOrder();
                            tmOrder.ObjType = itemobj.AboxObjType;
                            tmOrder.StartAddr = itemobj.ObjOffAddr / 100 * 100;
                            TMOrderList.Add(tmOrder);
                        }
                        if (!isendin)
                        {
                            var tmOrder = new TMOrder();
                            tmOrder.ObjType = itemobj.AboxObjType;
                            tmOrder.StartAddr = itemobj.ObjOffAddr / 100 * 100 + 100;
                            TMOrderList.Add(tmOrder);
                        }
                    }
                }
            }
        }
        /// <summary>
        ///【刷新监控对象值为初始值】
        /// </summary>
        public void InitMonitObjValue()
        {
            // Exceptions are swallowed, so a failure stops the reset at that object without being
            // reported.
            try
            {
                foreach (var itemobj in TMObjList)
                {
                    itemobj.MonitValue = "";
                    // Each object gets an empty display string and a fresh zeroed buffer of eight
                    // words.
                    itemobj.ObjValueChar = new ushort[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
                }
            }
            catch
            {

            }

        }
        /// <summary>
        /// 【刷新监控对象的值】
        /// </summary>
        public void RefrushMonitObjValue()
        {
            foreach (var itemobj in TMObjList)
            {
                foreach (var itemorder in TMOrderList)
                {
                    if(itemorder.ObjType == itemobj.AboxObjType)
                    {
                        // Copying starts at the object's offset into the order and stops after
                        // slot 99. For example, address 98 with length 4 against order 0 fills
                        // elements 0 and 1 from slots 98 and 99.
                        if (itemobj.ObjOffAddr >= itemorder.StartAddr && itemobj.ObjOffAddr <= itemorder.StartAddr + 99)
                        {
                            int startoff = itemobj.ObjOffAddr - itemorder.StartAddr;
                            for (int i = 0; i < itemobj.ObjLength; i++)
                            {
                                if (startoff + i > 99)
                                {
                                    break;
                                }
                                itemobj.ObjValueChar[i] = itemorder.ReadValue[startoff + i];
                            }
                        }
                        // For a range crossing into the next block, the order holding its last
                        // address fills the rest. A negative k marks slots of the earlier block
                        // and is skipped, so order 100 fills elements 2 and 3 from its slots 0 and
                        // 1.
                        if (!(itemobj.ObjOffAddr / 100 == (itemobj.ObjOffAddr + itemobj.ObjLength - 1) / 100))
                        {
                            if (itemobj.ObjOffAddr + itemobj.ObjLength - 1 >= itemorder.StartAddr && itemobj.ObjOffAddr + itemobj.ObjLength - 1 <= itemorder.StartAddr + 99)
                            {
                                for (int i = 0; i < itemobj.ObjLength; i++)
                                {
                                    int k = itemobj.ObjOffAddr + i - itemorder.StartAddr;
                                    if (k < 0)
                                    {
                                        continue;
                                    }
                                    itemobj.ObjValueChar[i] = itemorder.ReadValue[k];
                                }
                            }
                        }
                    }
                }
            }
            RefrushValue();
        }
        /// <summary>
        /// 【根据监控对象的值刷新显示值】
        /// </summary>
        public void RefrushValue()
        {
            foreach (var item in TMObjList)
            {
                item.ConvertShowValue();
            }
        }
    }
}
