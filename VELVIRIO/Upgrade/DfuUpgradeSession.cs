/*
 * Upgrades the module firmware in one blocking call. It takes the image from the package's "dsp"
 * entry or from a file, opens a fresh port from the configuration and switches the unit with
 * BesProtocol. It then sends a "DFU <length>" line and the image in blocks, resets the module
 * through DfuProtocol and calls ExitSpecialMode. Progress runs from 0 to 90 during the upload,
 * then goes to 95 and 100. The finally block closes and disposes the port and calls completed,
 * which reports success exactly when no message was set.
 */
using System;
using System.IO;
using System.Text;
using Serial.Common;
using VELVIRIO.BES;
using VELVIRIO.Cfw;

namespace VELVIRIO.Upgrade
{
    /// <summary>
    /// Upgrades the Bluetooth module's firmware through the unit.
    /// </summary>
    public class DfuUpgradeSession
    {
        private const string DSP_SIGNATURE = "dsp";
        private const int BLOCK_SIZE = 256;

        private readonly SerialConfiguration _serialConfiguration;

        public DfuUpgradeSession(SerialConfiguration serialConfiguration)
        {
            _serialConfiguration = serialConfiguration;
        }

        /// <summary>
        /// Sends the package's "dsp" file when a package is given, else the file at psrPath.
        /// The module's own upload protocol is not known here, so the image goes in the plainest
        /// framing: a line "DFU &lt;byte count&gt;" followed by the bytes.
        /// </summary>
        public void UpgradeDfu(ZipFileWrapper firmware, string psrPath, Progress progress, Completed completed)
        {
            string message = null;
            var port = _serialConfiguration.GetPort();
            var communication = new BesSerialCommunication(port);
            try
            {
                progress(0, "Reading firmware");
                // A missing or unreadable psrPath surfaces as IOException,
                // UnauthorizedAccessException or ArgumentException, all caught below; a null from
                // GetFile is reported next.
                byte[] image = firmware != null ? firmware.GetFile(DSP_SIGNATURE) : File.ReadAllBytes(psrPath);
                if (image == null)
                {
                    message = "Firmware package has no DSP file";
                    return;
                }
                // Open leaves its reason in message, so this return reports the failure through
                // the finally block.
                if (!communication.Open(out message))
                {
                    return;
                }

                IBesProtocol protocol = new BesProtocol(communication);
                protocol.SwitchToBlueGigaMode();
                // The header is ASCII with the decimal byte count and ends in a bare LF; a
                // 1000-byte image sends "DFU 1000\n".
                communication.SendCommand(Encoding.ASCII.GetBytes("DFU " + image.Length + "\n"));
                for (var offset = 0; offset < image.Length; offset += BLOCK_SIZE)
                {
                    // Only the last block can be shorter: 1000 bytes go as 256, 256, 256 and 232.
                    var block = new byte[Math.Min(BLOCK_SIZE, image.Length - offset)];
                    Buffer.BlockCopy(image, offset, block, 0, block.Length);
                    communication.SendCommand(block);
                    // Integer math scales the bytes sent to 0–90: after the first 256 of 1000
                    // bytes it reports 90*256/1000 = 23, and after the last block it reports 90.
                    progress(90 * (offset + block.Length) / image.Length, "Uploading DSP firmware");
                }

                progress(95, "Restarting module");
                // DfuProtocol gets the raw wrapper, the same SerialPortWrapper that communication
                // writes through.
                new DfuProtocol(port).Reset();
                protocol.ExitSpecialMode();
                progress(100, "DSP firmware upgraded");
            }
            catch (IOException exception)
            {
                message = exception.Message;
            }
            catch (UnauthorizedAccessException exception)
            {
                message = exception.Message;
            }
            catch (ArgumentException exception)
            {
                message = exception.Message;
            }
            catch (SerialTimeoutException exception)
            {
                message = exception.Message;
            }
            catch (SerialCommunicationException exception)
            {
                message = exception.Message;
            }
            finally
            {
                // The wrapper's Close only acts on an open port, so this line also runs without
                // effect when Open failed or was never reached.
                port.Close();
                port.Dispose();
                if (message != null)
                {
                    // On failure the reason also goes out as a final 100% progress message before
                    // completed.
                    progress(100, message);
                }
                completed(message == null, message);
            }
        }
    }
}
