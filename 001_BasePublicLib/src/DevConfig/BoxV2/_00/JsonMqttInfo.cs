/*
 * Mirrors the nested layout of the MQTT JSON configuration, so Newtonsoft.Json can map each nested
 * class onto the matching JSON object. Object-valued properties create their child on first read,
 * so a chain such as MQTT.ServiceSet.ALiMqttServiceInfo never meets null. String properties return
 * a default when unset without storing it, so callers and any serializer reading through the
 * getters both see that default. The device and topic lists are typed as object and keep whatever
 * JSON value was read or assigned.
 */
using System.Collections.Generic;

namespace BasePublicLib.DevConfig.BoxV2._00
{
    public class JsonMqttInfo
    {
        private JCMQTT _mqtt;
        public JCMQTT MQTT
        {
            // Assigning null resets the section, so the next read builds a fresh, empty one.
            get { if (_mqtt == null) { _mqtt = new JCMQTT(); } return _mqtt; }
            set { _mqtt = value; }
        }


        public class JCMQTT
        {
            #region 属性
            private string _timestamp;
            public string Timestamp
            {
                get { if (_timestamp == null) return ""; else return _timestamp; }
                set { _timestamp = value; }
            }

            private JCServiceSet _serviceset;
            public JCServiceSet ServiceSet
            {
                get { if (_serviceset == null) _serviceset = new JCServiceSet(); return _serviceset; }
                set { _serviceset = value; }
            }

            private JCDataMonit _datamonit;
            public JCDataMonit DataMonit
            {
                get { if (_datamonit == null) _datamonit = new JCDataMonit(); return _datamonit; }
                set { _datamonit = value; }
            }

            private JCAliDevModel _alidevmodel;
            public JCAliDevModel AliDevModel
            {
                get { if (_alidevmodel == null) _alidevmodel = new JCAliDevModel(); return _alidevmodel; }
                set { _alidevmodel = value; }
            }
            #endregion

            /// <summary>
            /// Connection settings. Every value, including port, keep-alive and QoS, is kept as a
            /// string, and nothing here checks its format.
            /// </summary>
            public class JCServiceSet
            {
                #region 属性
                private string _servicetype;
                public string ServiceType
                {
                    // An unset value reads as "0" while the field itself stays null.
                    get { if (_servicetype == null) return "0"; else return _servicetype; }
                    set { _servicetype = value; }
                }

                private string _hostname;
                public string hostname
                {
                    // Unset host, user and password fall back to fixed defaults. These defaults
                    // are also what a serializer writes out if it reads the getters before
                    // anything is assigned.
                    get { if (_hostname == null) return "mqtt.example"; else return _hostname; }
                    set { _hostname = value; }
                }

                private string _clientld;
                public string clientld
                {
                    get { if (_clientld == null) return ""; else return _clientld; }
                    set { _clientld = value; }
                }

                private string _keepalive;
                public string keepalive
                {
                    // An empty string assigned here is kept as it is; only null yields the
                    // default.
                    get { if (_keepalive == null) return "60"; else return _keepalive; }
                    set { _keepalive = value; }
                }

                private string _qos;
                public string QoS
                {
                    get { if (_qos == null) return "2"; else return _qos; }
                    set { _qos = value; }
                }

                private string _cloudmode;
                public string CloudMode
                {
                    get { if (_cloudmode == null) return "1"; else return _cloudmode; }
                    set { _cloudmode = value; }
                }

                private string _portnumber;
                public string portnumber
                {
                    get { if (_portnumber == null) return "1883"; else return _portnumber; }
                    set { _portnumber = value; }
                }

                private string _user;
                public string user
                {
                    get { if (_user == null) return "admin"; else return _user; }
                    set { _user = value; }
                }

                private string _passwd;
                public string passwd
                {
                    get { if (_passwd == null) return "admin"; else return _passwd; }
                    set { _passwd = value; }
                }

                private string _mqttenable;
                public string MqttEnable
                {
                    // The enable flag is text, not a bool; when unset it reads as the upper-case
                    // text FALSE.
                    get { if (_mqttenable == null) return "FALSE"; else return _mqttenable; }
                    set { _mqttenable = value; }
                }

                private JCALiMqttServiceInfo _alimqttserviceinfo;
                public JCALiMqttServiceInfo ALiMqttServiceInfo
                {
                    get { if (_alimqttserviceinfo == null) _alimqttserviceinfo = new JCALiMqttServiceInfo(); return _alimqttserviceinfo; }
                    set { _alimqttserviceinfo = value; }
                }
                #endregion

                /// <summary>
                /// Cloud device credentials. Every field reads as an empty string when unset except
                /// ALiGPS, which returns null.
                /// </summary>
                public class JCALiMqttServiceInfo
                {
                    #region 属性
                    private string _regionid;
                    public string RegionId
                    {
                        get { if (_regionid == null) return ""; else return _regionid; }
                        set { _regionid = value; }
                    }

                    private string _productkey;
                    public string ProductKey
                    {
                        get { if (_productkey == null) return ""; else return _productkey; }
                        set { _productkey = value; }
                    }

                    private string _alidevicename;
                    public string ALiDeviceName
                    {
                        get { if (_alidevicename == null) return ""; else return _alidevicename; }
                        set { _alidevicename = value; }
                    }

                    private string _devicesecret;
                    public string DeviceSecret
                    {
                        get { if (_devicesecret == null) return ""; else return _devicesecret; }
                        set { _devicesecret = value; }
                    }

                    private string _aligps;
                    public string ALiGPS
                    {
                        get { return _aligps; }
                        set { _aligps = value; }
                    }
                    #endregion
                }
            }

            /// <summary>
            /// Groups the device list and the topic list; both children are created on first read.
            /// </summary>
            public class JCDataMonit
            {
                #region 属性
                private JCDeviceList _devicelist;
                public JCDeviceList DeviceList
                {
                    get { if (_devicelist == null) _devicelist = new JCDeviceList(); return _devicelist; }
                    set { _devicelist = value; }
                }

                private JCtopicList _topiclist;
                public JCtopicList topicList
                {
                    get { if (_topiclist == null) _topiclist = new JCtopicList(); return _topiclist; }
                    set { _topiclist = value; }
                }
                #endregion

                public class JCDeviceList
                {
                    #region 属性
                    /// <summary>
                    /// Typed as object, so it accepts any JSON value. Newtonsoft.Json fills such a
                    /// member with a JToken such as a JObject or JArray, with no typed items.
                    /// </summary>
                    private object _device;
                    public object Device
                    {
                        get { return _device; }
                        set { _device = value; }
                    }
                    #endregion
                }

                public class JCtopicList
                {
                    #region 属性
                    /// <summary>
                    /// Counts are stored as text and read as empty strings when unset. Nothing here
                    /// keeps them in step with the topic content.
                    /// </summary>
                    private string _objnum;
                    public string objnum
                    {
                        get { if (_objnum == null) return ""; else return _objnum; }
                        set { _objnum = value; }
                    }

                    private string _topicnum;
                    public string topicnum
                    {
                        get { if (_topicnum == null) return ""; else return _topicnum; }
                        set { _topicnum = value; }
                    }

                    /// <summary>
                    /// An auto-property with no default, so it reads null until set; like Device,
                    /// it holds whatever JSON value was read.
                    /// </summary>
                    public object topic { get; set; }
                    #endregion
                }
            }

            public class JCAliDevModel
            {
                #region 属性
                private JCpropertyList _propertylist;
                public JCpropertyList propertyList
                {
                    get { if (_propertylist == null) _propertylist = new JCpropertyList(); return _propertylist; }
                    set { _propertylist = value; }
                }
                #endregion
                public class JCpropertyList
                {
                    #region 属性
                    /// <summary>
                    /// Unlike the other members, this list is not created on read, so properties
                    /// returns null until a list is assigned.
                    /// </summary>
                    private List<JCproperties> _properties;

                    public List<JCproperties> properties
                    {
                        get { return _properties; }
                        set { _properties = value; }
                    }
                    #endregion

                    public class JCproperties
                    {
                        #region 属性
                        private string _identifier;
                        public string identifier
                        {
                            get { if (_identifier == null) return ""; else return _identifier; }
                            set { _identifier = value; }
                        }

                        private JCtype _datatype;
                        public JCtype dataType
                        {
                            // Created on first read, so dataType.type works on a fresh property
                            // and gives an empty string.
                            get { if (_datatype == null) _datatype = new JCtype(); return _datatype; }
                            set { _datatype = value; }
                        }

                        private string _name;
                        public string name
                        {
                            get { if (_name == null) return ""; else return _name; }
                            set { _name = value; }
                        }

                        private string _accessmode;
                        public string accessMode
                        {
                            get { if (_accessmode == null) return ""; else return _accessmode; }
                            // Stored without the r/rw check that AliTopic.AccessMode applies.
                            set { _accessmode = value; }
                        }
                        #endregion
                        public class JCtype
                        {
                            #region 属性
                            private string _type;

                            public string type
                            {
                                get { if (_type == null) return ""; else return _type; }
                                set { _type = value; }
                            }
                            #endregion
                        }



                    }
                }
            }
        }
    }
}
