/*
 * Plain data holder for one task: action and type text, start offset, count, result text and
 * 16-bit values.
 */
using System;

namespace BoxUser.Business.Communication.DevCom21
{
    public class FMTaskObj
    {
        public string Action { get; set; } 
        public string Type { get; set; }
        public int Offest { get; set; } 
        public int Count { get; set; }
        public string Result { get; set; }
        public UInt16[] Value { get; set; }
    }
}
