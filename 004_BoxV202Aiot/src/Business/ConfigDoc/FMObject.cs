/*
 * Holds one gateway variable for a WPF data grid and converts its value in both directions. For
 * writing, GetWriteChar parses the user's WriteValue in the radix named by ShowScale and splits it
 * into 16-bit register words, low word first. When DataFormat is "byte", it then spreads each word
 * over two entries of one byte each. For monitoring, ConvertShowValue packs the first ObjLength
 * words of ObjValueChar into ObjValue and renders MonitValue as ON/OFF, a float, a double or an
 * integer text in that radix. The ObjType and ShowScale setters keep the localized display texts
 * ShowObjType and ShowNumScale in step, and those raise PropertyChanged for binding.
 */
using BasePublicLib;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Runtime.CompilerServices;
namespace BoxV2_02_Aiot.Business.ConfigDoc
{
    /// <summary>
    /// Only properties whose setters go through UpdateProperty (ObjName, ShowObjType, ShowNumScale,
    /// ObjRemark, MonitValue) notify bindings; the other setters change state silently.
    /// </summary>
    public class FMObject : INotifyPropertyChanged
    {
        private string _objname;     //变量名称
        private string _objnametype; //获取变量类型，小写
        private int _objoffaddr;    //偏移地址
        private int _objlength;     //变量长度
        private string _objtype;    //变量类型，位，单字，双字，浮点
        private string _showobjtype;   //变量类型，bit，单字，双字，浮点
        private string _dataformat;  //数据格式，byte时拆分高低字节
        private string _mqtttype;  //界面显示的数据类型
        private string _showscale;  //数值格式 10进制，2进制，16进制
        private string _shownumscale;  //界面显示的进制文本
        private string _objremark;  //变量备注
        /// <summary>
        /// Register words as read, low word first; created on first access with room for four
        /// words, the size of QWord and Double.
        /// </summary>
        private ushort[] _objvaluechar;//数值
        /// <summary>
        /// Text typed for a write; it is parsed again on every read of ObjWriteChar, so a bad entry
        /// shows the error hint each time that property is read.
        /// </summary>
        public string WriteValue;//写入值
        private string _mqttdatatype = "";
        /// <summary>
        /// Raw unsigned value that ConvertShowValue assembles from the words before formatting it.
        /// </summary>
        private ulong _objvalue;    //变量数值
        private string _monitvalue; //监控展示的值

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Stores the value and raises PropertyChanged under the calling property's name, but does
        /// neither when the new value equals the old one, so assigning the same text again causes
        /// no refresh.
        /// </summary>
        private void UpdateProperty<T>(ref T properValue, T newValue, [CallerMemberName] string propertyName = "")
        {
            if (Equals(properValue, newValue))
            {
                return;
            }
            properValue = newValue;
            OnPropertyChanged(propertyName);
        }
        //mqtt数据类型
        public string MqttDataType
        {
            // Not routed through UpdateProperty; GetWriteChar reads it only to choose 8-bit
            // parsing for INT8U and INT8S.
            get { return _mqttdatatype; }
            set { _mqttdatatype = value; }
        }
        public string ObjName
        {
            get { return _objname; }
            set { UpdateProperty(ref _objname, value); }
           
        }
        public string ObjNameType
        {
            get { return _objnametype; }
            set{_objnametype=value;}
        }
        public int ObjOffAddr
        {
            get { return _objoffaddr; }
            set { _objoffaddr = value; }
        }
        public int ObjLength
        {
            get { return _objlength; }
            set { _objlength = value; }
        }

        //对象类型
        public string ObjType
        {
            get { return _objtype; }
            set { 
                // Translates the stored Chinese type name into the display text for the current
                // language; a name outside this list is still stored but leaves ShowObjType
                // unchanged.
                switch(value) 
                {
                    case "位": ShowObjType = MLanguage.Switch("位", "Bit"); break;
                    case "单字": ShowObjType = MLanguage.Switch("单字", "Word"); break;
                    case "双字": ShowObjType = MLanguage.Switch("双字", "DWord"); break;
                    case "浮点": ShowObjType = MLanguage.Switch("浮点", "Float"); break;
                    case "四字": ShowObjType = MLanguage.Switch("四字", "QWord"); break;
                    case "双精度": ShowObjType = MLanguage.Switch("双精度", "Double"); break;
                }
                _objtype = value;
            }
        }
        //对象类型
        public string ShowObjType
        {
            get { return _showobjtype; }
            set { UpdateProperty(ref _showobjtype, value); }
        }
        //数据格式
        public string DataFormat
        {
            // A null value is replaced by an empty string here, so the ToLower comparisons in
            // GetWriteChar never run on null.
            get {if(_dataformat==null)_dataformat = "";return _dataformat; }
            set { _dataformat = value; }
        }
        //用于界面上管理显示的类型，多种的情况下：如INT16的话就直接显示INT16S，用于显示的对应类型，在对话框中选择时才需要进一步的设置显示的类型
        public string MqttType
        {
            // Same null-to-empty rule; for Word values GetWriteChar splits into bytes only when
            // this contains "int16" in any letter case.
            get { if (_mqtttype == null) _mqtttype = ""; return _mqtttype; }
            set { _mqtttype = value; }
        }
        //显示进制
        public string ShowScale
        {
            get { return _showscale; }
            set {
                // Same mapping pattern as ObjType: the display radix text follows the stored name,
                // and an unknown name leaves ShowNumScale as it was.
                switch (value)
                {
                    case "10进制": ShowNumScale = MLanguage.Switch("10进制", "Decimal"); break;
                    case "2进制": ShowNumScale = MLanguage.Switch("2进制", "Binary"); break;
                    case "16进制": ShowNumScale = MLanguage.Switch("16进制", "Hex"); break;
                    case "8进制": ShowNumScale = MLanguage.Switch("8进制", "Octal"); break;
                    case "无符号": ShowNumScale = MLanguage.Switch("无符号", "Unsigned"); break;
                }
                _showscale = value;
            }
        }
        //显示进制文本
        public string ShowNumScale
        {
            get { return _shownumscale; }
            set { UpdateProperty(ref _shownumscale, value); }
        }
        //变量备注信息
        public string ObjRemark
        {
            get { return _objremark; }
            set { UpdateProperty(ref _objremark, value); }
        }
       
        //变量内容


        public ushort[] ObjValueChar
        {
            get {
                // Because of this lazy creation, ConvertShowValue can read indexes up to 3 even
                // when nothing was assigned; the words are then zero.
                if(_objvaluechar==null)
                {
                    _objvaluechar = new ushort[4];
                }
                return _objvaluechar; }
            set { _objvaluechar=value; }
        }
        /// <summary>
        /// Recomputed on every read from WriteValue, ObjType, ShowScale and DataFormat; null means
        /// the text could not be converted or ObjType is Bit or not recognized.
        /// </summary>
        public ushort[] ObjWriteChar { get { return GetWriteChar(); } }
        private ushort[] GetWriteChar()
        {
            try
            {
                ushort[] writechar;
                switch (ObjType)
                {
                    case "单字":writechar = new ushort[1];break;
                    case "双字":writechar = new ushort[2]; break;
                    case "浮点":writechar = new ushort[2]; break;
                    case "四字":writechar = new ushort[4]; break;
                    case "双精度": writechar = new ushort[4]; break;
                }
                //将数值化为高低字节
                if (ObjType=="单字")
                {
                    writechar = new ushort[1];
                    // 8-bit types parse as SByte, so decimal accepts -128 to 127 and 无符号
                    // (unsigned) accepts 0 to 255; a negative value sign-extends through the
                    // ushort cast, so "-1" is stored as 65535, not 255.
                    if (MqttDataType == "INT8U" || MqttDataType == "INT8S")
                    {
                        switch (ShowScale)
                        {
                            case "10进制": writechar[0] = (ushort)Convert.ToSByte(WriteValue); break;
                            case "无符号": writechar[0] = Convert.ToByte(WriteValue); break;
                            // Base 2, 8 and 16 parsing reads the digits as two's complement, so
                            // "FF" in hex becomes -1 and is then stored as 65535.
                            case "2进制": writechar[0] = (ushort)Convert.ToSByte(WriteValue, 2); break;
                            case "8进制": writechar[0] = (ushort)Convert.ToSByte(WriteValue, 8); break;
                            case "16进制": writechar[0] = (ushort)Convert.ToSByte(WriteValue, 16); break;
                        }
                    }
                    else
                    {
                        switch (ShowScale)
                        {
                            // Decimal text parses as Int16 and is cast, so "-1" is stored as 65535
                            // while "40000" overflows into the catch; only 无符号 (unsigned) accepts
                            // 0 to 65535.
                            case "10进制": writechar[0] = (ushort)Convert.ToInt16(WriteValue); break;
                            case "无符号": writechar[0] = Convert.ToUInt16(WriteValue); break;
                            case "2进制": writechar[0] = (ushort)Convert.ToInt16(WriteValue, 2); break;
                            case "8进制": writechar[0] = (ushort)Convert.ToInt16(WriteValue, 8); break;
                            case "16进制": writechar[0] = (ushort)Convert.ToInt16(WriteValue, 16); break;
                        }
                    }                    
                    //前八位和后八位进行交互
                    if (DataFormat.ToLower() == "byte" && MqttType.ToLower().Contains("int16"))
                    {
                        // Byte layout puts the low byte in the first entry: 1000 (0x03E8) becomes
                        // {232, 3}.
                        ushort[] temp = new ushort[2];
                        temp[0] = (ushort)(writechar[0] % 256);
                        temp[1] = (ushort)(writechar[0] / 256);
                        return temp;
                    }
                    return writechar;
                }
                if (ObjType == "双字")
                {
                    writechar = new ushort[2];
                    // Stays 0 when ShowScale matches no case, so an unrecognized radix writes zero
                    // rather than failing.
                    UInt32 DWord = 0;
                    switch (ShowScale)
                    {
                        case "10进制": DWord = (UInt32)Convert.ToInt32(WriteValue); break;
                        case "无符号": DWord = Convert.ToUInt32(WriteValue); break;
                        case "2进制": DWord = (UInt32)Convert.ToInt32(WriteValue,2); break;
                        case "8进制": DWord = (UInt32)Convert.ToInt32(WriteValue, 8); break;
                        case "16进制": DWord = (UInt32)Convert.ToInt32(WriteValue, 16); break;
                    }
                    // Low word first: 70000 (0x00011170) becomes {4464, 1}.
                    writechar[0] = (UInt16)(DWord % 65536);
                    writechar[1] = (UInt16)(DWord / 65536);

                    //前八位和后八位进行交互
                    if (DataFormat.ToLower() == "byte")
                    {
                        // Four entries, low byte of the low word first; unlike the Word branch,
                        // this split does not depend on MqttType.
                        ushort[] temp = new ushort[4];
                        temp[0] = (ushort)(writechar[0] % 256);
                        temp[1] = (ushort)(writechar[0] / 256);
                        temp[2] = (ushort)(writechar[1] % 256);
                        temp[3] = (ushort)(writechar[1] / 256);
                        return temp;
                    }
                    return writechar;
                }
                if (ObjType == "四字")
                {
                    writechar = new ushort[4];
                    UInt64 c = 0;
                    switch (ShowScale)
                    {
                        case "10进制":c = (UInt64)Convert.ToInt64(WriteValue); break;
                        case "无符号": c = Convert.ToUInt64(WriteValue); break;
                        case "2进制": c = (UInt64)Convert.ToInt64(WriteValue, 2); break;
                        case "8进制": c = (UInt64)Convert.ToInt64(WriteValue, 8); break;
                        case "16进制": c = (UInt64)Convert.ToInt64(WriteValue, 16); break;
                    }
                    // Each step keeps the lowest 16 bits and shifts c down by dividing, so the
                    // words run from least to most significant.
                    writechar[0] = (UInt16)(c % 65536); c = c / 65536;
                    writechar[1] = (UInt16)(c % 65536); c = c / 65536;
                    writechar[2] = (UInt16)(c % 65536);
                    writechar[3] = (UInt16)(c / 65536);

                    //前八位和后八位进行交互
                    if (DataFormat.ToLower() == "byte")
                    {
                        ushort[] temp = new ushort[8];
                        temp[0] = (ushort)(writechar[0] % 256);
                        temp[1] = (ushort)(writechar[0] / 256);
                        temp[2] = (ushort)(writechar[1] % 256);
                        temp[3] = (ushort)(writechar[1] / 256);
                        temp[4] = (ushort)(writechar[2] % 256);
                        temp[5] = (ushort)(writechar[2] / 256);
                        temp[6] = (ushort)(writechar[3] % 256);
                        temp[7] = (ushort)(writechar[3] / 256);
                        return temp;
                    }
                    return writechar;
                }
                if (ObjType=="浮点")
                {
                    writechar = new ushort[2];
                    // float.Parse follows the current culture, and BitConverter returns the IEEE
                    // 754 bytes in machine order, little-endian on Windows: 1.5 gives bytes 00 00
                    // C0 3F and words {0x0000, 0x3FC0}.
                    byte[] floatvalue = System.BitConverter.GetBytes(float.Parse(WriteValue));
                    writechar[0] = (ushort)(floatvalue[0] + floatvalue[1] * 256);
                    writechar[1] = (ushort)(floatvalue[2] + floatvalue[3] * 256);
                 
                    //前八位和后八位进行交互
                    if (DataFormat.ToLower() == "byte")
                    {
                        // Copying the bytes directly gives the same low-byte-first layout that the
                        // integer branches build with % and /.
                        ushort[] temp = new ushort[4];
                        temp[0] = floatvalue[0];
                        temp[1] = floatvalue[1];
                        temp[2] = floatvalue[2];
                        temp[3] = floatvalue[3];
                        return temp;
                    }
                    return writechar;
                }
                if (ObjType == "双精度")
                {
                    writechar = new ushort[4];
                    // Same scheme with eight bytes, packed into four words that are split again
                    // for byte format.
                    byte[] floatvalue = System.BitConverter.GetBytes(double.Parse(WriteValue));
                    writechar[0] = (ushort)(floatvalue[0] + floatvalue[1] * 256);
                    writechar[1] = (ushort)(floatvalue[2] + floatvalue[3] * 256);
                    writechar[2] = (ushort)(floatvalue[4] + floatvalue[5] * 256);
                    writechar[3] = (ushort)(floatvalue[6] + floatvalue[7] * 256);

                    //前八位和后八位进行交互
                    if (DataFormat.ToLower() == "byte")
                    {
                        ushort[] temp = new ushort[8];
                        temp[0] = (ushort)(writechar[0] % 256);
                        temp[1] = (ushort)(writechar[0] / 256);
                        temp[2] = (ushort)(writechar[1] % 256);
                        temp[3] = (ushort)(writechar[1] / 256);
                        temp[4] = (ushort)(writechar[2] % 256);
                        temp[5] = (ushort)(writechar[2] / 256);
                        temp[6] = (ushort)(writechar[3] % 256);
                        temp[7] = (ushort)(writechar[3] / 256);
                        return temp;
                    }
                    return writechar;
                }
            }
            catch (Exception ex)
            {
                // Parse and overflow errors from every branch end here: the user sees the message
                // and the method returns null.
                MsgHint.Show(MLanguage.Switch("输入格式错误：\r\n", "Input format error: \r\n") + ex.Message);
            }
            // Also reached without any message when ObjType is Bit or a name that none of the
            // branches handle.
            return null;
        }
        public ulong ObjValue
        {
            get { return _objvalue; }
            set { _objvalue = value; }
        }
        public string MonitValue
        {
            get { return _monitvalue; }
            set
            {
                 UpdateProperty(ref _monitvalue, value);
            }
        }
        /// <summary>
        /// Reinterprets the low 32 bits of the value as an IEEE single, least significant byte
        /// first; 0x3FC00000 gives 1.5, and any higher bits are ignored.
        /// </summary>
        private float UlongToFloat(UInt64 ulongSrc)
        {
            byte[] four = new byte[4];
            try
            {
                four[3] = (Byte)((ulongSrc >> 24) & 0xFF);
                four[2] = (Byte)((ulongSrc >> 16) & 0xFF);
                four[1] = (Byte)((ulongSrc >> 8) & 0xFF);
                four[0] = (Byte)(ulongSrc & 0xFF);
            }
            catch (Exception ex) { }
            return BitConverter.ToSingle(four, 0);
        }
        /// <summary>
        /// Reinterprets all 64 bits as a double in the same byte order.
        /// </summary>
        private double UlongToDouble(UInt64 ulongSrc)
        {
            byte[] four = new byte[8];
            try
            {
                four[0] = (Byte)(ulongSrc & 0xFF);
                four[1] = (Byte)((ulongSrc >> 8) & 0xFF);
                four[2] = (Byte)((ulongSrc >> 16) & 0xFF);
                four[3] = (Byte)((ulongSrc >> 24) & 0xFF);
                four[4] = (Byte)((ulongSrc >> 32) & 0xFF);
                four[5] = (Byte)((ulongSrc >> 40) & 0xFF);
                four[6] = (Byte)((ulongSrc >> 48) & 0xFF);
                four[7] = (Byte)((ulongSrc >> 56) & 0xFF);
            }
            catch (Exception ex) { }
            return BitConverter.ToDouble(four, 0);
        }
        public void ConvertShowValue()
        {
            // Only lengths 1, 2 and 4 are packed, with word 0 lowest; with length 2 and words
            // {4464, 1} the value is 70000. Any other ObjLength keeps the previous ObjValue.
            switch (ObjLength)
            {
                case 1: ObjValue =   ObjValueChar[0]; break;
                case 2: ObjValue =   ObjValueChar[0]+ObjValueChar[1] * 65536ul; break;
                case 4: ObjValue =   ObjValueChar[0] + ObjValueChar[1] * 65536ul + ObjValueChar[2] * 65536ul * 65536ul + ObjValueChar[3] * 65536ul * 65536ul * 65536ul; break;
            }
            if (ObjType == "位")
            {
                if (ObjValue != 0) MonitValue = "ON";
                else MonitValue = "OFF";
            }
            else if (ObjType == "浮点")
            {
                MonitValue = UlongToFloat(ObjValue).ToString();
            }
            else if (ObjType == "双精度")
            {
                MonitValue = UlongToDouble(ObjValue).ToString();
            }
            else
            {
                string result = "0";
                // Through Int64, the base-2, 8 and 16 texts show the register pattern without sign
                // extension: a Word read as 65535 prints FFFF in hex, upper-cased below.
                Int64 resultint64 = (Int64)ObjValue;
                try
                {
                    // A ShowScale that matches no case leaves the text "0", and any exception is
                    // swallowed with the same fallback.
                    switch (ShowScale)
                    {
                        // Decimal restores the sign of the register width through ShiJinzhiConver,
                        // while 无符号 (unsigned) prints the raw value: 65535 in one word shows -1
                        // and 65535 respectively.
                        case "10进制": result = ShiJinzhiConver(); break;
                        case "2进制": result = Convert.ToString(resultint64,2); break;
                        case "16进制":
                            result = Convert.ToString(resultint64, 16);
                            result = result.ToUpper();break; 
                        case "8进制": result = Convert.ToString(resultint64, 8); break;
                        case "无符号": result = ObjValue.ToString(); break;
                    }
                }
                catch (Exception ex)
                { }
                MonitValue = result;
            }
        }
        //负数处理
        private string ShiJinzhiConver() {
            // Narrows the value to the signed type of ObjLength words; in the default unchecked
            // context the cast truncates, so 65535 at length 1 and 4294967295 at length 2 both
            // give -1, and other lengths print 0.
            Int64 a=0;
            switch (ObjLength)
            {
                case 1:  a = (Int16)ObjValue; break;
                case 2:  a = (Int32)ObjValue; break;
                case 4: a = (Int64)ObjValue; break;
            }
            return a.ToString();
        }
    }
}
