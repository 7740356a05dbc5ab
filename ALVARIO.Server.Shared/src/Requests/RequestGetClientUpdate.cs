/*
 * Request message for a client update, giving the Version, whether the 64-bit build is wanted, and
 * a BlockIndex and BlockSize. The same BlockIndex and BlockSize pair appears in
 * ResponseGetClientUpdate next to FileName and FileData.
 */
using System;

namespace ALVARIO.Server.Shared.Requests
{
	internal class RequestGetClientUpdate : Base64Serializable<RequestGetClientUpdate>
	{
		public String Version { get; set; }
		public Boolean X64Bit { get; set; }
		public Int32 BlockIndex { get; set; }
		/// <summary>
		/// Both block fields are Int32 and read as 0 when unset.
		/// </summary>
		public Int32 BlockSize { get; set; }

		public RequestGetClientUpdate()
		{ }

		public RequestGetClientUpdate(String serialized)
			: base(serialized)
		{ }

		public RequestGetClientUpdate(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			RequestGetClientUpdate t)
		{
			this.Version = t.Version;
			this.X64Bit = t.X64Bit;
			this.BlockIndex = t.BlockIndex;
			this.BlockSize = t.BlockSize;
		}
	}
}
