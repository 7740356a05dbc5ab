/*
 * Enumerates two choices: downloading, or changing an existing installation.
 */
namespace ALVARIO.Live.Enums
{
	internal enum DownloadButtonActions
	{
		Download,
		ChangeInstallation,
	}
}
