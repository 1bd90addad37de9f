/*
 * Keeps the list of watched memory objects for one device. It saves that list to, and loads it
 * from, a per-device XML file, and groups the objects into read blocks of 100 addresses. The usual
 * order is DocLoadAboxObj or edits to FMObjList, then RefrushMonitOrder to build FMOrderList. Once
 * each block's ReadValue has been filled, RefrushMonitObjValue copies the block data back into
 * every object and refreshes its shown text. Both lists live on one shared instance reached
 * through Init.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;

namespace BoxV2_02.Business.ConfigDoc
{
    internal class FreeMonitDoc
    {
        private static FreeMonitDoc _init;
        /// <summary>
        /// Created on the first read of Init; assigning Init replaces the shared instance for every
        /// later caller.
        /// </summary>
        public static FreeMonitDoc Init
        {
            get { if (_init == null) { _init = new FreeMonitDoc(); } return _init; }
            set { _init = value; }
        }
        /// <summary>
        /// FMObjList is the source list; FMOrderList is derived from it and rebuilt from scratch by
        /// RefrushMonitOrder.
        /// </summary>
        public ObservableCollection<FMObject> FMObjList = new ObservableCollection<FMObject>();
        public ObservableCollection<FMOrder> FMOrderList = new ObservableCollection<FMOrder>();

        /// <summary>
        /// Set to true only when a load attempt finishes without an exception; nothing here sets it
        /// back to false.
        /// </summary>
        public bool IsRead = false;

        /// <summary>
        /// Each block covers StartAddr to StartAddr + 99, with StartAddr a multiple of 100, and
        /// serves a single ObjNameType. An empty FMObjList leaves FMOrderList empty.
        /// </summary>
        public void RefrushMonitOrder()
        {
            FMOrderList.Clear();
            foreach (FMObject item in FMObjList)
            {
                bool firstCovered = false, lastCovered = false;
                // firstCovered means the object's first address lies in the block, lastCovered its
                // last address. Both keep what any earlier block showed, so after the loop they
                // describe all blocks examined.
                foreach (FMOrder ord in FMOrderList)
                {
                    if (ord.ObjType == item.ObjNameType)
                    {
                        if (item.ObjOffAddr >= ord.StartAddr && item.ObjOffAddr <= ord.StartAddr + 99)
                        {
                            firstCovered = true;
                        }
                        if ((item.ObjOffAddr + item.ObjLength - 1) >= ord.StartAddr && (item.ObjOffAddr + item.ObjLength - 1) <= ord.StartAddr + 99)
                        {
                            lastCovered = true;
                        }
                    }
                    if (firstCovered && lastCovered)
                    {
                        break;
                    }
                }
                if (!(firstCovered && lastCovered))
                {
                    // When first and last address fall in the same hundred, one block is enough.
                    // Example: offset 150 with length 4 runs 150 to 153, both divide to 1, so a
                    // block at 100 is added.
                    if (((item.ObjOffAddr) / 100) == ((item.ObjOffAddr + item.ObjLength - 1) / 100))
                    {
                        FMOrder orde1 = new FMOrder();
                        orde1.ObjType = item.ObjNameType;
                        orde1.StartAddr = (item.ObjOffAddr) / 100 * 100;
                        FMOrderList.Add(orde1);
                    }
                    else
                    {
                        // The object crosses a hundred boundary, so the block of its first address
                        // and the next block are added, each unless its flag shows it as covered.
                        // Example: offset 198 with length 4 runs 198 to 201, so blocks 100 and 200
                        // are added.
                        if (!firstCovered)
                        {
                            FMOrder orde1 = new FMOrder();
                            orde1.ObjType = item.ObjNameType;
                            orde1.StartAddr = (item.ObjOffAddr) / 100 * 100;
                            FMOrderList.Add(orde1);
                        }
                        if (!lastCovered)
                        {
                            FMOrder orde1 = new FMOrder();
                            orde1.ObjType = item.ObjNameType;
                            orde1.StartAddr = ((item.ObjOffAddr) / 100 * 100) + 100;
                            FMOrderList.Add(orde1);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Each block's ReadValue must hold at least 100 entries and each object's ObjValueChar at
        /// least ObjLength entries, since both are indexed directly.
        /// </summary>
        public void RefrushMonitObjValue()
        {
            foreach (FMObject item in FMObjList)
            {
                foreach (FMOrder ord in FMOrderList)
                {
                    if (ord.ObjType == item.ObjNameType)
                    {
                        // In the block holding the first address, data is copied from the object's
                        // position inside the block up to the block's end. Example: offset 198
                        // with length 4 in block 100 gives addr 98, so entries 0 and 1 come from
                        // ReadValue[98] and [99].
                        if (item.ObjOffAddr >= ord.StartAddr && item.ObjOffAddr <= ord.StartAddr + 99)
                        {
                            int addr = item.ObjOffAddr - ord.StartAddr;
                            for (int i = 0; i < item.ObjLength; i++)
                            {
                                if (addr + i <= 99)
                                {
                                    item.ObjValueChar[i] = ord.ReadValue[addr + i];
                                }
                            }
                        }
                        // Only an object crossing a hundred boundary takes its tail from a second
                        // block; positions before that block give a negative addr and are skipped.
                        // Continuing the example, block 200 fills entries 2 and 3 from
                        // ReadValue[0] and [1].
                        if (((item.ObjOffAddr) / 100) != ((item.ObjOffAddr + item.ObjLength - 1) / 100))
                        {
                            if ((item.ObjOffAddr + item.ObjLength - 1) >= ord.StartAddr && (item.ObjOffAddr + item.ObjLength - 1) <= ord.StartAddr + 99)
                            {
                                for (int i = 0; i < item.ObjLength; i++)
                                {
                                    int addr = item.ObjOffAddr + i - ord.StartAddr;
                                    if (addr >= 0)
                                    {
                                        item.ObjValueChar[i] = ord.ReadValue[addr];
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Shown values are refreshed only after every object has its raw data.
            RefrushValue();
        }

        /// <summary>
        /// 刷新对象的列表展示值
        /// </summary>
        public void RefrushValue()
        {
            foreach (FMObject item in FMObjList)
            {
                item.ConvertShowValue();
            }
        }

        /// <summary>
        /// Loads FMObjList from the device's .freemonit file in the FreeMonitor folder under the
        /// application path.
        /// </summary>
        public void DocLoadAboxObj(string deviceid)
        {
            XmlDocument xdoc = new XmlDocument();
            // With no resolver, the loader does not fetch external DTDs or entities the file
            // refers to.
            xdoc.XmlResolver = null;
            string path = GlbObj.Init.ApplicationPath + @"\PELTARO\FreeMonitor\" + deviceid + ".freemonit";
            // When the folder is missing it is created and nothing is loaded; a missing or
            // unreadable file is ignored the same way. Either case leaves xdoc empty, so FMObjList
            // keeps its current contents and IsRead still becomes true.
            if (!Directory.Exists(GlbObj.Init.ApplicationPath + @"\PELTARO\FreeMonitor\"))
            {
                Directory.CreateDirectory(GlbObj.Init.ApplicationPath + @"\PELTARO\FreeMonitor\");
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
                XmlNode root = xdoc.SelectSingleNode("/FreeMonitList");
                if (root != null)
                {
                    // The list is replaced only when the root has children, so a file saved from
                    // an empty list leaves the current list in place.
                    if (root.ChildNodes.Count > 0)
                    {
                        FMObjList.Clear();
                        XmlNodeList rlist = root.SelectNodes("MonitObj");
                        foreach (XmlElement item in rlist)
                        {
                            // All six elements must be present and the address and length must be
                            // integers. Otherwise the exception reaches the outer catch after
                            // FMObjList was cleared, leaving only the objects read so far and
                            // IsRead unchanged.
                            FMObject moi = new FMObject()
                            {
                                ObjName = item.SelectSingleNode("ObjName").InnerText,
                                ObjNameType = item.SelectSingleNode("ObjNameType").InnerText,
                                ObjOffAddr = Convert.ToInt32(item.SelectSingleNode("ObjOffAddr").InnerText),
                                ObjLength = Convert.ToInt32(item.SelectSingleNode("ObjLength").InnerText),
                                ObjType = item.SelectSingleNode("ObjType").InnerText,
                                ShowScale = item.SelectSingleNode("ShowScale").InnerText,
                            };
                            // ObjRemark is optional; a missing element gives an empty remark.
                            try
                            {
                                moi.ObjRemark = item.SelectSingleNode("ObjRemark").InnerText;
                            }
                            catch { moi.ObjRemark = ""; }
                            FMObjList.Add(moi);
                        }

                    }
                }
                IsRead = true;
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and not rethrown.
                MsgHint.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes FMObjList to the same path DocLoadAboxObj reads, with child elements in the order
        /// it expects. The folder is not created here; if it is missing, Save throws and the error
        /// is only shown, so a load for the device normally comes first.
        /// </summary>
        public void AboxObjSaveDoc(string deviceid)
        {
            try
            {
                XmlDocument xdoc = new XmlDocument();
                XmlElement xTerm = xdoc.CreateElement("FreeMonitList");
                xdoc.AppendChild(xTerm);
                // An empty list still writes a root element, which a later load treats as having
                // nothing to replace.
                if (FMObjList.Count > 0)
                {
                    foreach (FMObject item in FMObjList)
                    {
                        XmlElement xMonit = xdoc.CreateElement("MonitObj");
                        xTerm.AppendChild(xMonit);


                        XmlElement xname = xdoc.CreateElement("ObjName");
                        XmlElement xnametype = xdoc.CreateElement("ObjNameType");
                        XmlElement xaddr = xdoc.CreateElement("ObjOffAddr");
                        XmlElement xlen = xdoc.CreateElement("ObjLength");
                        XmlElement xvtype = xdoc.CreateElement("ObjType");
                        XmlElement xShowScale = xdoc.CreateElement("ShowScale");
                        XmlElement xremark = xdoc.CreateElement("ObjRemark");
                        xname.InnerText = item.ObjName;
                        xnametype.InnerXml = item.ObjNameType;
                        xaddr.InnerXml = item.ObjOffAddr.ToString();
                        xlen.InnerXml = item.ObjLength.ToString();
                        xvtype.InnerXml = item.ObjType;
                        xShowScale.InnerXml = item.ShowScale; 
                        xremark.InnerText = item.ObjRemark;
                        xMonit.AppendChild(xname);
                        xMonit.AppendChild(xnametype);
                        xMonit.AppendChild(xaddr);
                        xMonit.AppendChild(xlen);
                        xMonit.AppendChild(xvtype);
                        xMonit.AppendChild(xShowScale);
                        xMonit.AppendChild(xremark);
                    }
                }
                var path = GlbObj.Init.ApplicationPath + @"\PELTARO\FreeMonitor\" + deviceid + ".freemonit";
                xdoc.Save(path);
            }
            catch (Exception ex)
            {
                MsgHint.Show(ex.Message);
            }

        }
    }
}
