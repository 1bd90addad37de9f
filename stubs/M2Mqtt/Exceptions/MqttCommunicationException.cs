/*
 * Stand-in for the exceptions of the M2Mqtt client library: MqttCommunicationException is thrown
 * when the broker cannot be reached, a packet cannot be sent, or the broker does not answer in time.
 */
using System;

namespace uPLibrary.Networking.M2Mqtt.Exceptions
{
    public class MqttCommunicationException : Exception
    {
        public MqttCommunicationException(string message) : base(message)
        {
        }

        public MqttCommunicationException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
