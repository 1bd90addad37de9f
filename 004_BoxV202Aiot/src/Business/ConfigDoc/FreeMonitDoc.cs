/*
 * Keeps a user-built watch list of register ranges for one device, groups the ranges into read
 * orders of 100 addresses, and turns the returned words back into per-object display values.
 * RefrushMonitOrder must run after FMObjList changes, so that FMOrderList covers every object.
 * Once each order's ReadValue is filled, RefrushMonitObjValue copies those words into the objects
 * and has each one update its display value. The list is loaded from and saved to an XML file
 * named after the device ID under the application's FreeMonitor folder. One shared instance is
 * reached through Init.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;

namespace BoxV2_02_Aiot.Business.ConfigDoc
{
    //自由监控类
    class FreeMonitDoc
    {
        private static FreeMonitDoc _init = null;
        public static FreeMonitDoc Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new FreeMonitDoc();
                }
                return _init;
            }
            set
            {
                _init = value;
            }
        }

        /// <summary>
        /// Watch objects, each with an address space name (ObjNameType), a start address and a
        /// length in words.
        /// </summary>
        public ObservableCollection<FMObject> FMObjList = new ObservableCollection<FMObject>();
        /// <summary>
        /// Read orders built by RefrushMonitOrder. Each covers the 100 addresses from a StartAddr
        /// that is a multiple of 100, within one address space.
        /// </summary>
        public ObservableCollection<FMOrder> FMOrderList = new ObservableCollection<FMOrder>();

        /// <summary>
        /// Set only when DocLoadAboxObj finishes without an exception, which includes the case
        /// where no file existed.
        /// </summary>
        public bool IsRead = false;

        /// <summary>
        /// 【刷新自由监控指令集合】
        /// </summary>
        public void RefrushMonitOrder()
        {
            // Orders are rebuilt from scratch on every call, so any ReadValue data held by the old
            // orders is dropped.
            FMOrderList.Clear();
            foreach (var itemobj in FMObjList)
            {
                bool isstartin = false;
                bool isendin = false;
                // Both flags keep what any earlier order showed. An object counts as covered when
                // the orders of its own type hold its first and last address; otherwise the flags
                // left by all orders examined decide which block orders are added below.
                foreach (var itemorder in FMOrderList)
                {
                    if (itemorder.ObjType == itemobj.ObjNameType)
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
                    // When both ends fall in the same hundred-block, one order at that block's
                    // start is enough; for example, address 130 with length 4 gives StartAddr 100.
                    if (itemobj.ObjOffAddr / 100 == (itemobj.ObjOffAddr + itemobj.ObjLength - 1) / 100)
                    {
                        var fMOrder = new FMOrder();
                        fMOrder.ObjType = itemobj.ObjNameType;
                        fMOrder.StartAddr = itemobj.ObjOffAddr / 100 * 100;
                        FMOrderList.Add(fMOrder);
                    }
                    else
                    {
                        // A range that crosses a block boundary needs two orders. For example,
                        // address 195 with length 10 ends at 204 and needs orders at 100 and 200;
                        // an order is added only for an end that was not found inside any
                        // order checked.
                        if (!isstartin)
                        {
                            var fMOrder = new FMOrder();
                            fMOrder.ObjType = itemobj.ObjNameType;
                            fMOrder.StartAddr = itemobj.ObjOffAddr / 100 * 100;
                            FMOrderList.Add(fMOrder);
                        }
                        if (!isendin)
                        {
                            var fMOrder = new FMOrder();
                            fMOrder.ObjType = itemobj.ObjNameType;
                            fMOrder.StartAddr = itemobj.ObjOffAddr / 100 * 100 + 100;
                            FMOrderList.Add(fMOrder);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 【刷新自由监控对象的值】
        /// </summary>
        public void RefrushMonitObjValue()
        {
            // Every object is checked against every order of its own type, and words are copied
            // from the order's ReadValue into ObjValueChar at the matching offset.
            foreach (var itemobj in FMObjList)
            {
                foreach (var itemorder in FMOrderList)
                {
                    if (itemorder.ObjType == itemobj.ObjNameType)
                    {
                        // In the order holding the start address, copying begins at the object's
                        // offset into that order and stops after slot 99. For example, address 195
                        // with length 10 against order 100 copies slots 95 to 99 into elements 0
                        // to 4.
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
                        // For a range that crosses into the next block, the order holding its last
                        // address fills the remaining elements. Slots before that order's start
                        // give a negative k and are skipped, so for the same object, order 200
                        // fills elements 5 to 9 from slots 0 to 4.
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
            // Display values are recomputed only after all raw words are in place.
            RefrushValue();
        }

        /// <summary>
        /// 【根据监控对象的值刷新显示值】
        /// </summary>
        public void RefrushValue()
        {
            foreach (var item in FMObjList)
            {
                item.ConvertShowValue();
            }
        }
        /// <summary>
        /// 【根据Abox设备ID读取自由监控文件对象】
        /// </summary>
        public void DocLoadAboxObj(string deviceid)
        {
            // With no resolver, the load does not fetch external entities or DTDs.
            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            string path = GlbObj.Init.ApplicationPath + "\\PELTARO\\FreeMonitor\\" + deviceid + ".freemonit";
            // If the folder is missing it is created and no load is attempted, so the document
            // stays empty. A missing or unreadable file is swallowed in the same way. Both cases
            // leave FMObjList unchanged and still set IsRead.
            if (!System.IO.Directory.Exists(GlbObj.Init.ApplicationPath + "\\PELTARO\\FreeMonitor\\"))
            {
                System.IO.Directory.CreateDirectory(GlbObj.Init.ApplicationPath + "\\PELTARO\\FreeMonitor\\");
            }
            else
            {
                try
                {
                    xdoc.Load(path);
                }
                catch
                {
                }
            }
            try
            {
                XmlNode nodecfgs = xdoc.SelectSingleNode("/FreeMonitList");
                if (nodecfgs != null)
                {
                    // The list is cleared only when the file has a root with children, so an empty
                    // root keeps the current objects.
                    if (nodecfgs.ChildNodes.Count > 0)
                    {
                        FMObjList.Clear();
                        XmlNodeList nodelist = nodecfgs.SelectNodes("MonitObj");
                        foreach (XmlElement nodes in nodelist)
                        {
                            // ObjName, ObjNameType, ObjOffAddr, ObjLength, ObjType and ShowScale
                            // are required. A missing node, or a non-numeric address or length,
                            // throws; the error is shown through MsgHint.Show, IsRead is left
                            // unchanged, and FMObjList keeps only the objects read before the
                            // failure.
                            FMObject fMObject = new FMObject
                            {
                                ObjName = nodes.SelectSingleNode("ObjName").InnerText,
                                ObjNameType = nodes.SelectSingleNode("ObjNameType").InnerText,
                                ObjOffAddr = Convert.ToInt32(nodes.SelectSingleNode("ObjOffAddr").InnerText),
                                ObjLength = Convert.ToInt32(nodes.SelectSingleNode("ObjLength").InnerText),
                                ObjType = nodes.SelectSingleNode("ObjType").InnerText,
                                ShowScale = nodes.SelectSingleNode("ShowScale").InnerText,
                            };
                            // ObjRemark is optional. If the node is absent, SelectSingleNode
                            // returns null, the resulting exception is caught, and the remark is
                            // set to empty.
                            try
                            {
                                fMObject.ObjRemark = nodes.SelectSingleNode("ObjRemark").InnerText;
                            }
                            catch
                            {
                                fMObject.ObjRemark = "";
                            }
                            FMObjList.Add(fMObject);
                        }
                    }
                }
                IsRead = true;
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// 【保存自由监控对象文件】
        /// </summary>
        public void AboxObjSaveDoc(string deviceid)
        {
            try
            {
                XmlDocument xdoc = new XmlDocument();
                // The root element is always written, so saving an empty list produces a file that
                // the loader reads back without clearing anything.
                XmlElement xcfg = xdoc.CreateElement("FreeMonitList");//添加属性节点到根元素
                xdoc.AppendChild(xcfg);

                if (FMObjList.Count > 0)
                {
                    foreach (var item in FMObjList)
                    {
                        XmlElement xrootnode1 = xdoc.CreateElement("MonitObj");
                        xcfg.AppendChild(xrootnode1);

                        XmlElement xnode1 = xdoc.CreateElement("ObjName");
                        XmlElement xnode2 = xdoc.CreateElement("ObjNameType");
                        XmlElement xnode3 = xdoc.CreateElement("ObjOffAddr");
                        XmlElement xnode4 = xdoc.CreateElement("ObjLength");
                        XmlElement xnode5 = xdoc.CreateElement("ObjType");
                        XmlElement xnode6 = xdoc.CreateElement("ShowScale");
                        XmlElement xnode7 = xdoc.CreateElement("ObjRemark");//已经配置的属性
                        xnode1.InnerText = item.ObjName;
                        xnode2.InnerText = item.ObjNameType;
                        xnode3.InnerText = item.ObjOffAddr.ToString();
                        xnode4.InnerText = item.ObjLength.ToString();
                        xnode5.InnerText = item.ObjType;
                        xnode6.InnerText = item.ShowScale;
                        xnode7.InnerText = item.ObjRemark;

                        xrootnode1.AppendChild(xnode1);
                        xrootnode1.AppendChild(xnode2);
                        xrootnode1.AppendChild(xnode3);
                        xrootnode1.AppendChild(xnode4);
                        xrootnode1.AppendChild(xnode5);
                        xrootnode1.AppendChild(xnode6);
                        xrootnode1.AppendChild(xnode7);
                    }
                }
                // Writes to the same path that DocLoadAboxObj reads, overwriting any earlier file.
                // The folder is created only by DocLoadAboxObj, and a failed save is shown through
                // MsgHint.Show.
                string sXMLPath = GlbObj.Init.ApplicationPath + "\\PELTARO\\FreeMonitor\\" + deviceid + ".freemonit";
                xdoc.Save(sXMLPath);
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }
        }
    }
}
