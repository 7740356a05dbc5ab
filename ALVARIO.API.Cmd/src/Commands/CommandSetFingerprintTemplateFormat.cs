/*
 * Implements SETFINGERPRINTTEMPLATEFORMAT, which stores the fingerprint template format for an
 * application. The template name is parsed by FingerprintTemplateFormatHelpers before any
 * connection is made. A valid value is saved through ALVARIOConfig and echoed back in the chosen
 * output format.
 */
using ALVARIO.API.Cmd.Outputs;
using System;
using System.Text;

namespace ALVARIO.API.Cmd.Commands
{
    internal class CommandSetFingerprintTemplateFormat : Interfaces.ICommand
	{
		public string Name
		{
			get { return "SETFINGERPRINTTEMPLATEFORMAT"; }
		}

		public string Description
		{
			get { return "Set configured Fingerprint template format for an application."; }
		}

		public int Tabs
		{
			get { return 1; }
		}

		public string Process(string[] args)
		{
			var outputFormat = OutputHelpers.GetOutputFormat(args);

			if (args.Length < 2)
			{
				return new Error("0x02", "Missing argument [ApiKey]. Type HELP " + Name + " to display more informations.").OutputByFormat(outputFormat);
			}
			else if (args.Length < 3)
			{
				return new Error("0x03", "Missing argument [Template]. Type HELP " + Name + " to display more informations.").OutputByFormat(outputFormat);
			}
			else if (args.Length > 3)
			{
				return new Error("0x04", "Invalid argument " + args[3] + ". Type HELP " + Name + " to display more informations.").OutputByFormat(outputFormat);
			}

			string apiKey = args[1];
			// The parser returns a nullable value; null means the text names no known format, and
			// it yields error 0x04 without touching the configuration.
			var templateFormat = Helpers.FingerprintTemplateFormatHelpers.ParseFingerprintTemplateFormat(args[2]);
			if (templateFormat == null)
			{
				return new Error("0x04", "Invalid argument [Template]. Type HELP " + Name + " to display more informations.").OutputByFormat(outputFormat);
			}
			try
			{
				using (ALVARIOConfig alvario = new ALVARIOConfig(apiKey))
				{
					// The echoed value is the parsed one that was just saved, not one read back
					// from the configuration.
					alvario.SetFingerprintTemplateFormat(templateFormat.Value);
					var setTemplateFormat = new FingerprintTemplateFormat(templateFormat.Value);
					return setTemplateFormat.OutputByFormat(outputFormat);
				}
			}
			catch (Exception ex)
			{
				return new Error(ex.Message).OutputByFormat(outputFormat);
			}
		}

		public string Help()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(Description);
			sb.AppendLine();
			sb.AppendLine(Name + "[Format] [ApiKey] [Template]");
			sb.AppendLine();
			sb.AppendLine("[Format]\tOptional parameter specifies output format. [-CSV][-XML][-JSON]");
			sb.AppendLine("[ApiKey]\tYour developer API key.");
			// The accepted names come from the same helper class that parses them, joined with
			// commas.
			string templateFormatHelp = string.Join(", ", Helpers.FingerprintTemplateFormatHelpers.GetFingerprintTemplateFormats());
			sb.AppendLine("[Template]\tFingerprint template format. Possible values: " + templateFormatHelp);
			return sb.ToString();
		}
	}
}
