using System;

namespace ALVARIO.Devices.Enums
{
    /// <summary>
    /// Bits of IDeviceBase.Config: which setting windows a reader supports (Device1 = LED and
    /// beeper settings, Device2 = output format, Device3 = firmware update).
    /// </summary>
    [Flags]
    public enum DeviceConfigFlags
    {
        Device1 = 1 << 0,
        Device2 = 1 << 1,
        Device3 = 1 << 2
    }
}
