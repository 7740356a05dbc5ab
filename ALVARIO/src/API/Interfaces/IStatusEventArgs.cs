using ALVARIO.API.Enums;
using System;

namespace ALVARIO.API.Interfaces
{
    /// <summary>
    /// Card presence event of a device, as handed to StatusReceived callbacks.
    /// </summary>
    public interface IStatusEventArgs
    {
        String DeviceID { get; set; }
        StatusEventTypes EventType { get; set; }
    }
}
