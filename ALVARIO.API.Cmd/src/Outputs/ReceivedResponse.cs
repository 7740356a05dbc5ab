using ALVARIO.API.Interfaces;
using System.Collections.Generic;
using System.Text;

namespace ALVARIO.API.Cmd.Outputs
{
	/// <summary>
	/// The service's reply to data written to a reader: its status and error, and the reader's
	/// answer as text.
	/// </summary>
	internal class ReceivedResponse : Output
	{
		public ISendDataResponse Response { get; private set; }

		public ReceivedResponse(ISendDataResponse response)
		{
			Response = response;
		}

		protected override string ItemName
		{
			get { return "ReceivedResponse"; }
		}

		protected override string[] Fields
		{
			get { return new[] { "Status", "Error", "DeviceID", "Data" }; }
		}

		protected override IEnumerable<object[]> Items
		{
			get
			{
				string data = Response.Data == null ? null : Encoding.ASCII.GetString(Response.Data);
				yield return new object[] { Response.Status.ToString(), Response.Error, Response.DeviceID, data };
			}
		}
	}
}
