/*
 * Describes one data point that is written to a PLC device, with every field kept as a string, and
 * derives three views from those strings. OrderIDLong converts the order ID to and from a number.
 * ShowOffsetNum strips any prefix up to the first dash from the display offset. ABoxEndAdder works
 * out the last address of the pass-through range from ABoxOffset, ObjNum and DataType. Parent
 * links the point back to the ComDevice that owns it.
 */
using System;
using System.Linq;

namespace BoxV2_02.Business.ConfigDoc.Config21
{
    public class WriteTopic
    {
        public ComDevice Parent;

        /// <summary>
        /// 消息编号
        /// </summary>
        private string _orderid;
        public string OrderID 
        {
            get
            {
                return _orderid;
            }
            set
            {
                _orderid = value;
            }
        }
        /// <summary>
        /// The getter throws FormatException or OverflowException when OrderID is not a
        /// non-negative integer, and returns 0 when OrderID is null. The setter stores whatever
        /// StringFormat.FormatNum09 produces from the value cast to long, so OrderID always holds
        /// the formatted text.
        /// </summary>
        public ulong OrderIDLong
        {
            get 
            {
                return Convert.ToUInt64(OrderID);
            }
            set 
            {
                OrderID = StringFormat.FormatNum09((long)value);
            }
        }

        /// <summary>
        /// 消息名称
        /// </summary>
        private string _ordername;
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

        /// <summary>
        /// 数据格式
        /// </summary>
        private string _dataformat;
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
        /// 设备对象名称
        /// </summary>
        private string _objname;
        public string ObjName 
        {
            get 
            {
                return _objname;
            }
            set 
            {
                _objname = value;
            }
        }

        /// <summary>
        /// 设备对象偏移地址
        /// </summary>
        private string _deviceoffset;
        public string DeviceOffset 
        {
            get 
            {
                return _deviceoffset;
            }
            set 
            {
                _deviceoffset = value;
            }
        }

        /// <summary>
        /// 设备对象数
        /// </summary>
        private string _objnum;
        public string ObjNum 
        {
            get 
            {
                return _objnum;
            }
            set 
            {
                _objnum = value;
            }
        }

        /// <summary>
        /// 数据类型
        /// </summary>
        private string _datatype;
        public string DataType 
        {
            get 
            {
                return _datatype;
            }
            set 
            {
                _datatype = value;
            }
        }

        /// <summary>
        /// 显示设备对象名称
        /// </summary>
        private string _showobjname;
        public string ShowObjName 
        {
            get 
            {
                return _showobjname;
            }
            set 
            {
                _showobjname = value;
            }
        }

        /// <summary>
        /// 数据对象偏移地址
        /// </summary>
        private string _showoffset;
        public string ShowOffset
        {
            get
            {
                return _showoffset;
            }
            set
            {
                _showoffset = value;
            }
        }
        public string ShowOffsetNum 
        {
            get 
            {
                // Only the text after the first dash is returned, so "D-100" gives "100" and
                // "D-1-2" gives "1-2". A value with no dash is returned whole. A null ShowOffset
                // throws NullReferenceException.
                if (ShowOffset.Contains("-"))
                {
                    return ShowOffset.Substring(ShowOffset.IndexOf("-") + 1);
                }
                else return ShowOffset;
            }
        }

        /// <summary>
        /// 透传A-Box对象名称
        /// </summary>
        private string _aboxobj;
        public string ABoxObj
        {
            get
            {
                return _aboxobj;
            }
            set
            {
                _aboxobj = value;
            }
        }

        /// <summary>
        /// 透传A-Box对象偏移地址
        /// </summary>
        private string _aboxoffset;
        public string ABoxOffset
        {
            get
            {
                return _aboxoffset;
            }
            set
            {
                _aboxoffset = value;
            }
        }

        /// <summary>
        /// 透传A-Box对象结束地址
        /// </summary>
        public string ABoxEndAdder 
        {
            get 
            {
                try
                {
                    // The end address is start + ObjNum * width - 1, where the width per object
                    // depends on DataType. For example, ABoxOffset "100", ObjNum "10" and DataType
                    // "6" give 100 + 40 - 1 = 139.
                    int start = Convert.ToInt32(ABoxOffset);
                    int addnum = 0;
                    switch (DataType)
                    {
                        // Types 0 to 3 and any unlisted type take one address per object. Types 4,
                        // 5 and 7 take two addresses per object, and types 6 and 8 take four.
                        case "0":
                        case "1":
                        case "2":
                        case "3":
                            addnum = Convert.ToInt32(ObjNum);
                            break;
                        case "4":
                            addnum = Convert.ToInt32(ObjNum) * 2;
                            break;
                        case "5":
                            addnum = Convert.ToInt32(ObjNum) * 2;
                            break;
                        case "6":
                            addnum = Convert.ToInt32(ObjNum) * 4;
                            break;
                        case "7":
                            addnum = Convert.ToInt32(ObjNum) * 2;
                            break;
                        case "8":
                            addnum = Convert.ToInt32(ObjNum) * 4;
                            break;
                        default:
                            addnum = Convert.ToInt32(ObjNum);
                            break;
                    }

                    // The -1 makes the end inclusive. An ObjNum of 0 therefore yields start - 1.
                    // Convert.ToInt32 turns a null ObjNum into 0, so a null ObjNum gives the same
                    // result.
                    int end = start + addnum - 1;

                    return end.ToString();
                }
                catch (Exception)
                {
                    // Any conversion failure, such as non-numeric text or an overflow, returns
                    // "0". This cannot be told apart from a real end address of 0.
                    return "0";
                }
            }
        }

        /// <summary>
        /// PLC通信周期，单位ms
        /// </summary>
        private string _timecycle;
        /// <summary>
        /// The cycle is kept as raw text in milliseconds and is not checked here. Whatever is
        /// stored is passed on unchanged.
        /// </summary>
        public string TimeCycle
        {
            get
            {
                return _timecycle;
            }
            set
            {
                _timecycle = value;
            }
        }
    }
}
