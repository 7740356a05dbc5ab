/*
 * Reply carrying one FingerprintTemplateFormats value on top of the base status and error text.
 * Copying, populating, hashing and equality each handle the base fields first and then
 * TemplateFormat.
 */
using ALVARIO.Reader.Shared.Enums;
using System;
using System.Text;
using ALVARIO.Reader.Shared.Requests;

namespace ALVARIO.Reader.Shared.Responses
{
	internal class CommandGetFingerprintTemplateFormatResponse : BaseCommandResponse<CommandGetFingerprintTemplateFormatResponse>
	{
		public FingerprintTemplateFormats TemplateFormat { get; set; }

		public CommandGetFingerprintTemplateFormatResponse()
		{ }

		public CommandGetFingerprintTemplateFormatResponse(string serialized) : base(serialized)
		{ }

		public CommandGetFingerprintTemplateFormatResponse(byte[] serializedByteArray) : base(serializedByteArray)
		{ }

		public CommandGetFingerprintTemplateFormatResponse(Exception e, CommandGetFingerprintTemplateFormatRequest request = null) : base(e)
		{ }

		/// <summary>
		/// Copies status and error through the base, then the format.
		/// </summary>
		public CommandGetFingerprintTemplateFormatResponse(CommandGetFingerprintTemplateFormatResponse response) : base(response)
		{
			TemplateFormat = response.TemplateFormat;
		}

		/// <summary>
		/// Only the format is set; Status and Error stay at their defaults.
		/// </summary>
		public CommandGetFingerprintTemplateFormatResponse(FingerprintTemplateFormats template)
		{
			TemplateFormat = template;
		}

		public override void PopulateDeserializedData(CommandGetFingerprintTemplateFormatResponse t)
		{
			base.PopulateDeserializedData(t);

			TemplateFormat = t.TemplateFormat;
		}

		public override int GetHashCode()
		{
			StringBuilder b = new StringBuilder();
			b.AppendLine(base.GetHashCode().ToString());
			// The enum enters the hash as its ToString text: its member name, or its number when
			// the value is undefined.
			b.AppendLine(TemplateFormat.ToString());

			return b.ToString().GetHashCode();
		}

		public override bool Equals(object obj)
		{
			CommandGetFingerprintTemplateFormatResponse c = (CommandGetFingerprintTemplateFormatResponse)obj;

			if (base.Equals(c))
			{
				// The format is compared only once the base status and error match.
				return TemplateFormat.Equals(c.TemplateFormat);
			}

			return false;
		}
	}
}
