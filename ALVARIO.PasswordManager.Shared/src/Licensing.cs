namespace ALVARIO.PasswordManager.Shared
{
	/// <summary>
	/// Licence modules of the two editions: the client checks "Passwords" (the module the status
	/// bar names for ALVARIO.PasswordManager), the server edition "Server".
	/// </summary>
	internal static class Licensing
	{
		public const string LICENSE_MODULE_CLIENT = ALVARIO.License.Configuration.MODULE_KEY_PASSWORDS;
		public const string LICENSE_MODULE_SERVER = ALVARIO.License.Configuration.MODULE_KEY_SERVER;
	}
}
