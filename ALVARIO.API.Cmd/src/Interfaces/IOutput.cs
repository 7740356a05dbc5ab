/*
 * Contract for result objects that render themselves in each supported output format.
 */
namespace ALVARIO.API.Cmd.Interfaces
{
	interface IOutput
	{
		string DefaultOutput();

		string CsvOutput();

		string XmlOutput();

		string JsonOutput();
	}
}
