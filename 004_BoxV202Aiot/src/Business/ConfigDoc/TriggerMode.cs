/*
 * Describes one trigger of an edge function. Cycle and Clock types use Time in milliseconds, while
 * Condition compares a PLC object value between MinValue and MaxValue. ShowName gives a localized
 * label, and MinValueFun and MaxValueFun give the literals placed in generated code.
 */
using System;


namespace BoxV2_02_Aiot.Business.ConfigDoc
{
    public class TriggerMode
    {
        /// <summary>
        /// 触发模式，有三种
        /// 循环：周期性循环触发   Cycle
        /// 定时：时间到触发       Clock
        /// 条件：满足某条件触发   Condition
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 显示在表格上的名称
        /// </summary>
        public string ShowName 
        {
            //Cycle ,循环触发   定时Clock,定时触发  Condition,条件触发
            get 
            {
                // Only the exact strings "Cycle", "Clock" and "Condition" get a label, and any
                // other Type shows "". The comparison is case-sensitive.
                if (Type == "Cycle")
                    return MLanguage.Switch("循环触发","Cycle Trigger");
                else if (Type == "Clock")
                    return MLanguage.Switch("定时触发", "Clock Trigger");
                else if (Type == "Condition")
                    return MLanguage.Switch("条件触发", "Condition Trigger");
                else
                    return "";
            }
        }

        /// <summary>
        /// 触发模式设置的时间值，单位:ms
        /// </summary>
        public int Time{ get; set; }

        /// <summary>
        /// 生成的if判断条件
        /// </summary>
        public string Condition { get; set; }

        /// <summary>
        /// 判断条件时，选择的对象类型，如D、M等
        /// </summary>
        public string ObjType{ get; set; }

        /// <summary>
        /// 判断条件时，选择的偏移地址
        /// </summary>
        public int ObjOffest{ get; set; }

        /// <summary>
        /// 判断条件时，选取的数据类型，如单精度、整数等
        /// </summary>
        public string ValueType{ get; set; }

        /// <summary>
        /// 判断条件时，取的A值，要小于B值
        /// </summary>
        public string MinValue { get; set; }

        /// <summary>
        /// 判断条件时，取的B值，要大于A值
        /// </summary>
        public string MaxValue { get; set; }

        //用于生成函数中，及数据类型参与比较时，在此值后面会添加一个LL字符，生成函数采用此值
        public string MinValueFun
        {
            get
            {
                // For INT32U and INT64U the "LL" suffix is appended, so "4000000000" becomes
                // "4000000000LL". Other types pass through unchanged. A null MinValue yields just
                // "LL".
                if (ValueType == "INT32U" || ValueType == "INT64U")
                {
                    return MinValue + "LL";
                }
                else
                {
                    return MinValue;
                }
            }
        }

        //用于生成函数中，及数据类型参与比较时，在此值后面会添加一个LL字符，生成函数采用此值
        public string MaxValueFun
        {
            get
            {
                // The same rule as MinValueFun, applied to MaxValue.
                if (ValueType == "INT32U" || ValueType == "INT64U")
                {
                    return MaxValue + "LL";
                }
                else
                {
                    return MaxValue;
                }
            }
        }
    }
}
