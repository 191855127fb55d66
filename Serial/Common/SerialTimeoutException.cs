/*
 * Same shape as SerialCommunicationException, but it derives from Exception rather than from that
 * class, so each can be caught on its own.
 */
using System;

namespace Serial.Common
{
    [Serializable]
    public class SerialTimeoutException : Exception
    {
        public SerialTimeoutException() { }
        public SerialTimeoutException(string message) : base(message) { }
        public SerialTimeoutException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Restores the message and inner exception when the exception is deserialized.
        /// </summary>
        protected SerialTimeoutException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
