using System;
using Serial.Common;

namespace VELVIRIO.Bootloader
{
    /// <summary>
    /// Implementation of the ATMega Bootloader protocol
    /// </summary>
    public class BootloaderProtocol : IBootloaderProtocol
    {
        private readonly ISerialCommunication _serial;

        /// <summary>
        /// Initializes a new instance of the <see cref="BootloaderProtocol"/> class.
        /// </summary>
        /// <param name="serialCommunication">The ISerialCommunication interface.</param>
        /// <exception cref="System.ArgumentNullException">When serialCommunication is null</exception>
        public BootloaderProtocol(ISerialCommunication serialCommunication)
        {
            if (serialCommunication == null)
                throw new ArgumentNullException("serialCommunication");

            _serial = serialCommunication;
        }

        private ushort SwapEndian(ushort value)
        {
            // Swaps the two bytes of a 16-bit value, e.g. 0x1234 becomes 0x3412. BitConverter uses
            // host byte order, which on little-endian .NET hosts puts the low byte first, while
            // the bootloader exchanges 16-bit values high byte first.
            return (ushort)(((0xFF & value) << 8) | ((0xFF00 & value) >> 8));
        }

        /// <summary>
        /// Erases the entire flash
        /// </summary>
        /// <exception cref="SerialCommunicationException">Invalid Response</exception>
        public void EraseFlash()
        {
            var cmd = CreateCommand((byte)'e');
            _serial.SendCommand(cmd);
            // The one-byte acknowledgement is read but not checked, yet it must be consumed so it
            // is not mistaken for part of the next reply.
            _serial.ReceiveResponse(1);
        }

        /// <summary>
        /// Gets the block size.
        /// </summary>
        /// <returns>The flash read/write block size</returns>
        /// <exception cref="SerialCommunicationException">Invalid Response</exception>
        public int GetBlockSize()
        {
            var cmd = CreateCommand((byte)'b');
            _serial.SendCommand(cmd);
            var response = _serial.ReceiveResponse(3);
            // Only the first byte is checked; a reply not starting with 'Y' means the device is
            // not answering as a bootloader.
            if (response[0] != 'Y')
            {
                throw new SerialCommunicationException("Unable to switch to bootloader");
            }

            // The size bytes follow the 'Y' at index 1 and 2, high byte first; bytes 0x00 0x80
            // give 128 after the swap.
            var size = SwapEndian(BitConverter.ToUInt16(response, 1));
            return size;
        }

        /// <summary>
        /// Sets the block address.
        /// </summary>
        /// <param name="address">The block address.</param>
        /// <exception cref="SerialCommunicationException">Invalid Response</exception>
        public void SetAddress(ushort address)
        {
            // Sent high byte first, so address 0x0102 goes out as 0x01 0x02.
            var value = BitConverter.GetBytes(SwapEndian(address));
            var cmd = CreateCommand((byte)'A', value);
            _serial.SendCommand(cmd);
            _serial.ReceiveResponse(1);
        }

        /// <summary>
        /// Turns automatic address increment ON.
        /// </summary>
        /// <exception cref="SerialCommunicationException">Invalid Response</exception>
        public void AutoIncrementAddress()
        {
            var cmd = CreateCommand((byte)'a');
            _serial.SendCommand(cmd);
            _serial.ReceiveResponse(1);
        }

        /// <summary>
        /// Exits the bootloader.
        /// </summary>
        /// <exception cref="SerialCommunicationException">Invalid Response</exception>
        public void ExitBootloader()
        {
            var cmd = CreateCommand((byte)'E');
            _serial.SendCommand(cmd);
            _serial.ReceiveResponse(1);
        }

        /// <summary>
        /// Writes the data to flash.
        /// </summary>
        /// <param name="data">The data to write to flash.</param>
        /// <exception cref="SerialCommunicationException">Invalid Response</exception>
        public void BlockFlashLoad(byte[] data)
        {
            // Throws NullReferenceException when data is null, before any byte is sent.
            BlockFlashLoad(data, 0, data.Length);
        }

        /// <summary>
        /// Writes data to flash.
        /// </summary>
        /// <param name="data">The data to write to flash.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="length">The length.</param>
        /// <exception cref="SerialCommunicationException">Invalid Response</exception>
        public void BlockFlashLoad(byte[] data, int offset, int length)
        {
            // Length is cast to ushort, so values above 65535 wrap and no longer match the payload
            // copied below.
            var cmdLength = BitConverter.GetBytes(SwapEndian((ushort)length)); 
            // Layout after the command byte: two length bytes, one memory-type byte, then the
            // payload, so payload starts at index 3.
            var args = new byte[cmdLength.Length + 1 + length];
            Buffer.BlockCopy(cmdLength, 0, args, 0, cmdLength.Length); // length
            // Index 2 relies on the length field being exactly two bytes, which holds because
            // GetBytes of a ushort returns two bytes.
            args[2] = (byte)'F'; // memory type; F = flash, E = eeprom

            // Throws if offset plus length runs past the end of data.
            Buffer.BlockCopy(data, offset, args, 3, length);

            var cmd = CreateCommand((byte)'B', args);
            _serial.SendCommand(cmd);
            _serial.ReceiveResponse(1);
        }

        /// <summary>
        /// Reads data from flash.
        /// </summary>
        /// <param name="length">The length.</param>
        /// <returns></returns>
        /// <exception cref="SerialCommunicationException">Invalid Response</exception>
        public byte[] BlockFlashRead(int length)
        {
            var cmdLength = BitConverter.GetBytes(SwapEndian((ushort)length));
            var args = new byte[cmdLength.Length + 1];
            Buffer.BlockCopy(cmdLength, 0, args, 0, cmdLength.Length); // length
            args[2] = (byte)'F'; // memory type; F = flash, E = eeprom

            var cmd = CreateCommand((byte)'g', args);
            _serial.SendCommand(cmd);
            // The reply is the raw flash contents with no status byte, so exactly length bytes are
            // expected.
            var response = _serial.ReceiveResponse(length);
            return response;
        }

        /// <summary>
        /// Gets the signature.
        /// The last character indicates the uC family
        /// 5 = 328
        /// 6 = 644
        /// </summary>
        /// <returns></returns>
        /// <exception cref="SerialCommunicationException">Invalid Response</exception>
        public byte[] ReadSignature()
        {
            var cmd = CreateCommand((byte)'s');
            _serial.SendCommand(cmd);
            return _serial.ReceiveResponse(3);
        }

        public void SetLed(BootloaderLed led)
        {
            // The enum's byte value is sent as the single argument.
            var cmd = CreateCommand((byte) 'X', (byte) led);
            _serial.SendCommand(cmd);
            _serial.ReceiveResponse(1);
        }

        /// <summary>
        /// Creates a bootloader command to send.
        /// </summary>
        /// <param name="command">The command code.</param>
        /// <param name="args">The args.</param>
        /// <returns>
        /// A byte array containing the command 
        /// </returns>
        private byte[] CreateCommand(byte command, params byte[] args)
        {
            // With no args the command is the single code byte.
            var data = new byte[1 + args.Length];
            data[0] = command;
            Buffer.BlockCopy(args, 0, data, 1, args.Length);
            return data;
        }
    }
}
