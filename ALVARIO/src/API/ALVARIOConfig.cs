/*
 * Reads and writes the stored reader configuration for the app type derived from an API key, then
 * tells the service on the local machine to reload. The app type is the only state shared between
 * calls; each method builds a fresh ALVARIOReaderConfig. SetApiKey, called directly or by the
 * constructor, must run first, because every other method except Dispose throws while appType is
 * None. The two setters save first and then open a short-lived reader client to send the matching
 * refresh command. The getters and the external device methods touch only the stored configuration
 * and send nothing.
 */
using ALVARIO.API.Responses;
using ALVARIO.Devices;
using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Reader.Client;
using ALVARIO.Reader.Config;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Responses;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ALVARIO.API
{
    /// <summary>
    /// Works on the local configuration directly instead of through a connection, and then tells
    /// the local service to reload.
    /// </summary>
    public class ALVARIOConfig : IRDXConfig, IDisposable
    {
        /// <summary>
        /// None stands for no valid key; the parameterless constructor and Dispose both leave the
        /// instance in this state.
        /// </summary>
        private AppTypes appType = AppTypes.None;

        public ALVARIOConfig()
        {
        }

        public ALVARIOConfig(String apiKey)
        {
            this.SetApiKey(apiKey);
        }

        public void SetApiKey(String apiKey)
        {
            // appType is assigned before the check, so a failed call with a bad key also discards
            // a previously valid app type.
            this.appType = ApiKeys.GetAppType(apiKey);
            if (this.appType == AppTypes.None)
                throw new Exception("Invalid API key.");
        }

        public IDeviceBase[] GetDevices(params DeviceTypes[] deviceTypes)
        {
            if (this.appType == AppTypes.None)
                throw new Exception("Invalid API key.");
            // Devices come from DeviceUtils rather than from the stored configuration; the app
            // type is used only for the key check.
            return DeviceUtils.GetDevices(deviceTypes).ToArray<IDeviceBase>();
        }

        public void SetDevicesConfiguration(params string[] deviceIDs)
        {
            if (this.appType == AppTypes.None)
                throw new Exception("Invalid API key.");

            // A null deviceIDs array passes null on to Save, whereas an array of only empty IDs
            // gives an empty list.
            IList<IDeviceConfig> deviceConfigs = null;
            if (deviceIDs != null)
            {
                deviceConfigs = new List<IDeviceConfig>();
                foreach (var deviceID in deviceIDs)
                {
                    // Null and empty IDs are skipped, so an input of "A", "" and "B" saves two
                    // configurations, A and B.
                    if (!String.IsNullOrEmpty(deviceID))
                    {
                        DeviceConfig deviceConfig = new DeviceConfig(deviceID);
                        deviceConfigs.Add(deviceConfig);
                    }
                }
            }
            ALVARIOReaderConfig readerConfig = new ALVARIOReaderConfig();
            // The refresh below is sent only after this save, so the service reloads a
            // configuration that already holds the new devices.
            readerConfig.Save(appType, deviceConfigs);

            // The service is always notified on the local machine "." with no app type, whatever
            // server a connection may use.
            using (IRDXReaderClient reader = ALVARIOReaderClientFactory.Instance(AppTypes.None, ClientTypes.None, ReaderTypes.All, "."))
            {
                // The null callback means no reply is awaited, and the using block disposes the
                // client as soon as the command has been sent.
                reader.SendCommand(Commands.RefreshConfig, null, null);
            }
        }

        public String[] GetDevicesConfiguration()
        {
            if (this.appType == AppTypes.None)
                throw new Exception("Invalid API key.");
            ALVARIOReaderConfig readerConfig = new ALVARIOReaderConfig();
            IList<DeviceConfig> deviceConfigs = null;
            // Returns null when no configuration has been stored for this app type.
            if(readerConfig.TryToGet(appType, out deviceConfigs))
            {
                // Only the IDs are returned; a stored but empty list gives an empty array, unlike
                // the null returned when nothing is stored.
                return deviceConfigs.Select(x => x.DeviceID).ToArray();
            }
            return null;
        }

        public void SetFingerprintTemplateFormat(Enums.FingerprintTemplateFormat fingerprintTemplateFormat)
        {
            if (this.appType == AppTypes.None)
                throw new Exception("Invalid API key.");

            ALVARIOReaderConfig readerConfig = new ALVARIOReaderConfig();
            // The cast relies on the public enum and the shared enum having the same numeric
            // values.
            readerConfig.SaveFingerprintTemplateFormat(appType, (FingerprintTemplateFormats)fingerprintTemplateFormat);

            // This is the same local, app-type-free notification as in SetDevicesConfiguration,
            // but with the fingerprint refresh command.
            using (IRDXReaderClient reader = ALVARIOReaderClientFactory.Instance(AppTypes.None, ClientTypes.None, ReaderTypes.All, "."))
            {
                reader.SendCommand(Commands.RefreshFingerprintTemplateFormats, null, null);
            }
        }

        public Enums.FingerprintTemplateFormat GetFingerprintTemplateFormat()
        {
            if (this.appType == AppTypes.None)
                throw new Exception("Invalid API key.");
            ALVARIOReaderConfig readerConfig = new ALVARIOReaderConfig();
            FingerprintTemplateFormats template;
            if(readerConfig.TryToGetFingerprintTemplateFormat(appType, out template))
            {
                return (Enums.FingerprintTemplateFormat)template;
            }
            // When no format has been stored, the default is ISO_19794_2_FMR.
            return Enums.FingerprintTemplateFormat.ISO_19794_2_FMR;
        }

        public String AddExternalDevice(String productId, String host, Int32 port)
        {
            if (this.appType == AppTypes.None)
                throw new Exception("Invalid API key.");
            ALVARIOReaderConfig readerConfig = new ALVARIOReaderConfig();
            // The string from the configuration is returned unchanged, and no refresh command is
            // sent, unlike in the setters above.
            return readerConfig.AddExternalDevice(productId, host, port);
        }

        public Boolean RemoveExternalDevice(String deviceID)
        {
            if (this.appType == AppTypes.None)
                throw new Exception("Invalid API key.");
            ALVARIOReaderConfig readerConfig = new ALVARIOReaderConfig();
            // The removal result is passed through unchanged, and the service is not notified.
            return readerConfig.RemoveExternalDevice(deviceID);
        }

        /// <summary>
        /// Holds no resources; clearing the key only makes later calls throw.
        /// </summary>
        public void Dispose()
        {
            // SetApiKey can be called afterwards to make the same instance usable again.
            this.appType = AppTypes.None;
        }
    }
}
