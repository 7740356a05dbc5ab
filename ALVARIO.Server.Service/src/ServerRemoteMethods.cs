/*
 * Implements the server-side handlers for remote client requests: returning the server license
 * code, recording client heartbeats, storing login history and serving client update installers in
 * blocks. Each handler fills a Response model, converts it with Map into the matching Result and
 * sets Success before returning. The synchronous license and heartbeat work runs on the thread
 * pool through Task.Run, so every handler can be awaited the same way.
 */
namespace ALVARIO.Server.Service
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Threading.Tasks;

    using ALVARIO.License;
    using ALVARIO.Server.Db;
    using ALVARIO.Server.Shared;
    using ALVARIO.Server.Shared.Models;
    using ALVARIO.Server.Shared.Requests;
    using ALVARIO.Server.Shared.Responses;
    using ALVARIO.Server.Shared.Results;
    using ALVARIO.Utils;
    using ALVARIO.Utils.Cryptography;
    using ALVARIO.Version;

    internal class ServerRemoteMethods
    {
        public static async Task<ResultGetLicense> GetLicenseAsync(RequestGetLicense request)
        {
            return await Task.Run(() =>
                {
                    var licenseInfo = new LicenseInfo(false);
                    var code = licenseInfo.GetLicenseCode();
                    var model = new ResponseGetLicense()
                                    {
                                        LicenseCode = code
                                    };

                    var result = model.Map();
                    result.Success = true;
                    return result;
                });
        }

        /// <summary>
        /// Marks the client active whenever it sends any non-empty license code, and the hash
        /// stored for such clients is computed from serverLicenseCode.
        /// </summary>
        public static async Task<ResultImAlive> ImAlive(RequestImAlive request, string serverLicenseCode)
        {
            return await Task.Run(() =>
            {
                var model = new ResponseImAlive();

                var hashProv = new HashProvider();

                var licenseModel = new ClientLicenseModel()
                                       {
                                           HardwareInfo = request.HardwareInfo,
                                           HardwareStamp = request.HardwareStamp,
                                           ActiveLicense = !string.IsNullOrEmpty(request.LicenseCode),
                                           LastAliveReport = DateTime.UtcNow,
                                           LicenseCodeHash = string.IsNullOrEmpty(request.LicenseCode) ? 
                                           string.Empty : hashProv.ComputeHash(serverLicenseCode)
                                       };

                // Persists the heartbeat stamped with the current UTC time, so LastAliveReport
                // shows when the server handled this request.
                new ClientLicenses().UpdateLicense(licenseModel);

                var result = model.Map();
                result.Success = true;
                return result;
            });
        }

        public static async Task<ResultAddLoginHistory> AddLoginHistory(RequestAddLoginHistory request)
        {
            bool success = false;
            // The database object is disposed before the result is built, and Success mirrors what
            // AddRecordsAsync reported.
            using (var loginHistory = new LoginHistoryDatabase())
            {
                success = await loginHistory.AddRecordsAsync(request.Items);
            }

            var result = new ResponseAddLoginHistory().Map();
            result.Success = success;
            return result;
        }

        public static async Task<ResultGetClientUpdate> GetClientUpdate(RequestGetClientUpdate request)
        {
            VersionInfo verInfo = new VersionInfo();
            bool success = false;
            var responseModel = new ResponseGetClientUpdate();

            // Only a client older than the server's current version gets file data; an up-to-date
            // client receives an empty response with Success true, meaning no update is needed.
            if (verInfo.IsCurrentVersionGreater(request.Version))
            {
                string filePath = GetUpdateFilePath(verInfo.CurrentVersion, request.X64Bit);
                if (File.Exists(filePath))
                {
                    try
                    {
                        // Reads one block of the installer chosen by BlockIndex and BlockSize, so
                        // a client downloads the file over repeated requests; a missing file, a
                        // null block or an exception during the read leaves Success false.
                        var blockData = await FileExtensions.ReadFileBlockAsync(filePath, request.BlockIndex, request.BlockSize);
                        if (blockData != null)
                        {
                            responseModel.FileName = GetUpdateFileName(verInfo.CurrentVersion, request.X64Bit);
                            responseModel.FileData = blockData == null ? null : Convert.ToBase64String(blockData);
                            success = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                success = true;
            }

            var result = responseModel.Map();
            result.Success = success;
            return result;
        }

        private static string GetUpdateFileName(string version, bool x64bit)
        {
            // The configured name is a format template filled in with the version string, with the
            // x64 or x86 installer picked by the client's flag.
            return string.Format(x64bit ? ALVARIO.Server.Service.Configuration.X64_SETUP_FILE : ALVARIO.Server.Service.Configuration.X86_SETUP_FILE, version);
        }

        private static string GetUpdateFilePath(string version, bool x64bit)
        {
            string file = GetUpdateFileName(version, x64bit);
            return AssemblyDirectory + "\\" + ALVARIO.Server.Service.Configuration.SETUP_PATH + "\\" + file;
        }

        private static string AssemblyDirectory
        {
            get
            {
                // EscapedCodeBase is a file URI, so its path is unescaped to restore characters
                // such as spaces before the file name is removed to leave the folder.
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().EscapedCodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }
    }
}
