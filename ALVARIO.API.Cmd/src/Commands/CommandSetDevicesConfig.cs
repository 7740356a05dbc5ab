/*
 * Implements SETDEVICESCONFIG, which stores a list of device IDs as the application's configured
 * devices. The given IDs are checked against the installed devices, and only matching ones are
 * saved through SetDevicesConfiguration. Those same devices are returned as output, and errors
 * come back as Error output.
 */
using System;
using System.Linq;
using System.Text;
using ALVARIO.API.Cmd.Outputs;
using ALVARIO.Devices.Enums;

namespace ALVARIO.API.Cmd.Commands
{
    internal class CommandSetDevicesConfig : Interfaces.ICommand
	{
		public string Name
		{
			get { return "SETDEVICESCONFIG"; }
		}

		public string Description
		{
			get { return "Set configured ALVARIO devices for an application."; }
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
				return new Error("0x03", "Missing argument [DeviceIDs]. Type HELP " + Name + " to display more informations.").OutputByFormat(outputFormat);
			}
			else if (args.Length > 3)
			{
				return new Error("0x04", "Invalid argument " + args[3] + ". Type HELP " + Name + " to display more informations.").OutputByFormat(outputFormat);
			}

			string apiKey = args[1];
			// Commas and semicolons both separate IDs, so 12,34;56 yields 12, 34 and 56;
			// surrounding spaces are not trimmed.
			var deviceIDs = args[2].Split(new char[] { ',', ';' });

			try
			{
				using (ALVARIOConfig alvario = new ALVARIOConfig(apiKey))
				{
					// IDs are matched as exact strings against DeviceID.ToString(), and entries
					// that match no installed device are dropped without an error. The query is
					// deferred, so each enumeration reruns the filter over the list GetDevices
					// returned.
					var devices = alvario.GetDevices(DeviceTypes.Any).Where(x => deviceIDs.Contains(x.DeviceID.ToString()));
					var devicesToSet = devices.Select(x => x.DeviceID.ToString()).ToArray();

					alvario.SetDevicesConfiguration(devicesToSet);

					var devicesResult = new Outputs.Devices(devices);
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
			sb.AppendLine(Name + "[Format] [ApiKey] [DeviceIDs]");
			sb.AppendLine();
			sb.AppendLine("[Format]\tOptional parameter specifies output format. [-CSV][-XML][-JSON]");
			sb.AppendLine("[ApiKey]\tYour developer API key.");
			sb.AppendLine("[DeviceIDs]\tComma separated ALVARIO device IDs to be set.");
			
			return sb.ToString();
		}
	}
}
