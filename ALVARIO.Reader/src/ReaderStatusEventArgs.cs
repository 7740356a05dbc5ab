/*
 * Carries a reader status change, such as a smart card entering or leaving the field, keyed by the
 * device ID string.
 */
using ALVARIO.Devices;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;

namespace ALVARIO.Reader
{
    class ReaderStatusEventArgs
    {
        public string DeviceID { get; set; }
        public StatusEventTypes EventType { get; set; }

        public ReaderStatusEventArgs()
        {
        }

        public ReaderStatusEventArgs(string deviceID, StatusEventTypes eventType)
        {
            DeviceID = deviceID;
            EventType = eventType;
        }

        /// <summary>
        /// Stores the ToString form of the identity, matching the string IDs used in data and
        /// response events.
        /// </summary>
        public ReaderStatusEventArgs(DeviceIdentity deviceID, StatusEventTypes eventType)
        {
            DeviceID = deviceID.ToString();
            EventType = eventType;
        }

        public ReaderStatusEventArgs(ReaderStatusEventArgs args)
        {
            DeviceID = args.DeviceID;
            EventType = args.EventType;
        }

        /// <summary>
        /// Narrows EventType to a byte for the shared StatusEventArgs.
        /// </summary>
        public StatusEventArgs ToStatusEventArgs()
        {
            return new StatusEventArgs(DeviceID, (byte)EventType);
        }
    }
}
