/*
 * Holds one controller data object for display and writing, plus a small command record. Raw
 * registers land in ObjValueChar. ConvertShowValue then joins the first ObjLength words into
 * ObjValue and renders MonitValue according to ObjType and ShowScale. For writing, ObjWriteChar
 * parses the WriteValue text by ObjType and ShowScale and returns the register words. With
 * DataFormat "byte" it returns one byte per element instead. Setting ObjType or ShowScale also
 * refreshes a display label, and the display-facing properties raise PropertyChanged so bound WPF
 * views update.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace BoxV2_02.Business.ConfigDoc
{
    /// <summary>
    /// FMObject类用于实现B1通信机的数据对象信息，包含了对象名称、类型、地址、值等一系列属性
    /// </summary>
    public class FMObject : INotifyPropertyChanged
    {
        #region 构造函数

        public FMObject()
        {
        }

        #endregion

        #region 事件

        /// <summary>
        /// Raised only by setters that go through UpdateProperty: ObjName, ShowObjType,
        /// ShowNumScale, ObjRemark and MonitValue. The other setters change state without
        /// notifying.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            // Copies the delegate to a local before the null check, so a handler removed between
            // the check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Assigns and notifies only when Object.Equals reports a difference, so setting the same
        /// text again raises nothing. CallerMemberName fills in the name of the calling property.
        /// </summary>
        private void UpdateProperty<T>(ref T properValue, T newValue
            , [System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (Object.Equals(properValue, newValue)) return;
            properValue = newValue;
            OnPropertyChanged(propertyName);
        }

        #endregion

        #region 属性

        private string _objname;
        /// <summary>
        /// 对象名字
        /// </summary>
        public string ObjName
        {
            get { return _objname; }
            set { UpdateProperty(ref _objname, value); }
        }

        private string _objnametype;
        /// <summary>
        /// 对象顾名思义，对象名字的类型
        /// </summary>
        public string ObjNameType
        {
            get { return _objnametype; }
            set { _objnametype = value; }
        }

        private int _objoffaddr;
        /// <summary>
        /// 对象偏移地址，为1 1 1 1 2 2 2 2这种形式，因为对象有可能有多个地址
        /// </summary>
        public int ObjOffAddr
        {
            get { return _objoffaddr; }
            set { _objoffaddr = value; }
        }

        private int _objlength;

        /// <summary>
        /// 对象长度
        /// </summary>
        public int ObjLength
        {
            get { return _objlength; }
            set { _objlength = value; }
        }

        private string _objtype;
        /// <summary>
        /// 对象类型
        /// </summary>
        public string ObjType
        {
            get { return _objtype; }
            set
            {
                // Sets the display label before storing the raw type. A value outside the six
                // listed types leaves ShowObjType as it was. The stored text drives GetWriteChar
                // and ConvertShowValue, which compare it against the same Chinese literals.
                switch (value)
                {
                    case "位":
                        ShowObjType = MLanguage.Switch("位", "Bit");
                        break;
                    case "单字":
                        ShowObjType = MLanguage.Switch("单字", "Word");
                        break;
                    case "双字":
                        ShowObjType = MLanguage.Switch("双字", "DWord");
                        break;
                    case "浮点":
                        ShowObjType = MLanguage.Switch("浮点", "Float");
                        break;
                    case "四字":
                        ShowObjType = MLanguage.Switch("四字", "QWord");
                        break;
                    case "双精度":
                        ShowObjType = MLanguage.Switch("双精度", "Double");
                        break;
                }
                _objtype = value;
            }
        }

        private string _showobjtype;
        /// <summary>
        /// 显示对象类型，因为需要把对象类型翻译成繁体和英语
        /// </summary>
        public string ShowObjType
        {
            get { return _showobjtype; }
            set { UpdateProperty(ref _showobjtype, value); }
        }

        private string _dataformat;
        /// <summary>
        /// 对象数据格式
        /// </summary>
        public string DataFormat
        {
            get
            {
                // Null is replaced by an empty string and kept, which lets GetWriteChar call
                // ToLower without a null check.
                if (_dataformat == null) _dataformat = "";
                return _dataformat;
            }
            set { _dataformat = value; }
        }

        private string _mqtttype;
        /// <summary>
        /// MQTT的数据类型
        /// </summary>
        public string MqttType
        {
            get
            {
                // Same null-to-empty rule as DataFormat; GetWriteChar calls ToLower on it in the
                // single-word case.
                if (_mqtttype == null) _mqtttype = "";
                return _mqtttype;
            }
            set { _mqtttype = value; }
        }

        private string _showscale;
        /// <summary>
        /// 显示进制，10进制、2进制、16进制等
        /// </summary>
        public string ShowScale
        {
            get { return _showscale; }
            set
            {
                // Works like ObjType: the label goes to ShowNumScale, unknown text leaves it
                // unchanged, and the raw text selects the number base in GetWriteChar and
                // ConvertShowValue.
                switch (value)
                {
                    case "10进制":
                        ShowNumScale = MLanguage.Switch("10进制", "Decimal");
                        break;
                    case "2进制":
                        ShowNumScale = MLanguage.Switch("2进制", "Binary");
                        break;
                    case "16进制":
                        ShowNumScale = MLanguage.Switch("16进制", "Hex");
                        break;
                    case "8进制":
                        ShowNumScale = MLanguage.Switch("8进制", "Octal");
                        break;
                    case "无符号":
                        ShowNumScale = MLanguage.Switch("无符号", "Unsigned");
                        break;
                }
                _showscale = value;
            }
        }

        private string _shownumscale;
        /// <summary>
        /// 将显示进制翻译成英语、繁体
        /// </summary>
        public string ShowNumScale
        {
            get { return _shownumscale; }
            set { UpdateProperty(ref _shownumscale, value); }
        }

        private string _objremark;
        /// <summary>
        /// 对象的备注信息
        /// </summary>
        public string ObjRemark
        {
            get { return _objremark; }
            set { UpdateProperty(ref _objremark, value); }
        }
        

        private ushort[] _objvaluechar;

        /// <summary>
        /// 对象读取值，以长度为4的ushort数组存储，是为了显示方便
        /// </summary>
        public ushort[] ObjValueChar
        {
            get
            {
                // Created with four words on first read, the most any type here uses, so
                // ConvertShowValue can index it before any read has filled it. An array assigned
                // through the setter must hold at least ObjLength words.
                if (_objvaluechar == null)
                {
                    _objvaluechar = new ushort[4];
                }
                return _objvaluechar;
            }
            set
            {
                _objvaluechar = value;
            }
        }

        /// <summary>
        /// 要写值,在写值界面输入的值
        /// </summary>
        public string WriteValue;

        /// <summary>
        /// 要写出的值，将写值用ushort数组保存起来
        /// </summary>
        public ushort[] ObjWriteChar
        {
            get
            {
                // Recomputed on every read. Each access parses WriteValue again and, on bad input,
                // shows the error hint again and yields null.
                return GetWriteChar();
            }
        }

        /// <summary>
        /// Parses WriteValue by ObjType and ShowScale into words, lowest word first. With
        /// DataFormat "byte" each word is split further into its low byte and then its high byte,
        /// one per element. Returns null for types not handled below, including 位, and whenever
        /// parsing throws.
        /// </summary>
        private ushort[] GetWriteChar()
        {
            try
            {
                ushort[] wditem;

                switch (ObjType)
                {
                    case "单字":
                        wditem = new ushort[1];
                        break;
                    case "双字":
                        wditem = new ushort[2];
                        break;
                    case "浮点":
                        wditem = new ushort[2];
                        break;
                    case "四字":
                        wditem = new ushort[4];
                        break;
                    case "双精度":
                        wditem = new ushort[4];
                        break;
                }

                if (ObjType == "单字")
                {
                    wditem = new ushort[1];
                    // Signed bases parse as Int16 and are then cast, so "-1" in 10进制 becomes
                    // 0xFFFF. 无符号 accepts 0 to 65535. Text outside the parse range throws
                    // OverflowException, which the catch below handles.
                    switch (ShowScale)
                    {
                        case "10进制":
                            wditem[0] = (ushort)Convert.ToInt16(WriteValue);
                            break;
                        case "无符号":
                            wditem[0] = Convert.ToUInt16(WriteValue);
                            break;
                        case "2进制":
                            wditem[0] = (ushort)Convert.ToInt16(WriteValue, 2);
                            break;
                        case "8进制":
                            wditem[0] = (ushort)Convert.ToInt16(WriteValue, 8);
                            break;
                        case "16进制":
                            wditem[0] = (ushort)Convert.ToInt16(WriteValue, 16);
                            break;
                    }

                    // Only the single-word case also needs MqttType to contain int16 before it
                    // splits. Example: 0x1234 gives {0x34, 0x12}.
                    if (DataFormat.ToLower() == "byte" && MqttType.ToLower().Contains("int16"))
                    {
                        ushort[] wditem2 = new ushort[2];
                        wditem2[0] = (ushort)(wditem[0] % 256);
                        wditem2[1] = (ushort)(wditem[0] / 256);
                        return wditem2;
                    }
                    else
                    {
                        return wditem;
                    }
                }
                else if (ObjType == "双字")
                {
                    wditem = new ushort[2];
                    uint writevalue3 = 0;
                    // Same parsing as the single word, but on 32 bits; an unknown ShowScale leaves
                    // writevalue3 at 0.
                    switch (ShowScale)
                    {
                        case "10进制":
                            writevalue3 = (uint)Convert.ToInt32(WriteValue);
                            break;
                        case "无符号":
                            writevalue3 = Convert.ToUInt32(WriteValue);
                            break;
                        case "2进制":
                            writevalue3 = (uint)Convert.ToInt32(WriteValue, 2);
                            break;
                        case "8进制":
                            writevalue3 = (uint)Convert.ToInt32(WriteValue, 8);
                            break;
                        case "16进制":
                            writevalue3 = (uint)Convert.ToInt32(WriteValue, 16);
                            break;
                    }
                    // Low word first. 70000 gives 70000 % 65536 = 4464 and 70000 / 65536 = 1, so
                    // the words are {4464, 1}. In byte format this becomes {112, 17, 1, 0}.
                    wditem[0] = (ushort)(writevalue3 % 65536);
                    wditem[1] = (ushort)(writevalue3 / 65536);

                    if (DataFormat.ToLower() == "byte")
                    {
                        ushort[] wditem2 = new ushort[4];
                        wditem2[0] = (ushort)(wditem[0] % 256);
                        wditem2[1] = (ushort)(wditem[0] / 256);
                        wditem2[2] = (ushort)(wditem[1] % 256);
                        wditem2[3] = (ushort)(wditem[1] / 256);
                        return wditem2;
                    }
                    else
                    {
                        return wditem;
                    }
                }
                else if (ObjType == "四字")
                {
                    wditem = new ushort[4];
                    ulong writevalue3 = 0;
                    switch (ShowScale)
                    {
                        case "10进制":
                            writevalue3 = (ulong)Convert.ToInt64(WriteValue);
                            break;
                        case "无符号":
                            writevalue3 = Convert.ToUInt64(WriteValue);
                            break;
                        case "2进制":
                            writevalue3 = (ulong)Convert.ToInt64(WriteValue, 2);
                            break;
                        case "8进制":
                            writevalue3 = (ulong)Convert.ToInt64(WriteValue, 8);
                            break;
                        case "16进制":
                            writevalue3 = (ulong)Convert.ToInt64(WriteValue, 16);
                            break;
                    }
                    // Peels 16 bits at a time from the low end, so 0x0001000200030004 becomes {4,
                    // 3, 2, 1}.
                    wditem[0] = (ushort)(writevalue3 % 65536);
                    writevalue3 = writevalue3 / 65536;
                    wditem[1] = (ushort)(writevalue3 % 65536);
                    writevalue3 = writevalue3 / 65536;
                    wditem[2] = (ushort)(writevalue3 % 65536);
                    wditem[3] = (ushort)(writevalue3 / 65536);

                    if (DataFormat.ToLower() == "byte")
                    {
                        ushort[] wditem2 = new ushort[8];
                        wditem2[0] = (ushort)(wditem[0] % 256);
                        wditem2[1] = (ushort)(wditem[0] / 256);
                        wditem2[2] = (ushort)(wditem[1] % 256);
                        wditem2[3] = (ushort)(wditem[1] / 256);
                        wditem2[4] = (ushort)(wditem[2] % 256);
                        wditem2[5] = (ushort)(wditem[2] / 256);
                        wditem2[6] = (ushort)(wditem[3] % 256);
                        wditem2[7] = (ushort)(wditem[3] / 256);
                        return wditem2;

                    }
                    else
                    {
                        return wditem;
                    }

                }
                else if (ObjType == "浮点")
                {
                    wditem = new ushort[2];
                    // float.Parse follows the current culture's decimal separator. The IEEE 754
                    // bytes from BitConverter are paired low byte first. On a little-endian
                    // machine 1.0f gives bytes 00 00 80 3F, so the words are {0x0000, 0x3F80}.
                    float valuef = float.Parse(WriteValue);
                    byte[] b_value = BitConverter.GetBytes(valuef);
                    wditem[0] = (ushort)(b_value[0] + b_value[1] * 256);
                    wditem[1] = (ushort)(b_value[2] + b_value[3] * 256);

                    if (DataFormat.ToLower() == "byte")
                    {
                        // Byte format copies the raw float bytes straight across, giving {0x00,
                        // 0x00, 0x80, 0x3F} for 1.0f.
                        ushort[] wditem2 = new ushort[4];
                        wditem2[0] = (b_value[0]);
                        wditem2[1] = (b_value[1]);
                        wditem2[2] = (b_value[2]);
                        wditem2[3] = (b_value[3]);
                        return wditem2;
                    }
                    else
                    {
                        return wditem;
                    }
                }
                else if (ObjType == "双精度")
                {
                    wditem = new ushort[4];
                    // Same as the float case over eight bytes: 1.0 gives the words {0, 0, 0,
                    // 0x3FF0}.
                    double valuef2 = double.Parse(WriteValue);
                    byte[] b_value = BitConverter.GetBytes(valuef2);
                    wditem[0] = (ushort)(b_value[0] + b_value[1] * 256);
                    wditem[1] = (ushort)(b_value[2] + b_value[3] * 256);
                    wditem[2] = (ushort)(b_value[4] + b_value[5] * 256);
                    wditem[3] = (ushort)(b_value[6] + b_value[7] * 256);
                    if (DataFormat.ToLower() == "byte")
                    {
                        ushort[] wditem2 = new ushort[8];
                        wditem2[0] = (ushort)(wditem[0] % 256);
                        wditem2[1] = (ushort)(wditem[0] / 256);
                        wditem2[2] = (ushort)(wditem[1] % 256);
                        wditem2[3] = (ushort)(wditem[1] / 256);
                        wditem2[4] = (ushort)(wditem[2] % 256);
                        wditem2[5] = (ushort)(wditem[2] / 256);
                        wditem2[6] = (ushort)(wditem[3] % 256);
                        wditem2[7] = (ushort)(wditem[3] / 256);
                        return wditem2;
                    }
                    else
                    {
                        return wditem;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any parse or overflow error is passed to MsgHint.Show along with the exception
                // message, and the method then returns null.
                MsgHint.Show(MLanguage.Switch("输入格式错误：\r\n", "Input format error: \r\n") + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Holds up to four 16-bit words joined into 64 bits. Float and double values are kept as
        /// raw bit patterns and are reinterpreted only for display.
        /// </summary>
        private ulong _objvalue;

        /// <summary>
        /// 对象值，将对象读取值ObjValueChar转换过来的，对应的类型可以是ulong、float、double
        /// </summary>
        public ulong ObjValue
        {
            get { return _objvalue; }
            set { _objvalue = value; }
        }

        private string _monitvalue;

        /// <summary>
        /// 监控值，最后显示的值
        /// </summary>
        public string MonitValue
        {
            get { return _monitvalue; }
            // Written by ConvertShowValue and raises PropertyChanged only when the text actually
            // changes.
            set { UpdateProperty(ref _monitvalue, value); }
        }

        /// <summary>
        /// 将ulong类型的数据转换成float类型的方法
        /// </summary>
        /// <param name="ulongSrc"></param>
        /// <returns></returns>
        private float UlongToFloat(ulong ulongSrc)
        {
            // Takes the low 32 bits, least significant byte first, which matches BitConverter on
            // little-endian machines. Example: 0x3F800000 gives 1.0.
            byte[] bArr = new byte[4];
            try
            {
                bArr[3] = (byte)((ulongSrc >> 24) & 0xff);
                bArr[2] = (byte)((ulongSrc >> 16) & 0xff);
                bArr[1] = (byte)((ulongSrc >> 8) & 0xff);
                bArr[0] = (byte)(ulongSrc & 0xff);
            }
            catch
            {
            }
            return BitConverter.ToSingle(bArr, 0);
        }

        /// <summary>
        /// 将ulong类型的数据转换成double类型的方法
        /// </summary>
        /// <param name="ulongSrc"></param>
        /// <returns></returns>
        private double UlongToDouble(ulong ulongSrc)
        {
            // Same reinterpretation over all 64 bits: 0x3FF0000000000000 gives 1.0.
            byte[] bArr = new byte[8];
            try
            {
                bArr[0] = (byte)(ulongSrc & 0xff);
                bArr[1] = (byte)((ulongSrc >> 8) & 0xff);
                bArr[2] = (byte)((ulongSrc >> 16) & 0xff);
                bArr[3] = (byte)((ulongSrc >> 24) & 0xff);

                bArr[4] = (byte)((ulongSrc >> 32) & 0xff);
                bArr[5] = (byte)((ulongSrc >> 40) & 0xff);
                bArr[6] = (byte)((ulongSrc >> 48) & 0xff);
                bArr[7] = (byte)((ulongSrc >> 56) & 0xff);
            }
            catch
            {
            }
            return BitConverter.ToDouble(bArr, 0);
        }
        /// <summary>
        /// 将读到的值换算成显示的值
        /// </summary>
        public void ConvertShowValue()
        {
            // Word 0 is the least significant. Length 2 with {0x0001, 0x0002} gives 0x00020001 =
            // 131073. Lengths other than 1, 2 or 4 leave ObjValue at its previous value.
            switch (ObjLength)
            {
                case 1:
                    ObjValue = (ulong)ObjValueChar[0];
                    break;
                case 2:
                    ObjValue = ObjValueChar[0] + ObjValueChar[1] * 0x10000UL;
                    break;
                case 4:
                    ObjValue = ObjValueChar[0] + ObjValueChar[1] * 0x10000UL + ObjValueChar[2] * 0x100000000UL + ObjValueChar[3] * 0x1000000000000UL;
                    break;
            }
            // A bit object shows ON for any nonzero value and OFF for zero.
            if (ObjType == "位")
            {
                if (ObjValue != 0)
                {
                    MonitValue = "ON";
                }
                else
                {
                    MonitValue = "OFF";
                }
            }
            else
            {
                if (ObjType == "浮点")
                {
                    // Only the low 32 bits are used, which a length of 2 fills exactly.
                    MonitValue = UlongToFloat(ObjValue).ToString();//显示浮点
                }
                else if (ObjType == "双精度")
                {
                    MonitValue = UlongToDouble(ObjValue).ToString();//显示双精度
                }
                else //这一段是用来显示不同进制
                {
                    // An unrecognised ShowScale leaves the text at "0". Binary, hex and octal
                    // print the unsigned pattern, so a length-1 value of 0xFFFF shows FFFF in hex
                    // but -1 in decimal.
                    string valuestr = "0";
                    long valuelong = (long)ObjValue;
                    try
                    {
                        switch (ShowScale)
                        {
                            case "10进制":
                                valuestr = ShiJinzhiConver();
                                break;
                            case "2进制":
                                valuestr = Convert.ToString(valuelong, 2);
                                break;
                            case "16进制":
                                valuestr = Convert.ToString(valuelong, 16).ToUpper();
                                break;
                            case "8进制":
                                valuestr = Convert.ToString(valuelong, 8);
                                break;
                            case "无符号":
                                valuestr = ObjValue.ToString();
                                break;
                        }
                    }
                    catch { }
                    MonitValue = valuestr;
                }
            }
        }

        /// <summary>
        /// 按长度将ulong转化为long，处理负数显示
        /// </summary>
        /// <returns></returns>
        private string ShiJinzhiConver()
        {
            // Casts to the object's own width so negative values appear. Length 1 with 0xFFFF
            // becomes short -1, and length 2 with 0xFFFFFFFF becomes int -1. Any other length
            // returns "0".
            long longnumber = 0;
            switch (ObjLength)
            {
                case 1:
                    longnumber = (short)ObjValue;
                    break;
                case 2:
                    longnumber = (int)ObjValue;
                    break;
                case 4:
                    longnumber = (long)ObjValue;
                    break;
            }
            return longnumber.ToString();
        }

        #endregion
    }

    /// <summary>
    /// FMOrder类用于实现B1通信机的命令对象，一个命令包含对象类型，起始地址，还有读出的值
    /// </summary>
    class FMOrder
    {
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        private string _ObjType = string.Empty;
        /// <summary>
        /// 对象类型
        /// </summary>
        public string ObjType
        {
            get { return _ObjType; }
            set { _ObjType = value; }
        }

        private int _StartAddr = 0;
        /// <summary>
        /// 起始地址
        /// </summary>
        public int StartAddr
        {
            get { return _StartAddr; }
            set { _StartAddr = value; }
        }

        /// <summary>
        /// Preallocated with 100 words, so a fresh order can be filled without assigning an array.
        /// The setter may replace it with an array of any size.
        /// </summary>
        private ushort[] _ReadValue = new ushort[100];
        /// <summary>
        /// ushort数组，用于存储读到的数据
        /// </summary>
        public ushort[] ReadValue
        {
            get { return _ReadValue; }
            set { _ReadValue = value; }
        }
    }
}
