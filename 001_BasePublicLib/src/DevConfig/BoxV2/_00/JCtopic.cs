/*
 * Stores one topic row as plain text: a copy of the device link fields, followed by the object,
 * publish and trigger settings for that topic. Every getter returns an empty string for an unset
 * field, so nothing read from it is null. No value is parsed or range-checked here. Because the
 * device part repeats JCDevice field by field, a topic carries its own copy of the link, and
 * changing one record leaves the other unchanged.
 */
using System.Runtime;

namespace BasePublicLib.DevConfig.BoxV2._00
{
    public class JCtopic
    {
        #region 属性

        #region 设备部分
        /// <summary>
        /// Same fields and empty-string defaults as JCDevice, so values can be copied across one by
        /// one.
        /// </summary>
        private string _protocolfilename;
        public string ProtocolFileName
        {
            get { if (_protocolfilename == null) return ""; else return _protocolfilename; }
            set { _protocolfilename = value; }
        }

        private string _devicename;
        /// <summary>
        /// 设备名
        /// </summary>
        public string DeviceName
        {
            get { if (_devicename == null) return ""; else return _devicename; }
            set { _devicename = value; }
        }

        private string _protocol;
        /// <summary>
        /// 协议题
        /// </summary>
        public string Protocol
        {
            get { if (_protocol == null) return ""; else return _protocol; }
            set { _protocol = value; }
        }

        private string _devicestation;
        /// <summary>
        /// 设备站
        /// </summary>
        public string DeviceStation
        {
            get { if (_devicestation == null) return ""; else return _devicestation; }
            set { _devicestation = value; }
        }

        private string _net_ip;
        /// <summary>
        /// 设备IP
        /// </summary>
        public string Net_Ip
        {
            get { if (_net_ip == null) return ""; else return _net_ip; }
            set { _net_ip = value; }
        }

        private string _net_port;
        /// <summary>
        /// 端口
        /// </summary>
        public string Net_Port
        {
            get { if (_net_port == null) return ""; else return _net_port; }
            set { _net_port = value; }
        }

        private string _serialno;
        /// <summary>
        /// 串口号
        /// </summary>
        public string SerialNo
        {
            get { if (_serialno == null) return ""; else return _serialno; }
            set { _serialno = value; }
        }

        private string _linkflag;
        /// <summary>
        /// 联机模式
        /// </summary>
        public string LinkFlag
        {
            get { if (_linkflag == null) return ""; else return _linkflag; }
            set { _linkflag = value; }
        }

        private string _highandlow;
        /// <summary>
        /// 字节高低顺序
        /// </summary>
        public string HighAndLow
        {
            get { if (_highandlow == null) return ""; else return _highandlow; }
            set { _highandlow = value; }
        }
        #endregion

        #region topic

        /// <summary>
        /// Object identity is spread over ObjectID, ObjectNameID, ObjectName and ObjName. Each is
        /// stored on its own, and nothing here keeps them consistent.
        /// </summary>
        private string _objectid;
        public string ObjectID
        {
            get { if (_objectid == null) return ""; else return _objectid; }
            set { _objectid = value; }
        }

        private string _objectnameid;
        public string ObjectNameID
        {
            get { if (_objectnameid == null) return ""; else return _objectnameid; }
            set { _objectnameid = value; }
        }

        private string _objectname;
        public string ObjectName
        {
            get { if (_objectname == null) return ""; else return _objectname; }
            set { _objectname = value; }
        }

        private string _cmdtype;
        public string CmdType
        {
            get { if (_cmdtype == null) return ""; else return _cmdtype; }
            set { _cmdtype = value; }
        }

        private string _objname;
        public string ObjName
        {
            get { if (_objname == null) return ""; else return _objname; }
            set { _objname = value; }
        }

        /// <summary>
        /// In FMObject, a DataFormat of byte makes GetWriteChar split each word into bytes; here
        /// the text is only stored.
        /// </summary>
        private string _dataformat;
        public string DataFormat
        {
            get { if (_dataformat == null) return ""; else return _dataformat; }
            set { _dataformat = value; }
        }

        private string _deviceoffset;
        public string DeviceOffset
        {
            get { if (_deviceoffset == null) return ""; else return _deviceoffset; }
            set { _deviceoffset = value; }
        }

        /// <summary>
        /// ShowObjName and ShowOffset sit alongside ObjName and DeviceOffset as separate strings,
        /// so updating one pair leaves the other as it was.
        /// </summary>
        private string _showobjname;
        public string ShowObjName
        {
            get { if (_showobjname == null) return ""; else return _showobjname; }
            set { _showobjname = value; }
        }

        private string _showoffset;
        public string ShowOffset
        {
            get { if (_showoffset == null) return ""; else return _showoffset; }
            set { _showoffset = value; }
        }

        private string _num;
        public string Num
        {
            get { if (_num == null) return ""; else return _num; }
            set { _num = value; }
        }

        /// <summary>
        /// Kept as separate text fields from the device object and offset, and nothing in this
        /// class converts between them.
        /// </summary>
        private string _aboxobj;
        public string ABoxObj
        {
            get { if (_aboxobj == null) return ""; else return _aboxobj; }
            set { _aboxobj = value; }
        }

        private string _aboxoffset;
        public string ABoxOffset
        {
            get { if (_aboxoffset == null) return ""; else return _aboxoffset; }
            set { _aboxoffset = value; }
        }

        /// <summary>
        /// Type and length are text here, while FMObject holds its length as an int. An unset
        /// length reads as an empty string, which int.Parse rejects.
        /// </summary>
        private string _objecttype;
        public string ObjectType
        {
            get { if (_objecttype == null) return ""; else return _objecttype; }
            set { _objecttype = value; }
        }

        private string _objectlength;
        public string ObjectLength
        {
            get { if (_objectlength == null) return ""; else return _objectlength; }
            set { _objectlength = value; }
        }

        /// <summary>
        /// Publish and trigger mode are free text, and no allowed set is enforced.
        /// </summary>
        private string _publishmode;
        public string PublishMode
        {
            get { if (_publishmode == null) return ""; else return _publishmode; }
            set { _publishmode = value; }
        }

        private string _triggermode;
        public string Triggermode
        {
            get { if (_triggermode == null) return ""; else return _triggermode; }
            set { _triggermode = value; }
        }

        /// <summary>
        /// Interval and limits are text, so Minvalue and Maxvalue are never compared here, and a
        /// minimum above the maximum is stored as given.
        /// </summary>
        private string _intervaltime;
        public string Intervaltime
        {
            get { if (_intervaltime == null) return ""; else return _intervaltime; }
            set { _intervaltime = value; }
        }

        private string _minvalue;
        public string Minvalue
        {
            get { if (_minvalue == null) return ""; else return _minvalue; }
            set { _minvalue = value; }
        }

        private string _maxvalue;
        public string Maxvalue
        {
            get { if (_maxvalue == null) return ""; else return _maxvalue; }
            set { _maxvalue = value; }
        }

        private string _numtag;
        public string Numtag
        {
            get { if (_numtag == null) return ""; else return _numtag; }
            set { _numtag = value; }
        }

        /// <summary>
        /// A per-topic timestamp, separate from JCMQTT.Timestamp; both read as empty when unset.
        /// </summary>
        private string _timestamp;
        public string Timestamp
        {
            get { if (_timestamp == null) return ""; else return _timestamp; }
            set { _timestamp = value; }
        }

        private string _unit;
        public string Unit
        {
            get { if (_unit == null) return ""; else return _unit; }
            set { _unit = value; }
        }

        private string _identifier;
        /// <summary>
        /// Unlike AliTopic.Identifier, this getter returns an empty string rather than null when
        /// unset.
        /// </summary>
        public string Identifier
        {
            get { if (_identifier == null) return ""; else return _identifier; }
            set { _identifier = value; }
        }
        #endregion
        #endregion
    }
}
