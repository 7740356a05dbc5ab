/*
 * Turns reader activity into credential events for the password manager. Card and fingerprint data
 * from the reader client are matched against credential storage. In-field status events keep three
 * lock-guarded lists of device IDs (smartcard, Mifare, RFID) and schedule one-shot timers that
 * query a present card once the workstation is unlocked. Smartcards need a certificate list, a
 * storage lookup and a verification round trip on the reader before credentials are released. Each
 * success path ends in ALVARIOReader_DataReceived_Finish, which restarts the one-second device
 * poll and raises OnCredentialsReceived with a type chosen from the reader's usage. Out-of-field
 * statuses raise their own events through the same handler.
 */
using ALVARIO.CredentialManager.Shared;
using ALVARIO.CredentialStorage;
using ALVARIO.CredentialStorage.Entities;
using ALVARIO.CredentialStorage.Entities.Enums;
using ALVARIO.Devices;
using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.PasswordManager.Enums;
using ALVARIO.Reader.Client;
using ALVARIO.Reader.Config;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Models;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Response;
using ALVARIO.Reader.Shared.Responses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Timer = System.Threading.Timer;

namespace ALVARIO.PasswordManager
{
    internal partial class MainReader
    {
        /// <summary>
        /// Client for the reader service, created in the constructor. All reader commands are sent
        /// through it, and its DataReceived and StatusReceived events feed this class.
        /// </summary>
        private IRDXReaderClient ALVARIOReader;

        /// <summary>
        /// Reader configuration used to add the password manager's default devices, both at
        /// construction and on each device poll.
        /// </summary>
        private readonly IRDXReaderConfig ALVARIOConfig;

        /// <summary>
        /// One-shot timer for the device poll. A null value means the poll is stopped;
        /// DevicesTimer_Ended checks this before it reschedules.
        /// </summary>
        private Timer devicesTimer;

        /// <summary>
        /// Delay in milliseconds before each device poll.
        /// </summary>
        private const int DEVICES_TIMER_DELAY = 1000;

        /// <summary>
        /// One-shot timer that starts the smartcard certificate load. Only one of the three load
        /// timers is armed after any status change.
        /// </summary>
        private Timer loadCertificateTimer;

        private const int LOAD_CERTIFICATE_DELAY = 2000;

        private const int RETRY_LOAD_CERTIFICATE_DELAY = 2000;

        /// <summary>
        /// One-shot timers for querying a Mifare or RFID card in the field, each cleared by its own
        /// handler and by every relevant status event.
        /// </summary>
        private Timer loadMifareTimer;

        private Timer loadRfidTimer;

        private const int LOAD_RFID_DELAY = 1000;

        private const int RETRY_LOAD_RFID_DELAY = 2000;

        /// <summary>
        /// Receives every credential and out-of-field notification. The sender argument is always
        /// null.
        /// </summary>
        public EventHandler<MainReaderEventArgs> OnCredentialsReceived;

        /// <summary>
        /// Guards the three in-field lists below, which are read on timer and reader callback
        /// threads and written in ALVARIOReader_StatusReceived.
        /// </summary>
        private readonly ReaderWriterLockSlim deviceIDsInFieldLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Each list holds device IDs in the string form of DeviceID.ToString(), with no
        /// duplicates, because every add first checks Contains.
        /// </summary>
        private List<string> smartCardDeviceIDsInField = new List<string>();

        private List<string> mifareDeviceIDsInField = new List<string>();

        private List<string> rfidDeviceIDsInField = new List<string>();

        private const int LOAD_MIFARE_DELAY = 1000;

        private const int RETRY_LOAD_MIFARE_DELAY = 2000;

        private LogonScreenApi logonScreenApi;

        /// <summary>
        /// Serializes UpdateDevices, so concurrent calls never both apply the default devices and
        /// send RefreshConfig for the same change.
        /// </summary>
        object autoAddDeviceLock = new object();

        /// <summary>
        /// Subscribes to the reader client, asks for the default devices to be applied, runs an
        /// initial in-field check and then starts the device poll. The caller's handler is stored
        /// first, so events raised during this setup already reach it.
        /// </summary>
        public MainReader(EventHandler<MainReaderEventArgs> onCredentialsReceived)
        {
            OnCredentialsReceived = onCredentialsReceived;
            logonScreenApi = new LogonScreenApi();
            if (ALVARIOReader == null)
            {
                ALVARIOReader = ALVARIOReaderClientFactory.Instance(AppTypes.PasswordManager, ClientTypes.Default);
                ALVARIOReader.DataReceived += ALVARIOReader_DataReceived;
                ALVARIOReader.StatusReceived += ALVARIOReader_StatusReceived;
                // Allows reader events while the workstation is locked. The load timers still wait
                // for an unlock before they act.
                ALVARIOReader.AllowOnLockedWorkstation = true;
                ALVARIOConfig = new ALVARIOReaderConfig();
                // RefreshConfig is sent only when the config reports that it changed something, so
                // an unchanged setup causes no reload.
                if (ALVARIOConfig.TryToUpdateDefaultAppTypeDevices(AppTypes.PasswordManager))
                {
                    ALVARIOReader.SendCommand(Commands.RefreshConfig);
                }
                // CheckInField runs after both handlers are subscribed, so status handling is
                // wired before the initial in-field check.
                CheckInField();
            }
            StartDeviceTimer();
        }

        /// <summary>
        /// Replaces any pending poll with a fresh one-shot timer. The period of -1 disables
        /// repetition, so each pass must reschedule itself.
        /// </summary>
        public void StartDeviceTimer()
        {
            devicesTimer?.Dispose();
            devicesTimer = new Timer(DevicesTimer_Ended, this, DEVICES_TIMER_DELAY, -1);
        }

        /// <summary>
        /// Nulling the field stops the rescheduling in DevicesTimer_Ended.
        /// </summary>
        public void StopDeviceTimer()
        {
            devicesTimer?.Dispose();
            devicesTimer = null;
        }

        /// <summary>
        /// Runs about once a second. It applies default devices and, only when that changed the
        /// configuration, repeats the in-field check so newly added readers are noticed.
        /// </summary>
        private void DevicesTimer_Ended(object state)
        {
            if (UpdateDevices())
            {
                CheckInField();
            }
            // StopDeviceTimer nulls the field, which ends this loop after the current pass.
            // ALVARIOReader_DataReceived_Finish calls StartDeviceTimer and restarts it even after
            // a stop.
            if (devicesTimer != null)
            {
                StartDeviceTimer();
            }
        }

        /// <summary>
        /// Returns true only when the config reported a change and RefreshConfig was sent;
        /// otherwise it returns false and sends nothing.
        /// </summary>
        public bool UpdateDevices()
        {
            lock (autoAddDeviceLock)
            {
                bool updated = false;
                if (ALVARIOConfig.TryToUpdateDefaultAppTypeDevices(AppTypes.PasswordManager))
                {
                    ALVARIOReader.SendCommand(Commands.RefreshConfig);
                    updated = true;
                }
                return updated;
            }
        }

        /// <summary>
        /// Asks the reader for the smartcard's certificates, including the thumbprint the card has
        /// already verified. It keeps only certificates that are stored and dated for today. It
        /// then verifies the matching one directly, or lets the user pick through ReadForm when
        /// none matches.
        /// </summary>
        private void LoadCertificates(string deviceID)
        {
            SendDataGetCertificatesRequest sendDataGetCertificatesRequest = new SendDataGetCertificatesRequest();
            // Requests the verified thumbprint so a known certificate can skip the selection
            // dialog.
            sendDataGetCertificatesRequest.AddVerifiedThumbprint = true;
            CommandSendDataRequest commandSendDataRequest = new CommandSendDataRequest(deviceID, sendDataGetCertificatesRequest.SerializeAsByteArray(), true);
            ALVARIOReader.SendCommand(Commands.SendDataToReader, commandSendDataRequest.SerializeAsByteArray(), delegate (byte[] response)
            {
                CommandSendDataResponse commandSendDataResponse = new CommandSendDataResponse(response);
                if (commandSendDataResponse.Status == ResponseStatus.Success)
                {
                    List<CertificateItem> list = new List<CertificateItem>();
                    CertificateItem verifiedCertificate = null;
                    SendDataGetCertificatesResponse sendDataGetCertificatesResponse = new SendDataGetCertificatesResponse(commandSendDataResponse.Data);
                    // All thumbprints are looked up in one storage call. The results are then
                    // paired back to the card's certificates by Id.
                    List<string> certThumbprints = sendDataGetCertificatesResponse.Certificates.Select((CertificateItem x) => x.Thumbprint).ToList();
                    using (CredentialStorage.Interfaces.IStorage storage = Storage.GetInstance())
                    {
                        // Blocks the reader callback until storage answers, because the rest of
                        // this callback needs the stored certificates.
                        CredentialStorage.Results.ResultGetByIds result = Task.Run(async () => await storage.GetByIdsAsync(certThumbprints)).Result;
                        if (result.Success)
                        {
                            List<CredentialStorage.Entities.Interfaces.IRDXCredentialsCertificate> storedCertificates = (from x in result.AlvarioCredentials
                                                                                                            select (CredentialStorage.Entities.Interfaces.IRDXCredentialsCertificate)x).ToList();
                            foreach (CertificateItem cert in sendDataGetCertificatesResponse.Certificates)
                            {
                                CredentialStorage.Entities.Interfaces.IRDXCredentialsCertificate storedCertificate = (from x in storedCertificates
                                                                                                          where x != null && x.Id == cert.Thumbprint
                                                                                                          select x).FirstOrDefault();
                                // Both bounds are inclusive and compared to today's date. A
                                // certificate whose ValidTo is today is kept, and one whose
                                // ValidFrom is tomorrow is skipped. A certificate missing from
                                // storage is always skipped.
                                if (storedCertificate != null && storedCertificate.CertificateValidFrom <= DateTime.Today && DateTime.Today <= storedCertificate.CertificateValidTo)
                                {
                                    // The display name comes from storage, while key number,
                                    // public key and thumbprints come from the card.
                                    CertificateItem certificate = new CertificateItem(storedCertificate.Name, cert.KeyNumber, cert.PublicKey, cert.Thumbprint, cert.SignedThumbprint);
                                    list.Add(certificate);
                                    // Only a certificate that passed the storage and date checks
                                    // can become the verified one. A verified thumbprint that
                                    // fails those checks leads to the dialog.
                                    if (sendDataGetCertificatesResponse.VerifiedThumbprint != null && sendDataGetCertificatesResponse.VerifiedThumbprint == certificate.Thumbprint)
                                    {
                                        verifiedCertificate = certificate;
                                    }
                                }
                            }
                        }
                    }
                    // The direct path builds the same certificate-type event that
                    // VerifyCertificate expects, with a null sender.
                    if (verifiedCertificate != null)
                    {
                        byte[] data = verifiedCertificate.SerializeAsByteArray();
                        DataEventArgs args = new DataEventArgs(deviceID, data, DataEventArgs.DATA_TYPE_CERTIFICATE, 0);
                        VerifyCertificate(null, new ReadFormEventArgs(deviceID, args));
                    }
                    else
                    {
                        // Modal dialog whose selection is passed to VerifyCertificate. It is set
                        // to close when the smartcard leaves the field.
                        using (ReadForm readForm = new ReadForm(deviceID, VerifyCertificate))
                        {
                            readForm.CloseOnOutFieldSmartcard = true;
                            readForm.ShowDialog();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Fires once after a status change. While the workstation is locked it re-arms itself
        /// every two seconds. Once unlocked, it loads certificates from the first smartcard reader
        /// in the list, if there is one.
        /// </summary>
        private void LoadCertificateTimer_Ended(object state)
        {
            loadCertificateTimer?.Dispose();
            loadCertificateTimer = null;
            // A locked workstation only postpones the load. The reschedule keeps trying until the
            // lock ends or a status event disposes this timer.
            if (logonScreenApi.IsWorkstationLocked())
            {
                loadCertificateTimer = new Timer(LoadCertificateTimer_Ended, this, RETRY_LOAD_CERTIFICATE_DELAY, -1);
                return;
            }
            string deviceID = null;
            // The device ID is copied under the read lock, so the slow certificate load runs
            // without holding it.
            deviceIDsInFieldLock.EnterReadLock();
            try
            {
                if (smartCardDeviceIDsInField.Count > 0)
                {
                    deviceID = smartCardDeviceIDsInField.First();
                }
            }
            finally
            {
                deviceIDsInFieldLock.ExitReadLock();
            }
            if (!string.IsNullOrEmpty(deviceID))
            {
                LoadCertificates(deviceID);
            }
        }

        /// <summary>
        /// Verifies a chosen certificate with the card and releases the stored credentials only
        /// after the reader confirms the chain, PIN and signed thumbprint. Any other data type is
        /// ignored.
        /// </summary>
        private void VerifyCertificate(object sender, ReadFormEventArgs args)
        {
            if (args.DataEventArgs.DataType != DataEventArgs.DATA_TYPE_CERTIFICATE)
            {
                return;
            }
            // The thumbprint doubles as the storage Id of the certificate credential.
            CertificateItem certificateItem = new CertificateItem(args.DataEventArgs.Data);
            string id = certificateItem.Thumbprint;
            using (CredentialStorage.Interfaces.IStorage storage = Storage.GetInstance())
            {
                // Shows a wait cursor only for the blocking storage lookup, because this can run
                // from the dialog.
                Cursor.Current = Cursors.WaitCursor;
                CredentialStorage.Results.ResultGetById result = Task.Run(async () => await storage.GetByIdAsync(id)).Result;
                Cursor.Current = Cursors.Default;
                if (result.Success && result.AlvarioCredentials != null)
                {
                    SendDataVerifyCertificateRequest sendDataVerifyCertificateRequest = new SendDataVerifyCertificateRequest();
                    sendDataVerifyCertificateRequest.KeyNumber = (int)certificateItem.KeyNumber;
                    sendDataVerifyCertificateRequest.Thumbprint = certificateItem.Thumbprint;
                    // No PIN is supplied by this code.
                    sendDataVerifyCertificateRequest.Pin = null;
                    // The signed thumbprint comes from storage, not from the card, so the reader
                    // can compare it with its own.
                    sendDataVerifyCertificateRequest.SignedThumbprint = ((CredentialStorage.Entities.Interfaces.IRDXCredentialsCertificate)result.AlvarioCredentials).CertificateSignedThumbprint;
                    // For Exchange keys the stored password is sent for the card to decrypt. On
                    // success it is replaced by the value the reader returns.
                    if (certificateItem.KeyNumber == KeyNumber.Exchange)
                    {
                        sendDataVerifyCertificateRequest.Dec = result.AlvarioCredentials.Password;
                    }
                    CommandSendDataRequest commandSendDataRequest = new CommandSendDataRequest(args.DeviceID, sendDataVerifyCertificateRequest.SerializeAsByteArray(), true);
                    ALVARIOReader.SendCommand(Commands.SendDataToReader, commandSendDataRequest.SerializeAsByteArray(), delegate (byte[] response)
                    {
                        CommandSendDataResponse commandSendDataResponse = new CommandSendDataResponse(response);
                        if (commandSendDataResponse.Status == ResponseStatus.Success)
                        {
                            SendDataVerifyCertificateResponse sendDataVerifyCertificateResponse = new SendDataVerifyCertificateResponse(commandSendDataResponse.Data);
                            // All three checks must pass. If any fails, or the reader reports a
                            // non-success status, nothing is raised and the device poll is not
                            // restarted here.
                            if (sendDataVerifyCertificateResponse.ChainValid && sendDataVerifyCertificateResponse.PinValid && sendDataVerifyCertificateResponse.SignedThumbprintValid)
                            {
                                if (certificateItem.KeyNumber == KeyNumber.Exchange)
                                {
                                    result.AlvarioCredentials.Password = sendDataVerifyCertificateResponse.Dec;
                                }
                                // Null data with UserSmartcard makes
                                // ALVARIOReader_DataReceived_Finish raise a Certificate event.
                                ALVARIOReader_DataReceived_Finish(result.AlvarioCredentials, new DataEventArgs(args.DeviceID, null, 0, 0), DeviceUsageTypes.SmartcardReader, null);
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Same locked-workstation retry as the certificate timer, but for Mifare.
        /// </summary>
        private void LoadMifareTimer_Ended(object state)
        {
            loadMifareTimer?.Dispose();
            loadMifareTimer = null;
            if (logonScreenApi.IsWorkstationLocked())
            {
                loadMifareTimer = new Timer(LoadMifareTimer_Ended, this, RETRY_LOAD_MIFARE_DELAY, -1);
                return;
            }
            string deviceID = null;
            deviceIDsInFieldLock.EnterReadLock();
            try
            {
                // Skips readers that also have a smartcard present, so a combined reader holding a
                // smartcard is left to the certificate path. For example, Mifare list ["A","B"]
                // with smartcard list ["A"] selects "B".
                deviceID = mifareDeviceIDsInField.Where(x => !smartCardDeviceIDsInField.Contains(x)).FirstOrDefault();
            }
            finally
            {
                deviceIDsInFieldLock.ExitReadLock();
            }
            if (!string.IsNullOrEmpty(deviceID))
            {
                LoadMifare(deviceID);
            }
        }

        /// <summary>
        /// Asks the reader what is in its field and raises a Mifare card read from the reported
        /// code.
        /// </summary>
        private void LoadMifare(string deviceID)
        {
            SendDataIsInFieldRequest sendDataIsInFieldRequest = new SendDataIsInFieldRequest();
            CommandSendDataRequest commandSendDataRequest = new CommandSendDataRequest(deviceID, sendDataIsInFieldRequest.SerializeAsByteArray(), true);
            ALVARIOReader.SendCommand(Commands.SendDataToReader, commandSendDataRequest.SerializeAsByteArray(), delegate (byte[] response)
            {
                CommandSendDataResponse commandSendDataResponse = new CommandSendDataResponse(response);
                if (commandSendDataResponse.Status == ResponseStatus.Success)
                {
                    SendDataIsInFieldResponse sendDataIsInFieldResponse = new SendDataIsInFieldResponse(commandSendDataResponse.Data);
                    // A card is accepted only if Mifare is present, no smartcard is present and
                    // the code is non-empty. This matches the smartcard exclusion used when the
                    // device was picked.
                    if (sendDataIsInFieldResponse.IsInFieldMifare && !sendDataIsInFieldResponse.IsInFieldSmartcard && !string.IsNullOrEmpty(sendDataIsInFieldResponse.MifareCodeInField))
                    {
                        // The code is passed as ASCII bytes in a card-type event, the same shape
                        // as data arriving from a card reader, so the card lookup treats both
                        // alike.
                        byte[] data = Encoding.ASCII.GetBytes(sendDataIsInFieldResponse.MifareCodeInField);
                        DataEventArgs dataEventArgs = new DataEventArgs(deviceID, data, DataEventArgs.DATA_TYPE_CARD, 0);
                        // MifareReader is passed explicitly so Finish reports the result as
                        // Mifare.
                        ALVARIOReader_DataReceived_Card(dataEventArgs, DeviceUsageTypes.MifareReader);
                    }
                }
            });
        }

        /// <summary>
        /// Same locked-workstation retry as the other load timers. It takes the first RFID reader
        /// with no smartcard exclusion.
        /// </summary>
        private void LoadRfidTimer_Ended(object state)
        {
            loadRfidTimer?.Dispose();
            loadRfidTimer = null;
            if (logonScreenApi.IsWorkstationLocked())
            {
                loadRfidTimer = new Timer(LoadRfidTimer_Ended, this, RETRY_LOAD_RFID_DELAY, -1);
                return;
            }
            string deviceID = null;
            deviceIDsInFieldLock.EnterReadLock();
            try
            {
                deviceID = rfidDeviceIDsInField.FirstOrDefault();
            }
            finally
            {
                deviceIDsInFieldLock.ExitReadLock();
            }
            if (!string.IsNullOrEmpty(deviceID))
            {
                LoadRfid(deviceID);
            }
        }

        /// <summary>
        /// Queries the RFID reader's field and raises a card read from the reported RFID code.
        /// </summary>
        private void LoadRfid(string deviceID)
        {
            SendDataIsInFieldRequest sendDataIsInFieldRequest = new SendDataIsInFieldRequest();
            CommandSendDataRequest commandSendDataRequest = new CommandSendDataRequest(deviceID, sendDataIsInFieldRequest.SerializeAsByteArray(), true);
            ALVARIOReader.SendCommand(Commands.SendDataToReader, commandSendDataRequest.SerializeAsByteArray(), delegate (byte[] response)
            {
                CommandSendDataResponse commandSendDataResponse = new CommandSendDataResponse(response);
                if (commandSendDataResponse.Status == ResponseStatus.Success)
                {
                    SendDataIsInFieldResponse sendDataIsInFieldResponse = new SendDataIsInFieldResponse(commandSendDataResponse.Data);
                    // Only the RFID flag and code are checked. A smartcard or Mifare card on the
                    // same reader does not block the read.
                    if (sendDataIsInFieldResponse.IsInFieldRfid && !string.IsNullOrEmpty(sendDataIsInFieldResponse.RfidCodeInField))
                    {
                        byte[] data = Encoding.ASCII.GetBytes(sendDataIsInFieldResponse.RfidCodeInField);
                        DataEventArgs dataEventArgs = new DataEventArgs(deviceID, data, DataEventArgs.DATA_TYPE_CARD, 0);
                        ALVARIOReader_DataReceived_Card(dataEventArgs, DeviceUsageTypes.RfidReader);
                    }
                }
            });
        }

        /// <summary>
        /// Snapshot under the read lock; the answer can change as soon as the lock is released.
        /// </summary>
        internal bool IsSmartCardInField()
        {
            bool result = false;
            deviceIDsInFieldLock.EnterReadLock();
            try
            {
                result = smartCardDeviceIDsInField.Count > 0;
                return result;
            }
            finally
            {
                deviceIDsInFieldLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Routes raw reader data by the usage type of the sending device. Only RFID, TCP and
        /// fingerprint readers are handled here. Mifare and smartcard cards are handled through
        /// status events and the load timers instead.
        /// </summary>
        private void ALVARIOReader_DataReceived(object sender, DataEventArgs args)
        {
            // The device is matched by comparing DeviceID.ToString() with the event's ID. An
            // unknown device stays Undefined, matches no case and is ignored.
            IList<IDeviceBase> devices = DeviceUtils.GetDevices(DeviceTypes.Any);
            DeviceUsageTypes deviceUsageTypes = DeviceUsageTypes.Undefined;
            foreach (IDeviceBase item in devices)
            {
                if (item.DeviceID.ToString() == args.DeviceID)
                {
                    deviceUsageTypes = item.UsageType;
                    break;
                }
            }
            // Combined readers are treated as Mifare, which falls into the no-op case below.
            if (deviceUsageTypes == DeviceUsageTypes.CombinedMifareSmartcardReader)
            {
                deviceUsageTypes = DeviceUsageTypes.MifareReader;
            }
            switch (deviceUsageTypes)
            {
                case DeviceUsageTypes.RfidReader:
                case DeviceUsageTypes.TcpReader:
                    ALVARIOReader_DataReceived_Card(args, deviceUsageTypes);
                    break;
                case DeviceUsageTypes.FingerprintReader:
                    ALVARIOReader_DataReceived_Fingerprint(args, deviceUsageTypes);
                    break;
                case DeviceUsageTypes.MifareReader:
                case DeviceUsageTypes.SmartcardReader:
                case DeviceUsageTypes.CombinedMifareSmartcardReader:
                    break;
            }
        }

        /// <summary>
        /// Looks up card credentials on a background task and passes the outcome to Finish. The
        /// handler returns at once, so callers never wait on storage.
        /// </summary>
        private void ALVARIOReader_DataReceived_Card(DataEventArgs args, DeviceUsageTypes usageType)
        {
            CredentialStorage.Entities.Interfaces.IRDXCredentialsBase credentials = null;
            string error = null;
            var _ = Task.Run(async delegate
            {
                try
                {
                    // The storage Id is derived from the raw card bytes by the ToCredentialId
                    // extension.
                    string id = args.Data.ToCredentialId();
                    using (CredentialStorage.Interfaces.IStorage storage = Storage.GetInstance())
                    {
                        // The lookup is scoped to this machine's name and to the Card credential
                        // type.
                        CredentialStorage.Results.ResultGetById resultGetById = await storage.GetByIdAsync(id, true, Environment.MachineName, CredentialTypes.Card);
                        if (resultGetById.Success)
                        {
                            credentials = resultGetById.AlvarioCredentials;
                        }
                        else
                        {
                            error = resultGetById.Error;
                        }
                        // Finish is called whether or not the lookup succeeded. On failure,
                        // credentials stay null and error holds the storage message.
                        ALVARIOReader_DataReceived_Finish(credentials, args, usageType, error);
                    }
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Matches a fingerprint template to a credential Id, then loads that credential on a
        /// background task. Only a found Id reaches Finish.
        /// </summary>
        private void ALVARIOReader_DataReceived_Fingerprint(DataEventArgs args, DeviceUsageTypes usageType)
        {
            CredentialStorage.Entities.Interfaces.IRDXCredentialsBase credentials = null;
            string error = null;
            var _ = Task.Run(async delegate
            {
                try
                {
                    // The template string is derived from the raw bytes by the
                    // ToCredentialTemplate extension.
                    string template = args.Data.ToCredentialTemplate();
                    using (CredentialStorage.Interfaces.IStorage storage = Storage.GetInstance())
                    {
                        CredentialStorage.Results.ResultGetIdByTemplate resultGetIdByTemplate = await storage.GetIdByTemplateAsync(template);
                        if (resultGetIdByTemplate.Success)
                        {
                            // A null Id means no matching template.
                            // ALVARIOReader_DataReceived_Finish is not called, so no event is
                            // raised and the device poll is not restarted.
                            if (resultGetIdByTemplate.Id != null)
                            {
                                // The second lookup is scoped to this machine and to the Finger
                                // credential type.
                                CredentialStorage.Results.ResultGetById resultGetById = await storage.GetByIdAsync(resultGetIdByTemplate.Id, true, Environment.MachineName, CredentialTypes.Finger);
                                if (resultGetById.Success)
                                {
                                    credentials = resultGetById.AlvarioCredentials;
                                }
                                else
                                {
                                    error = resultGetById.Error;
                                }
                                ALVARIOReader_DataReceived_Finish(credentials, args, usageType, error);
                            }
                            else
                            {
                                error = resultGetIdByTemplate.Error;
                            }
                        }
                    }
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Shared end point for every credential lookup. It restarts the device poll, then raises
        /// one event whose type depends on usageType. When credentials are null, it only restarts
        /// the poll.
        /// </summary>
        private void ALVARIOReader_DataReceived_Finish(CredentialStorage.Entities.Interfaces.IRDXCredentialsBase credentials, DataEventArgs args, DeviceUsageTypes usageType, string error)
        {
            // The poll restarts here even if StopDeviceTimer was called, so a successful or failed
            // read always resumes polling.
            StartDeviceTimer();
            if (credentials != null)
            {
                switch (usageType)
                {
                    case DeviceUsageTypes.RfidReader:
                    case DeviceUsageTypes.FingerprintReader:
                        {
                            // A read was handled, so any pending RFID query is dropped to avoid
                            // reporting the same card twice.
                            loadRfidTimer?.Dispose();
                            loadRfidTimer = null;
                            bool cardInField = false;
                            deviceIDsInFieldLock.EnterReadLock();
                            try
                            {
                                // RfidReader and FingerprintReader share this case, and the type
                                // reported depends only on whether the sending reader is in the
                                // RFID in-field list. An RfidReader read from a reader not in that
                                // list is reported as Fingerprint.
                                cardInField = rfidDeviceIDsInField.Where(x => x == args.DeviceID).Any();
                            }
                            finally
                            {
                                deviceIDsInFieldLock.ExitReadLock();
                            }
                            if (!cardInField)
                            {
                                OnCredentialsReceived?.Invoke(null, new MainReaderEventArgs(args.DeviceID, ReaderCredentialsTypes.Fingerprint, credentials));
                            }
                            else
                            {
                                OnCredentialsReceived?.Invoke(null, new MainReaderEventArgs(args.DeviceID, ReaderCredentialsTypes.Rfid, credentials));
                            }
                            break;
                        }
                    // Reached from LoadMifare, which sets MifareReader explicitly.
                    case DeviceUsageTypes.MifareReader:
                        OnCredentialsReceived?.Invoke(null, new MainReaderEventArgs(args.DeviceID, ReaderCredentialsTypes.Mifare, credentials));
                        break;
                    // Reached from VerifyCertificate, which passes SmartcardReader after a
                    // successful verification.
                    case DeviceUsageTypes.SmartcardReader:
                        OnCredentialsReceived?.Invoke(null, new MainReaderEventArgs(args.DeviceID, ReaderCredentialsTypes.Certificate, credentials));
                        break;
                }
            }
            else
            {
                StartDeviceTimer();
            }
        }

        /// <summary>
        /// Keeps the in-field lists in step with reader status and schedules the next card query.
        /// It ignores devices that are unknown or are not Mifare, smartcard, combined or RFID
        /// readers.
        /// </summary>
        private void ALVARIOReader_StatusReceived(object sender, StatusEventArgs e)
        {
            IDeviceBase deviceBase = DeviceUtils.GetDevices().Where(x => x.DeviceID.ToString() == e.DeviceID).FirstOrDefault();
            if (deviceBase == null)
            {
                return;
            }
            if (deviceBase.UsageType != DeviceUsageTypes.MifareReader && deviceBase.UsageType != DeviceUsageTypes.SmartcardReader && deviceBase.UsageType != DeviceUsageTypes.CombinedMifareSmartcardReader && deviceBase.UsageType != DeviceUsageTypes.RfidReader)
            {
                return;
            }
            // Every relevant status cancels all pending load timers. A card that left the field is
            // not queried, and only one timer is re-armed below.
            loadMifareTimer?.Dispose();
            loadMifareTimer = null;
            loadCertificateTimer?.Dispose();
            loadCertificateTimer = null;
            loadRfidTimer?.Dispose();
            loadRfidTimer = null;
            switch ((StatusEventTypes)e.EventType)
            {
                case StatusEventTypes.InFieldMifare:
                    deviceIDsInFieldLock.EnterWriteLock();
                    try
                    {
                        // Adds for the same device are ignored, so repeated in-field events leave
                        // one entry.
                        if (!mifareDeviceIDsInField.Contains(e.DeviceID))
                        {
                            mifareDeviceIDsInField.Add(e.DeviceID);
                        }
                    }
                    finally
                    {
                        deviceIDsInFieldLock.ExitWriteLock();
                    }
                    break;
                case StatusEventTypes.OutFieldMifare:
                    deviceIDsInFieldLock.EnterWriteLock();
                    try
                    {
                        if (mifareDeviceIDsInField.Contains(e.DeviceID))
                        {
                            mifareDeviceIDsInField.Remove(e.DeviceID);
                        }
                    }
                    finally
                    {
                        deviceIDsInFieldLock.ExitWriteLock();
                    }
                    // Out-of-field events are raised even when the device was not in the list.
                    // CheckInField_Response sends one for every absent card type on each check.
                    OnCredentialsReceived?.Invoke(null, new MainReaderEventArgs(e.DeviceID, ReaderCredentialsTypes.MifareDeviceOutOfField));
                    break;
                case StatusEventTypes.InFieldSmartcard:
                    deviceIDsInFieldLock.EnterWriteLock();
                    try
                    {
                        if (!smartCardDeviceIDsInField.Contains(e.DeviceID))
                        {
                            smartCardDeviceIDsInField.Add(e.DeviceID);
                        }
                    }
                    finally
                    {
                        deviceIDsInFieldLock.ExitWriteLock();
                    }
                    break;
                case StatusEventTypes.OutFieldSmartcard:
                    deviceIDsInFieldLock.EnterWriteLock();
                    try
                    {
                        if (smartCardDeviceIDsInField.Contains(e.DeviceID))
                        {
                            smartCardDeviceIDsInField.Remove(e.DeviceID);
                        }
                    }
                    finally
                    {
                        deviceIDsInFieldLock.ExitWriteLock();
                    }
                    OnCredentialsReceived?.Invoke(null, new MainReaderEventArgs(e.DeviceID, ReaderCredentialsTypes.SmartcardDeviceOutOfField));
                    break;
                case StatusEventTypes.InFieldRfid:
                    deviceIDsInFieldLock.EnterWriteLock();
                    try
                    {
                        if (!rfidDeviceIDsInField.Contains(e.DeviceID))
                        {
                            rfidDeviceIDsInField.Add(e.DeviceID);
                        }
                    }
                    finally
                    {
                        deviceIDsInFieldLock.ExitWriteLock();
                    }
                    break;
                case StatusEventTypes.OutFieldRfid:
                    deviceIDsInFieldLock.EnterWriteLock();
                    try
                    {
                        if (rfidDeviceIDsInField.Contains(e.DeviceID))
                        {
                            rfidDeviceIDsInField.Remove(e.DeviceID);
                        }
                    }
                    finally
                    {
                        deviceIDsInFieldLock.ExitWriteLock();
                    }
                    OnCredentialsReceived?.Invoke(null, new MainReaderEventArgs(e.DeviceID, ReaderCredentialsTypes.RfidDeviceOutOfField));
                    break;
            }
            // Counts are copied under one read lock so the timer choice below sees a consistent
            // state.
            int smartCardCount = 0;
            int mifareCount = 0;
            int rfidCount = 0;
            deviceIDsInFieldLock.EnterReadLock();
            try
            {
                smartCardCount = smartCardDeviceIDsInField.Count;
                mifareCount = mifareDeviceIDsInField.Count;
                rfidCount = rfidDeviceIDsInField.Count;
            }
            finally
            {
                deviceIDsInFieldLock.ExitReadLock();
            }
            // Priority is smartcard, then Mifare, then RFID, and only one timer is armed. For
            // example, counts smartcard 0, Mifare 1, RFID 2 arm only the Mifare timer, after 1000
            // ms.
            if (smartCardCount > 0)
            {
                loadCertificateTimer = new Timer(LoadCertificateTimer_Ended, this, LOAD_CERTIFICATE_DELAY, -1);
            }
            else if (mifareCount > 0)
            {
                loadMifareTimer = new Timer(LoadMifareTimer_Ended, this, LOAD_MIFARE_DELAY, -1);
            }
            else if (rfidCount > 0)
            {
                loadRfidTimer = new Timer(LoadRfidTimer_Ended, this, LOAD_RFID_DELAY, -1);
            }
        }

        /// <summary>
        /// Unsubscribes both handlers before disposing the client, so no further reader events
        /// reach this instance.
        /// </summary>
        public void Dispose()
        {
            logonScreenApi?.Dispose();
            logonScreenApi = null;
            if (ALVARIOReader != null)
            {
                ALVARIOReader.DataReceived -= ALVARIOReader_DataReceived;
                ALVARIOReader.StatusReceived -= ALVARIOReader_StatusReceived;
                ALVARIOReader.Dispose();
                ALVARIOReader = null;
            }
        }

        /// <summary>
        /// Turns one in-field query response into three synthetic status events, one per card type,
        /// each either in or out. Each call resets the load timers, so the last call schedules the
        /// timer from the final state of all three lists.
        /// </summary>
        private void CheckInField_Response(byte[] response)
        {
            CommandSendDataResponse commandSendDataResponse = new CommandSendDataResponse(response);
            if (commandSendDataResponse.Status != ResponseStatus.Success)
            {
                return;
            }
            SendDataIsInFieldResponse sendDataIsInFieldResponse = new SendDataIsInFieldResponse(commandSendDataResponse.Data);
            // The device ID comes from the response. If it is not a known card reader, each
            // synthetic status returns early without changes.
            string deviceID = commandSendDataResponse.DeviceID;
            // Smartcard is handled first, then Mifare and RFID. The timer choice is made again on
            // each call, so only the third call's choice remains armed.
            if (sendDataIsInFieldResponse.IsInFieldSmartcard)
            {
                ALVARIOReader_StatusReceived(null, new StatusEventArgs(deviceID, (byte)StatusEventTypes.InFieldSmartcard));
            }
            else
            {
                ALVARIOReader_StatusReceived(null, new StatusEventArgs(deviceID, (byte)StatusEventTypes.OutFieldSmartcard));
            }
            if (sendDataIsInFieldResponse.IsInFieldMifare)
            {
                ALVARIOReader_StatusReceived(null, new StatusEventArgs(deviceID, (byte)StatusEventTypes.InFieldMifare));
            }
            else
            {
                ALVARIOReader_StatusReceived(null, new StatusEventArgs(deviceID, (byte)StatusEventTypes.OutFieldMifare));
            }
            if (sendDataIsInFieldResponse.IsInFieldRfid)
            {
                ALVARIOReader_StatusReceived(null, new StatusEventArgs(deviceID, (byte)StatusEventTypes.InFieldRfid));
            }
            else
            {
                ALVARIOReader_StatusReceived(null, new StatusEventArgs(deviceID, (byte)StatusEventTypes.OutFieldRfid));
            }
        }
    }
}
