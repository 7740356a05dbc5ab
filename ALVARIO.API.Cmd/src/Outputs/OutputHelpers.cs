using ALVARIO.API.Cmd.Enums;
using ALVARIO.API.Cmd.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ALVARIO.API.Cmd.Outputs
{
	/// <summary>
	/// The output format switch is glued to the command name (GETDEVICES-JSON); without one the
	/// plain text output is used.
	/// </summary>
	internal static class OutputHelpers
	{
		private static readonly Dictionary<string, OutputFormats> Switches = new Dictionary<string, OutputFormats>(StringComparer.OrdinalIgnoreCase)
		{
			{ "-CSV", OutputFormats.Csv },
			{ "-XML", OutputFormats.Xml },
			{ "-JSON", OutputFormats.Json }
		};

		public static OutputFormats GetOutputFormat(string[] args)
		{
			if (args.Length > 0)
			{
				foreach (var formatSwitch in Switches)
				{
					if (args[0].EndsWith(formatSwitch.Key, StringComparison.OrdinalIgnoreCase))
					{
						return formatSwitch.Value;
					}
				}
			}
			return OutputFormats.Default;
		}

		/// <summary>
		/// The command name without its output format switch.
		/// </summary>
		public static string RemoveOutputFormat(string name)
		{
			string formatSwitch = Switches.Keys.FirstOrDefault(x => name.EndsWith(x, StringComparison.OrdinalIgnoreCase));
			return formatSwitch == null ? name : name.Substring(0, name.Length - formatSwitch.Length);
		}

		public static string OutputByFormat(this IOutput output, OutputFormats outputFormat)
		{
			switch (outputFormat)
			{
				case OutputFormats.Csv: return output.CsvOutput();
				case OutputFormats.Xml: return output.XmlOutput();
				case OutputFormats.Json: return output.JsonOutput();
				default: return output.DefaultOutput();
			}
		}
	}
}
