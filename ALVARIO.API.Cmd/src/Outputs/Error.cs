using System.Collections.Generic;

namespace ALVARIO.API.Cmd.Outputs
{
	/// <summary>
	/// A command's failure: a code for wrong arguments (0x02 missing API key, 0x03 another missing
	/// argument, 0x04 an invalid argument), 0x01 for an error that the API reported.
	/// </summary>
	internal class Error : Output
	{
		private const string DEFAULT_CODE = "0x01";

		public string Code { get; private set; }

		public string Message { get; private set; }

		public Error(string message) : this(DEFAULT_CODE, message)
		{
		}

		public Error(string code, string message)
		{
			Code = code;
			Message = message;
		}

		protected override string ItemName
		{
			get { return "Error"; }
		}

		protected override string[] Fields
		{
			get { return new[] { "Code", "Message" }; }
		}

		protected override IEnumerable<object[]> Items
		{
			get { yield return new object[] { Code, Message }; }
		}
	}
}
