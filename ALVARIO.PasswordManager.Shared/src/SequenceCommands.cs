using System.Collections.Generic;
using ALVARIO.PasswordManager.Shared.Resources;

namespace ALVARIO.PasswordManager.Shared
{
	/// <summary>
	/// The auto-type tokens by category, as the sequence builder lists them and AutoType parses
	/// them, and the sequences the entry form offers.
	/// </summary>
	internal static class SequenceCommands
	{
		public static readonly Dictionary<string, IList<string>> COMMANDS = new Dictionary<string, IList<string>>()
		{
			{ Labels.SequenceCommandsCredentials, new List<string>() { "{USERNAME}", "{PASSWORD}", "{WINDOWS-DOMAIN}", "{WINDOWS-USERNAME}", "{WINDOWS-PASSWORD}" } },
			{ Labels.SequenceCommandsKeys, new List<string>() { "{TAB}", "{ENTER}", "{ESC}", "{UP}", "{DOWN}", "{LEFT}", "{RIGHT}", "{HOME}", "{END}", "{PGUP}", "{PGDN}",
				"{F1}", "{F2}", "{F3}", "{F4}", "{F5}", "{F6}", "{F7}", "{F8}", "{F9}", "{F10}", "{F11}", "{F12}" } },
			{ Labels.SequenceCommandsOther, new List<string>() { "{WINDOW-CLICK}", "{DELAY-100}", "{DELAY-1000}" } }
		};

		/// <summary>
		/// The first one is the sequence of a new entry.
		/// </summary>
		public static readonly IEnumerable<string> DEFAULT_COMBOBOX_SEQUENCES = new List<string>()
		{
			"{USERNAME}{TAB}{PASSWORD}{ENTER}",
			"{USERNAME}{TAB}{PASSWORD}",
			"{PASSWORD}{ENTER}",
			"{WINDOW-CLICK}{USERNAME}{TAB}{PASSWORD}{ENTER}"
		};
	}
}
