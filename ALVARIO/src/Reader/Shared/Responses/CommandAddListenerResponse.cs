/*
 * Reply to an add-listener command with no fields of its own; it carries only the base status and
 * error text.
 */
using ALVARIO.Reader.Shared.Enums;
using System;
using System.Text;
using ALVARIO.Reader.Shared.Requests;

namespace ALVARIO.Reader.Shared.Responses
{
	internal class CommandAddListenerResponse : BaseCommandResponse<CommandAddListenerResponse>
	{
		public CommandAddListenerResponse()
		{ }

		public CommandAddListenerResponse(string serialized) : base(serialized)
		{ }

		public CommandAddListenerResponse(byte[] serializedByteArray) : base(serializedByteArray)
		{ }

		/// <summary>
		/// An exception becomes an Error status with its message.
		/// </summary>
		public CommandAddListenerResponse(Exception e, CommandAddListenerRequest request = null) : base(e)
		{ }

		public CommandAddListenerResponse(CommandAddListenerResponse response) : base(response)
		{ }

		public override void PopulateDeserializedData(CommandAddListenerResponse t)
		{
			base.PopulateDeserializedData(t);
		}

		public override int GetHashCode()
		{
			StringBuilder b = new StringBuilder();
			// Hashing the base hash's text again follows the same pattern as replies that add
			// fields, though no field is added here.
			b.AppendLine(base.GetHashCode().ToString());

			return b.ToString().GetHashCode();
		}

		public override bool Equals(object obj)
		{
			CommandAddListenerResponse c = (CommandAddListenerResponse)obj;

			return base.Equals(c);
		}
	}
}
