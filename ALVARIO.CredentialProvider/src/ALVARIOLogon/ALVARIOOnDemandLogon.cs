/*
 * Turns reader input into a Windows logon. A reader client delivers identifier data (card IDs,
 * fingerprint templates and smart-card certificate items) and field-status events. Each identifier
 * is looked up in credential storage, may be held until a PIN is checked, and on a match is passed
 * to OnLogon subscribers before the provider is told its credentials changed. Three one-shot
 * timers run alongside: a device timer re-checks configuration every second, a notification timer
 * renews reader blinking, and an invalid-credentials timer restores the tile text after a failure.
 * The in-field smart-card list is shared between reader callbacks, timers and tile calls under a
 * reader-writer lock, and each notification round's reply dictionary is locked per instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using ALVARIO.CredentialManager.Shared;
using ALVARIO.CredentialProvider.Resources;
using ALVARIO.CredentialStorage;
using ALVARIO.CredentialStorage.Entities;
using ALVARIO.CredentialStorage.Entities.Enums;
using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.CredentialStorage.Interfaces;
using ALVARIO.CredentialStorage.Results;
using ALVARIO.Devices;
using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Reader.Client;
using ALVARIO.Reader.Config;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Models;
using ALVARIO.Reader.Shared.ReaderOperations;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Response;
using ALVARIO.Reader.Shared.Responses;
using ALVARIO.Server.Shared;
using ALVARIO.Server.Shared.Enums;
using ALVARIO.Server.Shared.Models;
using ALVARIO.Server.Shared.Results;
using ALVARIO.Services.Shared;
using ALVARIO.Utils.Cryptography;
using DevicesStatus = ALVARIO.CredentialProvider.Resources.DevicesStatus;
using Mapper = ALVARIO.CredentialStorage.Mapper;

namespace ALVARIO.CredentialProvider.ALVARIOLogon
{
    /// <summary>
    /// Signature of OnLogon: it receives the matched credentials and the ID string of the device
    /// that supplied the identifier.
    /// </summary>
    internal delegate void ALVARIOLogonDelegate(IRDXCredentialsBase credentials, string deviceID);

    /// <summary>
    /// The ALVARIO logon
    /// </summary>
    public sealed class ALVARIOOnDemandLogon : IDisposable
    {
        /// <summary>
        /// Provider whose event sink is sent CredentialsChanged after a successful match, once
        /// OnLogon has returned.
        /// </summary>
        private readonly ALVARIOWindowsCredentialProvider credentialProvider;
        /// <summary>
        /// Tile that receives login text, error text and status refreshes from every path in this
        /// class, including callbacks that run on reader and timer threads.
        /// </summary>
        private readonly ALVARIOWindowsCredentialProviderTile credentialProviderTile;
        /// <summary>
        /// One-shot timer armed after a failed attempt. When it fires after
        /// INVALID_CREDENTIALS_TIMER_DELAY ms it clears certificateError, restores the default text
        /// and restarts the device timer.
        /// </summary>
        private System.Threading.Timer invalidCredentialsTimer;
        private const int INVALID_CREDENTIALS_TIMER_DELAY = 2000;
        /// <summary>
        /// One-shot timer that its own callback re-arms while this field is non-null. Setting the
        /// field to null through StopDeviceTimer is what ends the loop.
        /// </summary>
        private System.Threading.Timer devicesTimer;
        private const int DEVICES_TIMER_DELAY = 1000;
        private System.Threading.Timer notificationTimer;
        /// <summary>
        /// Used in two ways: doubled as the Blink argument (600), and minus 30, then times 1000, as
        /// the renewal delay in ms (270000, so 270 s).
        /// </summary>
        const int NOTIFICATION_CYCLE_LENGTH = 300;
        /// <summary>
        /// Created once in the constructor. A successful logon unsubscribes and disposes it, and
        /// Dispose disposes it and sets it to null.
        /// </summary>
        private IRDXReaderClient ALVARIOReader;
        private ALVARIOReaderConfig ALVARIOConfig;
        /// <summary>
        /// Devices included in the latest notification round. The device timer compares it with
        /// freshly enumerated devices to spot changes. TurnOnReaderNotification replaces it,
        /// TurnOffReaderNotification clears it, and Finish drops the device that produced the data.
        /// </summary>
        private IList<IDeviceBase> notifyingDevices = new List<IDeviceBase>();
        /// <summary>
        /// Per-round map from device to reply status, where None means a reply is still awaited.
        /// Each round builds a new instance, and reply handlers lock the instance they captured.
        /// </summary>
        private IDictionary<DeviceIdentity, ResponseStatus> devicesToNotify;
        /// <summary>
        /// Latch so the CouldNotConnect message is set only once. No code in this class resets it.
        /// </summary>
        private bool occupiedBoxShowed;
        /// <summary>
        /// Guards smartCardDeviceIDsInField, which status events write and which timers and tile
        /// queries read.
        /// </summary>
        private readonly ReaderWriterLockSlim smartCardDeviceIDsInFieldLock = new ReaderWriterLockSlim();
        /// <summary>
        /// IDs of smart-card readers that currently report a card in field, with no duplicates. The
        /// first entry is the reader used for loading and verifying certificates.
        /// </summary>
        private List<string> smartCardDeviceIDsInField = new List<string>();
        /// <summary>
        /// True from an in-field event until the certificate load succeeds or fails. It is reset on
        /// every status event and set again if a card is still present.
        /// </summary>
        internal bool isSmartCardLoading;
        /// <summary>
        /// True while VerifyCertificate waits for the reader's reply. Failures and LoadCertificates
        /// clear it.
        /// </summary>
        internal bool isSmartCardVerifying;
        /// <summary>
        /// Message for the last certificate failure. InvalidCredentialsTimer_Ended and Dispose
        /// clear it.
        /// </summary>
        internal string certificateError;
        /// <summary>
        /// Null when nothing is loaded or the last load failed. An empty list means the card's
        /// certificates had no unexpired stored match.
        /// </summary>
        internal List<CertificateItem> certificates;
        internal string verificationRequest;
        /// <summary>
        /// Delays the certificate load after a status event. Each event disposes and may re-create
        /// it, so several quick in and out events lead to one load after the last of them.
        /// </summary>
        private System.Threading.Timer loadCertificateTimer;
        private const int LOAD_CERTIFICATE_DELAY = 2000;
        /// <summary>
        /// Non-null only while a matched identity waits for its PIN. It holds everything VerifyPin
        /// needs to finish or fail that attempt.
        /// </summary>
        internal ALVARIOOnDemandLogon.PinHashHelperModel pinHashModel;
        /// <summary>
        /// Raised once per successful match, with the credentials and the source device ID.
        /// </summary>
        internal event ALVARIOLogonDelegate OnLogon;

        /// <summary>
        /// Initializes a new instance of the <see cref="ALVARIOOnDemandLogon" /> class
        /// </summary>
        /// <param name="credentialProvider">The credential provider.</param>
        /// <param name="credentialProviderTile">The credential provider tile.</param>
        public ALVARIOOnDemandLogon(
            ALVARIOWindowsCredentialProvider credentialProvider,
            ALVARIOWindowsCredentialProviderTile credentialProviderTile)
        {
            // Both references are kept for the object's lifetime and used from timer and reader
            // threads.
            this.credentialProvider = credentialProvider;
            this.credentialProviderTile = credentialProviderTile;

            // The field has no initializer, so this block runs on every construction of a new
            // instance.
            if (ALVARIOReader == null)
            {
                // Both handlers are attached before any command is sent, so replies and events
                // from the commands below are not missed.
                ALVARIOReader = ALVARIOReaderClientFactory.Instance(AppTypes.CredentialProvider, ClientTypes.Default, ReaderTypes.All, ".");
                ALVARIOReader.DataReceived += ALVARIOReader_DataReceived;
                ALVARIOReader.StatusReceived += ALVARIOReader_StatusReceived;
                ALVARIOReader.AllowOnLockedWorkstation = true;

                ALVARIOConfig = new ALVARIOReaderConfig();

                // If the default device list for this app type was updated, the reader service
                // reloads its configuration before the first blink round, so that round targets
                // the updated list.
                if (ALVARIOConfig.TryToUpdateDefaultAppTypeDevices(AppTypes.CredentialProvider))
                {
                    ALVARIOReader.SendCommand(Commands.RefreshConfig);
                }

                // First-cycle round: every configured, connected reader is sent a blink command.
                TurnOnReaderNotification(true);

                Log.LogFile("START CheckInField()");
                // Asks each reader whether an identifier is already present, so a card placed on a
                // reader before the tile appeared still produces status events.
                this.CheckInField();
            }

            // The device timer starts last, once notifyingDevices has been filled for it to
            // compare against.
            this.StartDeviceTimer();
        }

        private void StartDeviceTimer()
        {
            // Disposing the previous timer keeps at most one tick pending. Timeout.Infinite makes
            // each timer one-shot, and DevicesTimer_Ended re-arms it.
            this.devicesTimer?.Dispose();
            this.devicesTimer = new System.Threading.Timer(DevicesTimer_Ended, this, DEVICES_TIMER_DELAY, Timeout.Infinite);
        }

        private void StopDeviceTimer()
        {
            // Disposing the timer cancels a pending tick, and setting the field to null stops a
            // tick that is already running from re-arming at its end.
            this.devicesTimer?.Dispose();
            this.devicesTimer = null;
        }

        private void DevicesTimer_Ended(object state)
        {
            // Set only when the configuration was refreshed, which is the only case that
            // re-queries the in-field state below.
            bool deviceUpdated = false;

            // The same configuration check the constructor makes, repeated on every tick, so
            // devices added to the configuration later are picked up.
            if (ALVARIOConfig.TryToUpdateDefaultAppTypeDevices(AppTypes.CredentialProvider))
            {
                ALVARIOReader.SendCommand(Commands.RefreshConfig);
                deviceUpdated = true;
            }

            var notificationDevices = this.GetNotificationDevices();

            // Compares device IDs as strings. A change in count, or any current device missing
            // from the last round, starts a new first-cycle round. Example: last round {A,B} and
            // now {A,C} gives equal counts, but C is missing, so notification restarts.
            if (notificationDevices.Count != notifyingDevices.Count ||
                notificationDevices.Where(x => !notifyingDevices.Where(z => z.DeviceID.ToString() == x.DeviceID.ToString()).Any()).Any())
            {
                TurnOnReaderNotification(true);
            }

            // The default login text is refreshed on every tick, whether or not anything changed.
            this.credentialProviderTile.UpdateDefaultLoginText();

            if (deviceUpdated)
            {
                Log.LogFile("DeviceUpdated ...");
                // In-field state is re-read only after a configuration change, because newly
                // configured readers may already hold a card.
                this.CheckInField();
            }

            // Re-arms only if nothing stopped the timer during this tick, for example a logon, a
            // pending PIN or Dispose.
            if (this.devicesTimer != null)
            {
                this.StartDeviceTimer();
            }
        }

        /// <summary>
        /// Asks the reader on deviceID for its certificates. Only those whose thumbprint matches a
        /// stored certificate credential that is still in date are kept. Results reach the tile
        /// through fields and UpdateStatus, never through a return value.
        /// </summary>
        private void LoadCertificates(string deviceID)
        {
            Log.LogFile("LoadCertificates");

            // A new load ends any earlier verifying state, so the tile shows the certificate list
            // rather than a verification in progress.
            this.isSmartCardVerifying = false;

            var getCertRequest = new SendDataGetCertificatesRequest();

            var jsonRequest = new CommandSendDataRequest(deviceID, getCertRequest.SerializeAsByteArray(), true);

            // The callback runs when the reader replies, so every field below is set from the
            // reader client's thread.
            this.ALVARIOReader.SendCommand(Commands.SendDataToReader, jsonRequest.SerializeAsByteArray(), (byte[] response) =>
            {
                var jsonResponse = new CommandSendDataResponse(response);

                if (jsonResponse.Status == ResponseStatus.Success)
                {
                    var certs = new List<CertificateItem>();

                    var getCertResponse = new SendDataGetCertificatesResponse(jsonResponse.Data);

                    using (var storage = CredentialStorage.Storage.GetInstance())
                    {
                        // Each thumbprint the card reported serves as the storage ID for its
                        // certificate credential.
                        var certThumbprints = getCertResponse.Certificates.Select(x => x.Thumbprint).ToList();

                        // The callback is synchronous, so the storage call runs on the thread pool
                        // and .Result blocks this callback until it finishes.
                        var loginCert = Task<ResultGetByIds>.Run(async () => await storage.GetByIdsAsync(certThumbprints)).Result;

                        if (loginCert.Success)
                        {
                            // Entries are cast to the certificate interface to reach Id and
                            // CertificateValidTo.
                            var fromStorage = loginCert.AlvarioCredentials.Select(x => (IRDXCredentialsCertificate)x).ToList();

                            foreach (var cert in getCertResponse.Certificates)
                            {
                                var storedCertificate = fromStorage.Where(x => x != null && x.Id == cert.Thumbprint).FirstOrDefault();
                                // DateTime.Today is midnight of the current day. A certificate
                                // valid to today at 15:00 is kept, and one valid to yesterday at
                                // 23:59 is dropped.
                                if (storedCertificate != null && DateTime.Today <= storedCertificate.CertificateValidTo)
                                {
                                    var certificateItem = new CertificateItem(storedCertificate.Name, cert.KeyNumber, cert.PublicKey, cert.Thumbprint, cert.SignedThumbprint);
                                    certs.Add(certificateItem);
                                }
                            }
                        }
                    }

                    // Assigned even when the storage lookup failed, which leaves an empty list.
                    // The tile can then tell "no usable certificates" apart from the null that a
                    // reader failure leaves.
                    this.certificates = certs;

                    // Loading ends before the tile refresh, so UpdateStatus sees the final state.
                    this.isSmartCardLoading = false;
                    this.credentialProviderTile.UpdateStatus();
                    Log.LogFile("Loaded: " + this.certificates.Count.ToString());
                }
                else
                {
                    // Null together with an error message marks a reader-side failure, as opposed
                    // to an empty result.
                    this.certificates = null;

                    this.isSmartCardLoading = false;
                    this.certificateError = DevicesStatus.DeviceErrorCannotReadCert;
                    Log.LogFile("Cannot load certificates");
                    this.credentialProviderTile.UpdateStatus();
                }
            });

        }

        private void LoadCertificateTimer_Ended(object state)
        {
            Log.LogFile("LoadCertificateTimer_Ended");

            // The field is cleared before loading, so a status event that arrives during the load
            // creates a fresh timer rather than disposing this one.
            this.loadCertificateTimer?.Dispose();
            this.loadCertificateTimer = null;

            string deviceID = null;

            this.smartCardDeviceIDsInFieldLock.EnterReadLock();
            try
            {
                if (this.smartCardDeviceIDsInField.Count > 0)
                {
                    // When several readers report cards, only the first one recorded is loaded.
                    deviceID = this.smartCardDeviceIDsInField.First();
                }
            }
            finally
            {
                this.smartCardDeviceIDsInFieldLock.ExitReadLock();
            }

            // The card may have been removed during the delay, which leaves the list empty, and
            // then nothing is loaded.
            if (!string.IsNullOrEmpty(deviceID))
            {
                this.LoadCertificates(deviceID);
            }
        }

        /// <summary>
        /// Determines whether any smart card is in field of a reader.
        /// </summary>
        /// <returns></returns>
        internal bool IsSmartCardInField()
        {
            // Taken under the read lock because status events may change the list at the same
            // time.
            var result = false;
            this.smartCardDeviceIDsInFieldLock.EnterReadLock();
            try
            {
                result = this.smartCardDeviceIDsInField.Count > 0;
            }
            finally
            {
                this.smartCardDeviceIDsInFieldLock.ExitReadLock();
            }

            return result;
        }

        internal bool IsPinRequired()
        {
            // True only while a non-empty hash is pending. An empty hash never reaches
            // pinHashModel, because the data handler fails that attempt with PinRequired at once.
            return this.pinHashModel != null && !string.IsNullOrEmpty(this.pinHashModel.PinHash);
        }

        /// <summary>
        /// Gets the notification devices.
        /// </summary>
        private IList<IDeviceBase> GetNotificationDevices()
        {
            // Returns the configured devices of the three listed types that are connected through
            // a USB hub or as a PnP entity. Both connection types go into one list, and
            // TurnOnReaderNotification later treats them differently.
            var devices = new List<IDeviceBase>();

            // If the configuration has no entry for this app type, the list stays empty and no
            // device is notified.
            if (this.ALVARIOConfig.TryToGet(AppTypes.CredentialProvider, out var appDevices))
            {
                // Local devices are keyed by their ID string, so configured IDs, which are
                // strings, can be matched directly.
                var localDevices = DeviceUtils.GetDevices(DeviceTypes.RD3F, DeviceTypes.RD3F2, DeviceTypes.RD3F3).ToDictionary(k => k.DeviceID.ToString(), v => v);
                foreach (var appDevice in appDevices)
                {
                    // A configured device is skipped if it has no local match or is not connected.
                    if (localDevices.TryGetValue(appDevice.DeviceID, out var device) && device != null && device.IsConnected())
                    {
                        // A device with any other connection type is left out of notification.
                        switch (device.ConnectionType)
                        {
                            case ConnectionTypes.Win32_USBHub:
                                devices.Add(device);
                                break;
                            case ConnectionTypes.Win32_PnPEntity:
                                devices.Add(device);
                                break;
                        }
                    }
                }
            }

            return devices;
        }

        internal StorageTypes GetStorageType()
        {
            // Read fresh from configuration on each call. Finish uses it to decide whether to
            // write a login-history record.
            var config = new StorageClientConfig();
            return config.GetStorageType();
        }

        /// <summary>
        /// Three-way result: null when no PIN applies, an empty string when a PIN applies but no
        /// hash is stored, and otherwise the stored hash. The data handler lets null go straight to
        /// logon, fails an empty string with PinRequired, and waits for VerifyPin when there is a
        /// hash.
        /// </summary>
        private async Task<string> GetPinHash(IRDXCredentialsBase credentials)
        {
            var identity = new ALVARIOCredentialIdentity(credentials.Domain, credentials.User);

            using (var settingsStorage = ALVARIO.CredentialStorage.Storage.GetInstance())
            {
                var userSettingsResult = await settingsStorage.GetUserSettingsAsync(identity);
                var userSettings = Mapper.Map(userSettingsResult);

                // With network storage, network and local settings are merged before the PIN flags
                // are read. If the network copy took in local changes it is saved, otherwise if
                // the local copy took in network changes that copy is saved.
                if (settingsStorage.StorageType == StorageTypes.Network)
                {
                    using (var settingsStorageLocal = new ALVARIO.CredentialStorage.StorageLocal())
                    {
                        var userSettingsLocal = Mapper.Map(await settingsStorageLocal.GetUserSettingsAsync(identity));

                        if (userSettings.Merge(userSettingsLocal))
                        {
                            await settingsStorage.SaveUserSettingsAsync(identity, userSettings);
                        }
                        else if (userSettingsLocal.Merge(userSettings))
                        {
                            await settingsStorageLocal.SaveUserSettingsAsync(identity, userSettingsLocal);
                        }
                    }
                }

                // A PIN applies when either G_PinUse on the raw storage result or PinUse on the
                // mapped settings is set.
                if (userSettingsResult.G_PinUse || userSettings.PinUse)
                {
                    if (string.IsNullOrEmpty(userSettings.PinHash))
                    {
                        return string.Empty;
                    }
                    else
                    {
                        return userSettings.PinHash;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The same two-way merge as in GetPinHash, without the PIN logic. Returns true when either
        /// copy was saved, and false for non-network storage or when neither Merge call reports
        /// true.
        /// </summary>
        private async Task<bool> SettingsSynchronization(IStorage storage, IRDXCredentialIdentity identity)
        {
            if (storage.StorageType == StorageTypes.Network)
            {
                var userSettings = Mapper.Map(await storage.GetUserSettingsAsync(identity));
                using (var storageLocal = new StorageLocal())
                {
                    var userSettingsLocal = Mapper.Map(await storageLocal.GetUserSettingsAsync(identity));

                    if (userSettings.Merge(userSettingsLocal))
                    {
                        await storage.SaveUserSettingsAsync(identity, userSettings);

                        return true;
                    }
                    else if (userSettingsLocal.Merge(userSettings))
                    {
                        await storageLocal.SaveUserSettingsAsync(identity, userSettingsLocal);

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Runs StorageSync.Synchronize between local and network storage, but only when the
        /// storage is network storage and auto-save is enabled. Otherwise it returns false without
        /// touching either store.
        /// </summary>
        private async Task<bool> IdentifiersSynchronization(IStorage storage, System.Net.NetworkCredential networkCredentials)
        {
            if (storage.StorageType != StorageTypes.Network)
            {
                return false;
            }

            var storageConfig = new StorageConfig();

            if (!storageConfig.GetStorageAutoSave())
            {
                return false;
            }

            using (var storageLocal = new StorageLocal())
            {
                var clientSettings = new ClientSetting();
                // The identity and password both come from the matched credentials, converted to a
                // NetworkCredential by the caller.
                return await StorageSync.Synchronize(new ALVARIOCredentialIdentity(networkCredentials), networkCredentials.Password, clientSettings, storageLocal, storage);
            }
        }

        private void ALVARIOReader_DataReceived(object sender, DataEventArgs args)
        {
            // Events from the reader carry no verify request, so data from a smart-card reader
            // takes the plain card-ID route in the full handler.
            this.ALVARIOReader_DataReceived(sender, args, null);
        }

        /// <summary>
        /// Resolves one reader payload into credentials. It takes the device's usage type, looks
        /// the identifier up with a fallback to local storage, synchronises settings and
        /// identifiers, re-reads, then either waits for a PIN or finishes through
        /// ALVARIOReader_DataReceived_Finish.
        /// </summary>
        private void ALVARIOReader_DataReceived(object sender, DataEventArgs args, SendDataVerifyCertificateRequest sendDataVerifyCertificateRequest)
        {
            // Cancels any pending reset of the tile text, so the reset cannot overwrite the
            // reading message or this attempt's result.
            InvalidCredentialsTimer_Stop();
            this.credentialProviderTile.SetLoginText(Global.ReadingIdentifier);

            // The usage type comes from the current device list. An unknown device keeps
            // Undefined, which matches no case below, so the attempt ends with the reading text
            // still shown.
            var devices = DeviceUtils.GetDevices(DeviceTypes.Any);

            DeviceUsageTypes deviceUsageType = DeviceUsageTypes.Undefined;
            foreach (var device in devices)
            {
                if (device.DeviceID.ToString() == args.DeviceID)
                {
                    deviceUsageType = device.UsageType;
                    break;
                }
            }

            IRDXCredentialsBase credentials = null;
            string error = null;
            string pinHash = null;

            // Any earlier PIN wait is dropped, so a new identifier replaces an unfinished PIN
            // prompt.
            this.pinHashModel = null;

            // A smart-card reader is remapped. Raw data with no verify request is treated as a
            // card ID, and data that comes with a verify request is treated as a verified
            // certificate.
            if (deviceUsageType == DeviceUsageTypes.SmartcardReader)
            {
                //SEND SC LOGIN
                if (sendDataVerifyCertificateRequest == null)
                {
                    // A device registered as CombinedMifareSmartcardReader is not remapped. With a
                    // null request it reaches the certificate case, which then does nothing.
                    deviceUsageType = DeviceUsageTypes.MifareReader;
                }

                //VERIFIED CERT LOGIN
                else
                {
                    deviceUsageType = DeviceUsageTypes.CombinedMifareSmartcardReader;
                }
            }

            // Read once per attempt and used for every auto-switch check below.
            var storageConfig = new StorageConfig();

            switch (deviceUsageType)
            {
                case DeviceUsageTypes.RfidReader:
                case DeviceUsageTypes.MifareReader:
                case DeviceUsageTypes.TcpReader:

                    {
                        try
                        {
                            // The card ID is looked up for this machine and for the Card
                            // credential type only.
                            var cardId = args.Data.ToCredentialId();
                            using (var storage = ALVARIO.CredentialStorage.Storage.GetInstance())
                            {
                                var result = Task<ResultGetById>.Run(async () => await storage.GetByIdAsync(cardId, true, System.Environment.MachineName, CredentialTypes.Card)).Result;

                                // Fallback: if network storage returns no credentials and
                                // auto-switch is enabled, local storage is asked instead, and its
                                // result replaces the network result.
                                if (storage.StorageType == StorageTypes.Network && result.AlvarioCredentials == null && storageConfig.GetStorageAutoSwitch())
                                {
                                    using (var storageLocal = new ALVARIO.CredentialStorage.StorageLocal())
                                    {
                                        result = Task<ResultGetById>.Run(async () => await storageLocal.GetByIdAsync(cardId, true, System.Environment.MachineName, CredentialTypes.Card)).Result;
                                    }
                                }

                                // After a match, settings and identifiers are synchronised, then
                                // the card is read again so the credentials reflect the
                                // synchronised data. The second read has the same fallback.
                                if (result.Success && result.AlvarioCredentials != null)
                                {
                                    // .Result blocks the reader callback thread until each
                                    // synchronisation finishes, so the steps run strictly in
                                    // order.
                                    _ = Task.Run(async () => await this.SettingsSynchronization(storage, result.AlvarioCredentials)).Result;
                                    _ = Task.Run(async () => await this.IdentifiersSynchronization(storage, result.AlvarioCredentials.ToNetworkCredential())).Result;

                                    result = Task<ResultGetById>.Run(async () => await storage.GetByIdAsync(cardId, true, System.Environment.MachineName, CredentialTypes.Card)).Result;

                                    if (storage.StorageType == StorageTypes.Network && result.AlvarioCredentials == null && storageConfig.GetStorageAutoSwitch())
                                    {
                                        using (var storageLocal = new ALVARIO.CredentialStorage.StorageLocal())
                                        {
                                            result = Task<ResultGetById>.Run(async () => await storageLocal.GetByIdAsync(cardId, true, System.Environment.MachineName, CredentialTypes.Card)).Result;
                                        }
                                    }
                                }

                                // A successful result with no credentials leaves both credentials
                                // and error null, which Finish shows as access denied.
                                if (result.Success)
                                {
                                    credentials = result.AlvarioCredentials;

                                    if (credentials != null)
                                    {
                                        pinHash = Task<string>.Run(async () => await this.GetPinHash(credentials)).Result;
                                    }
                                }
                                else
                                {
                                    error = result.Error;
                                }
                            }
                        }
                        catch
                        {
                            // A lookup that fails, the PIN settings' among them, logs no one on.
                            credentials = null;
                        }

                        // A stored hash starts a PIN wait. An empty string fails with PinRequired.
                        // Null finishes with whatever credentials were found, which may be null.
                        if (pinHash != null)
                        {
                            if (pinHash != string.Empty)
                            {
                                // The device timer and blinking stop during the PIN wait, so a
                                // tick cannot start a new notification round behind the prompt.
                                this.StopDeviceTimer();
                                TurnOffReaderNotification();

                                // Everything Finish needs later is captured here, because
                                // VerifyPin runs on a separate call from the tile.
                                this.pinHashModel = new ALVARIOOnDemandLogon.PinHashHelperModel() { PinHash = pinHash, Credentials = credentials, Args = args, HistoryType = LoginHistoryType.Card };
                                this.credentialProviderTile.UpdateStatus();
                                this.WakeUpScreen();
                            }
                            else
                            {
                                this.ALVARIOReader_DataReceived_Finish(null, args, LoginHistoryType.Card, Tile.PinRequired);
                            }
                        }
                        else
                        {
                            this.ALVARIOReader_DataReceived_Finish(credentials, args, LoginHistoryType.Card, error);
                        }

                    }
                    break;

                case DeviceUsageTypes.FingerprintReader:

                    {
                        try
                        {
                            // Fingerprints take two lookups: the template is matched to a
                            // credential ID, and that ID is then read as a Finger credential.
                            var template = args.Data.ToCredentialTemplate();
                            using (var storage = ALVARIO.CredentialStorage.Storage.GetInstance())
                            {
                                var templateResult = Task<ResultGetIdByTemplate>.Run(async () => await storage.GetIdByTemplateAsync(template)).Result;

                                // Here a null Id, not null credentials, triggers the local
                                // fallback for the template match.
                                if (storage.StorageType == StorageTypes.Network && templateResult.Id == null && storageConfig.GetStorageAutoSwitch())
                                {
                                    using (var storageLocal = new ALVARIO.CredentialStorage.StorageLocal())
                                    {
                                        templateResult = Task<ResultGetIdByTemplate>.Run(async () => await storageLocal.GetIdByTemplateAsync(template)).Result;
                                    }
                                }

                                if (templateResult.Success)
                                {
                                    // A successful match with a null Id means no enrolled template
                                    // matched. Credentials and error stay null, and Finish shows
                                    // access denied.
                                    if (templateResult.Id != null)
                                    {
                                        var result = Task<ResultGetById>.Run(async () => await storage.GetByIdAsync(templateResult.Id, true, System.Environment.MachineName, CredentialTypes.Finger)).Result;

                                        if (storage.StorageType == StorageTypes.Network && result.AlvarioCredentials == null && storageConfig.GetStorageAutoSwitch())
                                        {
                                            using (var storageLocal = new ALVARIO.CredentialStorage.StorageLocal())
                                            {
                                                result = Task<ResultGetById>.Run(async () => await storageLocal.GetByIdAsync(templateResult.Id, true, System.Environment.MachineName, CredentialTypes.Finger)).Result;
                                            }
                                        }

                                        if (result.Success && result.AlvarioCredentials != null)
                                        {
                                            _ = Task.Run(async () => await this.SettingsSynchronization(storage, result.AlvarioCredentials)).Result;
                                            _ = Task.Run(async () => await this.IdentifiersSynchronization(storage, result.AlvarioCredentials.ToNetworkCredential())).Result;

                                            // A re-read after synchronisation, with the same
                                            // fallback as the card path.
                                            result = Task<ResultGetById>.Run(async () => await storage.GetByIdAsync(templateResult.Id, true, System.Environment.MachineName, CredentialTypes.Finger)).Result;

                                            if (storage.StorageType == StorageTypes.Network && result.AlvarioCredentials == null && storageConfig.GetStorageAutoSwitch())
                                            {
                                                using (var storageLocal = new ALVARIO.CredentialStorage.StorageLocal())
                                                {
                                                    result = Task<ResultGetById>.Run(async () => await storageLocal.GetByIdAsync(templateResult.Id, true, System.Environment.MachineName, CredentialTypes.Finger)).Result;
                                                }
                                            }
                                        }

                                        if (result.Success)
                                        {
                                            credentials = result.AlvarioCredentials;

                                            if (credentials != null)
                                            {
                                                pinHash = Task<string>.Run(async () => await this.GetPinHash(credentials)).Result;
                                            }
                                        }
                                        else
                                        {
                                            error = result.Error;
                                        }
                                    }
                                }
                                else
                                {
                                    // The template lookup failed as an operation, so its error
                                    // text is shown.
                                    error = templateResult.Error;
                                }
                            }
                        }
                        catch
                        {
                            // Failures while matching or reading settings leave credentials null.
                            // pinHash is assigned last, so it is still null here and the attempt
                            // finishes as denied.
                            credentials = null;
                        }

                        // The same three-way PIN handling as the card case, with the Fingerprint
                        // history type.
                        if (pinHash != null)
                        {
                            if (pinHash != string.Empty)
                            {
                                this.StopDeviceTimer();
                                TurnOffReaderNotification();

                                this.pinHashModel = new ALVARIOOnDemandLogon.PinHashHelperModel() { PinHash = pinHash, Credentials = credentials, Args = args, HistoryType = LoginHistoryType.Fingerprint };
                                this.credentialProviderTile.UpdateStatus();
                                this.WakeUpScreen();
                            }
                            else
                            {
                                this.ALVARIOReader_DataReceived_Finish(null, args, LoginHistoryType.Fingerprint, Tile.PinRequired);
                            }
                        }
                        else
                        {
                            this.ALVARIOReader_DataReceived_Finish(credentials, args, LoginHistoryType.Fingerprint, error);
                        }
                    }
                    break;

                case DeviceUsageTypes.CombinedMifareSmartcardReader:

                    // Only VerifyCertificate supplies a request. args.Data is then a serialised
                    // CertificateItem, and the case ends with no effect without one.
                    if (sendDataVerifyCertificateRequest != null)
                    {
                        try
                        {
                            var certificateItem = new CertificateItem(args.Data);

                            // The certificate thumbprint is the storage ID for a Certificate
                            // credential on this machine.
                            var id = certificateItem.Thumbprint;

                            using (var storage = ALVARIO.CredentialStorage.Storage.GetInstance())
                            {
                                var result = Task<ResultGetById>.Run(async () => await storage.GetByIdAsync(id, true, System.Environment.MachineName, CredentialTypes.Certificate)).Result;
                                if (storage.StorageType == StorageTypes.Network && result.AlvarioCredentials == null && storageConfig.GetStorageAutoSwitch())
                                {
                                    using (var storageLocal = new ALVARIO.CredentialStorage.StorageLocal())
                                    {
                                        result = Task<ResultGetById>.Run(async () => await storageLocal.GetByIdAsync(id, true, System.Environment.MachineName, CredentialTypes.Certificate)).Result;
                                    }
                                }

                                // The same synchronise-and-re-read sequence as the other cases.
                                // This case never consults GetPinHash, so no PIN wait follows a
                                // certificate logon.
                                if (result.Success && result.AlvarioCredentials != null)
                                {
                                    _ = Task.Run(async () => await this.SettingsSynchronization(storage, result.AlvarioCredentials)).Result;
                                    _ = Task.Run(async () => await this.IdentifiersSynchronization(storage, result.AlvarioCredentials.ToNetworkCredential())).Result;

                                    result = Task<ResultGetById>.Run(async () => await storage.GetByIdAsync(id, true, System.Environment.MachineName, CredentialTypes.Certificate)).Result;

                                    if (storage.StorageType == StorageTypes.Network && result.AlvarioCredentials == null && storageConfig.GetStorageAutoSwitch())
                                    {
                                        using (var storageLocal = new ALVARIO.CredentialStorage.StorageLocal())
                                        {
                                            result = Task<ResultGetById>.Run(async () => await storageLocal.GetByIdAsync(id, true, System.Environment.MachineName, CredentialTypes.Certificate)).Result;
                                        }
                                    }
                                }

                                if (result.Success && result.AlvarioCredentials != null)
                                {
                                    // The stored signed thumbprint is added to the request that
                                    // VerifyCertificate began, so the reader can check it in this
                                    // second round.
                                    var signedThumbprint = ((IRDXCredentialsCertificate)result.AlvarioCredentials).CertificateSignedThumbprint;
                                    sendDataVerifyCertificateRequest.SignedThumbprint = signedThumbprint;

                                    // Only for an Exchange key does the stored password go to the
                                    // reader as Dec.
                                    if (certificateItem.KeyNumber == KeyNumber.Exchange)
                                    {
                                        sendDataVerifyCertificateRequest.Dec = result.AlvarioCredentials.Password;
                                    }

                                    var verifyRequest = new CommandSendDataRequest(args.DeviceID, sendDataVerifyCertificateRequest.SerializeAsByteArray(), true);

                                    // A second round trip to the reader. The outcome is known only
                                    // in this callback, so Finish is called from there.
                                    this.ALVARIOReader.SendCommand(Commands.SendDataToReader, verifyRequest.SerializeAsByteArray(), (byte[] response) =>
                                    {
                                        //new message receiver - verify
                                        var jsonResponse = new CommandSendDataResponse(response);
                                        if (jsonResponse.Status == ResponseStatus.Success)
                                        {
                                            var verifyResponse = new SendDataVerifyCertificateResponse(jsonResponse.Data);
                                            // Checks run in order: chain, then PIN, then signed
                                            // thumbprint. The first failure sets error and leaves
                                            // credentials null. A non-success reply sets neither,
                                            // and Finish shows access denied.
                                            if (!verifyResponse.ChainValid)
                                            {
                                                //chain invalid
                                                error = DevicesStatus.CertErrorCannotVerifyCertChain;
                                            }
                                            else if (!verifyResponse.PinValid)
                                            {
                                                //pin invalid
                                                error = DevicesStatus.CertErrorCannotVerifyCertPassword;
                                            }
                                            else if (!verifyResponse.SignedThumbprintValid)
                                            {
                                                //sign invalid
                                                error = DevicesStatus.CertErrorCannotVerifyPrivateKey;
                                            }
                                            else
                                            {
                                                if (certificateItem.KeyNumber == KeyNumber.Exchange)
                                                {
                                                    // For an Exchange key the password handed to OnLogon
                                                    // is the Dec value from the reader's reply, not the
                                                    // stored one.
                                                    result.AlvarioCredentials.Password = verifyResponse.Dec;
                                                }

                                                credentials = result.AlvarioCredentials;
                                            }
                                        }

                                        this.ALVARIOReader_DataReceived_Finish(credentials, args, LoginHistoryType.Certificate, error);
                                    });

                                    // Returns rather than breaking, because Finish runs later from
                                    // the callback above.
                                    return;
                                }
                                else
                                {
                                    // No stored credential matched the thumbprint, or the lookup
                                    // failed. The attempt finishes at once with the storage error.
                                    error = result.Error;
                                    this.ALVARIOReader_DataReceived_Finish(credentials, args, LoginHistoryType.Certificate, error);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // error may still be null here, or it may hold a storage error set
                            // before the exception.
                            this.ALVARIOReader_DataReceived_Finish(null, args, LoginHistoryType.Certificate, error);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Tracks card presence on smart-card readers. Every handled event resets the certificate
        /// state and, if any card remains, schedules a new load.
        /// </summary>
        private void ALVARIOReader_StatusReceived(object sender, StatusEventArgs e)
        {
            Log.LogFile("ALVARIOReader_StatusReceived");

            // Devices are matched by ID string. Events from unknown devices, or from readers of
            // other usage types, are ignored.
            var device = DeviceUtils.GetDevices().Where(x => x.DeviceID.ToString() == e.DeviceID).FirstOrDefault();

            if (device != null)
            {
                if (device.UsageType == DeviceUsageTypes.CombinedMifareSmartcardReader ||
                    device.UsageType == DeviceUsageTypes.SmartcardReader)
                {
                    switch ((StatusEventTypes)e.EventType)
                    {
                        case StatusEventTypes.InFieldSmartcard:

                            Log.LogFile("ALVARIOReader_StatusReceived: InField");
                            this.smartCardDeviceIDsInFieldLock.EnterWriteLock();
                            try
                            {
                                // The list stays free of duplicates, so a repeated in-field event
                                // for the same reader has no effect.
                                if (!this.smartCardDeviceIDsInField.Contains(e.DeviceID))
                                {
                                    this.smartCardDeviceIDsInField.Add(e.DeviceID);
                                }
                            }
                            finally
                            {
                                this.smartCardDeviceIDsInFieldLock.ExitWriteLock();
                            }

                            break;

                        case StatusEventTypes.OutFieldSmartcard:
                            Log.LogFile("ALVARIOReader_StatusReceived: OutField");
                            this.smartCardDeviceIDsInFieldLock.EnterWriteLock();
                            try
                            {
                                if (this.smartCardDeviceIDsInField.Contains(e.DeviceID))
                                {
                                    this.smartCardDeviceIDsInField.Remove(e.DeviceID);
                                }
                            }
                            finally
                            {
                                this.smartCardDeviceIDsInFieldLock.ExitWriteLock();
                            }

                            break;
                    }

                    // Runs for every event from these readers, whatever its type. Loaded
                    // certificates and any pending load are discarded and loading restarts below
                    // if a card remains. Example: a card leaves reader A while reader B still
                    // holds one, so B's certificates load again after 2000 ms.
                    this.certificates = null;

                    this.loadCertificateTimer?.Dispose();
                    this.loadCertificateTimer = null;
                    this.isSmartCardLoading = false;

                    int smartCardDeviceIDsInFieldCount = 0;
                    this.smartCardDeviceIDsInFieldLock.EnterReadLock();
                    try
                    {
                        smartCardDeviceIDsInFieldCount = this.smartCardDeviceIDsInField.Count;
                    }
                    finally
                    {
                        this.smartCardDeviceIDsInFieldLock.ExitReadLock();
                    }

                    if (smartCardDeviceIDsInFieldCount > 0)
                    {
                        Log.LogFile("Run Timer");
                        // A new one-shot load timer. The loading flag is set right after it, so
                        // the tile refresh below shows a loading state.
                        this.loadCertificateTimer = new System.Threading.Timer(LoadCertificateTimer_Ended, this, LOAD_CERTIFICATE_DELAY, Timeout.Infinite);
                        this.isSmartCardLoading = true;
                    }

                    Log.LogFile("UpdateStatus: " + smartCardDeviceIDsInField.Count.ToString());

                    // The tile refresh runs on both in-field and out-field events, so a removed
                    // card clears the certificate display.
                    this.credentialProviderTile.UpdateStatus();

                    this.WakeUpScreen();
                }
            }
        }

        /// <summary>
        /// Single exit for every attempt. On success it releases the reader, raises OnLogon and
        /// notifies the provider. On failure it shows the message, may record a history entry, and
        /// restarts the reset timer, blinking and device polling.
        /// </summary>
        private void ALVARIOReader_DataReceived_Finish(IRDXCredentialsBase credentials, DataEventArgs args, LoginHistoryType loginHistoryType, string error)
        {
            // Any pending text reset is cancelled before this attempt's own text is set.
            InvalidCredentialsTimer_Stop();

            // remove ID from notifying devices
            notifyingDevices = notifyingDevices.Where(x => x.DeviceID.ToString() != args?.DeviceID).ToList();

            // Stopped on both paths. The failure branch restarts both at its end.
            StopDeviceTimer();
            TurnOffReaderNotification();

            if (credentials != null)
            {
                // The tile shows access granted before the reader is released and subscribers run.
                this.credentialProviderTile.SetLoginText(Global.LoginAccessGranted);

                // Handlers are detached before the reader is disposed, so no further data or
                // status event re-enters this object after a logon.
                this.ALVARIOReader.DataReceived -= ALVARIOReader_DataReceived;
                this.ALVARIOReader.StatusReceived -= ALVARIOReader_StatusReceived;

                ALVARIOReader.Dispose();

                if (this.OnLogon != null)
                {
                    this.OnLogon(credentials, args.DeviceID);
                }

                // Sent after OnLogon subscribers have returned.
                this.credentialProvider.CredentialProviderEvents.CredentialsChanged(this.credentialProvider.CredentialProviderEventsAdviseContext);
            }
            else
            {
                // With no specific error, the generic access-denied text is shown. This covers
                // unknown identifiers and non-success reader replies.
                if (string.IsNullOrEmpty(error))
                {
                    this.credentialProviderTile.SetLoginText(Global.LoginAccessDenied);
                }
                else
                {
                    this.credentialProviderTile.SetLoginText(error);
                }

                // A history record is written only for network storage. It carries no user or
                // identifier, only host, time, type and an Error status.
                if (this.GetStorageType() == StorageTypes.Network)
                {
                    var loginHistoryModel = new LoginHistoryModel()
                    {
                        Stamp = DateTime.UtcNow,
                        Domain = string.Empty,
                        User = string.Empty,
                        Host = Environment.MachineName,
                        Identifier = string.Empty,
                        Type = loginHistoryType,
                        Status = LoginHistoryStatus.Error
                    };

                    // The queue call is started on the thread pool and not awaited, so the tile
                    // path does not wait for it.
                    Task.Run(() => LoginHistoryQueue.AddRecordAsync(loginHistoryModel).ConfigureAwait(false));
                }

                // Order: first the 2000 ms text reset, then a first-cycle blink round, then the
                // device timer. When the reset fires it calls StartDeviceTimer again, which
                // replaces this timer rather than adding a second one.
                InvalidCredentialsTimer_Start();

                TurnOnReaderNotification(true);
                StartDeviceTimer();
            }
        }

        /// <summary>
        /// First round of certificate logon. The first in-field reader checks the selected
        /// certificate and PIN. If chain and PIN are valid, the data handler is re-entered with the
        /// same request, and it adds the signed thumbprint and sends a second verification.
        /// </summary>
        internal void VerifyCertificate(ALVARIO.Reader.Shared.Models.CertificateItem certificateItem, string certificatePassword)
        {
            string deviceID = string.Empty;

            this.smartCardDeviceIDsInFieldLock.EnterReadLock();
            try
            {
                if (this.smartCardDeviceIDsInField.Count > 0)
                {
                    // Only the first reader with a card is used, the same one LoadCertificates
                    // reads from.
                    deviceID = this.smartCardDeviceIDsInField[0];
                }
            }
            finally
            {
                this.smartCardDeviceIDsInFieldLock.ExitReadLock();
            }

            if (string.IsNullOrEmpty(deviceID))
            {
                // With no card in field the call returns without touching the tile or any flag.
                return;
            }

            // Set before sending, so the tile shows a verification in progress until one of the
            // branches below resets it.
            this.isSmartCardVerifying = true;
            this.credentialProviderTile.UpdateStatus();

            var verifyCertRequest = new SendDataVerifyCertificateRequest();
            verifyCertRequest.KeyNumber = (int)certificateItem.KeyNumber;
            verifyCertRequest.Thumbprint = certificateItem.Thumbprint;
            verifyCertRequest.Pin = certificatePassword;


            var verifyRequest = new CommandSendDataRequest(deviceID, verifyCertRequest.SerializeAsByteArray(), true);

            this.ALVARIOReader.SendCommand(Commands.SendDataToReader, verifyRequest.SerializeAsByteArray(), (byte[] response) =>
            {
                var jsonResponse = new CommandSendDataResponse(response);
                if (jsonResponse.Status == ResponseStatus.Success)
                {
                    //SendData response
                    var sendData = new SendDataVerifyCertificateResponse(jsonResponse.Data);

                    // Only chain and PIN are checked in this round. The signed thumbprint is
                    // checked in the second round started from the data handler.
                    if (!sendData.ChainValid)
                    {
                        this.isSmartCardVerifying = false;
                        this.certificateError = DevicesStatus.CertErrorCannotVerifyCertChain;
                        this.credentialProviderTile.UpdateStatus();
                        // Each failure arms the reset timer, which clears certificateError after
                        // 2000 ms.
                        InvalidCredentialsTimer_Start();
                    }
                    else if (!sendData.PinValid)
                    {
                        this.isSmartCardVerifying = false;
                        this.certificateError = DevicesStatus.CertErrorCannotVerifyCertPassword;
                        this.credentialProviderTile.UpdateStatus();
                        InvalidCredentialsTimer_Start();
                    }
                    else
                    {
                        // A synthetic data event that mimics reader input. The certificate item
                        // becomes its data, so the handler can rebuild it and read its thumbprint
                        // and key number.
                        DataEventArgs args = new DataEventArgs(deviceID, certificateItem.SerializeAsByteArray(), DataEventArgs.DATA_TYPE_CERTIFICATE, 0);
                        // Passing the request routes the data through the smart-card remapping
                        // into the certificate case, not the card-ID case.
                        this.ALVARIOReader_DataReceived(this, args, verifyCertRequest);
                    }
                }
                else
                {
                    // A non-success reply from the reader service gets its own error message,
                    // separate from chain and PIN failures.
                    this.isSmartCardVerifying = false;
                    this.certificateError = DevicesStatus.DeviceErrorCannotVerifyCert;
                    this.credentialProviderTile.UpdateStatus();
                    InvalidCredentialsTimer_Start();
                }
            });
        }

        /// <summary>
        /// Checks an entered PIN against the pending hash. An empty pinPassword does nothing. If no
        /// PIN is pending, reading pinHashModel throws, and the catch reports PinUnexpectedError.
        /// </summary>
        internal void VerifyPin(string pinPassword, bool validatePin)
        {
            if (!string.IsNullOrEmpty(pinPassword))
            {
                try
                {
                    // The pending values are copied out first, because pinHashModel is set to null
                    // before Finish runs.
                    var credentials = this.pinHashModel.Credentials;
                    var args = this.pinHashModel.Args;
                    var loginHistoryType = this.pinHashModel.HistoryType;
                    var pinHash = this.pinHashModel.PinHash;

                    var hashProvider = new HashProvider();
                    var computedHash = hashProvider.ComputeHash(pinPassword);
                    // The entered PIN is hashed with the same provider and compared with the
                    // stored hash.
                    if (hashProvider.CompareHash(pinHash, computedHash))
                    {
                        // The wait ends before Finish, so IsPinRequired is false when the tile
                        // refreshes.
                        this.pinHashModel = null;

                        this.credentialProviderTile.UpdateStatus();
                        this.ALVARIOReader_DataReceived_Finish(credentials, args, loginHistoryType, null);
                    }
                    else
                    {
                        // With validatePin false a mismatch changes nothing and the pending model
                        // stays for a later call. With true the attempt fails with PinInvalid.
                        if (validatePin)
                        {
                            this.pinHashModel = null;

                            this.credentialProviderTile.UpdateStatus();
                            this.ALVARIOReader_DataReceived_Finish(null, args, loginHistoryType, DevicesStatus.PinInvalid);
                        }
                    }
                }
                catch
                {

                    this.pinHashModel = null;

                    this.credentialProviderTile.UpdateStatus();
                    // Passes null args, which Finish tolerates for its device filter, and records
                    // the history type as Unknown.
                    this.ALVARIOReader_DataReceived_Finish(null, null, LoginHistoryType.Unknown, DevicesStatus.PinUnexpectedError);
                }
            }
        }

        private void InvalidCredentialsTimer_Stop()
        {
            // Disposing cancels a pending reset, and clearing the field lets the next Start create
            // a fresh timer.
            this.invalidCredentialsTimer?.Dispose();
            this.invalidCredentialsTimer = null;
        }

        /// <summary>
        /// Invalids the timer - star.
        /// </summary>
        private void InvalidCredentialsTimer_Start()
        {
            // Restarts rather than extends: a second failure within 2000 ms pushes the reset back
            // to a full 2000 ms after the latest failure.
            this.InvalidCredentialsTimer_Stop();
            this.invalidCredentialsTimer = new System.Threading.Timer(InvalidCredentialsTimer_Ended, this, INVALID_CREDENTIALS_TIMER_DELAY, Timeout.Infinite);
        }

        private void InvalidCredentialsTimer_Ended(object state)
        {
            // The certificate error is cleared first, so the default text is not followed by a
            // stale error on the next tile refresh.
            this.certificateError = null;
            this.credentialProviderTile.SetDefaultLoginText();
            this.InvalidCredentialsTimer_Stop();
            // Resumes device polling. If Finish already started it, StartDeviceTimer replaces that
            // timer, so only one tick stays pending.
            this.StartDeviceTimer();
        }

        /// <summary>
        /// Asks readers whether an identifier is already present. Only readers whose usage type has
        /// stored credentials are asked, and replies go to ProcessInFieldResponse.
        /// </summary>
        private void CheckInField()
        {
            Log.LogFile("CheckInField");

            var storage = ALVARIO.CredentialStorage.Storage.GetInstance();

            try
            {
                var devices = DeviceUtils.GetDevices(DeviceTypes.Any);

                foreach (var device in devices)
                {
                    Log.LogFile("Invalid timer_Ended: Run " + device.DeviceID.ToString());

                    // One blocking storage query per device, made in enumeration order.
                    var byReaderType = Task<ResultGetByReaderType>.Run(async () => await storage.GetByReaderType(device.UsageType)).Result;

                    // A reader type with no stored credentials is skipped, because nothing on it
                    // could log anyone on.
                    if (byReaderType.AlvarioCredentials != null && byReaderType.AlvarioCredentials.Any())
                    {
                        Log.LogFile("Invalid timer_Ended: X" + device.DeviceID.ToString());
                    }
                    else
                    {
                        Log.LogFile("Invalid timer_Ended: Xc");
                        continue;
                    }

                    switch (device.UsageType)
                    {
                        // Each usage type sends its own pair of flags. Readers of usage types not
                        // listed here get no query.
                        case DeviceUsageTypes.MifareReader:
                            var requestNoSC = new SendDataIsInFieldRequest(IsSmartcard: false, IsFingerprint: true);
                            var jsonRequestNoSC = new CommandSendDataRequest(device.DeviceID.ToString(), requestNoSC.SerializeAsByteArray(), true);

                            Log.LogFile("Invalid timer_Ended: NoSC");

                            this.ALVARIOReader.SendCommand(Commands.SendDataToReader, jsonRequestNoSC.SerializeAsByteArray(), this.ProcessInFieldResponse);
                            break;

                        // Both smart-card usage types ask about smart cards only, which is what
                        // ProcessInFieldResponse turns into status events.
                        case DeviceUsageTypes.SmartcardReader:
                        case DeviceUsageTypes.CombinedMifareSmartcardReader:
                            var requestSCOnly = new SendDataIsInFieldRequest(IsSmartcard: true, IsFingerprint: false);
                            var jsonRequestSCONly = new CommandSendDataRequest(device.DeviceID.ToString(), requestSCOnly.SerializeAsByteArray(), true);

                            Log.LogFile("Invalid timer_Ended: SC");

                            this.ALVARIOReader.SendCommand(Commands.SendDataToReader, jsonRequestSCONly.SerializeAsByteArray(), this.ProcessInFieldResponse);
                            break;

                        case DeviceUsageTypes.FingerprintReader:
                            var requestFinger = new SendDataIsInFieldRequest(IsSmartcard: false, IsFingerprint: true);
                            var jsonRequestFinger = new CommandSendDataRequest(device.DeviceID.ToString(), requestFinger.SerializeAsByteArray(), true);

                            Log.LogFile("Invalid timer_Ended: " + device.DeviceID.ToString());

                            this.ALVARIOReader.SendCommand(Commands.SendDataToReader, jsonRequestFinger.SerializeAsByteArray(), this.ProcessInFieldResponse);
                            break;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Records one device's reply to a blink round. Once every device in the round has
        /// answered, an error is shown if none succeeded or reported InvalidDevice. Example: {A:
        /// CouldNotConnect, B: DeviceNotConnected} shows DeviceErrorCannotOpen once, while {A:
        /// Success, B: CouldNotConnect} shows nothing.
        /// </summary>
        private void ProcessNotificationDeviceResponse(byte[] response)
        {
            var jsonResponse = new CommandSendDataResponse(response);
            // Replies are matched to devices by the DeviceIdentity built from their device ID.
            var currentResponse = new DeviceIdentity(jsonResponse.DeviceID);
            // The round's dictionary, taken once: each TurnOnReaderNotification call makes a new one.
            var devicesToNotify = this.devicesToNotify;

            lock (devicesToNotify)
            {
                // Replies for devices not in the current dictionary are ignored.
                if (devicesToNotify.ContainsKey(currentResponse))
                {
                    devicesToNotify[currentResponse] = jsonResponse.Status;
                }
            }

            // The round is complete once no entry is still None.
            bool notificationCompleted = false;

            lock (devicesToNotify)
            {
                if (!devicesToNotify.Where(x => x.Value == ResponseStatus.None).Any())
                {
                    notificationCompleted = true;
                }
            }

            if (notificationCompleted)
            {
                // Success or InvalidDevice from any device suppresses both messages.
                if (!devicesToNotify.Where(x => x.Value == ResponseStatus.Success || x.Value == ResponseStatus.InvalidDevice).Any())
                {
                    // CouldNotConnect takes priority over DeviceNotConnected, and only its message
                    // is latched to a single display.
                    if (devicesToNotify.Where(x => x.Value == ResponseStatus.CouldNotConnect).Any())
                    {
                        if (!occupiedBoxShowed)
                        {
                            this.credentialProviderTile.SetErrorLoginText(DevicesStatus.DeviceErrorCannotOpen);
                            occupiedBoxShowed = true;
                        }
                    }
                    else if (devicesToNotify.Where(x => x.Value == ResponseStatus.DeviceNotConnected).Any())
                    {
                        this.credentialProviderTile.SetErrorLoginText(DevicesStatus.DeviceErrorText);
                    }
                }
            }
        }

        /// <summary>
        /// Turns the on reader notification.
        /// </summary>
        private void TurnOnReaderNotification(bool firstCycle = true)
        {
            // get devices; the new round's dictionary is filled before replies can see it
            var devicesToNotify = new Dictionary<DeviceIdentity, ResponseStatus>();
            // Devices are read fresh on each round, so connections made since the last round are
            // included.
            var devices = this.GetNotificationDevices();

            foreach (var device in devices)
            {
                if (device != null && device.IsConnected())
                {
                    // In a first cycle, devices already in notifyingDevices are skipped because
                    // they are still blinking. Later cycles consider every device. Example: first
                    // cycle, notifyingDevices {A}, devices {A,B}: only B is blinked.
                    if (!firstCycle || device.DeviceID.ToString() != this.notifyingDevices.Where(x => x.DeviceID.ToString() == device.DeviceID.ToString()).FirstOrDefault()?.DeviceID.ToString())
                    {
                        switch (device.ConnectionType)
                        {
                            // USB-hub devices are blinked only in a first cycle. Renewal cycles
                            // re-send only to PnP-entity devices.
                            case ConnectionTypes.Win32_USBHub:
                                //Only the first cycle notifies a local device
                                if (!firstCycle)
                                {
                                    continue;
                                }

                                devicesToNotify.Add(device.DeviceID, ResponseStatus.None);
                                break;
                            case ConnectionTypes.Win32_PnPEntity:
                                devicesToNotify.Add(device.DeviceID, ResponseStatus.None);
                                break;
                        }
                    }
                }
            }

            // blink for devicesToNotify list (a copy: replies write the dictionary meanwhile)
            this.devicesToNotify = devicesToNotify;
            foreach (var deviceToNotify in devicesToNotify.ToList())
            {
                // Each device gets a blink of NOTIFICATION_CYCLE_LENGTH * 2, and each reply goes
                // to ProcessNotificationDeviceResponse.
                var sendDataToReaderRequest = new CommandSendDataRequest(deviceToNotify.Key.ToString(), ReaderCommands.Blink(NOTIFICATION_CYCLE_LENGTH * 2), true);
                this.ALVARIOReader.SendCommand(Commands.SendDataToReader, sendDataToReaderRequest.SerializeAsByteArray(), ProcessNotificationDeviceResponse);
            }

            // save notified devices
            this.notifyingDevices = devices;

            // issue timer for turn off reader notification
            if (this.notificationTimer == null)
            {
                // 300 - 30 gives 270, so renewal comes 270000 ms after the round.
                var period = NOTIFICATION_CYCLE_LENGTH - 30;
                this.notificationTimer?.Dispose();
                this.notificationTimer = new System.Threading.Timer(this.NotificationTimer_Ended, this, period * 1000, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Turns off reader notification.
        /// </summary>
        private void TurnOffReaderNotification()
        {
            // Sends every device from the last round a different Blink value depending on how it
            // is connected.
            foreach (var device in notifyingDevices)
            {
                if (device != null && device.IsConnected())
                {
                    switch (device.ConnectionType)
                    {
                        case ConnectionTypes.Win32_USBHub:
                            var sendDataToLocalReaderRequest = new CommandSendDataRequest(device.DeviceID.ToString(), ReaderCommands.Blink(1), true);
                            // Local readers get no reply callback.
                            this.ALVARIOReader.SendCommand(Commands.SendDataToReader, sendDataToLocalReaderRequest.SerializeAsByteArray());
                            break;
                        case ConnectionTypes.Win32_PnPEntity:
                            var sendDataToRemoteReaderRequest = new CommandSendDataRequest(device.DeviceID.ToString(), ReaderCommands.Blink(0), true);
                            // Remote readers get an empty callback, so their replies are not
                            // processed.
                            this.ALVARIOReader.SendCommand(Commands.SendDataToReader, sendDataToRemoteReaderRequest.SerializeAsByteArray(), (byte[] response) => { });
                            break;
                    }
                }
            }

            // clear notifying devices
            notifyingDevices.Clear();
            // Cancels the pending renewal, so a stopped notification is not restarted by the
            // cycle.
            this.notificationTimer?.Dispose();
            this.notificationTimer = null;
        }

        private void NotificationTimer_Ended(object state)
        {
            // The field is cleared before the call, so TurnOnReaderNotification creates the next
            // renewal timer.
            this.notificationTimer?.Dispose();
            this.notificationTimer = null;

            // A renewal round: USB-hub devices are skipped and every PnP-entity device is blinked
            // again.
            TurnOnReaderNotification(false);
        }

        private void WakeUpScreen()
        {
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Pending reset and load timers are cancelled first, so neither fires into a disposed
            // object.
            this.invalidCredentialsTimer?.Dispose();
            this.invalidCredentialsTimer = null;

            this.loadCertificateTimer?.Dispose();
            this.loadCertificateTimer = null;

            this.certificates = null;

            this.isSmartCardLoading = false;
            this.isSmartCardVerifying = false;
            this.certificateError = null;

            // The device timer stops before notifications are turned off, so a late tick cannot
            // re-arm and start a new round.
            this.StopDeviceTimer();
            // This sends stop blinks through ALVARIOReader, so it must run before the reader is
            // disposed.
            this.TurnOffReaderNotification();

            this.ALVARIOReader?.Dispose();
            // Cleared so the ?. above does nothing on a repeated Dispose.
            this.ALVARIOReader = null;
        }

        /// <summary>
        /// Turns an in-field query reply into a synthetic status event, reusing the status
        /// handler's bookkeeping. Non-success replies are ignored.
        /// </summary>
        private void ProcessInFieldResponse(byte[] response)
        {
            Log.LogFile("Returned from SendDataToReader ");
            var jsonResponse = new CommandSendDataResponse(response);
            if (jsonResponse.Status == ResponseStatus.Success)
            {
                var responseData = new SendDataIsInFieldResponse(jsonResponse.Data);
                var deviceID = jsonResponse.DeviceID;

                // Any successful reply that does not report a smart card counts as out-field. For
                // readers of other usage types, the status handler then ignores the event.
                if (responseData.IsInFieldSmartcard)
                {
                    StatusEventArgs args = new StatusEventArgs(deviceID, (byte)StatusEventTypes.InFieldSmartcard);

                    Log.LogFile("Status send to ALVARIOReader_StatusReceived: In field");
                    this.ALVARIOReader_StatusReceived(null, args);
                }
                else
                {
                    StatusEventArgs args = new StatusEventArgs(deviceID, (byte)StatusEventTypes.OutFieldSmartcard);
                    Log.LogFile("Status send to ALVARIOReader_StatusReceived: Out field");
                    this.ALVARIOReader_StatusReceived(null, args);
                }
            }
        }

        /// <summary>
        /// Captured state of an attempt waiting for its PIN: the hash to compare, the matched
        /// credentials, the original event args (whose DeviceID Finish uses), and the history type
        /// recorded if the attempt fails.
        /// </summary>
        internal class PinHashHelperModel
        {
            public string PinHash { get; set; }

            public IRDXCredentialsBase Credentials { get; set; }

            public DataEventArgs Args { get; set; }

            public LoginHistoryType HistoryType { get; set; }
        }
    }

}
