/*
 * LED choices, each sent as the single argument byte of the bootloader 'X' command.
 */
namespace VELVIRIO.Bootloader
{
    public enum BootloaderLed : byte
    {
        Off = 0x00,
        Green = 0x04,
        Red = 0x08
    }
}
