namespace VELVIRIO.Bootloader
{
    /// <summary>
    /// Bootloader Interface
    /// </summary>
    public interface IBootloaderProtocol
    {
        /// <summary>
        /// Erases the entire flash
        /// </summary>
        void EraseFlash();
        /// <summary>
        /// Gets the block size.
        /// </summary>
        /// <returns>The flash read/write block size</returns>
        int GetBlockSize();
        /// <summary>
        /// Sets the block address.
        /// </summary>
        /// <param name="address">The block address.</param>
        void SetAddress(ushort address);
        /// <summary>
        /// Turns automatic address increment ON.
        /// </summary>
        void AutoIncrementAddress();
        /// <summary>
        /// Exits the bootloader.
        /// </summary>
        void ExitBootloader();
        /// <summary>
        /// Sets the LED state.
        /// </summary>
        /// <param name="led"></param>
        void SetLed(BootloaderLed led);

        // Variable Length
        /// <summary>
        /// Writes the data to flash.
        /// </summary>
        /// <param name="data">The data to write to flash.</param>
        void BlockFlashLoad(byte[] data);
        /// <summary>
        /// Writes data to flash.
        /// </summary>
        /// <param name="data">The data to write to flash.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="length">The length.</param>
        void BlockFlashLoad(byte[] data, int offset, int length);
        /// <summary>
        /// Gets the signature.
        /// The last character indicates the uC family
        /// 5 = 328
        /// 6 = 644
        /// </summary>
        /// <returns></returns>
        byte[] ReadSignature();
        /// <summary>
        /// Reads data from flash.
        /// </summary>
        /// <param name="length">The length.</param>
        /// <returns></returns>
        byte[] BlockFlashRead(int length);
    }
}
