/*
 * Response message with status fields and two parallel sets of user settings. The G_ set holds
 * AutoSignout, FullSignout, PinUse, OnLoginCmd and Updated; the unprefixed set holds the same
 * names plus PinHash.
 */
using System;

namespace ALVARIO.Server.Shared.Responses
{
	internal class ResponseGetUserSettings : Base64Serializable<ResponseGetUserSettings>
	{
		public Boolean Success { get; set; }
		public String Error { get; set; }
		public Int32 ErrorCode { get; set; }
		public Boolean G_AutoSignout { get; set; }
		public Boolean G_FullSignout { get; set; }
		public Boolean G_PinUse { get; set; }
		public String G_OnLoginCmd { get; set; }
		public Int64 G_Updated { get; set; }
		public Boolean AutoSignout { get; set; }
		public Boolean FullSignout { get; set; }
		public Boolean PinUse { get; set; }
		/// <summary>
		/// PinHash has no G_ counterpart and is the only field that appears in just one of the two
		/// sets.
		/// </summary>
		public String PinHash { get; set; }
		public String OnLoginCmd { get; set; }
		public Int64 Updated { get; set; }

		public ResponseGetUserSettings()
		{ }

		public ResponseGetUserSettings(String serialized)
			: base(serialized)
		{ }

		public ResponseGetUserSettings(Byte[] serializedByteArray)
			: base(serializedByteArray)
		{ }

		/// <summary>
		/// Copies all fourteen properties one by one. A setting added to the class must also be
		/// added here, or it is not carried from t.
		/// </summary>
		public override void PopulateDeserializedData(
			ResponseGetUserSettings t)
		{
			this.Success = t.Success;
			this.Error = t.Error;
			this.ErrorCode = t.ErrorCode;
			this.G_AutoSignout = t.G_AutoSignout;
			this.G_FullSignout = t.G_FullSignout;
			this.G_PinUse = t.G_PinUse;
			this.G_OnLoginCmd = t.G_OnLoginCmd;
			this.G_Updated = t.G_Updated;
			this.AutoSignout = t.AutoSignout;
			this.FullSignout = t.FullSignout;
			this.PinUse = t.PinUse;
			this.PinHash = t.PinHash;
			this.OnLoginCmd = t.OnLoginCmd;
			this.Updated = t.Updated;
		}
	}
}
