/*
 * Holds one MQTT client of the device link and the MQTT info reader; Dispose disconnects it.
 */
using System;

namespace BoxUser.Business
{
    public class MqttComObj : IDisposable
    {
        public uPLibrary.Networking.M2Mqtt.MqttClient Client { get; set; }

        public void Dispose()
        {
            try
            {
                if (Client != null && Client.IsConnected)
                {
                    Client.Disconnect();
                }
            }
            catch
            {
            }
            Client = null;
        }
    }
}
