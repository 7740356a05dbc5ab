/*
 * Defines the data event payload handed to API users and converts it to and from the reader's own
 * DataEventArgs by copying the four fields one by one.
 */
using ALVARIO.API.Interfaces;
using System;

namespace ALVARIO.API
{
    public class DataEventArgs : EventArgs, IDataEventArgs
    {
        public const Int16 DATA_TYPE_CARD = 0;
        public const Int16 DATA_TYPE_FINGERPRINT = 1;
        public const Int16 DATA_TYPE_CERTIFICATE = 2;

        public String DeviceID { get; set; }
        public Byte[] Data { get; set; }
        public Int16 DataType { get; set; }
        public Int32 DataFormat { get; set; }

        public DataEventArgs() { }

        public DataEventArgs(String deviceID, Byte[] data, Int16 dataType, Int32 dataFormat)
        {
            DeviceID = deviceID;
            Data = data;
            DataType = dataType;
            DataFormat = dataFormat;
        }
    }

    internal static class DataEventArgsExtensions
    {
        internal static Reader.Shared.DataEventArgs MapToOriginArgs(this DataEventArgs args)
        {
            return new Reader.Shared.DataEventArgs(args.DeviceID, args.Data, args.DataType, args.DataFormat);
        }

        /// <summary>
        /// ALVARIOConnection and ALVARIODeviceForm use this for each incoming data event, and the
        /// new args refer to the same Data array, not a copy.
        /// </summary>
        internal static DataEventArgs MapToClientArgs(this Reader.Shared.DataEventArgs args)
        {
            return new DataEventArgs(args.DeviceID, args.Data, args.DataType, args.DataFormat);
        }
    }
}
