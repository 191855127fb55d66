/*
 * Unit configuration flags and the operating modes that SwitchMode chooses between.
 */
using System;
namespace VELVIRIO.BES
{
    [Flags]
    public enum DeviceConfiguration
    {
        NoInfo =0xFF,
        Fm=0x01,
        SwMike = 0x02
    }

    public enum DeviceMode
    {
        Normal=0,
        PassThrough,
        Dump,
        Bootloader,
        BlueGiga
    }
}
