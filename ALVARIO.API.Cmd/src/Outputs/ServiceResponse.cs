using System.Collections.Generic;

namespace ALVARIO.API.Cmd.Outputs
{
	/// <summary>
	/// Whether the reader service answered ("Success" or "Error") and what it said.
	/// </summary>
	internal class ServiceResponse : Output
	{
		public string Status { get; private set; }

		public string Message { get; private set; }

		public ServiceResponse(string status, string message)
		{
			Status = status;
			Message = message;
		}

		protected override string ItemName
		{
			get { return "ServiceResponse"; }
		}

		protected override string[] Fields
		{
			get { return new[] { "Status", "Message" }; }
		}

		protected override IEnumerable<object[]> Items
		{
			get { yield return new object[] { Status, Message }; }
		}
	}
}
