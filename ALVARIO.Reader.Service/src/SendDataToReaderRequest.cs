/*
 * Carries one write to a reader device: a pipe Guid, an application type, the target device ID,
 * the payload bytes, a Tag Guid and whether a response is awaited. It can be built from separate
 * values or from a CommandSendDataRequest, whose device, data and wait flag are copied while pipe,
 * app type and tag come from the caller. Clone returns a copy whose Data array is separate from
 * this one.
 */
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Requests;
using System;

namespace ALVARIO.Reader.Service
{
    class SendDataToReaderRequest
    {
        public Guid PipeUid { get; set; }
        public AppTypes AppType { get; set; }
        public string DeviceID { get; set; }
        public byte[] Data { get; set; }
        public Guid Tag { get; set; }
        public bool WaitForResponse { get; set; }

        public SendDataToReaderRequest()
        {
        }

        public SendDataToReaderRequest(Guid pipeUid, AppTypes appType, string deviceID, byte[] data, bool waitForResponse, Guid tag)
        {
            this.PipeUid = pipeUid;
            this.AppType = appType;
            this.DeviceID = deviceID;
            this.Data = data;
            this.WaitForResponse = waitForResponse;
            this.Tag = tag;
        }

        public SendDataToReaderRequest(Guid pipeUid, AppTypes appType, CommandSendDataRequest request, Guid tag)
        {
            this.PipeUid = pipeUid;
            this.AppType = appType;

            this.DeviceID = request.DeviceID;
            // Only the array reference is taken, so later changes to the request's bytes show
            // through here.
            this.Data = request.Data;
            this.WaitForResponse = request.WaitForResponse;
            this.Tag = tag;
        }

        public SendDataToReaderRequest Clone()
        {
            var item = new SendDataToReaderRequest();
            item.PipeUid = this.PipeUid;
            item.AppType = this.AppType;
            item.DeviceID = this.DeviceID;
            if (this.Data != null)
            {
                // A new array is filled so changes to the clone's bytes leave the source
                // untouched; an empty array yields a new empty array.
                item.Data = new byte[this.Data.Length];
                Buffer.BlockCopy(this.Data, 0, item.Data, 0, this.Data.Length);
            }
            else
            {
                item.Data = null;
            }
            item.Tag = this.Tag;
            item.WaitForResponse = this.WaitForResponse;
            return item;
        }
    }
}
