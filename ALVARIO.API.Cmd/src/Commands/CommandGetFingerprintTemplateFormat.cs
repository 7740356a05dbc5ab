/*
 * Implements GETFINGERPRINTTEMPLATEFORMAT. It checks that only the API key is given, reads the
 * fingerprint template format stored for that application through ALVARIOConfig, and wraps it for
 * output in the chosen format. Exceptions from the API are returned as Error output.
 */
using ALVARIO.API.Cmd.Outputs;
using System;
using System.Text;

namespace ALVARIO.API.Cmd.Commands
{
    internal class CommandGetFingerprintTemplateFormat : Interfaces.ICommand
	{
		public string Name
		{
			get { return "GETFINGERPRINTTEMPLATEFORMAT"; }
		}

		public string Description
		{
			get { return "Displays Fingerprint template format configured for an application."; }
		}

		public int Tabs
		{
			get { return 1; }
		}

		public string Process(string[] args)
		{
			var outputFormat = OutputHelpers.GetOutputFormat(args);

			// Same count rule as the other key-only commands: the API key at index 1 and nothing
			// after it, otherwise 0x02 or 0x04.
			if (args.Length < 2)
			{
				return new Error("0x02", "Missing argument [ApiKey]. Type HELP " + Name + " to display more informations.").OutputByFormat(outputFormat);
			}
			else if (args.Length > 2)
			{
				return new Error("0x04", "Invalid argument " + args[2] + ". Type HELP " + Name + " to display more informations.").OutputByFormat(outputFormat);
			}

			string apiKey = args[1];

			try
			{
				using (ALVARIOConfig alvario = new ALVARIOConfig(apiKey))
				{
					// The config object is disposed by the using block only after the value has
					// been read and formatted.
					var templateFormat = new FingerprintTemplateFormat(alvario.GetFingerprintTemplateFormat());
					return templateFormat.OutputByFormat(outputFormat);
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
			sb.AppendLine(Name + "[Format] [ApiKey]");
			sb.AppendLine();
			sb.AppendLine("[Format]\tOptional parameter specifies output format. [-CSV][-XML][-JSON]");
			sb.AppendLine("[ApiKey]\tYour developer API key.");
			return sb.ToString();
		}
	}
}
