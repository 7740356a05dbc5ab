using Newtonsoft.Json;

namespace ALVARIO.Devices.Models
{
    /// <summary>
    /// One firmware release of the online catalog: its version and where its file is.
    /// </summary>
    public class FirmwareVersion
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("file")]
        public string File { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
