/*
 * Implements HELLOSERVICE, a reachability check for the ALVARIO service. After the usual
 * single-key argument check it opens an ALVARIOConnection and calls HelloService. It reports
 * Success, or Error with the reason text, in the chosen output format.
 */
using ALVARIO.API.Cmd.Outputs;
using System;
using System.Text;

namespace ALVARIO.API.Cmd.Commands
{
	internal class CommandHelloService : Interfaces.ICommand
	{
		public string Name
		{
			get { return "HELLOSERVICE"; }
		}

		public string Description
		{
			get { return "Checks if the ALVARIO service is running and can be reached."; }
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
			else if (args.Length > 2)
			{
				return new Error("0x04", "Invalid argument " + args[2] + ". Type HELP " + Name + " to display more informations.").OutputByFormat(outputFormat);
			}

			string apiKey = args[1];

			try
			{
				ALVARIOConnection alvario = new ALVARIOConnection(apiKey, ".");
				bool success;
				string reason;
				// On a true result a fixed success message is produced; on false, the reason
				// filled in here is passed through unchanged as the Error text.
				success = alvario.HelloService(out reason, 1000);
				// The connection is disposed before the response is built, since only the success
				// flag and reason are needed afterwards.
				alvario.Dispose();
				if (success)
				{
					var serviceResponse = new ServiceResponse("Success", "The ALVARIO service has answered.");
					return serviceResponse.OutputByFormat(outputFormat);
				}
				else
				{
					var serviceResponse = new ServiceResponse("Error", reason);
					return serviceResponse.OutputByFormat(outputFormat);
				}

			}
			catch (Exception ex)
			{
				// Exceptions, including any from the connection constructor, produce Error output
				// instead of a ServiceResponse.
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
