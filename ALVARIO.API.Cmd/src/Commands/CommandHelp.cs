/*
 * Implements HELP: with no argument it lists every registered command, otherwise it shows the
 * detailed help of the named command.
 */
using System;
using System.Text;
using ALVARIO.API.Cmd.Interfaces;

namespace ALVARIO.API.Cmd.Commands
{
	internal class CommandHelp : ICommand
	{
		public string Name
		{
			get { return "HELP"; }
		}

		public string Description
		{
			get { return "Displays list of all commands."; }
		}

		public int Tabs
		{
			get { return 3; }
		}

		public string Process(string[] args)
		{
			if (args.Length > 1)
			{
				string arg = args[1];
				// When the lookup returns null, a plain text hint is returned rather than
				// formatted Error output.
				ICommand command = CommandsList.GetCommandByName(arg);

				if (command == null)
				{
					StringBuilder sb = new StringBuilder();
					sb.AppendLine("Unknown argument " + arg + ". Type " + Name + " to get list of all commands.");
					return sb.ToString();
				}

				return command.Help();
			}
			else
			{
				return Help();
			}
		}

		public string Help()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("For more information on a specific command, type " + Name + " command-name.");
			foreach (ICommand command in CommandsList.Commands)
			{
				sb.Append(command.Name);
				// Tabs pads each name so descriptions line up, for example three tabs after READ
				// but one after GETDEVICESCONFIG.
				for (int i = 0; i < command.Tabs; i++)
				{
					sb.Append("\t");
				}

				sb.Append(command.Description);
				sb.Append("\r\n");


			}
			return sb.ToString();
		}
	}
}
