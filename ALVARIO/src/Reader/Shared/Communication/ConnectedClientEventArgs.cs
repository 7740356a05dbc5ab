using ALVARIO.Reader.Shared.Communication;
using System;

namespace ALVARIO.Reader.Shared.Communication
{
    internal class ConnectedClientEventArgs : EventArgs
    {
        /// <summary>
        /// Unique client identification.
        /// </summary>
        public Guid ClientUid { get; set; }

        /// <summary>
        /// Standard constructor.
        /// </summary>
        public ConnectedClientEventArgs() { }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ConnectedClientEventArgs(Guid clientUid)
        {
            ClientUid = clientUid;
        }

        public ConnectedClientEventArgs(ConnectedClient client)
        {
            ClientUid = client.ClientUid;
        }
    }
}
