/*
 * Output formats selectable for command results, with Default as the first value.
 */
namespace ALVARIO.API.Cmd.Enums
{
	public enum OutputFormats
	{
		Default,
		Csv,
		Xml,
		Json
	}
}
