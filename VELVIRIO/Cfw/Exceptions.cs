/*
 * Defines a two-level exception hierarchy for firmware handling: InvalidFirmwareException derives
 * from FirmwareException, which derives from Exception, so a single catch of FirmwareException
 * also handles the invalid case.
 */
namespace VELVIRIO.Cfw
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class FirmwareException : Exception
    {
        public FirmwareException() { }
        public FirmwareException(string message) : base(message) { }
        public FirmwareException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Protected constructor used when deserializing; it passes the stored data straight to
        /// Exception, and subclasses chain to it the same way.
        /// </summary>
        protected FirmwareException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class InvalidFirmwareException : FirmwareException
    {
        public InvalidFirmwareException() { }
        public InvalidFirmwareException(string message) : base(message) { }
        public InvalidFirmwareException(string message, Exception inner) : base(message, inner) { }
        protected InvalidFirmwareException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
