using System.IO.Ports;

namespace Serial.Common
{
    /// <summary>
    /// Names the serial port the unit is on. The line settings are the unit's and are fixed here.
    /// </summary>
    public class SerialConfiguration
    {
        private const int BAUD_RATE = 115200;
        private const int READ_TIMEOUT = 2000;
        private const int WRITE_TIMEOUT = 2000;

        public SerialConfiguration(string portName)
        {
            PortName = portName;
        }

        public string PortName { get; private set; }

        /// <summary>
        /// Returns a new, closed port for this configuration.
        /// </summary>
        public SerialPortWrapper GetPort()
        {
            var port = new SerialPort(PortName, BAUD_RATE, Parity.None, 8, StopBits.One)
            {
                Handshake = Handshake.None,
                ReadTimeout = READ_TIMEOUT,
                WriteTimeout = WRITE_TIMEOUT
            };
            return new SerialPortWrapper(port);
        }
    }
}
