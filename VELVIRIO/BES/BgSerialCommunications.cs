using System;
using System.Collections.Generic;
using System.Diagnostics;
using Serial.Common;

namespace VELVIRIO.BES
{
    /// <summary>
    /// Reads the Bluetooth module's free-form answers while the unit passes data through.
    /// </summary>
    public class BgSerialCommunications : ISerialCommunication
    {
        /// <summary>
        /// The module has finished answering once no byte came for this long.
        /// </summary>
        private const int QUIET_TIME = 500;

        private readonly SerialPortWrapper _port;
        private readonly TimeSpan _timeout;
        private readonly BesSerialCommunication _communication;

        public BgSerialCommunications(SerialPortWrapper port, TimeSpan timeout)
        {
            _port = port;
            _timeout = timeout;
            _communication = new BesSerialCommunication(port);
        }

        public void SendCommand(byte[] command)
        {
            _communication.SendCommand(command);
        }

        public byte[] ReceiveResponse()
        {
            return _communication.ReceiveResponse();
        }

        /// <summary>
        /// A negative length reads what the module sends until it falls quiet, waiting at most
        /// the timeout given to the constructor.
        /// </summary>
        public byte[] ReceiveResponse(int length)
        {
            if (length >= 0)
            {
                return _communication.ReceiveResponse(length);
            }

            var response = new List<byte>();
            var readTimeout = _port.ReadTimeout;
            var watch = Stopwatch.StartNew();
            try
            {
                _port.ReadTimeout = QUIET_TIME;
                while (watch.Elapsed < _timeout)
                {
                    response.Add((byte)_port.ReadByte());
                }
            }
            catch (TimeoutException)
            {
            }
            catch (Exception exception)
            {
                throw new SerialCommunicationException(exception.Message, exception);
            }
            finally
            {
                _port.ReadTimeout = readTimeout;
            }
            return response.ToArray();
        }
    }
}
