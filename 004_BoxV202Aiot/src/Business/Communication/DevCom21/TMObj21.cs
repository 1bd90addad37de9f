/*
 * One row of the "all commands" monitor grid: which command and device it shows, where its value
 * sits in the box (AboxObjType, ObjOffAddr, NumABox) and, after each poll, the raw registers in
 * ObjValueChar. ConvertShowValue turns those registers into MonitValue by the row's MQTT data type
 * (box names such as INT32S or the cloud names such as Int32); values of two or four registers
 * take the low word first.
 */
using System;
using System.ComponentModel;
using System.Text;

namespace BoxV2_02_Aiot.Business.Communication.DevCom21
{
    public class TMObj21 : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string OrderName { get; set; }
        public string DevName { get; set; }
        public string ObjAddre { get; set; }
        public string DataFormat { get; set; }
        public string MqttType { get; set; }
        public string AboxObjType { get; set; }
        public int NumABox { get; set; }
        public int ObjOffAddr { get; set; }
        public int ObjLength { get; set; }
        public string ObjType { get; set; }
        public string ObjNameType { get; set; }
        public string ShowScale { get; set; }

        /// <summary>
        /// 读取到的原始寄存器值
        /// </summary>
        public UInt16[] ObjValueChar { get; set; } = new UInt16[8];

        private string _monitvalue = "";
        /// <summary>
        /// 监控显示值
        /// </summary>
        public string MonitValue
        {
            get { return _monitvalue; }
            set
            {
                _monitvalue = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MonitValue"));
            }
        }

        /// <summary>
        /// 按数据类型转换显示值
        /// </summary>
        public void ConvertShowValue()
        {
            string type = (MqttType ?? "").Replace("[]", "");
            UInt16[] v = ObjValueChar;
            long dword = v[0] | ((long)v[1] << 16);
            long qword = dword | ((long)v[2] << 32) | ((long)v[3] << 48);
            switch (type)
            {
                case "BOOL":
                case "bool":
                    MonitValue = v[0] != 0 ? "1" : "0";
                    break;
                case "INT8S":
                case "INT16S":
                case "enum":
                    MonitValue = ((short)v[0]).ToString();
                    break;
                case "INT8U":
                case "INT16U":
                    MonitValue = v[0].ToString();
                    break;
                case "INT32S":
                case "Int32":
                    MonitValue = ((int)dword).ToString();
                    break;
                case "INT32U":
                    MonitValue = ((uint)dword).ToString();
                    break;
                case "Float":
                case "float":
                    MonitValue = BitConverter.ToSingle(BitConverter.GetBytes((int)dword), 0).ToString();
                    break;
                case "INT64S":
                case "date":
                    MonitValue = qword.ToString();
                    break;
                case "Double":
                case "double":
                    MonitValue = BitConverter.Int64BitsToDouble(qword).ToString();
                    break;
                default:
                    if (type.StartsWith("Char[") || type.StartsWith("string["))
                    {
                        byte[] bytes = new byte[v.Length * 2];
                        for (int i = 0; i < v.Length; i++)
                        {
                            bytes[2 * i] = (byte)(v[i] >> 8);
                            bytes[2 * i + 1] = (byte)(v[i] & 0xFF);
                        }
                        MonitValue = Encoding.UTF8.GetString(bytes).TrimEnd('\0');
                    }
                    else
                        MonitValue = v[0].ToString();
                    break;
            }
        }
    }
}
