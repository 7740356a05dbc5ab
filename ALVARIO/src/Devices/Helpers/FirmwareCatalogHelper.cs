/*
 * Fetches a JSON firmware catalog over HTTP, deserializes it into a FirmwareCatalog, downloads
 * firmware files as byte arrays, and compares major.minor version strings. The version text to
 * compare can be taken from a reader name string. ParseFirmwareVersionFromSharpString returns a
 * token that IsLatestFirmware then checks against another version string. Network and parse
 * failures come back as a null result rather than an exception, so callers must test for null.
 * Only a blank URL throws.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ALVARIO.Devices.Models;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;

namespace ALVARIO.Devices.Helpers
{
    internal class FirmwareCatalogHelper
    {
        #region URL
        /// <summary>
        /// Contains list of firmware
        /// </summary>
        public const string FIRMWARE_CATALOG_URL = "https://cydarel.vendor.example:7443/FW/firmware.json";

        #endregion

        /// <summary>
        /// Parse firmwarwe catalog string to FirmwareCatalog object
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static FirmwareCatalog ParseFirmwareCatalog(string json)
        {
            // JSON properties with no matching member are skipped instead of failing, and explicit
            // nulls in the JSON are written into the target properties.
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Include,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };
            return JsonConvert.DeserializeObject<FirmwareCatalog>(json, settings);
        }

        public static async Task<FirmwareCatalog> LoadFirmwareCatalogAsync()
        {
            // Returns null under the same conditions as the URL overload.
            return await LoadFirmwareCatalogFromUrlAsync(FIRMWARE_CATALOG_URL);
        }

        public static async Task<FirmwareCatalog> LoadFirmwareCatalogFromUrlAsync(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                throw new ArgumentException("URL cannot be null or empty.", nameof(url));

            // Any failure is caught and turned into a null return. This includes the 10 second
            // timeout, a non-success HTTP status thrown by GetStringAsync, and malformed JSON
            // rejected by ParseFirmwareCatalog.
            try
            {
                var httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                string json = await httpClient.GetStringAsync(url);
                return ParseFirmwareCatalog(json);
            }
            catch 
            {
                return null;
            }
        }

        /// <summary>
        /// Abstraction helper for downloading byte info within try-catch block
        /// </summary>
        /// <param name="url">URL adress of file</param>
        /// <returns>File as the byte array</returns>
        public static async Task<byte[]> DownloadFirmwareAsync(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                    throw new ArgumentException("URL cannot be null or empty.", nameof(url));

            // The timeout here is 30 seconds, longer than the catalog fetch. Any exception makes
            // the method fall through to return null.
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(30);

                    byte[] firmwareBytes = await httpClient.GetByteArrayAsync(url).ConfigureAwait(false);
                    return firmwareBytes;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Returns true when currentVersion is at least latestVersion, comparing major first and
        /// minor only on a tie. For example, "2.0" against "1.9" is true, and "1.3" against "1.10"
        /// is false because 3 &lt; 10 numerically. Blank or unparsable input on either side gives
        /// false.
        /// </summary>
        public static bool IsLatestFirmware(string currentVersion, string latestVersion)
        {
            if (string.IsNullOrWhiteSpace(currentVersion) || string.IsNullOrWhiteSpace(latestVersion))
            {
                return false;
            }

            if (!TryParseVersion(currentVersion, out var currentMajor, out var currentMinor))
            {
                return false;
            }

            if (!TryParseVersion(latestVersion, out var latestMajor, out var latestMinor))
            {
                return false;
            }

            if (currentMajor > latestMajor)
            {
                return true;
            }

            if (currentMajor < latestMajor)
            {
                return false;
            }

            return currentMinor >= latestMinor;
        }

        /// <summary>
        /// Accepts exactly two dot-separated integer parts after trimming, so "1.3" parses while
        /// "1", "1.3.0" or "v1.3" fail. On failure both outputs stay 0.
        /// </summary>
        private static bool TryParseVersion(string version, out int major, out int minor)
        {
            major = 0;
            minor = 0;

            var parts = version.Trim().Split('.');
            if (parts.Length != 2)
            {
                return false;
            }

            if (!int.TryParse(parts[0], out var parsedMajor))
            {
                return false;
            }

            if (!int.TryParse(parts[1], out var parsedMinor))
            {
                return false;
            }

            major = parsedMajor;
            minor = parsedMinor;
            return true;
        }

        /// <summary>
        /// Taking string with firmware version as line outputed from device.
        /// </summary>
        /// <param name="s">Item from PC/SC Reader.Name (e.g. "OMNIKEY 3x21 Identif-B-1.3"</param>
        /// <returns>Trimmed text before the first dash, or the whole trimmed text when there is no dash</returns>
        public static string ParseDeviceNameFromSharpString(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;

            s = s.Trim();

            var dash = s.IndexOf('-');

            if (dash < 0)
            {
                return s;
            }

            // TrimEnd with an empty array trims trailing whitespace. For example, "Reader X
            // -B-1.3" cuts at the first dash and yields "Reader X".
            return s.Substring(0, dash).TrimEnd(Array.Empty<char>());
        }

        /// <summary>
        /// Parses and returns firmware version as the second token split by dash or space (e.g. from "B-1.3" returns 1.3)
        /// </summary>
        public static string ParseFirmwareVersionFromSharpString(string sharpString)
        {
            if (string.IsNullOrEmpty(sharpString)) return null;

            // Spaces split as well as dashes, so the result is the second token of either kind.
            // "B-1.3" gives "1.3", while "Reader B-1.3" gives "B".
            var tokens = sharpString.Split(new[] { '-', ' ' });

            if (tokens.Length >= 2)
            {
                return tokens[1];
            }
            else
            {
                return null;
            }
            
        }
    }
}
