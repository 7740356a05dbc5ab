/*
 * Response message with status fields and three settings values: two Int64 values, G_Updated and
 * Updated, and a Boolean FutureProperty.
 */
using System;

namespace ALVARIO.Server.Shared.Responses
{
	internal class ResponseGetMachineSettings : Base64Serializable<ResponseGetMachineSettings>
	{
		public Boolean Success { get; set; }
		public String Error { get; set; }
		public Int32 ErrorCode { get; set; }
		/// <summary>
		/// G_Updated and Updated are separate Int64 values that both read as 0 when unset.
		/// ResponseGetUserSettings has the same pair, keeping its G_ fields apart from the
		/// unprefixed ones.
		/// </summary>
		public Int64 G_Updated { get; set; }
		public Boolean FutureProperty { get; set; }
		public Int64 Updated { get; set; }

		public ResponseGetMachineSettings()
		{ }

		public ResponseGetMachineSettings(String serialized)
			: base(serialized)
		{ }

		public ResponseGetMachineSettings(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			ResponseGetMachineSettings t)
		{
			this.Success = t.Success;
			this.Error = t.Error;
			this.ErrorCode = t.ErrorCode;
			this.G_Updated = t.G_Updated;
			this.FutureProperty = t.FutureProperty;
			this.Updated = t.Updated;
		}
	}
}
