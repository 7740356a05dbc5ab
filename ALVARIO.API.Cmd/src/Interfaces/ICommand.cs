/*
 * Contract implemented by commands: identity, help text, HELP alignment and argument processing.
 */
namespace ALVARIO.API.Cmd.Interfaces
{
	interface ICommand
	{
		string Name { get; }

		string Description { get; }

		int Tabs { get; }

		string Process(string[] args);

		string Help();
	}
}
