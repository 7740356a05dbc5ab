using System;

namespace ALVARIO.PasswordManager.Shared.Models
{
	/// <summary>
	/// What AutoType.Perform types: the entry's user name and password, the Windows logon of the
	/// card holder, the sequence and the target window.
	/// </summary>
	internal class AutoTypeModel
	{
		public IntPtr WindowHandle { get; set; }
		public string WinDomain { get; set; }
		public string WinUsername { get; set; }
		public string WinPassword { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public string Sequence { get; set; }
		public bool Keypress { get; set; }
	}
}
