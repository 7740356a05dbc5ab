namespace ALVARIO.Version
{
	using System;

	/// <summary>
	/// LatestVersion, DownloadUrl and LatestVersionCreation keep the result of the last successful
	/// check until Reset.
	/// </summary>
	internal interface IVersionInfo
	{
		/// <summary>
		/// Returns string representation of ReaderDX version or "0.0.0" if not installed.
		/// </summary>
		string CurrentVersion { get; }

		/// <summary>
		/// Returns string representation of ReaderDX latest version.
		/// </summary>
		string LatestVersion { get; }

		/// <summary>
		/// Returns latest version creation date.
		/// </summary>
		long LatestVersionCreation { get; }

		/// <summary>
		/// Returns download URL or null if requested version is not found.
		/// </summary>
		string DownloadUrl { get; }

		/// <summary>
		/// Returns time of last check for new version.
		/// </summary>
		DateTime? LastCheck { get; }

		/// <summary>
		/// Is installed version latest version?
		/// </summary>
		bool? IsLatestVersion { get; }

		/// <summary>
		/// Clears the cached latest-version data and last check time shared by all instances.
		/// </summary>
		void Reset();

		/// <summary>
		/// Compares current to given version.
		/// </summary>
		/// <param name="versionToCompare">Given version to compare.</param>
		/// <returns>Return true if current version is greather, otherwise false.</returns>
		bool IsCurrentVersionGreater( string versionToCompare );
	}
}
