using System;

namespace ALVARIO.API.Interfaces
{
    /// <summary>
    /// Data read by a device, as handed to DataReceived callbacks.
    /// </summary>
    public interface IDataEventArgs
    {
        String DeviceID { get; set; }
        Byte[] Data { get; set; }
        Int16 DataType { get; set; }
        Int32 DataFormat { get; set; }
    }
}
