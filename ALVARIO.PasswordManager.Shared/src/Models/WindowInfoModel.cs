using System;

namespace ALVARIO.PasswordManager.Shared.Models
{
	/// <summary>
	/// One open top-level window. The hash code is built from the values, so the window watcher
	/// sees a change in any of them.
	/// </summary>
	internal class WindowInfoModel
	{
		public IntPtr Handle { get; set; }
		public string Title { get; set; }
		public string ProcessName { get; set; }
		public string AdditionalInfo { get; set; }

		public WindowInfoModel Clone()
		{
			return (WindowInfoModel)MemberwiseClone();
		}

		public override int GetHashCode()
		{
			int hash = 17;
			hash = hash * 31 + Handle.GetHashCode();
			hash = hash * 31 + (Title?.GetHashCode() ?? 0);
			hash = hash * 31 + (ProcessName?.GetHashCode() ?? 0);
			hash = hash * 31 + (AdditionalInfo?.GetHashCode() ?? 0);
			return hash;
		}

		public override bool Equals(object obj)
		{
			return obj is WindowInfoModel other && other.Handle == Handle && other.Title == Title && other.ProcessName == ProcessName && other.AdditionalInfo == AdditionalInfo;
		}
	}
}
