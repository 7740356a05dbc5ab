/*
 * Holds constants for a setup folder name and the x86 and x64 installer file-name patterns, whose
 * {0} slot is filled by formatting.
 */
using System.Configuration;
using ALVARIO.Server.Utils.Helpers;

namespace ALVARIO.Server.Service
{
	internal class Configuration
	{
		#region Public Members

		public const string SETUP_PATH = "setup";

		public const string X86_SETUP_FILE = "ALVARIO.v{0}.x86.msi";

		public const string X64_SETUP_FILE = "ALVARIO.v{0}.x64.msi";

		#endregion
	}
}
