/*
 * One MQTT connection to the data server, as the device link, the file transfer and the device
 * info readers hold it: the client, and its release.
 */
using System;
using uPLibrary.Networking.M2Mqtt;

namespace BoxUser.Business
{
    public class MqttComObj : IDisposable
    {
        /// <summary>
        /// The connected client; the owner creates and connects it.
        /// </summary>
        public MqttClient Client { get; set; }

        /// <summary>
        /// Disconnects the client; errors of an already broken link are ignored.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (Client != null && Client.IsConnected) Client.Disconnect();
            }
            catch (Exception) { }
        }
    }
}
