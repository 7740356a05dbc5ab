/*
 * Implements GETDEVICESCONFIG, which reports only those installed devices whose IDs appear in the
 * application's stored device configuration. It reads that configuration and the full device list
 * through one ALVARIOConfig opened with the API key, filters the list and formats the result.
 * Failures come back as Error output.
 */
using ALVARIO.API.Cmd.Outputs;
using ALVARIO.Devices.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ALVARIO.API.Cmd.Commands
{
    internal class CommandGetDevicesConfig : Interfaces.ICommand
	{
		public string Name
		{
			get { return "GETDEVICESCONFIG"; }
		}

		public string Description
		{
			get { return "Displays configured ALVARIO devices for an application."; }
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
			else if (args.Length > 2)
			{
				return new Error("0x04", "Invalid argument " + args[2] + ". Type HELP " + Name + " to display more informations.").OutputByFormat(outputFormat);
			}

			string apiKey = args[1];

			try
			{
				using (ALVARIOConfig alvario = new ALVARIOConfig(apiKey))
				{
					var configured = alvario.GetDevicesConfiguration();
					var devices = new List<Devices.Interfaces.IDeviceBase>();
					// A null configuration yields an empty device list instead of failing, so the
					// output is an empty set.
					if (configured != null)
					{
						// Matching compares each device's DeviceID as a string, so a stored ID
						// that no installed device has is simply not listed.
						devices = alvario.GetDevices(DeviceTypes.Any).Where(x => configured.Contains(x.DeviceID.ToString())).ToList();
					}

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
			sb.AppendLine(Name + "[Format] [ApiKey]");
			sb.AppendLine();
			sb.AppendLine("[Format]\tOptional parameter specifies output format. [-CSV][-XML][-JSON]");
			sb.AppendLine("[ApiKey]\tYour developer API key.");
			return sb.ToString();
		}
	}
}
