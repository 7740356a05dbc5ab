/*
 * Response message with only the status fields, shaped like ResponseSaveMachineSettings. A new
 * field must be added both as a property and in PopulateDeserializedData.
 */
using System;


namespace ALVARIO.Server.Shared.Responses
{
	internal class ResponseSaveUserSettings : Base64Serializable<ResponseSaveUserSettings>
	{
		public Boolean Success { get; set; }
		public String Error { get; set; }
		public Int32 ErrorCode { get; set; }

		public ResponseSaveUserSettings()
		{ }

		public ResponseSaveUserSettings(String serialized)
			: base(serialized)
		{ }

		public ResponseSaveUserSettings(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			ResponseSaveUserSettings t)
		{
			this.Success = t.Success;
			this.Error = t.Error;
			this.ErrorCode = t.ErrorCode;
		}
	}
}
