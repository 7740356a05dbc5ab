using ALVARIO.API.Cmd.Commands;
using ALVARIO.API.Cmd.Interfaces;
using ALVARIO.API.Cmd.Outputs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ALVARIO.API.Cmd
{
	/// <summary>
	/// Every command of the tool, in the order HELP lists them.
	/// </summary>
	internal static class CommandsList
	{
		public static IEnumerable<ICommand> Commands { get; } = new ICommand[]
		{
			new CommandHelp(),
			new CommandGetDevices(),
			new CommandGetDevicesConfig(),
			new CommandSetDevicesConfig(),
			new CommandGetFingerprintTemplateFormat(),
			new CommandSetFingerprintTemplateFormat(),
			new CommandHelloService(),
			new CommandRead(),
			new CommandReadForm(),
			new CommandWrite(),
			new CommandEnrollForm()
		};

		/// <summary>
		/// Names match in any case, with or without an output format switch; null when no
		/// command has the name.
		/// </summary>
		public static ICommand GetCommandByName(string name)
		{
			string commandName = OutputHelpers.RemoveOutputFormat(name);
			return Commands.FirstOrDefault(x => string.Equals(x.Name, commandName, StringComparison.OrdinalIgnoreCase));
		}
	}
}
