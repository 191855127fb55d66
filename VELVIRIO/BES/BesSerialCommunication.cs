using System;
using System.Collections.Generic;
using Serial.Common;

namespace VELVIRIO.BES
{
    /// <summary>
    /// The unit's link over a serial port. Replies are read byte by byte from the port, so
    /// nothing is held back from other readers of the same port.
    /// </summary>
    public class BesSerialCommunication : ISerialCommunication
    {
        private readonly SerialPortWrapper _port;

        public BesSerialCommunication(SerialPortWrapper port)
        {
            _port = port;
        }

        /// <summary>
        /// Opens the port and drops stale bytes. Returns false with the reason when it cannot.
        /// </summary>
        public bool Open(out string errorMessage)
        {
            errorMessage = null;
            try
            {
                if (!_port.IsOpen)
                {
                    _port.Open();
                }
                _port.DiscardInBuffer();
                _port.DiscardOutBuffer();
                return true;
            }
            catch (Exception exception)
            {
                errorMessage = exception.Message;
                return false;
            }
        }

        public void Close()
        {
            _port.Close();
        }

        public void SendCommand(byte[] command)
        {
            try
            {
                _port.Write(command, 0, command.Length);
            }
            catch (TimeoutException exception)
            {
                throw new SerialTimeoutException("Timeout sending command", exception);
            }
            catch (Exception exception)
            {
                throw new SerialCommunicationException(exception.Message, exception);
            }
        }

        /// <summary>
        /// Reads up to CR LF and returns the bytes before it.
        /// </summary>
        public byte[] ReceiveResponse()
        {
            var response = new List<byte>();
            while (response.Count < 2 || response[response.Count - 2] != 0x0D || response[response.Count - 1] != 0x0A)
            {
                response.Add(ReadByte());
            }
            response.RemoveRange(response.Count - 2, 2);
            return response.ToArray();
        }

        public byte[] ReceiveResponse(int length)
        {
            var response = new byte[length];
            for (var i = 0; i < length; i++)
            {
                response[i] = ReadByte();
            }
            return response;
        }

        private byte ReadByte()
        {
            try
            {
                var data = _port.ReadByte();
                if (data < 0)
                {
                    throw new SerialCommunicationException("Port closed");
                }
                return (byte)data;
            }
            catch (TimeoutException exception)
            {
                throw new SerialTimeoutException("Timeout waiting for the device", exception);
            }
            catch (SerialCommunicationException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SerialCommunicationException(exception.Message, exception);
            }
        }
    }
}
