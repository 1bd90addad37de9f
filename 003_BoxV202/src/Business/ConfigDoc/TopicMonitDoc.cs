/*
 * Keeps the subscribed monitor objects and the read commands needed to fetch them, where each read
 * command covers a 100-word block of one object type starting at a multiple of 100.
 * RefrushMonitOrder rebuilds TMOrderList from TMObjList. Once each order's ReadValue holds its
 * block, RefrushMonitObjValue copies every object's words out of the one or two blocks it falls
 * in, and RefrushValue turns them into display text. InitMonitObjValue clears the values before a
 * new round of reads.
 */
using System.Collections.ObjectModel;
using BoxV2_02.Business.ConfigDoc.DevConfig;

namespace BoxV2_02.Business.ConfigDoc
{
    class TopicMonitDoc
    {
        private static TopicMonitDoc _init;
        /// <summary>
        /// Created on first access; the setter lets callers swap the shared instance.
        /// </summary>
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

        public ObservableCollection<TMObject> TMObjList = new ObservableCollection<TMObject>();
        public ObservableCollection<TMOrder> TMOrderList = new ObservableCollection<TMOrder>();
        /// <summary>
        /// 订阅对象读指令刷新
        /// </summary>
        public void RefrushMonitOrder()
        {
            //先清空
            TMOrderList.Clear();
            //根据订阅对象检索读指令，当未创建读指令时，
            //需要根据订阅对象创建读指令【AboxObj，offset，ObjLength】
            foreach (TMObject tmobj in TMObjList)
            {
                //已经可以读取的
                bool obj_cango = false;
                // Each object is checked against the orders built so far. obj_cango means its
                // first word lies in an order's block, and obj_added means its last word does.
                // Both flags keep what any earlier order showed, so after the loop they describe
                // all orders checked.
                bool obj_added = false;
                foreach (TMOrder tmod in TMOrderList)
                {
                    if (tmod.ObjType == tmobj.AboxObjType)
                    {
                        //偏移地址范围在tmod对象中
                        if (tmobj.ObjOffAddr >= tmod.StartAddr && tmobj.ObjOffAddr <= tmod.StartAddr + 99)
                        {
                            obj_cango = true;
                        }
                        //对象的最大结束地址
                        if (tmobj.ObjOffAddr + tmobj.ObjLength - 1 >= tmod.StartAddr && tmobj.ObjOffAddr + tmobj.ObjLength - 1 <= tmod.StartAddr + 99)
                        {
                            obj_added = true;
                        }
                    }
                    if (obj_added && obj_cango)
                        break;
                }
                if (!(obj_added && obj_cango))
                {
                    // An object whose first and last words fall in the same hundred gets one order
                    // for that block. For example, offset 130 and length 4 end at 133; both divide
                    // to 1, so one order starts at 100.
                    if (tmobj.ObjOffAddr / 100 == (tmobj.ObjOffAddr + tmobj.ObjLength - 1) / 100)
                    {
                        //新创建一个读指令
                        TMOrder new_rorder = new TMOrder();
                        new_rorder.ObjType = tmobj.AboxObjType;
                        new_rorder.StartAddr = tmobj.ObjOffAddr / 100 * 100;
                        TMOrderList.Add(new_rorder);
                    }
                    else
                    {
                        //包含2个指令【新增情况下】
                        if (!obj_cango)
                        {
                            // An object crossing a boundary needs the block holding its start and
                            // the next block. For example, offset 195 and length 10 end at 204,
                            // giving orders at 100 and 200, each added only when its flag shows it
                            // is not yet covered.
                            TMOrder new_rorder_1 = new TMOrder();
                            new_rorder_1.ObjType = tmobj.AboxObjType;
                            new_rorder_1.StartAddr = tmobj.ObjOffAddr / 100 * 100;
                            TMOrderList.Add(new_rorder_1);
                        }
                        if (!obj_added)
                        {
                            TMOrder new_rorder_2 = new TMOrder();
                            new_rorder_2.ObjType = tmobj.AboxObjType;
                            new_rorder_2.StartAddr = tmobj.ObjOffAddr / 100 * 100 + 100;
                            TMOrderList.Add(new_rorder_2);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 订阅对象值赋空
        /// </summary>
        public void InitMonitObjValue()
        {
            // Every object gets an empty display value and a fresh 8-word buffer;
            // RefrushMonitObjValue writes up to ObjLength words into this buffer.
            try
            {
                foreach (TMObject tmobj in TMObjList)
                {
                    tmobj.MonitValue = "";
                    tmobj.ObjValueChar = new ushort[8];
                }
            }
            catch { }
        }
        /// <summary>
        /// 订阅对象ObjValueChar值刷新ShowValue
        /// </summary>
        public void RefrushMonitObjValue()
        {
            foreach (TMObject tmobj in TMObjList)
            {
                foreach (TMOrder tmord in TMOrderList)
                {
                    if (tmord.ObjType == tmobj.AboxObjType)
                    {
                        //是同一对象
                        if (tmobj.ObjOffAddr >= tmord.StartAddr && tmobj.ObjOffAddr <= tmord.StartAddr + 99)
                        {
                            // The first pass copies from the block holding the object's start;
                            // words past position 99 belong to the next block and are left to the
                            // second pass.
                            int i_pos = tmobj.ObjOffAddr - tmord.StartAddr; //0--99
                            for (int i = 0; i < tmobj.ObjLength; i++)
                            {
                                if (i_pos + i <= 99)
                                {
                                    tmobj.ObjValueChar[i] = tmord.ReadValue[i_pos + i];

                                }
                            }
                        }
                        // The second pass runs only for objects crossing a boundary and copies the
                        // words with a non-negative position from the block holding the last word.
                        // With offset 195 and length 10, the first pass fills words 0–4 from
                        // positions 95–99 of block 100, and this pass sees positions -5 to 4 in
                        // block 200 and fills words 5–9.
                        if (tmobj.ObjOffAddr / 100 != (tmobj.ObjOffAddr + tmobj.ObjLength - 1) / 100)
                        {
                            if (tmobj.ObjOffAddr + tmobj.ObjLength - 1 >= tmord.StartAddr && tmobj.ObjOffAddr + tmobj.ObjLength - 1 <= tmord.StartAddr + 99)
                            {
                                for (int i = 0; i < tmobj.ObjLength; i++)
                                {
                                    int i_pos = tmobj.ObjOffAddr + i - tmord.StartAddr;//要么-99--0--99，要么102--200--102--149，不出现200--299
                                    if (i_pos >= 0)
                                    {
                                        tmobj.ObjValueChar[i] = tmord.ReadValue[i_pos];
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Display values are converted only after all orders are scanned, because an object
            // may get its words from two orders.
            RefrushValue();
        }
        /// <summary>
        /// Calls ConvertShowValue on every object, using whatever ObjValueChar currently holds.
        /// </summary>
        public void RefrushValue()
        {
            foreach (TMObject tmobj in TMObjList)
            {
                tmobj.ConvertShowValue();
            }
        }
    }
}
