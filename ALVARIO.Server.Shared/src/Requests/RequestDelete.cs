/*
 * Request message naming one item to delete by its string Id. It can be built directly or from a
 * string or byte-array serialized form.
 */
using System;

namespace ALVARIO.Server.Shared.Requests
{
	internal class RequestDelete : Base64Serializable<RequestDelete>
	{
		public String Id { get; set; }

		public RequestDelete()
		{ }

		public RequestDelete(String serialized)
			: base(serialized)
		{ }

		public RequestDelete(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			RequestDelete t)
		{
			this.Id = t.Id;
		}
	}
}
