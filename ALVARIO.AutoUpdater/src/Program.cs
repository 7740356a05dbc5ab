using ALVARIO.Server.Shared.Results;
using ALVARIO.Version;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace ALVARIO.AutoUpdater
{
	internal static class Program
	{
		/// <summary>
		/// Size of one block asked from the server, in bytes.
		/// </summary>
		private const int BLOCK_SIZE = 65536;

		internal static int Main(string[] args)
		{
			// ALVARIO Live switches this setting; with auto-updates off, Live checks for updates itself.
			if (!new ALVARIO.AutoUpdater.Shared.Configuration().GetAllowAutoUpdates())
			{
				Console.WriteLine("Automatic updates are disabled.");
				return 0;
			}

			var remote = new RemoteMethods();
			string version = new VersionInfo().CurrentVersion;
			bool x64bit = Environment.Is64BitOperatingSystem;

			var result = DownloadAsync(blockIndex => remote.GetClientUpdate(version, x64bit, blockIndex, BLOCK_SIZE), Path.GetTempPath()).Result;
			if (!result.Success)
			{
				Console.WriteLine("Update failed: " + result.Error);
				return 1;
			}

			if (result.FileName == null)
			{
				Console.WriteLine("ALVARIO is up to date.");
				return 0;
			}

			Console.WriteLine("Installing " + result.FileName);
			try
			{
				Process.Start("msiexec", string.Format("/i \"{0}\" /qn", result.FileName));
			}
			catch (System.ComponentModel.Win32Exception exception)
			{
				Console.WriteLine("Update failed: " + exception.Message);
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Asks for the blocks of the newer setup until the last, shorter block arrives, and writes them into one file in
		/// <paramref name="folder"/>. The result holds the file's path, or no file name when there is no newer version, or the
		/// server's error.
		/// </summary>
		internal static async Task<ResultGetClientUpdate> DownloadAsync(Func<int, Task<ResultGetClientUpdate>> getBlock, string folder)
		{
			string filePath = null;
			for (int blockIndex = 0; ; blockIndex++)
			{
				var block = await getBlock(blockIndex);
				if (!block.Success)
					return block;

				// The server answers without a file when it holds no newer version than this one.
				if (block.FileName == null)
					return new ResultGetClientUpdate() { Success = true };

				byte[] data = Convert.FromBase64String(block.FileData ?? "");
				if (filePath == null)
				{
					filePath = Path.Combine(folder, block.FileName);
					File.Delete(filePath);
				}

				using (var file = new FileStream(filePath, FileMode.Append, FileAccess.Write))
					await file.WriteAsync(data, 0, data.Length);

				if (data.Length < BLOCK_SIZE)
					return new ResultGetClientUpdate() { Success = true, FileName = filePath };
			}
		}
	}
}
