using System;
using Serial.Common;
using VELVIRIO.BES;
using VELVIRIO.Bootloader;
using VELVIRIO.Cfw;

namespace VELVIRIO.Upgrade
{
    /// <summary>
    /// Flashes the unit's firmware through its bootloader. The unit must already be in bootloader
    /// mode (BesSession.SwitchToBootloader).
    /// </summary>
    public class UpgradeSession
    {
        private readonly SerialConfiguration _serialConfiguration;

        public UpgradeSession(SerialConfiguration serialConfiguration)
        {
            _serialConfiguration = serialConfiguration;
        }

        /// <summary>
        /// Writes the package's image for the unit's signature, reads it back to verify it and
        /// leaves the bootloader; without an image for the signature it leaves the bootloader at
        /// once, with the flash untouched. Every failure reports Progress(100, message) and
        /// Completed(false, message); the port is closed at the end in any case.
        /// </summary>
        public void UpgradeDevice(ZipFileWrapper firmware, Progress progress, Completed completed)
        {
            string message = null;
            var port = _serialConfiguration.GetPort();
            var communication = new BesSerialCommunication(port);
            try
            {
                progress(0, "Connecting to bootloader");
                if (!communication.Open(out message))
                {
                    return;
                }
                message = Flash(new BootloaderProtocol(communication), firmware, progress);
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
                port.Close();
                port.Dispose();
                if (message != null)
                {
                    progress(100, message);
                }
                completed(message == null, message);
            }
        }

        /// <summary>
        /// Returns null on success, else the reason of the failure.
        /// </summary>
        private static string Flash(IBootloaderProtocol bootloader, ZipFileWrapper firmware, Progress progress)
        {
            var signature = BitConverter.ToString(bootloader.ReadSignature()).Replace("-", string.Empty);
            var image = firmware.GetFile(signature);
            if (image == null)
            {
                bootloader.ExitBootloader();
                return "No firmware for device signature " + signature;
            }

            var blockSize = bootloader.GetBlockSize();
            bootloader.SetLed(BootloaderLed.Red);
            progress(5, "Erasing flash");
            bootloader.EraseFlash();
            bootloader.AutoIncrementAddress();
            bootloader.SetAddress(0);
            for (var offset = 0; offset < image.Length; offset += blockSize)
            {
                bootloader.BlockFlashLoad(image, offset, Math.Min(blockSize, image.Length - offset));
                progress(5 + 45 * (offset + blockSize) / Math.Max(image.Length, blockSize), "Writing flash");
            }

            bootloader.SetAddress(0);
            for (var offset = 0; offset < image.Length; offset += blockSize)
            {
                var length = Math.Min(blockSize, image.Length - offset);
                var data = bootloader.BlockFlashRead(length);
                for (var i = 0; i < length; i++)
                {
                    if (data[i] != image[offset + i])
                    {
                        return "Verification failed at byte " + (offset + i);
                    }
                }
                progress(50 + 45 * (offset + blockSize) / Math.Max(image.Length, blockSize), "Verifying flash");
            }

            bootloader.SetLed(BootloaderLed.Green);
            bootloader.ExitBootloader();
            progress(100, "Firmware upgraded");
            return null;
        }
    }
}
