/*
 * Describes one controller data format: its protocol, numeric limits and the objects it can
 * address, with a lookup for the first object whose name contains DB.
 */
using System;
using System.Collections.Generic;

namespace SolvoTec.Business.ConfigDoc
{
    public class PlcObjFormat
    {
        public PlcComProtocol Protocol { get; set; }
        public string FormatName { get; set; }
        public double Increment { get; set; }
        public int MaxDecimalNum { get; set; }
        public int MaxNumOneCmd { get; set; }

        /// <summary>
        /// 编号的影响尺度
        /// </summary>
        public int ObjectNumScale { get; set; }
        public List<PlcObject> PlcObjectList = new List<PlcObject>();

        /// <summary>
        /// 包含DB的地址
        /// </summary>
        /// <returns></returns>
        public PlcObject GetContainDB()
        {
            foreach (PlcObject obj in this.PlcObjectList)
            {
                // The match is a case-sensitive substring test in list order, so the first hit
                // wins; null comes back when the list is empty or nothing matches.
                if (obj.ObjectName.Contains("DB"))
                    return obj;
            }
            return null;
        }

    }
}
