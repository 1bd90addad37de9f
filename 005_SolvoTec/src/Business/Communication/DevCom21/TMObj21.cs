/*
 * One row of the 2.1 monitor table: a monitored command (or one element of an array command),
 * where it lives on the gateway, and the value last read. The raw words read from the gateway go
 * into ObjValueChar; ConvertShowValue joins them by the object format (BIT, BYTE: one byte a
 * word, WORD/DWORD: 16 bits a word, low part first) and shows them as the MQTT type says.
 */
using System;
using System.ComponentModel;
using System.Text;

namespace SolvoTec.Business.Communication.DevCom21
{
    public class TMObj21 : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _monitvalue = "";
        private ushort[] _objvaluechar;

        public string OrderName { get; set; }

        public string DevName { get; set; }

        /// <summary>
        /// The device address as shown, e.g. "D100" or "DB1-20".
        /// </summary>
        public string ObjAddre { get; set; }

        /// <summary>
        /// The MQTT value type: BOOL, INT8S/U, INT16S/U, INT32S/U, INT64S, Float, Double or Char[n].
        /// </summary>
        public string MqttType { get; set; }

        /// <summary>
        /// The gateway memory area the value is mirrored in (the FMTaskObj type, e.g. "D").
        /// </summary>
        public string AboxObjType { get; set; }

        /// <summary>
        /// Gateway words (or bits) the value takes.
        /// </summary>
        public int NumABox { get; set; }

        /// <summary>
        /// Offset of the value in the gateway area.
        /// </summary>
        public int ObjOffAddr { get; set; }

        /// <summary>
        /// The object format: BIT, BYTE, WORD or DWORD.
        /// </summary>
        public string DataFormat { get; set; }

        /// <summary>
        /// The words of one value, at most 8.
        /// </summary>
        public int ObjLength { get { return Math.Min(NumABox, 8); } }

        /// <summary>
        /// The raw words last read, 8 long.
        /// </summary>
        public ushort[] ObjValueChar
        {
            get
            {
                if (_objvaluechar == null) _objvaluechar = new ushort[8];
                return _objvaluechar;
            }
            set { _objvaluechar = value; }
        }

        /// <summary>
        /// The value as shown in the table.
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
        /// The value's bytes, low byte first, as the object format packs them into the words.
        /// </summary>
        private byte[] GetValueBytes()
        {
            int count = ObjLength;
            string format = (DataFormat ?? "").ToUpper();
            if (format == "BYTE" || format == "BIT")
            {
                byte[] bytes = new byte[count];
                for (int i = 0; i < count; i++) bytes[i] = (byte)(ObjValueChar[i] & 0xFF);
                return bytes;
            }
            byte[] wbytes = new byte[count * 2];
            for (int i = 0; i < count; i++)
            {
                wbytes[2 * i] = (byte)(ObjValueChar[i] & 0xFF);
                wbytes[2 * i + 1] = (byte)(ObjValueChar[i] >> 8);
            }
            return wbytes;
        }

        /// <summary>
        /// Sets MonitValue from ObjValueChar; a type it cannot read shows the first word.
        /// </summary>
        public void ConvertShowValue()
        {
            try
            {
                byte[] b = GetValueBytes();
                byte[] v = new byte[8];
                Array.Copy(b, v, Math.Min(b.Length, 8));
                string type = (MqttType ?? "").Replace("[]", "").ToUpper();
                switch (type)
                {
                    case "BOOL":
                        MonitValue = ObjValueChar[0] != 0 ? "ON" : "OFF";
                        break;
                    case "INT8S":
                        MonitValue = ((sbyte)v[0]).ToString();
                        break;
                    case "INT8U":
                        MonitValue = v[0].ToString();
                        break;
                    case "INT16S":
                        MonitValue = BitConverter.ToInt16(v, 0).ToString();
                        break;
                    case "INT16U":
                        MonitValue = BitConverter.ToUInt16(v, 0).ToString();
                        break;
                    case "INT32S":
                        MonitValue = BitConverter.ToInt32(v, 0).ToString();
                        break;
                    case "INT32U":
                        MonitValue = BitConverter.ToUInt32(v, 0).ToString();
                        break;
                    case "INT64S":
                        MonitValue = BitConverter.ToInt64(v, 0).ToString();
                        break;
                    case "FLOAT":
                        MonitValue = BitConverter.ToSingle(v, 0).ToString();
                        break;
                    case "DOUBLE":
                        MonitValue = BitConverter.ToDouble(v, 0).ToString();
                        break;
                    default:
                        if (type.StartsWith("CHAR["))
                            MonitValue = Encoding.UTF8.GetString(b).TrimEnd('\0');
                        else
                            MonitValue = ObjValueChar[0].ToString();
                        break;
                }
            }
            catch (Exception)
            {
                MonitValue = "";
            }
        }
    }
}
