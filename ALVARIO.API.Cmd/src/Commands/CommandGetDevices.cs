/*
 * Implements the GETDEVICES command. After checking the argument count it opens an ALVARIOConfig
 * with the API key, asks for devices of any type and formats them. Errors from the argument checks
 * or from the API are returned as Error output rather than thrown.
 */
using System;
using System.Text;
using ALVARIO.API.Cmd.Outputs;
using ALVARIO.Devices.Enums;

namespace ALVARIO.API.Cmd.Commands
{
	/// <summary>
	/// Lists every installed device of the ALVARIO type, whether or not the application has
	/// configured it.
	/// </summary>
	internal class CommandGetDevices : Interfaces.ICommand
	{
		public string Name
		{
			get { return "GETDEVICES"; }
		}

		public string Description
		{
			get { return "Displays list of all installed ALVARIO devices."; }
		}

		public int Tabs
		{
			// Number of tab characters HELP puts between this command's name and its description.
			get { return 2; }
		}

		public string Process(string[] args)
		{
			var outputFormat = OutputHelpers.GetOutputFormat(args);

			// Exactly two entries are accepted, with the API key at index 1; fewer gives code
			// 0x02, and more gives 0x04 naming the first extra entry.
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
					var devicesResult = new Outputs.Devices(alvario.GetDevices(DeviceTypes.Any));
					return devicesResult.OutputByFormat(outputFormat);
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
