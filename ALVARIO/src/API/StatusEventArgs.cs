/*
 * Defines the status event payload for API users, a device ID plus an event type, and maps it to
 * and from the reader's StatusEventArgs, which stores the type as a byte.
 */
using ALVARIO.API.Enums;
using ALVARIO.API.Interfaces;
using System;

namespace ALVARIO.API
{
    public class StatusEventArgs : EventArgs, IStatusEventArgs
    {
        public String DeviceID { get; set; }

        public StatusEventTypes EventType { get; set; }

        public StatusEventArgs() { }

        public StatusEventArgs(String deviceID, StatusEventTypes eventType)
        {
            DeviceID = deviceID;
            EventType = eventType;
        }
    }

    internal static class StatusEventArgsExtensions
    {
        internal static Reader.Shared.StatusEventArgs MapToOriginArgs(this StatusEventArgs args)
        {
            // EventType travels as a Byte, so a round trip keeps the same number only for values
            // from 0 to 255.
            return new Reader.Shared.StatusEventArgs(args.DeviceID, (Byte)args.EventType);
        }

        internal static StatusEventArgs MapToClientArgs(this Reader.Shared.StatusEventArgs args)
        {
            return new StatusEventArgs(args.DeviceID, (StatusEventTypes)args.EventType);
        }
    }
}
