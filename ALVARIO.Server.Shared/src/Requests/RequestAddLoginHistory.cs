/*
 * Request message carrying a batch of login history models in Items. It can be built directly or
 * from a string or byte-array serialized form through the base class.
 */
using ALVARIO.Services.Shared;
using System;
using System.Collections.Generic;

namespace ALVARIO.Server.Shared.Requests
{
	internal class RequestAddLoginHistory : Base64Serializable<RequestAddLoginHistory>
	{
		public IList<LoginHistoryModel> Items { get; set; }

		public RequestAddLoginHistory()
		{ }

		public RequestAddLoginHistory(String serialized)
			: base(serialized)
		{ }

		public RequestAddLoginHistory(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			RequestAddLoginHistory t)
		{
			// Assigns the same list reference, so this instance and t share one collection
			// afterwards.
			this.Items = t.Items;
		}
	}
}
