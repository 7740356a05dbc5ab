using ALVARIO.API.Cmd.Outputs;
using System;
using System.Text;

namespace ALVARIO.API.Cmd.Commands
{
	/// <summary>
	/// Enrolls a fingerprint on a Morpho reader, in the template format configured for the
	/// application identified by the API key.
	/// </summary>
	internal class CommandEnrollForm : Interfaces.ICommand
	{
		public string Name
		{
			get { return "ENROLLFORM"; }
		}

		public string Description
		{
			get { return "Opens the form for fingerprint enrollment on an ALVARIO fingerprint device."; }
		}

		public int Tabs
		{
			get { return 2; }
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
				return new Error("0x03", "Missing argument [DeviceID]. Type HELP " + Name + " to display more informations.").OutputByFormat(outputFormat);
			}
			else if (args.Length > 3)
			{
				return new Error("0x04", "Invalid argument " + args[3] + ". Type HELP " + Name + " to display more informations.").OutputByFormat(outputFormat);
			}

			string apiKey = args[1];
			string deviceId = args[2];

			API.Enums.FingerprintTemplateFormat templateFormat;
			try
			{
				using (ALVARIOConfig alvario = new ALVARIOConfig(apiKey))
				{
					templateFormat = alvario.GetFingerprintTemplateFormat();
				}
			}
			catch (Exception ex)
			{
				return new Error(ex.Message).OutputByFormat(outputFormat);
			}

			return CommandEnrollForm_Morpho.Process(deviceId, templateFormat, outputFormat);
		}

		public string Help()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(Description);
			sb.AppendLine();
			sb.AppendLine(Name + "[Format] [ApiKey] [DeviceID]");
			sb.AppendLine();
			sb.AppendLine("[Format]\tOptional parameter specifies output format. [-CSV][-XML][-JSON]");
			sb.AppendLine("[ApiKey]\tYour developer API key.");
			sb.AppendLine("[DeviceID]\tID of ALVARIO fingerprint device on which the finger will be enrolled.");
			return sb.ToString();
		}
	}
}
