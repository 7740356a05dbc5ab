/*
 * Implements READ, which waits a bounded time for the first data event from the ALVARIO service
 * and returns it. Process validates the API key and a timeout in seconds, subscribes DataReceived
 * on a new connection, and polls the field that the handler fills. When data arrives or time runs
 * out, it unsubscribes, disposes the connection and formats either the data or a TimeoutExpired
 * marker.
 */
using ALVARIO.API.Cmd.Outputs;
using ALVARIO.API.Interfaces;
using ALVARIO.Reader.Shared;
using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace ALVARIO.API.Cmd.Commands
{
	internal class CommandRead : Interfaces.ICommand
	{
		/// <summary>
		/// Written by DataReceived and read by the polling loop in Process; reset to null at the
		/// start of each call.
		/// </summary>
		private DataEventArgs dataReceived;

		public string Name
		{
			get { return "READ"; }
		}

		public string Description
		{
			get { return "Start waiting and read data from configured ALVARIO devices."; }
		}

		public int Tabs
		{
			get { return 3; }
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
				return new Error("0x03", "Missing argument [Timeout]. Type HELP " + Name + " to display more informations.").OutputByFormat(outputFormat);
			}
			else if (args.Length > 3)
			{
				return new Error("0x04", "Invalid argument " + args[3] + ". Type HELP " + Name + " to display more informations.").OutputByFormat(outputFormat);
			}

			string apiKey = args[1];
			int timeOut;
			// Timeout must parse as an integer from 1 to 600, so 0, 601 or abc all give error
			// 0x04.
			if (!int.TryParse(args[2], out timeOut) || timeOut < 1 || timeOut > 600)
			{
				return new Error("0x04", "Invalid argument [Timeout] " + args[2] + ". Type HELP " + Name + " to display more informations.").OutputByFormat(outputFormat);
			}

			try
			{
				dataReceived = null;
				ALVARIOConnection alvarioConnection = new ALVARIOConnection(apiKey, ".");
				alvarioConnection.DataReceived += DataReceived;

				DateTime timeOutStart = DateTime.UtcNow;
				// With timeOut 30 the loop ends about 30 s after timeOutStart, or sooner once the
				// handler stores data; the 10 ms sleep bounds how late arriving data is noticed.
				while (dataReceived == null && timeOutStart.AddSeconds(timeOut) > DateTime.UtcNow)
				{
					Thread.Sleep(10);
				}

				alvarioConnection.DataReceived -= DataReceived;
				alvarioConnection.Dispose();

				if (dataReceived != null)
				{
					var receivedData = new ReceivedData(dataReceived);
					return receivedData.OutputByFormat(outputFormat);
				}
				else
				{
					var receivedData = new ReceivedData("TimeoutExpired");
					return receivedData.OutputByFormat(outputFormat);
				}
			}
			catch (Exception ex)
			{
				return new Error(ex.Message).OutputByFormat(outputFormat);
			}
		}

		private void DataReceived(object sender, DataEventArgs dataEventArgs)
		{
			// Each event overwrites the field; the loop in Process stops as soon as it sees a
			// non-null value.
			dataReceived = dataEventArgs;
		}

		public string Help()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(Description);
			sb.AppendLine();
			sb.AppendLine(Name + "[Format] [ApiKey] [Timeout]");
			sb.AppendLine();
			sb.AppendLine("[Format]\tOptional parameter specifies output format. [-CSV][-XML][-JSON]");
			sb.AppendLine("[ApiKey]\tYour developer API key.");
			sb.AppendLine("[Timeout]\tNumber of seconds to wait. Valid value is 1-600.");
			return sb.ToString();
		}
	}
}
