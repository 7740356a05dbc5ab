/*
 * Describes the outcome of one SendData request: PipeUid and Tag come from the caller, OriginData
 * holds the request bytes and Data the reply, if there is one.
 */
using System;

using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Interfaces;

namespace ALVARIO.Reader
{
    class ReaderResponseEventArgs : IResponseStatus
    {
        public Guid PipeUid { get; set; }
        public ResponseStatus Status { get; set; }
        public string Error { get; set; }
        public string DeviceID { get; set; }
        public byte[] OriginData { get; set; }
        public byte[] Data { get; set; }
        public Guid Tag { get; set; }

        public ReaderResponseEventArgs()
        {
        }

        /// <summary>
        /// The readers here treat ResponseStatus.None as no answer: the fingerprint and smartcard
        /// readers replace it with a bad-request error, and the TCP reader raises no event for it.
        /// </summary>
        public ReaderResponseEventArgs(Guid pipeUid, ResponseStatus status, string error, string deviceID, byte[] originData, byte[] data, Guid tag)
        {
            PipeUid = pipeUid;
            Status = status;
            Error = error;
            DeviceID = deviceID;
            OriginData = originData;
            Data = data;
            Tag = tag;
        }

        public ReaderResponseEventArgs(ReaderResponseEventArgs args)
        {
            PipeUid = args.PipeUid;
            Status = args.Status;
            Error = args.Error;
            DeviceID = args.DeviceID;
            OriginData = args.OriginData;
            Data = args.Data;
            Tag = args.Tag;
        }
    }
}
