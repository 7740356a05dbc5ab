using System;
using System.IO;

namespace ALVARIO.API.Cmd.Outputs
{
	/// <summary>
	/// While it lives, whatever else writes to the console (a device component) goes nowhere, so
	/// that the command's result is the only output; Dispose restores the console.
	/// </summary>
	internal class OutputSink : IDisposable
	{
		private readonly TextWriter output;
		private readonly TextWriter error;

		public OutputSink()
		{
			output = Console.Out;
			error = Console.Error;
			Console.SetOut(TextWriter.Null);
			Console.SetError(TextWriter.Null);
		}

		public void Dispose()
		{
			Console.SetOut(output);
			Console.SetError(error);
		}
	}
}
