/*
 * Disposable client contract for a reader service that raises data and status events, checks the
 * service with a timed hello, and sends commands.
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

        bool AllowOnLockedWorkstation { get; set; }

        bool HelloService(out string error, int timeout);

        void SendCommand(Commands command, byte[] data = null, Action<byte[]> callback = null);
    }
}
