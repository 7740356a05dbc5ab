using ALVARIO.Reader.Shared;
using System;

namespace ALVARIO.API
{
    /// <summary>
    /// Reader response handed to client code; ResponseEventArgsExtensions converts it to and from
    /// the service-side type.
    /// </summary>
    public class ResponseEventArgs : EventArgs
    {
        public ResponseStatus Status{ get; set; }
        public string DeviceID{ get; set; }
        public byte[] OriginData{ get; set; }
        public byte[] Data{ get; set; }
        public string Tag { get; set; }

        #region Constructors

        /// <summary>
        /// Leaves every property at its default: Success status and null references.
        /// </summary>
        public ResponseEventArgs() { }

        public ResponseEventArgs(ResponseStatus status, string deviceID, byte[] originData, byte[] data, string tag)
        {
            this.Status = status;
            this.DeviceID = deviceID;
            this.OriginData = originData;
            this.Data = data;
            this.Tag = tag;
        }

        #endregion
    }
}
