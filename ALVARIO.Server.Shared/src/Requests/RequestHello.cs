/*
 * Request message with no fields. PopulateDeserializedData is empty because there is nothing to
 * copy from the deserialized instance.
 */
using System;

namespace ALVARIO.Server.Shared.Requests
{
	internal class RequestHello : Base64Serializable<RequestHello>
	{
		public RequestHello()
		{ }

		public RequestHello(String serialized)
			: base(serialized)
		{ }

		public RequestHello(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			RequestHello t)
		{ }
	}
}
