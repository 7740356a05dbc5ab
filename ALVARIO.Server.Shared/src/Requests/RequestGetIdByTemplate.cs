/*
 * Request message carrying a single Template string. PopulateDeserializedData copies only that
 * field from the deserialized instance onto this one.
 */
using System;

namespace ALVARIO.Server.Shared.Requests
{
	internal class RequestGetIdByTemplate : Base64Serializable<RequestGetIdByTemplate>
	{
		public String Template { get; set; }

		public RequestGetIdByTemplate()
		{ }

		public RequestGetIdByTemplate(String serialized)
			: base(serialized)
		{ }

		public RequestGetIdByTemplate(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			RequestGetIdByTemplate t)
		{
			this.Template = t.Template;
		}
	}
}
