/*
 * Implements WRITE, which sends a text payload to one ALVARIO device and reports the device's
 * response. Process checks for the API key, device ID and data, converts escape sequences, and
 * sends the bytes through a new ALVARIOConnection. It then blocks until the send callback delivers
 * a response, which is formatted.
 */
using ALVARIO.API.Cmd.Outputs;
using ALVARIO.API.Interfaces;
using System;
using System.Text;
using System.Threading;

namespace ALVARIO.API.Cmd.Commands
{
	internal class CommandWrite : Interfaces.ICommand
	{
		public string Name
		{
			get { return "WRITE"; }
		}

		public string Description
		{
			get { return "Write data to a connected ALVARIO device."; }
		}

		public int Tabs
		{
			get { return 3; }
		}

		public string Process(string[] args)
		{
			var outputFormat = OutputHelpers.GetOutputFormat(args);

			// Indexes 1 to 3 must hold the API key, device ID and data; a missing key gives 0x02,
			// missing later entries give 0x03, and extras give 0x04.
			if (args.Length < 2)
			{
				return new Error("0x02", "Missing argument [ApiKey]. Type HELP " + Name + " to display more informations.").OutputByFormat(outputFormat);
			}
			else if (args.Length < 3)
			{
				return new Error("0x03", "Missing argument [DeviceID]. Type HELP " + Name + " to display more informations.").OutputByFormat(outputFormat);
			}
			else if (args.Length < 4)
			{
				return new Error("0x03", "Missing argument [Data]. Type HELP " + Name + " to display more informations.").OutputByFormat(outputFormat);
			}
			else if (args.Length > 4)
			{
				return new Error("0x04", "Invalid argument " + args[4] + ". Type HELP " + Name + " to display more informations.").OutputByFormat(outputFormat);
			}

			string apiKey = args[1];

			try
			{
				string deviceId = args[2];
				// Backslash-r and backslash-n typed as two characters become CR and LF, so AB\r\n
				// becomes the bytes A, B, 13, 10.
				string data = args[3].Replace("\\r", "\r").Replace("\\n", "\n");
				ISendDataResponse response = null;
				ALVARIOConnection alvarioConnection = new ALVARIOConnection(apiKey, ".");

				// Encoding.ASCII turns any non-ASCII character into a question mark before
				// sending.
				alvarioConnection.SendData(deviceId, System.Text.Encoding.ASCII.GetBytes(data), new ALVARIOConnection.SendDataCallback((ISendDataResponse x) =>
				{
					response = x;
				}));

				// Polls every 10 ms until the callback has stored a response.
				while (response == null)
				{
					Thread.Sleep(10);
				}

				alvarioConnection.Dispose();

				var receivedResponse = new ReceivedResponse(response);
				return receivedResponse.OutputByFormat(outputFormat);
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
			sb.AppendLine(Name + "[Format] [ApiKey] [DeviceID] [Data]");
			sb.AppendLine();
			sb.AppendLine("[Format]\tOptional parameter specifies output format. [-CSV][-XML][-JSON]");
			sb.AppendLine("[ApiKey]\tYour developer API key.");
			sb.AppendLine("[DeviceID]\tID of ALVARIO device to which data will be sent.");
			sb.AppendLine("[Data]\t\tData to send.");
			return sb.ToString();
		}
	}
}
