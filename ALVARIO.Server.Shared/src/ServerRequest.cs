/*
 * Envelope sent to the server: a Uid that ties the reply back to the waiting caller, a request
 * type, and the request's own serialized bytes in Data. ServerComm serializes it as Base64 for
 * Client.Broadcast.
 */
using System;
using ALVARIO.Server.Shared.Enums;

namespace ALVARIO.Server.Shared
{
    internal class ServerRequest : Base64Serializable<ServerRequest>
    {
        /// <summary>
        /// ServerComm sets this to the key it registered in its responses table, and
        /// OnClientMessage matches the reply's Uid against it.
        /// </summary>
        public Guid Uid { get; set; }

        public ServerRequestTypes RequestType { get; set; }

        public byte[] Data { get; set; }

        public ServerRequest() : base()
        { }

        public ServerRequest(string serialized) : base(serialized)
        { }

        public ServerRequest(byte[] serializedByteArray) : base(serializedByteArray)
        { }

        public ServerRequest(Guid uid, ServerRequestTypes requestType, byte[] data)
        {
            Uid = uid;
            RequestType = requestType;
            Data = data;
        }

        public override void PopulateDeserializedData(ServerRequest t)
        {
            this.Uid = t.Uid;
            this.RequestType = t.RequestType;
            this.Data = t.Data;
        }
    }
}
