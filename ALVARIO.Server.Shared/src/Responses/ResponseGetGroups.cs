/*
 * Response message returning a List of PasswordGroupCompat with status fields and an
 * InvalidPasswordExists flag. The groups list is passed by reference from the deserialized
 * instance.
 */
using ALVARIO.PasswordStorage.Entities;
using System;
using System.Collections.Generic;

namespace ALVARIO.Server.Shared.Responses
{
	internal class ResponseGetGroups : Base64Serializable<ResponseGetGroups>
	{
		public Boolean Success { get; set; }
		public String Error { get; set; }
		public Int32 ErrorCode { get; set; }
		public List<PasswordGroupCompat> PasswordGroups { get; set; }
		/// <summary>
		/// InvalidPasswordExists is a Boolean, so when unset it reads as false, not as unknown.
		/// </summary>
		public Boolean InvalidPasswordExists { get; set; }

		public ResponseGetGroups()
		{ }

		public ResponseGetGroups(String serialized)
			: base(serialized)
		{ }

		public ResponseGetGroups(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			ResponseGetGroups t)
		{
			this.Success = t.Success;
			this.Error = t.Error;
			this.ErrorCode = t.ErrorCode;
			this.PasswordGroups = t.PasswordGroups;
			this.InvalidPasswordExists = t.InvalidPasswordExists;
		}
	}
}
