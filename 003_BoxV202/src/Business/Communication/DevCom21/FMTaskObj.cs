/*
 * Carries one data request: Action, Type, Offest and Count select the data, and Value holds its
 * ushort words.
 */
using System;

namespace BoxV2_02.Business.Communication.DevCom21
{
    public class FMTaskObj
    {
        public string Action { get; set; }
        public string Type { get; set; }
        public int Offest { get; set; }
        public int Count { get; set; }
        public string Result { get; set; }
        public ushort[] Value { get; set; }

    }
}
