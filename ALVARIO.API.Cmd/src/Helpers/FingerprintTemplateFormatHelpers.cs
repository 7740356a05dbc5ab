using ALVARIO.API.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ALVARIO.API.Cmd.Helpers
{
	/// <summary>
	/// The fingerprint template formats by name, as the commands accept and print them.
	/// </summary>
	internal static class FingerprintTemplateFormatHelpers
	{
		public static IEnumerable<string> GetFingerprintTemplateFormats()
		{
			return Enum.GetNames(typeof(FingerprintTemplateFormat));
		}

		/// <summary>
		/// Matches a format name in any case; null for anything else, numbers included.
		/// </summary>
		public static FingerprintTemplateFormat? ParseFingerprintTemplateFormat(string name)
		{
			string formatName = GetFingerprintTemplateFormats().FirstOrDefault(x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase));
			if (formatName == null)
			{
				return null;
			}
			return (FingerprintTemplateFormat)Enum.Parse(typeof(FingerprintTemplateFormat), formatName);
		}
	}
}
