/*
 * Holds one configured data point: where it sits on a device, where it is mapped in the gateway
 * (ABoxOffset) and how it is published. Most properties only hold strings. Several setters and
 * getters replace out-of-range or unparsable text with fixed defaults, so reading a property can
 * change the stored value. NumABox turns Num and DataFormat into a register count, and
 * ABoxStartAdder and ABoxEndAdder turn that count and ABoxOffset into an inclusive address range.
 * CompareTo orders points by that start address, so lists of points can be sorted into gateway
 * order.
 */
using System;
using System.Linq;

namespace BoxV2_02.Business.ConfigDoc.DevConfig
{
    public class MTopic: IComparable<MTopic>
    {
        /// <summary>
        /// A null other sorts before this point. Otherwise points are ordered by ABoxStartAdder
        /// alone, so two points with the same start compare equal. A non-numeric ABoxOffset on
        /// either side makes the comparison throw, which aborts a sort.
        /// </summary>
        public int CompareTo(MTopic other)
        {
            if(other==null)
            {
                return 1;
            }
            return ABoxStartAdder.CompareTo(other.ABoxStartAdder);
        }

        /// <summary>
        /// Write-only. It splits a combined name at its first underscore, so "Pump1_Speed_Set"
        /// gives DeviceName "Pump1" and ObjectName "Speed_Set". A name without an underscore leaves
        /// both unchanged.
        /// </summary>
        public string CmdName
        {
            set
            {
                if(value.Contains("_"))
                {
                    DeviceName = value.Substring(0,value.IndexOf("_"));
                    ObjectName = value.Substring(value.IndexOf("_")+1);
                }
            }
        }

        public string DeviceName
        {
            get
            {
                return _deviceName;
            }

            set
            {
                _deviceName = value;
            }
        }
        public string Protocol
        {
            get
            {
                return _protocol;
            }

            set
            {
                _protocol = value;
            }
        }
        public string ProtocolFileName
        {
            get
            {
                return _ptolfilename;
            }

            set
            {
                _ptolfilename = value;
            }
        }
        /// <summary>
        /// Reading a null station stores and returns "1". NetIP and NetPort below do the same with
        /// "0", so these three getters never return null.
        /// </summary>
        public string DeviceStation
        {
            get
            {
                if(_deviceStation==null)
                {
                    _deviceStation = "1";
                }
                return _deviceStation;
            }

            set
            {
                _deviceStation = value;
            }
        }
        public string NetIP
        {
            get
            {
                if(_netIP==null)
                {
                    _netIP = "0";
                }
                return _netIP;
            }

            set
            {
                _netIP = value;
            }
        }
        public string NetPort
        {
            get
            {
                if (_netPort == null)
                {
                    _netPort = "0";
                }
                return _netPort;
            }

            set
            {
                _netPort = value;
            }
        }

        public string SerialNo
        {
            get
            {
                return _serialNo;
            }

            set
            {
                _serialNo = value;
            }
        }
        public string LinkFlag
        {
            get
            {
                return _linkFlag;
            }

            set
            {
                _linkFlag = value;
            }
        }

        /// <summary>
        /// Parses LinkFlag as an int. Text that does not parse gives 0 instead of an exception, and
        /// a null LinkFlag also gives 0 because Convert.ToInt32 maps null to zero.
        /// </summary>
        public int LinkFlagInt
        {
            get
            {
                try
                {
                    return Convert.ToInt32(LinkFlag);
                }
                catch (Exception)
                {

                    return 0;
                }
            }
            
        }
        /// <summary>
        /// Only "1" to "4" are kept. The setter replaces any other value with "1", and the getter
        /// also fills a never-set field with "1".
        /// </summary>
        public string HighAndLow
        {
            get
            {
                if(_highandlow==null)
                {
                    _highandlow = "1";
                }
                return _highandlow;
            }

            set
            {
                if(value!="1"&&value!="2"&&value!="3"&&value!="4")
                {
                    _highandlow = "1";
                }
                else
                {
                    _highandlow = value;
                }
                
            }
        }

        public string ObjectID
        {
            get
            {
                return _objectid;
            }

            set
            {
                _objectid = value;
            }
        }
        public string ObjectName
        {
            get
            {
                return _objectName;
            }

            set
            {
                _objectName = value;
            }
        }
        /// <summary>
        /// Joins the two halves produced by CmdName with a hyphen, e.g. DeviceName "Pump1" and
        /// ObjectName "Speed" give "Pump1-Speed".
        /// </summary>
        public string ObjectNameID
        {
            get
            {
                return DeviceName + "-" + ObjectName;
            }
        }
        /// <summary>
        /// Only the exact text "RW" is kept; everything else, including "rw", is stored as "RO".
        /// </summary>
        public string CmdType
        {
            get
            {
                return _cmdType;
            }

            set
            {
                if (value == "RW")
                {
                    _cmdType = "RW";
                }
                else
                    _cmdType = "RO";
            }
        }
        public string DataFormat
        {
            get
            {
                return _dataFormat;
            }

            set
            {
                _dataFormat = value;
            }
        }

        public string ObjName
        {
            get
            {
                return _objName;
            }

            set
            {
                _objName = value;
            }
        }
        public string DeviceOffset
        {
            get
            {
                return _deviceOffset;
            }

            set
            {
                _deviceOffset = value;
            }
        }
        public string Num
        {
            get
            {
                return _num;
            }

            set
            {
                _num = value;
            }
        }
        /// <summary>
        /// Counts the gateway registers this point occupies. BIT, BYTE and WORD use one per item
        /// and DWORD uses two, so Num "3" with DataFormat "dword" gives 6, because the format is
        /// compared in upper case. Every failure leaves through the catch below with the same
        /// "failed to calculate" exception: Num not numeric, DataFormat null, or a format that is
        /// not listed.
        /// </summary>
        public int NumABox
        {
            get
            {
                try
                {
                    int num = Convert.ToInt32(Num);
                    switch (DataFormat.ToUpper())
                    {
                        case "BIT":
                            return num;
                        case "BYTE":
                            return num;
                        case "WORD":
                            return num;
                        case "DWORD":
                            return num * 2;
                        default:
                            throw new Exception(MLanguage.Switch("计算ABox对象数量没有满足条件的PLC对象类型","Calculating the number of ABox objects does not satisfy the criteria for PLC object types."));
                    }

                }
                catch
                {
                    throw new Exception(MLanguage.Switch("计算ABox对象数量失败","Failed to calculate the number of ABox objects"));
                }
            }
        }
        public string ShowObjName
        {
            get
            {
                return _ShowObjName;
            }

            set
            {
                _ShowObjName = value;
            }
        }
        public string ShowOffset
        {
            get
            {
                return _ShowOffset;
            }

            set
            {
                _ShowOffset = value;
            }
        }
        /// <summary>
        /// Returns the text after the first hyphen of ShowOffset, e.g. "D-100" gives "100" and
        /// "A-B-C" gives "B-C". Without a hyphen the whole value is returned.
        /// </summary>
        public string ShowOffsetNum
        {
            get
            {
                if(ShowOffset.Contains("-"))
                {
                    return ShowOffset.Substring(ShowOffset.IndexOf("-")+1);
                }
                else
                    return ShowOffset;
            }
        }
        public string ABoxObj
        {
            get
            {
                return _aBoxObj;
            }

            set
            {
                _aBoxObj = value;
            }
        }

        public string ABoxOffset
        {
            get
            {
                return _aBoxOffset;
            }

            set
            {
                _aBoxOffset = value;
            }
        }

        /// <summary>
        /// Parses ABoxOffset as the first gateway address of the point, and a null offset parses as
        /// 0. Text that does not parse becomes an exception, which also makes CompareTo throw.
        /// </summary>
        public int ABoxStartAdder
        {
            get
            {
                try
                {
                    
                    return Convert.ToInt32(ABoxOffset);
                }
                catch
                {
                    throw new Exception(MLanguage.Switch("计算ABox对象起始偏移地址失败","Failed to compute the start offset address of ABox object"));
                }
            }
        }
        /// <summary>
        /// Inclusive last address, computed as start plus NumABox minus one. With ABoxOffset "100"
        /// and a DWORD point of Num "3", NumABox is 6 and the range is 100 to 105, so the next free
        /// address is 106. A failure in either part is reported with the end-address message.
        /// </summary>
        public int ABoxEndAdder
        {
            get
            {
                try
                {
                    return Convert.ToInt32(ABoxOffset) + NumABox-1;
                }
                catch
                {
                    throw new Exception(MLanguage.Switch("计算ABox对象结束偏移地址失败","Failed to compute the end offset address of ABox object"));
                }
            }
        }


        public string ObjectType
        {
            get
            {
                return _objectType;
            }

            set
            {
                _objectType = value;
            }
        }

        /// <summary>
        /// Values 0 to 16 pass through; anything outside that range or not numeric reads as 8. The
        /// setter stores the number as text, so the value is checked again on the next read:
        /// setting 20 reads back as 8.
        /// </summary>
        public int ObjectTypeInt
        {
            get
            {
                try
                {
                    int objtype = Convert.ToInt32(ObjectType);
                    if(objtype>=0 && objtype <= 16)
                    {
                        return objtype;
                    }
                    else
                    {
                        return 8;
                    }
                }
                catch
                {
                    return 8;
                }
            }

            set
            {
                ObjectType = value.ToString();
            }
        }
        public string ObjectLength
        {
            get
            {
                return _objectLength;
            }

            set
            {
                _objectLength = value;
            }
        }

        public string PublishMode
        {
            get
            {
                return _publishmode;
            }

            set
            {
                _publishmode = value;
            }
        }
        public string Triggermode
        {
            get
            {
                return _triggermode;
            }

            set
            {
                _triggermode = value;
            }
        }

        /// <summary>
        /// Keeps the text only when it parses to an int from 1 to 65535. Out-of-range or unparsable
        /// input, and null, which parses as 0, are stored as "1".
        /// </summary>
        public string Intervaltime
        {
            get
            {
                return _Intervaltime;
            }

            set
            {
                try
                {
                    int time = Convert.ToInt32(value);
                    if(time>=1&&time<=65535)
                    {
                        _Intervaltime = value;
                    }
                    else
                    {
                        _Intervaltime = "1";
                    }
                }
                catch
                {
                    _Intervaltime = "1";
                }
                
            }
        }

        public string Minvalue
        {
            get
            {
                try
                {
                    Convert.ToDouble(_minvalue);
                }
                catch
                {
                    _minvalue = "0";
                }
                return _minvalue;
            }

            set
            {
                _minvalue = value;
            }
        }

        public string Maxvalue
        {
            get
            {
                try
                {
                    Convert.ToDouble(_maxvalue);
                }
                catch
                {
                    _maxvalue = "0";
                }
                return _maxvalue;
            }

            set
            {
                _maxvalue = value;
            }
        }

        public string Numtag
        {
            get
            {
                return _numtag;
            }

            set
            {
                _numtag = value;
            }
        }

        /// <summary>
        /// Only the exact text "TRUE" is kept; "true" or any other value is stored as "FALSE".
        /// </summary>
        public string Timestamp
        {
            get
            {
                return _timestamp;
            }

            set
            {
                if(value=="TRUE")
                {
                    _timestamp = "TRUE";
                }
                else
                {
                    _timestamp = "FALSE";
                }
            }
        }

        /// <summary>
        /// Empty or whitespace-only text is stored as "-", so a blank unit is never kept.
        /// </summary>
        public string Unit
        {
            get
            {
                return _unit;
            }

            set
            {
                if (value.Trim().Length < 1)
                {
                    _unit = "-";
                }
                else
                    _unit = value;
            }
        }
        public string Identifier
        {
            get
            {
                return _identifier;
            }

            set
            {
                _identifier = value;
            }
        }


        /// <summary>
        /// Device connection settings; several are given defaults by their getters on first read
        /// rather than here.
        /// </summary>
        private string _deviceName;
        private string _protocol;
        private string _ptolfilename;
        private string _deviceStation;
        private string _netIP;
        private string _netPort;
        private string _serialNo;
        private string _linkFlag;
        private string _highandlow;

        private string _objectid;
        private string _objectName;
        private string _cmdType;//读－RO－Read Only  读写-RW-Read Write
        private string _dataFormat;
       
        /// <summary>
        /// Device-side address of the point; _num also feeds NumABox.
        /// </summary>
        private string _objName;
        private string _deviceOffset;
        private string _num;

        private string _ShowObjName;
        private string _ShowOffset;

        /// <summary>
        /// Gateway-side address; _aBoxOffset is the text parsed by ABoxStartAdder and ABoxEndAdder.
        /// </summary>
        private string _aBoxObj;
        private string _aBoxOffset;

        private string _objectType;
        private string _objectLength;
        
        /// <summary>
        /// Publishing settings; _Intervaltime, _minvalue and _maxvalue are normalised through their
        /// properties.
        /// </summary>
        private string _publishmode;
        private string _triggermode;
        private string _Intervaltime;
        private string _minvalue;
        private string _maxvalue;
        private string _numtag;
        private string _timestamp;
        private string _unit;
        private string _identifier;// 标识符
    }
}
