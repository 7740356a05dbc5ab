/*
 * Reply holding only the base status and error text, with a constructor that fills both from an
 * exception.
 */
using ALVARIO.Reader.Shared.Enums;
using System;
using System.Text;

namespace ALVARIO.Reader.Shared.Responses
{
	internal class CommandExceptionResponse : BaseCommandResponse<CommandExceptionResponse>
	{
		public CommandExceptionResponse()
		{ }

		public CommandExceptionResponse(string serialized) : base(serialized)
		{ }

		public CommandExceptionResponse(byte[] serializedByteArray) : base(serializedByteArray)
		{ }

		/// <summary>
		/// Sets Status to Error and Error to the exception's message through the base constructor.
		/// </summary>
		public CommandExceptionResponse(Exception e) : base(e)
		{ }

		public CommandExceptionResponse(CommandExceptionResponse response) : base(response)
		{ }		

		public override void PopulateDeserializedData(CommandExceptionResponse t)
		{
			base.PopulateDeserializedData(t);
		}

		public override int GetHashCode()
		{
			StringBuilder b = new StringBuilder();
			b.AppendLine(base.GetHashCode().ToString());

			return b.ToString().GetHashCode();
		}

		public override bool Equals(object obj)
		{
			CommandExceptionResponse c = (CommandExceptionResponse)obj;

			// Equality rests entirely on Status and Error through the base comparison.
			return base.Equals(c);
		}
	}
}
