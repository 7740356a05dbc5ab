/*
 * Request message carrying a list of string Ids to fetch in one call.
 */
using System;
using System.Collections.Generic;

namespace ALVARIO.Server.Shared.Requests
{
	internal class RequestGetByIds : Base64Serializable<RequestGetByIds>
	{
		public List<String> Ids { get; set; }

		public RequestGetByIds()
		{ }

		public RequestGetByIds(String serialized)
			: base(serialized)
		{ }

		public RequestGetByIds(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			RequestGetByIds t)
		{
			// Assigns the same List reference, so this instance and t share one list rather than
			// copies.
			this.Ids = t.Ids;
		}
	}
}
