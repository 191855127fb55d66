namespace Serial.Common
{
    /// <summary>
    /// Sends commands to a device and reads its replies. Failures are reported as
    /// SerialTimeoutException or SerialCommunicationException.
    /// </summary>
    public interface ISerialCommunication
    {
        void SendCommand(byte[] command);

        /// <summary>
        /// Reads one reply up to its terminator, without the terminator.
        /// </summary>
        byte[] ReceiveResponse();

        /// <summary>
        /// Reads a reply of the given length.
        /// </summary>
        byte[] ReceiveResponse(int length);
    }
}
