/*
 * Wraps one System.IO.Ports.SerialPort and passes reads, writes, buffer discards and the read
 * timeout straight through to it. The only state it adds is a disposed flag. That flag makes
 * IsOpen report false after Dispose, and Close acts only through IsOpen.
 */
using System;
using System.IO.Ports;

namespace Serial.Common
{
    /// <summary>
    /// Thin wrapper over SerialPort. Reads that do not complete in time throw
    /// System.TimeoutException. Close and Dispose may be called more than once.
    /// </summary>
    public class SerialPortWrapper : IDisposable
    {
        private readonly SerialPort _port;
        private bool _disposed;

        public SerialPortWrapper(SerialPort port)
        {
            _port = port;
        }

        public bool IsOpen
        {
            // The flag is tested first, so a disposed port gives false without the underlying port
            // being asked.
            get { return !_disposed && _port.IsOpen; }
        }

        public int ReadTimeout
        {
            get { return _port.ReadTimeout; }
            set { _port.ReadTimeout = value; }
        }

        public void Open()
        {
            _port.Open();
        }

        public void Close()
        {
            // Going through IsOpen makes Close do nothing on a port that was never opened, is
            // already closed or has been disposed.
            if (IsOpen)
            {
                _port.Close();
            }
        }

        public void DiscardInBuffer()
        {
            _port.DiscardInBuffer();
        }

        public void DiscardOutBuffer()
        {
            _port.DiscardOutBuffer();
        }

        public int ReadByte()
        {
            return _port.ReadByte();
        }

        public string ReadLine()
        {
            return _port.ReadLine();
        }

        public void WriteLine(string text)
        {
            _port.WriteLine(text);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            _port.Write(buffer, offset, count);
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                // The flag is set before the port is disposed, so a later call skips the port even
                // if this Dispose throws.
                _disposed = true;
                _port.Dispose();
            }
        }
    }
}
