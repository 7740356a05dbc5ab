/*
 * Defines the contract a reader implementation exposes to callers. It identifies the attached
 * device, reports connection and port state, accepts outgoing requests through SendData, and
 * raises events for incoming data, responses and status. Start and Stop bracket its activity, and
 * Dispose comes from IDisposable.
 */
using System;
using System.Linq;
using ALVARIO.Devices;

namespace ALVARIO.Reader
{
    /// <summary>
    /// Interface for communicating with a ALVARIOSecurity device and completing requests
    /// </summary>
    interface IRDXReader : IDisposable
    {
        /// <summary>
        /// The <see cref="ALVARIO.Devices.DeviceIdentity"/> for the attached fingerprint reader
        /// </summary>
        ALVARIO.Devices.DeviceIdentity DeviceID { get; }

        event EventHandler<ReaderDataEventArgs> DataReceived;
        /// <summary>
        /// Carries replies to SendData requests; as SmartCardMethods builds it, the args hold the
        /// pipe Guid, status, device identity string, request data, response body and tag.
        /// </summary>
        event EventHandler<ReaderResponseEventArgs> ResponseReceived;
        event EventHandler<ReaderStatusEventArgs> OnStatus;

        /// <summary>
        /// Inidcation if the peer is connected
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Indication if the port is in use by another application (not ALVARIO.Security)
        /// </summary>
        bool IsPortOccupied { get; }

        /// <summary>
        /// Send a serial command to the ALVARIO Security device
        /// </summary>
        /// <param name="pipeUid">The Guid of the pipe-client this request will be sent to</param>
        /// <param name="data">The data to send</param>
        /// <param name="tag">a Guid to indentify the response. Echoed back from request</param>
        /// <param name="waitForResponse">if this request requires to sync the serial response to the request by blocking/waiting for the response</param>
        void SendData(Guid pipeUid, byte[] data, Guid tag, bool waitForResponse);

        void Start();
        void Stop();
    }
}
