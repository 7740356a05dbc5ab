/*
 * Carries the reader's reply to a send-data command back to the caller. It holds the status cast
 * by number to ResponseStatus, the error text, the device ID, and the two byte arrays Data and
 * OriginData, each taken from the reply field of the same name.
 */
using ALVARIO.API.Enums;
using ALVARIO.API.Interfaces;
using ALVARIO.Reader.Shared.Responses;

namespace ALVARIO.API.Responses
{
    public class SendDataResponse : ISendDataResponse
    {
        public ResponseStatus Status { get; set; }
        public string Error { get; set; }
        public string DeviceID { get; set; }
        public byte[] Data { get; set; }
        public byte[] OriginData { get; set; }

        public SendDataResponse()
        {
        }

        internal SendDataResponse(CommandSendDataResponse response)
        {
            this.Status = (ResponseStatus)response.Status;
            this.Error = response.Error;
            this.DeviceID = response.DeviceID;
            this.OriginData = response.OriginData;
            this.Data = response.Data;
        }
    }
}
