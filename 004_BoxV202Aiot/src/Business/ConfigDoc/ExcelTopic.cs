/*
 * Models one row of an Excel sheet that defines a value published over MQTT: the source device and
 * controller object, the MQTT type and count, publish and trigger settings, limits, and an error
 * state filled in when the row is checked. ObjFormat normalizes the format name. ObjNumber and
 * ABoxObjNum then use the MQTT type, that format and MqttNum to work out how many controller
 * objects and how many box slots the value takes. ErrorType keeps ErrorMsg in step for the
 * duplicate-name errors.
 */
using Newtonsoft.Json;
using System;

namespace BoxV2_02_Aiot.Business.ConfigDoc
{
    public class ExcelTopic
    {
        public ComTopic ABoxTopic;
        private string _objformat;
        private ExcelCmdError _errortype;

        public ExcelTopic()
        {
           
            // Every row starts as FormatError; ErrorMsg is cleared afterwards, so the message
            // stays empty whatever the setter did.
            this.ErrorType = ExcelCmdError.FormatError;
            this.ErrorMsg = "";
        }

        public string DevName { get; set; }

        public string TopicName { get; set; }

        /// <summary>
        /// 对象格式
        /// </summary>
        public string ObjFormat {
            get { return _objformat; }
            set {
                // The match ignores case but stores the exact spellings Bit, Byte, Word and DWord
                // that ObjNumber and ABoxObjNum compare against. Any other text is kept as given,
                // and a null value throws because ToUpper is called on it.
                if (value.ToUpper() == "BIT") _objformat = "Bit";
                else if (value.ToUpper() == "BYTE") _objformat = "Byte";
                else if (value.ToUpper() == "WORD") _objformat = "Word";
                else if (value.ToUpper() == "DWORD") _objformat = "DWord";
                else _objformat = value;
            }
        }
        /// <summary>
        /// 对象名称
        /// </summary>
        public string ObjName { get; set; }

        /// <summary>
        /// 对象偏移
        /// </summary>
        public double ObjOffset { get; set; }

        /// <summary>
        /// 显示对象名称
        /// </summary>
        public string ShowObjName { get; set; }

        public double ShowObjOffset { get; set; }

        public double ShowDecOffset { get; set; }

        /// <summary>
        /// 每个指令对象占据的个数，一个对象可能是多个字节，根据对象格式和mqtt类型计算出来
        /// </summary>
        public double ObjNumber
        {
            get
            {
                // MqttType is compared case-sensitively and must match these spellings exactly,
                // Float and Double included. An unknown type, or a format with no case in its
                // branch, such as Bit with INT32U, falls through to 0.
                if (MqttType == "BOOL" || MqttType == "INT8U" || MqttType == "INT8S") return MqttNum;
                else if (MqttType == "INT16U" || MqttType == "INT16S")
                {
                    if (this.ObjFormat == "Byte") return 2 * MqttNum;
                    else return MqttNum;
                }
                else if (MqttType == "INT32U" || MqttType == "INT32S" || MqttType == "Float")
                {
                    switch (this.ObjFormat)
                    {
                        case "Byte": return 4 * MqttNum;
                        case "Word": return 2 * MqttNum;
                        case "DWord": return MqttNum;
                    }
                }
                else if (MqttType == "INT64S" || MqttType == "Double")
                {
                    switch (this.ObjFormat)
                    {
                        case "Byte": return 8 * MqttNum;
                        case "Word": return 4 * MqttNum;
                        case "DWord": return 2 * MqttNum;
                    }
                }
                else if (MqttType == "Char[]")
                {
                    switch (this.ObjFormat)
                    {
                        case "Byte": return MqttNum;
                        // MqttNum is an int, so these divisions round up in integer arithmetic
                        // before the result becomes a double: 5 characters give (5+1)/2 = 3 in
                        // Word format and (5+3)/4 = 2 in DWord format.
                        case "Word": return (MqttNum + 1) / 2;
                        case "DWord": return (MqttNum + 3) / 4;
                    }
                }
                return 0.0;
            }
        }

        /// <summary>
        /// 分配的offset
        /// </summary>
        public int AboxOffset{get;set;}

        public int ABoxObjNum
        {
            get {
                // Unlike ObjNumber, Word and DWord give the same count here. INT32U with MqttNum 3
                // yields 6 in both formats, while ObjNumber yields 6 and 3. INT64S and Double
                // yield 4 per value in every format except Byte, and Char[] ignores the format and
                // always gives (MqttNum + 1) / 2, so 5 characters give 3.
                if (MqttType == "BOOL" || MqttType == "INT8U" || MqttType == "INT8S")return MqttNum;
                else if (MqttType == "INT16U" || MqttType == "INT16S")
                {
                    if (this.ObjFormat == "Byte") return 2 * MqttNum;
                    else return MqttNum;
                }
                else if (MqttType == "INT32U" || MqttType == "INT32S" || MqttType == "Float")
                {
                    if (this.ObjFormat == "Byte") return 4 * MqttNum;
                    else if (this.ObjFormat == "Word" || this.ObjFormat == "DWord") return 2 * MqttNum;
                }
                else if (MqttType == "INT64S" ||MqttType=="Double")
                {
                    if (this.ObjFormat == "Byte") return 8 * MqttNum;
                    else return 4 * MqttNum;
                }
                else if(MqttType == "Char[]") return (MqttNum + 1) / 2;
                // This is reached for unknown MqttType values, and for INT32U, INT32S or Float in
                // a format other than Byte, Word or DWord.
                return 0;
            }
        }

        /// <summary>
        /// 数据类型
        /// </summary>
        public string MqttType { get; set; }

        /// <summary>
        /// 寻址方式
        /// </summary>
        public bool AddMode { get; set; }

        /// <summary>
        /// MQTT数字个数
        /// </summary>
        public int MqttNum { get; set; }

        /// <summary>
        /// 发布模式
        /// </summary>
        public string PubMode { get; set; }

        /// <summary>
        /// 触发模式
        /// </summary>
        public string Trigger { get; set; }

        /// <summary>
        /// 条件
        /// </summary>
        public string Condition { get; set; }

        /// <summary>
        /// 最小值
        /// </summary>
        public double MinValue { get; set; }

        /// <summary>
        /// 最大值
        /// </summary>
        public double MaxValue { get; set; }

        /// <summary>
        /// 间隔
        /// </summary>
        public int Interval { get; set; }

        /// <summary>
        /// 消息缓存
        /// </summary>
        public bool MsgCache { get; set; }

        /// <summary>
        /// 备注其他
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// 错误类型
        /// </summary>
        public ExcelCmdError ErrorType
        {
            get { return this._errortype; }
            set
            {
                // Only the two duplicate-name errors write a message; any other value leaves
                // ErrorMsg unchanged, so callers must set it themselves for those cases.
                if (value == ExcelCmdError.AlreadyName) this.ErrorMsg = "指令名称与原指令重复";
                else if (value == ExcelCmdError.OverrideName) this.ErrorMsg = "指令名称重复添加";
                this._errortype = value;
            }
        }
        /// <summary>
        ///错误信息 
        /// </summary>
        public string ErrorMsg { get; set; }

        public int RowIndex { get; set; }
    }
}
