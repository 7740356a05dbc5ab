/*
 * Holds the state of one service connection, which is either a named pipe stream or a web-socket
 * client ID, with timestamps that show whether it is open.
 */
using System;
using System.IO.Pipes;

using ALVARIO.Reader.Shared;

namespace ALVARIO.Reader.Service
{
    internal class PipeServer
    {
        public Guid Uid { get; set; }
        public ServiceRequest Request { get; set; }
        public NamedPipeServerStream Stream { get; set; }
        public Guid? CommClient { get; set; }
        public DateTime? OpenedAt { get; set; }
        public DateTime? ClosedAt { get; set; }
        /// <summary>
        /// False until OpenedAt is set and again once ClosedAt is set.
        /// </summary>
        public bool IsOpened => OpenedAt.HasValue ? !ClosedAt.HasValue : false;
        public bool Listen { get; set; }
        /// <summary>
        /// Stream wins: with both set the type is a named pipe; with neither it is NOT_SPECIFIED.
        /// </summary>
        public PipeServerType Type => Stream != null ? PipeServerType.NAMED_PIPE_SERVER : CommClient != null ? PipeServerType.WEB_SOCKET_SERVER : PipeServerType.NOT_SPECIFIED;

        public PipeServer() { }

        public PipeServer(NamedPipeServerStream pipeServerStream)
        {
            this.Request = new ServiceRequest();
            this.Stream = pipeServerStream;
            this.CommClient = null;
        }

        public PipeServer(Guid commClientUid)
        {
            this.Request = new ServiceRequest();
            this.Stream = null;
            this.CommClient = commClientUid;
        }
    }
}
