/*
 * Contract for reader configuration keyed by application type. Device assignments and a
 * fingerprint template format are saved and read per type, and both can be listed across all
 * types. External devices are added by product id, host and port, or removed by device id.
 */
using System.Collections.Generic;

using ALVARIO.Reader.Shared;

namespace ALVARIO.Reader.Config
{
    /// <summary>
    /// Smallest device configuration shape, carrying only its device id.
    /// </summary>
    internal interface IDeviceConfig
    {
        string DeviceID { get; set; }
    }

    internal interface IRDXReaderConfig
    {
        bool Save(AppTypes appType, IList<IDeviceConfig> deviceConfigurations);
        bool SaveFingerprintTemplateFormat(AppTypes appType, FingerprintTemplateFormats fingerprintTemplateFormat);
        bool TryToGet(AppTypes appType, out IList<DeviceConfig> deviceConfigurations);
        bool TryToGetFingerprintTemplateFormat(AppTypes appType, out FingerprintTemplateFormats fingerprintTemplateFormat);

        IDictionary<IDeviceConfig, IList<AppTypes>> GetConfigurations();
        IDictionary<FingerprintTemplateFormats, IList<AppTypes>> GetFingerprintTemplateFormats();

        // Methods for managing external devices
        string AddExternalDevice(string productId, string host, int port);
        bool RemoveExternalDevice(string deviceID);
        bool TryToUpdateDefaultAppTypeDevices(AppTypes appType);
    }
}
