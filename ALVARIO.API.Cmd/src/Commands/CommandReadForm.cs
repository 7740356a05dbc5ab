/*
 * Implements READFORM, which shows the ALVARIO reader window and returns whatever data it reports.
 * Process validates the API key and an optional reader type, then runs the form from
 * ALVARIODeviceForm with Application.Run and captures data through a callback. Once the form
 * closes, it outputs the data, or a Cancelled marker if the callback never fired.
 */
using ALVARIO.API.Cmd.Outputs;
using ALVARIO.Reader.Shared;
using System;
using System.Text;
using System.Windows.Forms;

namespace ALVARIO.API.Cmd.Commands
{
	internal class CommandReadForm : Interfaces.ICommand
	{
		/// <summary>
		/// Upper-case reader-type names, compared against the upper-cased third argument.
		/// </summary>
		private const string READERS_CARD = "CARD";
		private const string READERS_FINGERPRINT = "FINGERPRINT";

		public string Name
		{
			get { return "READFORM"; }
		}

		public string Description
		{
			get { return "Opens the default form for data reading from ALVARIO devices."; }
		}

		public int Tabs
		{
			get { return 2; }
		}

		public string Process(string[] args)
		{
			var outputFormat = OutputHelpers.GetOutputFormat(args);

			// Called before the argument checks, so it also runs when an error is returned.
			Application.EnableVisualStyles();

			if (args.Length < 2)
			{
				return new Error("0x02", "Missing argument [ApiKey]. Type HELP " + Name + " to display more informations.").OutputByFormat(outputFormat);
			}
			else if (args.Length > 2 && !IsReaderTypeValid(args[2]))
			{
				// The reader type is checked before the extra-argument rule, so with four entries
				// a bad third entry reports [ReaderType] rather than the fourth entry.
				return new Error("0x04", "Invalid argument [ReaderType]. Type HELP " + Name + " to display more informations.").OutputByFormat(outputFormat);
			}
			else if (args.Length > 3)
			{
				return new Error("0x04", "Invalid argument " + args[3] + ". Type HELP " + Name + " to display more informations.").OutputByFormat(outputFormat);
			}

			string apiKey = args[1];
			// All means no reader-type limit was given.
			var readerType = ReaderTypes.All;
			if (args.Length > 2)
			{
				readerType = GetReaderType(args[2]);
			}

			try
			{
				DataEventArgs dataReceived = null;
				// Application.Run blocks until the form closes; the callback only records the
				// latest DataEventArgs for use afterwards.
				Application.Run(new ALVARIODeviceForm(apiKey).CreateReaderForm(readerType, new ALVARIODeviceForm.OnReaderFormDataReceivedDelegate((DataEventArgs dataEventArgs) =>
				{
					dataReceived = dataEventArgs;
				})));

				if (dataReceived != null)
				{
					var receivedData = new ReceivedData(dataReceived);
					return receivedData.OutputByFormat(outputFormat);
				}
				else
				{
					var cancelled = new ReceivedData("Cancelled");
					return cancelled.OutputByFormat(outputFormat);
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
			sb.AppendLine(Name + "[Format] [ApiKey] [ReaderType]");
			sb.AppendLine();
			sb.AppendLine("[Format]\tOptional parameter specifies output format. [-CSV][-XML][-JSON]");
			sb.AppendLine("[ApiKey]\tYour developer API key.");
			sb.AppendLine("[ReaderType]\tOptional parameter to limit readers that will be used. [Card][Fingerprint]");
			return sb.ToString();
		}

		private ALVARIO.Reader.Shared.ReaderTypes GetReaderType(string reader)
		{
			// Comparison ignores case through ToUpper, so card maps to CardReaders; anything else
			// maps to All.
			switch (reader.ToUpper())
			{
				case READERS_CARD: return ALVARIO.Reader.Shared.ReaderTypes.CardReaders;
				case READERS_FINGERPRINT: return ALVARIO.Reader.Shared.ReaderTypes.FingerprintReaders;
				default: return ALVARIO.Reader.Shared.ReaderTypes.All;
			}
		}

		private bool IsReaderTypeValid(string reader)
		{
			if (reader.ToUpper() == READERS_CARD || reader.ToUpper() == READERS_FINGERPRINT)
			{
				return true;
			}
			return false;
		}
	}
}
