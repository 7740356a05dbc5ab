/*
 * Reply envelope that ServerComm.OnClientMessage parses from each incoming message string. Uid
 * selects the waiting request, and Data holds the payload bytes that are later deserialized into a
 * typed response such as ResponseHello.
 */
using System;

namespace ALVARIO.Server.Shared
{
    internal class ServerResponse : Base64Serializable<ServerResponse>
    {
        public Guid Uid { get; set; }

        public byte[] Data { get; set; }

        public ServerResponse() : base()
        { }

        public ServerResponse(string serialized) : base(serialized)
        { }

        public ServerResponse(byte[] serializedByteArray) : base(serializedByteArray)
        { }

        public ServerResponse(Guid uid, byte[] data)
        {
            Uid = uid;
            Data = data;
        }

        public override void PopulateDeserializedData(ServerResponse t)
        {
            this.Uid = t.Uid;
            this.Data = t.Data;
        }
    }
}
