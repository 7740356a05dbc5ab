namespace ALVARIO.Devices.Enums
{
    /// <summary>
    /// Kind of system device entry a reader shows up as: a USB device, or a plug-and-play entity
    /// (serial port, network reader, generic smart card reader).
    /// </summary>
    public enum ConnectionTypes
    {
        Win32_USBHub = 0,
        Win32_PnPEntity = 1
    }
}
