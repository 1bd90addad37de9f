/*
 * Stores one device link as plain text fields. Every getter turns an unset value into an empty
 * string, so readers, and any serializer reading the getters, never see null.
 */
namespace BasePublicLib.DevConfig.BoxV2._00
{
    public class JCDevice
    {
        #region 属性
        /// <summary>
        /// The field stays null until assigned and only the getter substitutes the empty string, so
        /// a later null assignment reads as empty again.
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

        /// <summary>
        /// Address and port are kept as text without format checks, so an invalid IP or port number
        /// is stored exactly as given.
        /// </summary>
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

        /// <summary>
        /// Link mode is a string, with no check on its allowed values.
        /// </summary>
        private string _linkflag;
        /// <summary>
        /// 联机模式
        /// </summary>
        public string LinkFlag
        {
            get { if (_linkflag == null) return ""; else return _linkflag; }
            set { _linkflag = value; }
        }

        /// <summary>
        /// Byte order is stored as free text; nothing in this class applies it to register values.
        /// </summary>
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
    }
}
