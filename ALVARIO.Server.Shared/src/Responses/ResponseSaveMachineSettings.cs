/*
 * Response message with only Success, Error and ErrorCode. When not set, they read as false, null
 * and 0, and all three are copied from the deserialized instance.
 */
using System;


namespace ALVARIO.Server.Shared.Responses
{
	internal class ResponseSaveMachineSettings : Base64Serializable<ResponseSaveMachineSettings>
	{
		public Boolean Success { get; set; }
		public String Error { get; set; }
		public Int32 ErrorCode { get; set; }

		public ResponseSaveMachineSettings()
		{ }

		public ResponseSaveMachineSettings(String serialized)
			: base(serialized)
		{ }

		public ResponseSaveMachineSettings(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			ResponseSaveMachineSettings t)
		{
			this.Success = t.Success;
			this.Error = t.Error;
			this.ErrorCode = t.ErrorCode;
		}
	}
}
