/*
 * Holds one command of a ComDevice, reached through Parent, with its device object, its MQTT data
 * type and count, its gateway address, its publishing settings and the Ali* identifiers. Many
 * string getters turn null into "" or "-", so callers get empty text rather than null. NumABox
 * derives the gateway register count from ObjFormat together with MqttType and MqttNum.
 * ABoxStartAdder and ABoxEndAdder turn that count and ABoxOffset into an inclusive address range.
 */
using System;
using System.Linq;

namespace BasePublicLib.DevConfig.BoxV2._02
{
    public class ComTopic
    {
        public ComDevice Parent;
        /// <summary>
        /// A null command id or name reads as "" without being stored. ObjName, ObjFormat,
        /// ObjOffset, ShowObj and the AliType, AliTypeID and AliItemID getters instead store "" on
        /// first read.
        /// </summary>
        public string CmdID
        {
             get { return _cmdid ?? ""; }
            set { _cmdid = value; }
        }
		public string CmdName
		{
			get { return _cmdame??""; }
            set { _cmdame = value; }
		}
		/// <summary>
		/// Only the exact text "RW" is kept; any other value is stored as "RO".
		/// </summary>
		public string CmdType
		{
			get { return _cmdType; }
            set {
                if(value=="RW")
                {
                    _cmdType = "RW";
                }
                else
                    _cmdType = "RO";
            }
		}
		public string ObjName
		{
			get { if (_objName == null) _objName = ""; return _objName; }
			set { _objName = value; }
		}
		public string ObjFormat
		{
			get { if (_objFormat == null) _objFormat = ""; return _objFormat; }
			set { _objFormat = value; }
		}
		public string ObjOffset
		{
			get { if (_objoffset == null) _objoffset = ""; return _objoffset; }
			set { _objoffset = value; }
		}
        /// <summary>
        /// Counts gateway registers from the object format and the MQTT type, after dropping a "[]"
        /// from the type ("INT16U[]" acts as "INT16U"). Per item, BYTE takes 1, 2, 4 or 8 for 8-,
        /// 16-, 32- and 64-bit types. WORD takes half of that, and DWORD takes 2 for 32-bit and 4
        /// for 64-bit types. BIT returns MqttNum unchanged. Type names are matched
        /// case-sensitively, so "float" does not match "Float".
        /// </summary>
        public int NumABox
        {
            get
            {
                try
                {
                    int num = Convert.ToInt32(MqttNum);
                    string type = ObjFormat.ToUpper();
                    string mqtype = MqttType.Replace("[]", "");
                    if (type == "BIT")
                        return num;
                    if (type == "BYTE")
                    {
                        if (mqtype == "INT8U" || mqtype == "INT8S")
                            return num;
                       else if (mqtype == "INT16U" || mqtype == "INT16S")
                            return num *2 ;
                        else if (mqtype == "INT32U" || mqtype == "INT32S" || mqtype== "Float")
                            return num *4 ;
                        else if (mqtype == "INT64S" || mqtype == "Double")
                            return num *8;
                        else if (mqtype.Contains("Char["))
                        {
                            // A Char[n] type gives its length n regardless of MqttNum, e.g.
                            // "Char[10]" gives 10.
                            return Convert.ToInt32(mqtype.Replace("Char[", "").Replace("]", ""));
                        }
                           
                    }
                    else if (type == "WORD")
                    {
                        if ( mqtype == "INT16U" || mqtype == "INT16S")
                            return num;
                        else if (mqtype == "INT32U" || mqtype == "INT32S" || mqtype == "Float")
                            return num * 2;
                        else if (mqtype == "INT64S" || mqtype == "Double")
                            return num * 4;
                        else if (mqtype.Contains("Char["))
                        {
                            int len = Convert.ToInt32(mqtype.Replace("Char[", "").Replace("]", ""));
                            // Rounds the character count up to pairs: "Char[5]" gives (5+1)/2 = 3.
                            return (len+1)/2;
                        }

                    }
                    else if (type == "DWORD")
                    {
                        if (mqtype == "INT32U" || mqtype == "INT32S" || mqtype == "Float")
                            return num * 2;
                        else if (mqtype == "INT64S" || mqtype == "Double")
                            return num * 4;
                        else if (mqtype.Contains("Char["))
                        {
                            int len = Convert.ToInt32(mqtype.Replace("Char[", "").Replace("]", ""));
                            // Rounds the character count up to groups of four and counts two
                            // registers per group: "Char[5]" gives ((5+3)/4)*2 = 4.
                            return ((len + 3) / 4)*2;
                        }
                    }

                }
                catch
                {

                }
                // Reached when a combination is not listed, such as WORD with an 8-bit type or
                // DWORD with INT16U. It is also reached when parsing failed, because the empty
                // catch above lets control fall through to here.
                throw new Exception(MLanguage.Switch("计算ABox对象数量失败","Failed to calculate the number of ABox objects"));
            }
        }
        /// <summary>
        /// Returns the text before the first hyphen of ShowObj, e.g. "D-100" gives "D", while
        /// ShowOffsetNum returns "100". Without a hyphen this gives "" and ShowOffsetNum gives the
        /// whole text.
        /// </summary>
        public string ShowObjName
		{
			get {
                if(ShowObj!=null&&ShowObj.Contains("-"))
                {
                    string[] strs = ShowObj.Split(new char[] { '-' });
                    return strs[0];
                }
                else
                    return "";
            }
		}
        public string ShowObj
        {
            get { if (_showOffset == null) _showOffset = ""; return _showOffset; }
            set { _showOffset = (value); }
        }
        public string ShowOffsetNum
		{
			get { 
                if(ShowObj.Contains("-"))
                {
                    return ShowObj.Substring(ShowObj.IndexOf("-")+1);
                }
                else
                    return ShowObj;
            }
		}
		public string ABoxObj
		{
			get { return _aBoxObj; }
			set { _aBoxObj = value; }
		}
		public string ABoxOffset
		{
			get { return _aBoxOffset; }
			set { _aBoxOffset = value; }
		}
        /// <summary>
        /// Parses ABoxOffset as the first gateway address; a non-numeric offset throws with the
        /// start-address message.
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
        /// Inclusive last address. With ABoxOffset "200", ObjFormat "WORD", MqttType "Float" and
        /// MqttNum "3", NumABox is 6 and the range is 200 to 205.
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
        public string MqttType
		{
			get { return _mqttype; }
			set { _mqttype = value; }
		}
		public string MqttNum
		{
			get { return _mqttnum; }
			set { _mqttnum = value; }
		}
		public string PublishMode
		{
			get { return _publishmode; }
			set { _publishmode = value; }
		}
		public string Triggermode
		{
			get { return _triggermode; }
			set { _triggermode = value; }
		}
		/// <summary>
		/// Text that parses to an int from 1 to 65535 is kept as given; a number outside that range
		/// is stored as "1".
		/// </summary>
		public string Intervaltime
		{
			get { return _Intervaltime; }
			set { 
                
                try
                {
                    int time = Convert.ToInt32(value);
                    if (time >= 1 && time <= 65535)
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
                    _Intervaltime = "5";
                }

            }
		}
		public string Minvalue
		{
            get {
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
			set { _minvalue = value; }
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
			set { _maxvalue = value; }
		}
		public string SizeRelation
		{
			get { return _sizerelation; }
			set { _sizerelation = value; }
		}
        public bool IsCache
        {
            get { return _iscache; }
            set { _iscache = value; }
        }
        /// <summary>
        /// A null note reads as "-", and the setter stores empty or whitespace-only text as "-"
        /// too.
        /// </summary>
        public string Note
		{
			get { if (_note == null)_note = "-"; return _note; }
			set {
                if (value.Trim().Length < 1)
                {
                    _note = "-";
                }
                else
                    _note = value;
            }
		}

		public string ALiID
		{
			get { return _aliid??""; }
			set { _aliid = value; }
		}
		public string AliType
		{
			get { if (_alitype == null)_alitype = ""; return _alitype; }
			set { _alitype = value; }
		}
        public string AliTypeID
        {
            get { if (_alitypeid == null) _alitypeid = ""; return _alitypeid; }
            set { _alitypeid = value; }
        }
        public string AliItemID
        {
            get { if (_aliitemid == null) _aliitemid = ""; return _aliitemid; }
            set { _aliitemid = value; }
        }


        /// <summary>
        /// Backing fields; _showOffset backs ShowObj and _cmdame backs CmdName.
        /// </summary>
        private string _cmdid;
        private string _cmdame;
        private string _cmdType;
        private string _objName;
        private string _objFormat;
        private string _objoffset;
        private string _showOffset;
        private string _aBoxObj;
        private string _aBoxOffset;
        private string _mqttype;
        private string _mqttnum;
        private string _publishmode;
        private string _triggermode;
        private string _Intervaltime;
        private string _minvalue;
        private string _maxvalue;
        private string _sizerelation;

        private bool _iscache;
        private string _note;//注释

        private string _aliid;
        private string _alitype;
        private string _alitypeid;
        private string _aliitemid;


    }
}
