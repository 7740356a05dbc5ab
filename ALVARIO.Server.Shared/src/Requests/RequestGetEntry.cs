/*
 * Request message for a single entry chosen by group type, user and a TargetWindowModel named
 * Window, plus a Password. It can be built directly or from a string or byte-array serialized
 * form.
 */
using ALVARIO.PasswordStorage.Entities;
using ALVARIO.PasswordStorage.Entities.Enums;
using System;

namespace ALVARIO.Server.Shared.Requests
{
	internal class RequestGetEntry : Base64Serializable<RequestGetEntry>
	{
		public GroupTypes GroupType { get; set; }
		public String User { get; set; }
		public TargetWindowModel Window { get; set; }
		public String Password { get; set; }

		public RequestGetEntry()
		{ }

		public RequestGetEntry(String serialized)
			: base(serialized)
		{ }

		public RequestGetEntry(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		/// <summary>
		/// Copies the four properties from t onto this instance. A property not listed here is not
		/// carried over.
		/// </summary>
		public override void PopulateDeserializedData(
			RequestGetEntry t)
		{
			this.GroupType = t.GroupType;
			this.User = t.User;
			this.Window = t.Window;
			this.Password = t.Password;
		}
	}
}
