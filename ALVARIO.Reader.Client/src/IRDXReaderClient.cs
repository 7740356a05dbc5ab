/*
 * Contract shared by both transports: subscribe to data and status events, probe the service, and
 * send tagged commands with optional reply callbacks.
 */
using System;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;

namespace ALVARIO.Reader.Client
{
	internal interface IRDXReaderClient : IDisposable
	{
		event EventHandler<DataEventArgs> DataReceived;
		event EventHandler<StatusEventArgs> StatusReceived;
		bool HelloService(out string error, int timeout);
		void SendCommand(Commands command, byte[] data = null, Action<byte[]> callback = null);
        bool AllowOnLockedWorkstation { get; set; }
    }
}
