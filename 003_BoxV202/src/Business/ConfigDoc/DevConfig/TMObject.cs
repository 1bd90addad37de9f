/*
 * Holds one monitored point and turns its raw readings into display text. A caller sets ObjType
 * and DataFormat, fills ObjValueChar with words or bytes lowest first, then calls
 * ConvertShowValue. ObjLength decides how many elements are joined into the 64-bit ObjValue, and
 * ObjType decides how that value is masked, cast and formatted into MonitValue. Only MonitValue
 * raises PropertyChanged, so a bound view refreshes only when the shown text really changes.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace BoxV2_02.Business.ConfigDoc.DevConfig
{
    public class TMObject : INotifyPropertyChanged
    {
        private string _ordername;
        private string _devname;
        private string _objaddre;
        private string _objtype;
        private string _aboxaddre;
        private string _monitvalue;
        private string _aboxobjtype;
        private int _objoffaddr;
        private string _dataformat;
        private int _objlength;
        private ushort[] _objvaluechar;
        /// <summary>
        /// Joined raw reading, filled by ConvertShowValue; it is 64 bits wide so every listed type
        /// fits without loss.
        /// </summary>
        private ulong _objvalue;
        public string WriteValue;

        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Copies the event into a local before testing it, so a handler removed by another thread
        /// between the null check and the call cannot cause a null reference.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            {
                var handlers = PropertyChanged;
                if (handlers != null)
                    handlers(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        /// <summary>
        /// Stores the new value and raises PropertyChanged only when it differs by object Equals;
        /// for strings this compares content, so polling the same reading twice raises no event.
        /// </summary>
        private void UpdateProperty<T>(ref T properValue, T newValue, [CallerMemberName] string propertyName = "")
        {
            if (Equals(properValue, newValue))
                return;
            properValue = newValue;
            OnPropertyChanged(propertyName);
        }

        public string OrderName
        {
            get
            {
                return _ordername;
            }
            set
            {
                _ordername = value;
            }
        }

        public string DevName
        {
            get
            {
                return _devname;
            }
            set
            {
                _devname = value;
            }
        }

        public string ObjAddre
        {
            get
            {
                return _objaddre;
            }
            set
            {
                _objaddre = value;
            }
        }

        public string ObjType
        {
            get
            {
                return _objtype;
            }
            set
            {
                _objtype = value;
            }
        }

        /// <summary>
        /// Built on each read from AboxObjType followed by the decimal offset, e.g. "M" and 5 give
        /// "M5"; there is no setter.
        /// </summary>
        public string AboxAddre
        {
            get
            {
                return (this.AboxObjType + this.ObjOffAddr.ToString());
            }
        }

        public string MonitValue
        {
            get
            {
                return _monitvalue;
            }
            set
            {
                this.UpdateProperty<string>(ref _monitvalue, value, "MonitValue");
             
            }
        }

        public string AboxObjType
        {
            get
            {
                return _aboxobjtype;
            }
            set
            {
                _aboxobjtype = value;
            }
        }

        public int ObjOffAddr
        {
            get
            {
                return _objoffaddr;
            }
            set
            {
                _objoffaddr = value;
            }
        }

        public string DataFormat
        {
            get
            {
                return _dataformat;

            }
            set
            {
                _dataformat = value;
            }
        }


   
        /// <summary>
        /// Counts bytes when DataFormat is "byte" and 16-bit words otherwise, so a float needs 4
        /// bytes or 2 words. Both DataFormat and ObjType must be non-null, since ToLower is called
        /// on them. An ObjType outside the lists falls back to the stored value.
        /// </summary>
        public int ObjLength
        {
            get
            {
                if (DataFormat.ToLower() == "byte")
                {
                    switch (ObjType.ToLower())
                    {
                        case "bit":
                            return 1;
                        case "byte":
                            return 1;
                        case "short":
                            return 2;
                        case "ushort":
                            return 2;
                        case "string":
                            return 2;
                        case "long":
                            return 4;
                        case "ulong":
                            return 4;
                        case "longlong":
                            return 8;
                        case "float":
                            return 4;
                        case "double":
                            return 8;
                    }
                }
                else
                {
                    switch (ObjType.ToLower())
                    {
                        case "bit":
                            return 1;
                        case "byte":
                            return 1;
                        case "short":
                            return 1;
                        case "ushort":
                            return 1;
                        case "string":
                            return 1;
                        case "long":
                            return 2;
                        case "ulong":
                            return 2;
                        case "longlong":
                            return 4;
                        case "float":
                            return 2;
                        case "double":
                            return 4;
                    }
                }
                return _objlength;
            }
           
            set
            {
                _objlength = value;
            }
        }

        /// <summary>
        /// Created lazily with 8 elements, the most ObjLength asks for with the listed types, so
        /// ConvertShowValue can index it before any reading arrives. An array set from outside must
        /// hold at least ObjLength elements.
        /// </summary>
        public ushort[] ObjValueChar
        {
            get
            {
                if (_objvaluechar == null)
                {
                    _objvaluechar = new ushort[8];

                }
                return _objvaluechar;
            }
            set
            {
                _objvaluechar = value;
            }
        }

        public ulong ObjValue
        {
            get
            {
                return _objvalue;
            }
            set
            {
                _objvalue = value;
            }
        }

        /// <summary>
        /// Call after ObjValueChar holds a fresh reading; the first switch builds ObjValue, the
        /// second formats it.
        /// </summary>
        public void ConvertShowValue()
        {

            switch (ObjLength)
            {
                case 1:
                    ObjValue = ObjValueChar[0];
                    break;
                // Low element first: in byte format [0xFE, 0xFF] gives 0xFFFE, in word format
                // [0x1234, 0xABCD] gives 0xABCD1234.
                case 2:

                    if (DataFormat.ToLower() == "byte")
                        ObjValue = ObjValueChar[0] + ObjValueChar[1] * 256ul;
                    else
                        ObjValue = ObjValueChar[0] + ObjValueChar[1] * 65536ul;
                    break;
                // Four bytes give 32 bits; four words give the full 64 bits, each word weighted by
                // a further 65536.
                case 4:


                    if (DataFormat.ToLower() == "byte")
                        ObjValue = ObjValueChar[0] + ObjValueChar[1] * 256ul + ObjValueChar[2] * 65536ul + ObjValueChar[3] * 16777216ul;
                    else
                        ObjValue = ObjValueChar[0] + ObjValueChar[1] * 65536ul + ObjValueChar[2] * 4294967296ul + ObjValueChar[3] * 281474976710656ul;
                    break;
                case 8:


                    // Split into two sums of four bytes each; the listed types reach 8 only in
                    // byte format, so the weights here are always powers of 256.
                    ulong lowHalf = ObjValueChar[0] + ObjValueChar[1] * 256ul + ObjValueChar[2] * 65536ul + ObjValueChar[3] * 16777216ul;
                    ulong highHalf = ObjValueChar[4] * 4294967296ul + ObjValueChar[5] * 1099511627776ul + ObjValueChar[6] * 281474976710656ul + ObjValueChar[7] * 72057594037927936ul;

                    ObjValue = lowHalf + highHalf;
                    break;
            }


            // Masks keep only the low bits the type owns, and the signed casts reinterpret the top
            // bit, e.g. "long" with 0xABCD1234 shows -1412623820. Types without a case, such as
            // "string", leave MonitValue unchanged.
            switch (ObjType.ToLower())
            {
                case "bit":
                    // Any non-zero value counts as ON, not just 1.
                    if (ObjValue == 0)
                        MonitValue = "OFF";
                    else
                        MonitValue = "ON";

                    break;
                case "byte":
                    MonitValue = (ObjValue & 0xff).ToString();
                    break;
                case "short":
                    MonitValue = ((short)(ObjValue & 0xffff)).ToString();
                    break;
                case "ushort":
                    MonitValue = ((ushort)(ObjValue & 0xffff)).ToString();
                    break;
                case "long":
                    MonitValue = ((Int32)(ObjValue & 0xffffffff)).ToString();

                    break;
                case "ulong":
                    MonitValue = ((UInt32)(ObjValue & 0xffffffff)).ToString();
                    break;
                case "longlong":
                    MonitValue = ((Int64)(ObjValue)).ToString();
                    break;
                // Word format [0x0000, 0x3F80] gives 0x3F800000, which shows as 1.
                case "float":
                    MonitValue = UlongToFloat(ObjValue).ToString();
                    break;
                case "double":
                    MonitValue = UlongToDouble(ObjValue).ToString();
                    break;
            }
        }

        public ushort[] ObjWriteChar
        {
            get { return GetWriteChar(); }

        }

        private ushort[] GetWriteChar()
        {
            return null;
        }



        /// <summary>
        /// Writes the low four bytes least significant first, then reads them with BitConverter,
        /// which follows the machine's byte order; on little-endian machines, as Windows on x86 is,
        /// this reinterprets the bit pattern as an IEEE 754 single rather than converting the
        /// number.
        /// </summary>
        private float UlongToFloat(ulong ulongSrc)
        {
            byte[] buf = new byte[4];
            try
            {
                buf[3] = (byte)((ulongSrc >> 24) & 0xFF);
                buf[2] = (byte)((ulongSrc >> 16) & 0xFF);
                buf[1] = (byte)((ulongSrc >> 8) & 0xFF);
                buf[0] = (byte)(ulongSrc & 0xFF);
            }
            catch
            {


            }
            return (System.BitConverter.ToSingle(buf, 0));

        }

        /// <summary>
        /// Same reinterpretation over all eight bytes, giving an IEEE 754 double; used for double
        /// readings of 8 bytes or 4 words.
        /// </summary>
        private double UlongToDouble(ulong ulongSrc)
        {
            byte[] buf = new byte[8];
            try
            {
              
                buf[0] = (byte)(ulongSrc & 0xFF);
                buf[1] = (byte)((ulongSrc >> 8) & 0xFF);
                buf[2] = (byte)((ulongSrc >> 16) & 0xFF);
                buf[3] = (byte)((ulongSrc >> 24) & 0xFF);
                buf[4] = (byte)((ulongSrc >> 32) & 0xFF);
                buf[5] = (byte)((ulongSrc >> 40) & 0xFF);
                buf[6] = (byte)((ulongSrc >> 48) & 0xFF);
                buf[7] = (byte)((ulongSrc >> 56) & 0xFF);
            }
            catch
            {


            }
            return (System.BitConverter.ToDouble(buf, 0));
        }



        private string ShiJinzhiConver()
        {
            long nvalue = 0;
            switch (ObjLength)
            {
                case 1:
                    nvalue = (Int16)ObjValue;
                    break;
                case 2:
                    nvalue = (Int32)ObjValue;
                    break;
                case 4:
                    nvalue = (Int64)ObjValue;
                    break;
            }
            return nvalue.ToString();
        }

    }


}
