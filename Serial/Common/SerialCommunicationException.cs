/*
 * Exception type that carries only a message and an optional inner exception; it derives straight
 * from Exception, so catch blocks can pick it out by type.
 */
using System;

namespace Serial.Common
{
    [Serializable]
    public class SerialCommunicationException : Exception
    {
        public SerialCommunicationException() { }
        public SerialCommunicationException(string message) : base(message) { }
        public SerialCommunicationException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Lets runtime serialization rebuild the exception from stored data, which goes with the
        /// Serializable attribute.
        /// </summary>
        protected SerialCommunicationException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
