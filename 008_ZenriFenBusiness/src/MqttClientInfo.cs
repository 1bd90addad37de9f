using uPLibrary.Networking.M2Mqtt;

namespace ZenriFen.Business
{
    public class MqttClientInfo
    {
        public string ServerAddr { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public MqttClient ClientObj { get; set; }
    }
}
