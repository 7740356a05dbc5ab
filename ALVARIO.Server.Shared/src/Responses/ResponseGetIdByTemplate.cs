/*
 * Response message carrying a string Id along with Success, Error and ErrorCode. Its request
 * counterpart by name, RequestGetIdByTemplate, holds only a Template string.
 */
using System;

namespace ALVARIO.Server.Shared.Responses
{
	internal class ResponseGetIdByTemplate : Base64Serializable<ResponseGetIdByTemplate>
	{
		public Boolean Success { get; set; }
		public String Error { get; set; }
		public Int32 ErrorCode { get; set; }
		public String Id { get; set; }

		public ResponseGetIdByTemplate()
		{ }

		public ResponseGetIdByTemplate(String serialized)
			: base(serialized)
		{ }

		public ResponseGetIdByTemplate(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		public override void PopulateDeserializedData(
			ResponseGetIdByTemplate t)
		{
			this.Success = t.Success;
			this.Error = t.Error;
			this.ErrorCode = t.ErrorCode;
			this.Id = t.Id;
		}
	}
}
