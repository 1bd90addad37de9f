/*
 * Holds the MQTT client of the device link, so that the file transfer publishes on the same
 * connection that DevComm opened and subscribed.
 */
using uPLibrary.Networking.M2Mqtt;

namespace BoxV2_02_Aiot.Business
{
    public class MqttComObj
    {
        public MqttClient Client { get; set; }

        public void Dispose()
        {
            try
            {
                if (Client != null && Client.IsConnected) Client.Disconnect();
            }
            catch { }
        }
    }
}
