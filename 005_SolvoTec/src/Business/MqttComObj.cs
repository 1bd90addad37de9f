/*
 * Holds the broker client of the device link; FileTransfer publishes through the same client.
 */
using uPLibrary.Networking.M2Mqtt;

namespace SolvoTec.Business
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
            Client = null;
        }
    }
}
