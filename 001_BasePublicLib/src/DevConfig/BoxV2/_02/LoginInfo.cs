/*
 * Holds the gateway's login and cloud-service settings in memory and converts them to and from
 * sections of a JSON configuration tree. LoginInfo covers the dispatch, Frp and Mqtt server logins
 * plus a watchdog flag. MqttUser covers a service type, a mode code and two broker profiles kept
 * in PeltaroMode and ALiMode objects. Each class reads its section with LoadJsonInfo and writes
 * it back with SaveConfigInfo, which swaps a freshly built section from the private
 * CreatConfigJson into the parent property. Booleans are saved as the text bool.ToString gives, so
 * a saved file loads back unchanged.
 */
using Newtonsoft.Json.Linq;
using System;

namespace BasePublicLib.DevConfig.BoxV2._02
{
    /// <summary>
    /// Every setting is backed by a plain string field, so hosts and ports are kept exactly as the
    /// JSON text holds them, with no parsing or range check.
    /// </summary>
    public class LoginInfo
    {
        private string _dispatchhost;
        private string _dispatchport;
        private string _devicepassword;
        /// <summary>
        /// Read from and written to the MqttServer section, not a section of its own.
        /// </summary>
        private bool _iswatchdog;
        private string _frpserver;
        private string _frptoken;
        private string _mqtthost;
        private string _mqttport;
        private string _mqttusername;
        private string _mqttuserpwd;

        public string DispatchHost
        {
            get { return _dispatchhost; }
            set { _dispatchhost = value; }
        }

        public string DispatchPort
        {
            get { return _dispatchport; }
            set { _dispatchport = value; }
        }

        public string DevicePassword
        {
            get { return _devicepassword; }
            set { _devicepassword = value; }
        }

        public bool IsWatchDog
        {
            get { return _iswatchdog; }
            set { _iswatchdog = value; }
        }

        public string FrpServer
        {
            get { return _frpserver; }
            set { _frpserver = value; }
        }

        public string FrpToken
        {
            get { return _frptoken; }
            set { _frptoken = value; }
        }

        public string MqttHost
        {
            get { return _mqtthost; }
            set { _mqtthost = value; }
        }

        public string MqttPort
        {
            get { return _mqttport; }
            set { _mqttport = value; }
        }

        public string MqttUserName
        {
            get { return _mqttusername; }
            set { _mqttusername = value; }
        }

        public string MqttUserPwd
        {
            get { return _mqttuserpwd; }
            set { _mqttuserpwd = value; }
        }



        /// <summary>
        /// Expects DispatchServer, FrpServer and MqttServer objects with every key below. A missing
        /// section or key gives a null token, and the chained index or ToString then throws
        /// NullReferenceException. Fields assigned before that point keep their new values.
        /// </summary>
        public void LoadJsonInfo(JObject jsobj)
        {
            DispatchHost = jsobj["DispatchServer"]["DispatchServerName"].ToString();
            DispatchPort = jsobj["DispatchServer"]["DispatchPort"].ToString();
            DevicePassword = jsobj["DispatchServer"]["Password"].ToString();

            FrpServer = jsobj["FrpServer"]["ServerName"].ToString();
            FrpToken = jsobj["FrpServer"]["Token"].ToString();

            MqttHost = jsobj["MqttServer"]["HostName"].ToString();
            MqttPort = jsobj["MqttServer"]["Port"].ToString();
            MqttUserName = jsobj["MqttServer"]["UserName"].ToString();
            MqttUserPwd = jsobj["MqttServer"]["PassWord"].ToString();

            // Convert.ToBoolean accepts "True" or "false" in any letter case, which is the form
            // CreatConfigJson writes. Any other text, such as "1", throws FormatException.
            IsWatchDog = Convert.ToBoolean(jsobj["MqttServer"]["IsWatchDog"].ToString());
        }

        /// <summary>
        /// jsobj must be the value of a property in a larger tree. For a root object Parent is
        /// null, and the next line throws. The old object is emptied and the property then points
        /// at a new object, so the caller's jsobj ends up empty and out of the tree. Any keys
        /// beyond those CreatConfigJson writes are dropped.
        /// </summary>
        public void SaveConfigInfo(JObject jsobj)
        {
            JProperty root = jsobj.Parent as JProperty;
            (root.Value as JObject).RemoveAll();
            root.Value = CreatConfigJson();
        }
        /// <summary>
        /// Builds a detached object with DispatchServer, FrpServer and MqttServer in that order. It
        /// uses the same key names LoadJsonInfo reads, so a save followed by a load round-trips
        /// every field.
        /// </summary>
        private JObject CreatConfigJson()
        {
            JProperty DispatchServer = new JProperty("DispatchServerName", DispatchHost);
            // The local has the same name as the property, so this. is needed to read the property
            // rather than the JProperty being declared.
            JProperty DispatchPort = new JProperty("DispatchPort", this.DispatchPort);
            JProperty Password = new JProperty("Password", DevicePassword);

            JProperty ServerName = new JProperty("ServerName", FrpServer);
            JProperty Token = new JProperty("Token", FrpToken);

            JProperty HostName = new JProperty("HostName", MqttHost);
            JProperty Port = new JProperty("Port", MqttPort);
            JProperty UserName = new JProperty("UserName", MqttUserName);
            JProperty PassWord = new JProperty("PassWord", MqttUserPwd);
            // Stored as the text "True" or "False" rather than a JSON boolean, to match the string
            // parse at load. The local again hides the property, hence this.
            JProperty IsWatchDog = new JProperty("IsWatchDog", this.IsWatchDog.ToString());

            // Each section starts as an empty object and is filled with its key-value pairs below.
            JProperty DispatchServerInfo = new JProperty("DispatchServer", new JObject());
            JProperty FrpServerInfo = new JProperty("FrpServer", new JObject());
            JProperty MqttServerInfo = new JProperty("MqttServer", new JObject());

            JObject JsContent = new JObject();
            JsContent.Add(DispatchServerInfo);
            JsContent.Add(FrpServerInfo);
            JsContent.Add(MqttServerInfo);

            (DispatchServerInfo.Value as JObject).Add(DispatchServer);
            (DispatchServerInfo.Value as JObject).Add(DispatchPort);
            (DispatchServerInfo.Value as JObject).Add(Password);

            (FrpServerInfo.Value as JObject).Add(ServerName);
            (FrpServerInfo.Value as JObject).Add(Token);

            (MqttServerInfo.Value as JObject).Add(HostName);
            (MqttServerInfo.Value as JObject).Add(Port);
            (MqttServerInfo.Value as JObject).Add(UserName);
            (MqttServerInfo.Value as JObject).Add(PassWord);
            (MqttServerInfo.Value as JObject).Add(IsWatchDog);

            return JsContent;
        }
    }


    /// <summary>
    /// MqttMode is kept as text and is read only through the two flags below. A value other than
    /// "1", "2" or "3" turns both flags off.
    /// </summary>
    public class MqttUser
    {
        public string ServiceType { get; set; }

        public string MqttMode { get; set; }

        /// <summary>
        /// Example: MqttMode "3" turns on both MqttEnable and XNetEnable, "1" turns on only this
        /// one, and a null or empty mode turns on neither.
        /// </summary>
        public bool MqttEnable
        {
            get
            {
                if (MqttMode == "1"|| MqttMode == "3") return true;
                else return false;
            }
        }

        public bool XNetEnable
        {
            get
            {
                if (MqttMode == "2" || MqttMode == "3") return true;
                else return false;
            }
        }

        /// <summary>
        /// Both profiles are created with the instance so LoadJsonInfo can assign their properties
        /// without a null check. Both are always loaded and saved, whatever MqttMode selects.
        /// </summary>
        public PeltaroMode PeltaroMqtt = new PeltaroMode();
        public ALiMode ALiMqtt = new ALiMode();

        /// <summary>
        /// Needs ServiceMode, PeltaroMode and ALiMode objects with every key shown. As in
        /// LoginInfo, a missing one throws NullReferenceException part way through. ALiGPS must be
        /// "True" or "False" text, or Convert.ToBoolean throws FormatException.
        /// </summary>
        public void LoadJsonInfo(JObject jsobj)
        {
            ServiceType = jsobj["ServiceMode"]["ServiceType"].ToString();
            MqttMode = jsobj["ServiceMode"]["MqttMode"].ToString();

            PeltaroMqtt.HostName = jsobj["PeltaroMode"]["HostName"].ToString();
            PeltaroMqtt.Port = jsobj["PeltaroMode"]["Port"].ToString();
            PeltaroMqtt.ClientId = jsobj["PeltaroMode"]["ClientId"].ToString();
            PeltaroMqtt.UserName = jsobj["PeltaroMode"]["UserName"].ToString();
            PeltaroMqtt.PassWord = jsobj["PeltaroMode"]["PassWord"].ToString();
            PeltaroMqtt.KeepAlive = jsobj["PeltaroMode"]["KeepAlive"].ToString();
            PeltaroMqtt.QoS = jsobj["PeltaroMode"]["QoS"].ToString();

            ALiMqtt.HostName = jsobj["ALiMode"]["HostName"].ToString();
            ALiMqtt.Port = jsobj["ALiMode"]["Port"].ToString();
            ALiMqtt.ClientId = jsobj["ALiMode"]["ClientId"].ToString();
            ALiMqtt.UserName = jsobj["ALiMode"]["UserName"].ToString();
            ALiMqtt.PassWord = jsobj["ALiMode"]["PassWord"].ToString();
            ALiMqtt.KeepAlive = jsobj["ALiMode"]["KeepAlive"].ToString();
            ALiMqtt.QoS = jsobj["ALiMode"]["QoS"].ToString();
            ALiMqtt.RegionId = jsobj["ALiMode"]["RegionId"].ToString();
            ALiMqtt.ProductKey = jsobj["ALiMode"]["ProductKey"].ToString();
            ALiMqtt.ALiDeviceName = jsobj["ALiMode"]["ALiDeviceName"].ToString();
            ALiMqtt.DeviceSecret = jsobj["ALiMode"]["DeviceSecret"].ToString();
            ALiMqtt.ALiGPS = Convert.ToBoolean( jsobj["ALiMode"]["ALiGPS"].ToString());            
        }

        /// <summary>
        /// Same swap as in LoginInfo: jsobj must sit under a property, and afterwards it is emptied
        /// and replaced. Further edits need the section reread from the parent property.
        /// </summary>
        public void SaveConfigInfo(JObject jsobj)
        {
            JProperty root = jsobj.Parent as JProperty;
            (root.Value as JObject).RemoveAll();
            root.Value = CreatConfigJson();
        }
        /// <summary>
        /// Builds ServiceMode, PeltaroMode and ALiMode in that order, with the key names
        /// LoadJsonInfo reads. Both profiles reuse HostName, Port and the other shared names, which
        /// works because each sits in its own object.
        /// </summary>
        private JObject CreatConfigJson()
        {
            
            JProperty ServiceType= new JProperty("ServiceType", this.ServiceType);
            JProperty MqttMode = new JProperty("MqttMode", this.MqttMode);

            JProperty PeltaroHostName = new JProperty("HostName", PeltaroMqtt.HostName);
            JProperty PeltaroPort = new JProperty("Port", PeltaroMqtt.Port);
            JProperty PeltaroClientId = new JProperty("ClientId", PeltaroMqtt.ClientId);
            JProperty PeltaroUserName = new JProperty("UserName", PeltaroMqtt.UserName);
            JProperty PeltaroPassWord = new JProperty("PassWord", PeltaroMqtt.PassWord);
            JProperty PeltaroKeepAlive = new JProperty("KeepAlive", PeltaroMqtt.KeepAlive);
            JProperty PeltaroQoS = new JProperty("QoS", PeltaroMqtt.QoS);

            JProperty ALiHostName = new JProperty("HostName", ALiMqtt.HostName);
            JProperty ALiPort = new JProperty("Port", ALiMqtt.Port);
            JProperty ALiClientId = new JProperty("ClientId", ALiMqtt.ClientId);
            JProperty ALiUserName = new JProperty("UserName", ALiMqtt.UserName);
            JProperty ALiPassWord = new JProperty("PassWord", ALiMqtt.PassWord);
            JProperty ALiKeepAlive = new JProperty("KeepAlive", ALiMqtt.KeepAlive);
            JProperty ALiQoS = new JProperty("QoS", ALiMqtt.QoS);
            JProperty ALiRegionId = new JProperty("RegionId", ALiMqtt.RegionId);
            JProperty ALiProductKey = new JProperty("ProductKey", ALiMqtt.ProductKey);
            JProperty ALiALiDeviceName = new JProperty("ALiDeviceName", ALiMqtt.ALiDeviceName);
            JProperty ALiDeviceSecret = new JProperty("DeviceSecret", ALiMqtt.DeviceSecret);
            // Written as "True" or "False" text to match the Convert.ToBoolean parse at load.
            JProperty ALiGPS = new JProperty("ALiGPS", ALiMqtt.ALiGPS.ToString());

            JProperty ServiceInfo = new JProperty("ServiceMode", new JObject());
            JProperty PeltaroInfo = new JProperty("PeltaroMode", new JObject());
            JProperty ALiInfo = new JProperty("ALiMode", new JObject());

            (ServiceInfo.Value as JObject).Add(ServiceType);
            (ServiceInfo.Value as JObject).Add(MqttMode);

            (PeltaroInfo.Value as JObject).Add(PeltaroHostName);
            (PeltaroInfo.Value as JObject).Add(PeltaroPort);
            (PeltaroInfo.Value as JObject).Add(PeltaroClientId);
            (PeltaroInfo.Value as JObject).Add(PeltaroUserName);
            (PeltaroInfo.Value as JObject).Add(PeltaroPassWord);
            (PeltaroInfo.Value as JObject).Add(PeltaroKeepAlive);
            (PeltaroInfo.Value as JObject).Add(PeltaroQoS);


            (ALiInfo.Value as JObject).Add(ALiHostName);
            (ALiInfo.Value as JObject).Add(ALiPort);
            (ALiInfo.Value as JObject).Add(ALiClientId);
            (ALiInfo.Value as JObject).Add(ALiUserName);
            (ALiInfo.Value as JObject).Add(ALiPassWord);
            (ALiInfo.Value as JObject).Add(ALiKeepAlive);
            (ALiInfo.Value as JObject).Add(ALiQoS);
            (ALiInfo.Value as JObject).Add(ALiRegionId);
            (ALiInfo.Value as JObject).Add(ALiProductKey);
            (ALiInfo.Value as JObject).Add(ALiALiDeviceName);
            (ALiInfo.Value as JObject).Add(ALiDeviceSecret);
            (ALiInfo.Value as JObject).Add(ALiGPS);

            // The order of these Add calls sets the section order in the saved text.
            JObject JsContent = new JObject();
            JsContent.Add(ServiceInfo);
            JsContent.Add(PeltaroInfo);
            JsContent.Add(ALiInfo);
            return JsContent;
        }

    }

    /// <summary>
    /// Broker profile stored under the PeltaroMode key. Every value, including Port, KeepAlive and
    /// QoS, is kept as raw text and passes through load and save unchanged.
    /// </summary>
    public class PeltaroMode
    {
        private string _hostname;
        private string _port;
        private string _clientid;
        private string _username;
        private string _password;
        private string _keepalive;
        private string _qos;

        public string HostName
        {
            get { return _hostname; }
            set { _hostname = value; }
        }

        public string Port
        {
            get { return _port; }
            set { _port = value; }
        }

        public string ClientId
        {
            get { return _clientid; }
            set { _clientid = value; }
        }

        public string UserName
        {
            get { return _username; }
            set { _username = value; }
        }

        public string PassWord
        {
            get { return _password; }
            set { _password = value; }
        }

        public string KeepAlive
        {
            get { return _keepalive; }
            set { _keepalive = value; }
        }

        public string QoS
        {
            get { return _qos; }
            set { _qos = value; }
        }
    }

    /// <summary>
    /// Adds RegionId, ProductKey, ALiDeviceName, DeviceSecret and the ALiGPS flag to the same seven
    /// text settings. ALiGPS is the only non-text field and is saved as "True" or "False".
    /// </summary>
    public class ALiMode
    {
        private string _hostname;
        private string _port;
        private string _clientid;
        private string _username;
        private string _password;
        private string _keepalive;
        private string _qos;
        private string _regionid;
        private string _productkey;
        private string _alidevicename;
        private string _devicesecret;
        private bool _aligps;

        public string HostName
        {
            get { return _hostname; }
            set { _hostname = value; }
        }

        public string Port
        {
            get { return _port; }
            set { _port = value; }
        }

        public string ClientId
        {
            get { return _clientid; }
            set { _clientid = value; }
        }

        public string UserName
        {
            get { return _username; }
            set { _username = value; }
        }

        public string PassWord
        {
            get { return _password; }
            set { _password = value; }
        }

        public string KeepAlive
        {
            get { return _keepalive; }
            set { _keepalive = value; }
        }

        public string QoS
        {
            get { return _qos; }
            set { _qos = value; }
        }

        public string RegionId
        {
            get { return _regionid; }
            set { _regionid = value; }
        }

        public string ProductKey
        {
            get { return _productkey; }
            set { _productkey = value; }
        }

        public string ALiDeviceName
        {
            get { return _alidevicename; }
            set { _alidevicename = value; }
        }

        public string DeviceSecret
        {
            get { return _devicesecret; }
            set { _devicesecret = value; }
        }

        public bool ALiGPS
        {
            get { return _aligps; }
            set { _aligps = value; }
        }
    }
}
