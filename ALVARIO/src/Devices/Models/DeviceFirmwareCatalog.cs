/*
 * Models the catalog JSON as a dictionary keyed by string, where each value holds the latest
 * version details and a changelog text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Timers;


namespace ALVARIO.Devices.Models
{
    public class FirmwareCatalog : Dictionary<string, DeviceFirmware>
    {

    }
    public class DeviceFirmware
    {
        /// <summary>
        /// Contains a firmware version and file URL that is latest
        /// </summary>
        [JsonProperty("latest")]
        public FirmwareVersion Latest { get; set; } = new FirmwareVersion();

        /// <summary>
        /// Contains information about changes in firmware
        /// </summary>
        [JsonProperty("changelog")]
        public string Changelog { get; set; }
    }
}
