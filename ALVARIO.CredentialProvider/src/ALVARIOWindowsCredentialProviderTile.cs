/*
 * Implements one COM-visible Windows logon tile that turns device and smart-card events into a
 * packed Kerberos logon buffer. Construction enumerates devices, reads the reader configuration,
 * checks the license once per process, and picks the tile's status text, bitmap and whether logon
 * is enabled. When the tile is selected, SetSelected creates an ALVARIOOnDemandLogon. Its OnLogon
 * event stores the credentials and the auto-logon flag, and GetSerialization later packs them into
 * a Kerberos unlock/logon buffer. UpdateStatus re-reads device and smart-card state, picks one of
 * three field layouts, and pushes new text or a full re-enumeration back through the provider or
 * the advised event sink.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading.Tasks;
using CredentialProvider.Interop;
using ALVARIO.CredentialStorage;
using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.CredentialProvider.CredPackProviders;
using ALVARIO.CredentialProvider.ALVARIOLogon;
using ALVARIO.Devices;
using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.License;
using ALVARIO.Reader.Client;
using ALVARIO.Reader.Config;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Models;
using ALVARIO.Server.Shared;
using ALVARIO.Services.Shared;
using ALVARIO.Server.Shared.Enums;

namespace ALVARIO.CredentialProvider
{
    /// <summary>
    /// Exposed to COM under this GUID with no generated class interface, so callers reach it only
    /// through the interfaces it implements.
    /// </summary>
    [ComVisible(true)]
    [Guid("862BAE5F-A1BE-45D2-9CFC-C0F46988CD59")]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class ALVARIOWindowsCredentialProviderTile : IRDXWindowsCredentialProviderTile, ICredentialProviderCredential
    {
        /// <summary>
        /// Field IDs shared by every descriptor layout, GetFieldState and SetFieldString.
        /// GetSubmitButtonValue places the submit button beside the field whose ID is one lower, so
        /// these IDs must stay consecutive.
        /// </summary>
        public const uint DWFIELD_TILE_IMAGE_ID = 1;
        public const uint DWFIELD_SMALL_TEXT_ID = 2;
        public const uint DWFIELD_COMBOBOX_ID = 3;
        public const uint DWFIELD_PASSWORD_TEXT_ID = 4;
        public const uint DWFIELD_SUBMIT_BUTTON_ID = 5;
        /// <summary>
        /// Selects which descriptor layout is reported. It starts as DEFAULT_TILE, the enum's zero
        /// value, and is changed only by UpdateDefaultLoginText and ChangeTileType.
        /// </summary>
        private TileTypes TileType;
        /// <summary>
        /// Rebuilt on every read, so the small-text label always carries the current tileSmallText.
        /// The certificate layout has five fields, the PIN layout four (no combobox) and the
        /// default layout two.
        /// </summary>
        public List<_CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR> CredentialProviderFieldDescriptorList
        {
            get
            {
                switch (this.TileType)
                {
                    // Certificate layout: a combobox listing the logon object's certificates, plus
                    // a password box whose value GetSerialization passes to VerifyCertificate.
                    case ALVARIOWindowsCredentialProviderTile.TileTypes.CERTIFICATE_TILE:
                        return new List<_CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR>()
                        {
                            new _CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR()
                            {
                                cpft = _CREDENTIAL_PROVIDER_FIELD_TYPE.CPFT_TILE_IMAGE,
                                dwFieldID = DWFIELD_TILE_IMAGE_ID
                            },
                            new _CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR()
                            {
                                cpft = _CREDENTIAL_PROVIDER_FIELD_TYPE.CPFT_SMALL_TEXT,
                                dwFieldID = DWFIELD_SMALL_TEXT_ID,
                                pszLabel = this.tileSmallText
                            },
                            new _CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR()
                            {
                                cpft = _CREDENTIAL_PROVIDER_FIELD_TYPE.CPFT_COMBOBOX,
                                dwFieldID = DWFIELD_COMBOBOX_ID
                            },
                            new _CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR()
                            {
                                cpft = _CREDENTIAL_PROVIDER_FIELD_TYPE.CPFT_PASSWORD_TEXT,
                                dwFieldID = DWFIELD_PASSWORD_TEXT_ID,
                                pszLabel = Resources.Tile.FieldPassword
                            },
                            new _CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR()
                            {
                                cpft = _CREDENTIAL_PROVIDER_FIELD_TYPE.CPFT_SUBMIT_BUTTON,
                                dwFieldID = DWFIELD_SUBMIT_BUTTON_ID,
                                pszLabel = Resources.Tile.FieldSubmit
                            }
                        };
                    // PIN layout: the same as the certificate layout without the combobox; the
                    // typed value goes to VerifyPin.
                    case ALVARIOWindowsCredentialProviderTile.TileTypes.PIN_TILE:
                        return new List<_CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR>()
                        {
                            new _CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR()
                            {
                                cpft = _CREDENTIAL_PROVIDER_FIELD_TYPE.CPFT_TILE_IMAGE,
                                dwFieldID = DWFIELD_TILE_IMAGE_ID
                            },
                            new _CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR()
                            {
                                cpft = _CREDENTIAL_PROVIDER_FIELD_TYPE.CPFT_SMALL_TEXT,
                                dwFieldID = DWFIELD_SMALL_TEXT_ID,
                                pszLabel = this.tileSmallText
                            },
                            new _CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR()
                            {
                                cpft = _CREDENTIAL_PROVIDER_FIELD_TYPE.CPFT_PASSWORD_TEXT,
                                dwFieldID = DWFIELD_PASSWORD_TEXT_ID,
                                pszLabel = Resources.Tile.FieldPassword
                            },
                            new _CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR()
                            {
                                cpft = _CREDENTIAL_PROVIDER_FIELD_TYPE.CPFT_SUBMIT_BUTTON,
                                dwFieldID = DWFIELD_SUBMIT_BUTTON_ID,
                                pszLabel = Resources.Tile.FieldSubmit
                            }
                        };
                    // Default layout with only the image and status text, so nothing can be typed
                    // and logon comes only from OnLogon.
                    default:
                        return new List<_CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR>()
                        {
                            new _CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR()
                            {
                                cpft = _CREDENTIAL_PROVIDER_FIELD_TYPE.CPFT_TILE_IMAGE,
                                dwFieldID = DWFIELD_TILE_IMAGE_ID
                            },
                            new _CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR()
                            {
                                cpft = _CREDENTIAL_PROVIDER_FIELD_TYPE.CPFT_SMALL_TEXT,
                                dwFieldID = DWFIELD_SMALL_TEXT_ID,
                                pszLabel = this.tileSmallText
                            }
                        };
                }
            }
        }
        private readonly ALVARIOWindowsCredentialProvider credentialProvider;
        private readonly _CREDENTIAL_PROVIDER_USAGE_SCENARIO usageScenario;
        /// <summary>
        /// Sink stored by Advise. It stays null until Advise runs, and the Windows 10 text update
        /// in PopulateLoginTextAndBitmap calls through it.
        /// </summary>
        private ICredentialProviderCredentialEvents credentialProviderCredentialEvents;
        /// <summary>
        /// Receives the sign-in device ID only after a successful credential pack.
        /// </summary>
        private readonly LoginParams loginParams;
        /// <summary>
        /// Created in SetSelected only when logonEnabled is set, and disposed in SetDeselected and
        /// UnAdviseProvider. Every state helper below returns false or null while it is null.
        /// </summary>
        private ALVARIOOnDemandLogon alvarioOnDemandLogon;
        /// <summary>
        /// Set only by InitTile, and only when the license is valid, devices are configured and
        /// local storage, if used, is not empty.
        /// </summary>
        private bool logonEnabled;
        /// <summary>
        /// Raised by OnLogon so SetSelected reports auto-logon. Cleared in GetSerialization's
        /// finally block after a pack attempt.
        /// </summary>
        private bool shouldAutoLogin;
        private IRDXCredentialsBase credentials;
        private string deviceID;
        /// <summary>
        /// Static, so the license is checked once and shared by every tile in the process; null
        /// means not yet checked.
        /// </summary>
        private static bool? validLicense;
        private string tileSmallText;
        private IDictionary<string, IDeviceBase> devices;
        private IList<DeviceConfig> deviceConfigurations;
        private DevicesStatus devicesStatus;
        /// <summary>
        /// Output slot received in GetBitmapValue. It is zero until the logon UI asks for the
        /// image, and ShowBitmap writes a new handle into it whenever the bitmap type changes.
        /// </summary>
        private IntPtr tileBitmapPointer;
        private ALVARIOTileBitmapTypes tileBitmapType;
        /// <summary>
        /// These five fields snapshot the last observed logon-object state so
        /// UpdateDefaultLoginText can skip work when nothing changed.
        /// </summary>
        private bool isPinRequired;
        private bool isPinVerifying;
        private bool isSmartCardInField;
        private bool isSmartCardLoading;
        private bool isSmartCardVerifying;
        private string certificateError;
        /// <summary>
        /// Combobox index from SetComboBoxSelectedValue, zero by default. It is checked against the
        /// certificate count only in GetSerialization.
        /// </summary>
        private int selectedCertIndex;
        /// <summary>
        /// Last value typed into the password field. An empty value makes GetSerialization do
        /// nothing.
        /// </summary>
        private string selectedPassword;
        /// <summary>
        /// InitDevices must run before InitTile, because InitTile reads deviceConfigurations and
        /// devicesStatus to decide text, bitmap and logonEnabled.
        /// </summary>
        public ALVARIOWindowsCredentialProviderTile(ALVARIOWindowsCredentialProvider windowsCredentialProvider, _CREDENTIAL_PROVIDER_USAGE_SCENARIO usageScenario)
        {
            this.tileSmallText = string.Empty;
            this.credentialProvider = windowsCredentialProvider;
            this.usageScenario = usageScenario;
            this.loginParams = new LoginParams();
            this.InitDevices();
            this.InitTile();
        }
        /// <summary>
        /// Releases one reference on the previously stored sink, then stores the new sink and adds
        /// a reference to it; always returns 0.
        /// </summary>
        public int Advise(ICredentialProviderCredentialEvents pcpce)
        {
            Log.LogMethodCall(null);
            if (this.credentialProviderCredentialEvents != null)
                Marshal.Release(Marshal.GetIUnknownForObject(this.credentialProviderCredentialEvents));
            if (pcpce != null)
            {
                this.credentialProviderCredentialEvents = pcpce;
                Marshal.AddRef(Marshal.GetIUnknownForObject(pcpce));
            }
            return 0;
        }
        /// <summary>
        /// Drops the sink reference taken in Advise and clears the field, so later Windows 10 text
        /// updates have no sink to call.
        /// </summary>
        public int UnAdvise()
        {
            Log.LogMethodCall(null);
            if (this.credentialProviderCredentialEvents != null)
            {
                Marshal.Release(Marshal.GetIUnknownForObject(this.credentialProviderCredentialEvents));
                this.credentialProviderCredentialEvents = null;
            }
            return 0;
        }
        /// <summary>
        /// Does what UnAdvise does and also disposes the on-demand logon object, stopping its
        /// device handling for this tile.
        /// </summary>
        public int UnAdviseProvider()
        {
            Log.LogMethodCall(null);
            if (this.credentialProviderCredentialEvents != null)
            {
                Marshal.Release(Marshal.GetIUnknownForObject(this.credentialProviderCredentialEvents));
                this.credentialProviderCredentialEvents = null;
            }
            this.alvarioOnDemandLogon?.Dispose();
            this.alvarioOnDemandLogon = null;
            return 0;
        }
        /// <summary>
        /// If OnLogon has already fired, reports auto-logon (1) so the logon UI asks for
        /// serialization at once. Otherwise it creates the logon object once per selection and
        /// subscribes to OnLogon, reporting 0.
        /// </summary>
        public int SetSelected(out int pbAutoLogon)
        {
            Log.LogMethodCall(null);
            if (!this.shouldAutoLogin)
            {
                if (this.logonEnabled && this.alvarioOnDemandLogon == null)
                {
                    this.alvarioOnDemandLogon = new ALVARIOOnDemandLogon(this.credentialProvider, this);
                    this.alvarioOnDemandLogon.OnLogon += new ALVARIOLogonDelegate(this.ALVARIODemandLogon_OnLogon);
                }
                pbAutoLogon = 0;
            }
            else
                pbAutoLogon = 1;
            return 0;
        }
        /// <summary>
        /// Stores the credentials before raising shouldAutoLogin, so GetSerialization takes the
        /// packing branch once credentials are non-null.
        /// </summary>
        private void ALVARIODemandLogon_OnLogon(
          IRDXCredentialsBase credentials,
          string deviceID)
        {
            this.deviceID = deviceID;
            this.credentials = credentials;
            this.shouldAutoLogin = true;
        }
        /// <summary>
        /// Disposing here means a reselected tile builds a fresh logon object in SetSelected. The
        /// negative return is a COM failure code, unlike the other handlers' 0.
        /// </summary>
        public int SetDeselected()
        {
            Log.LogMethodCall(null);
            this.alvarioOnDemandLogon?.Dispose();
            this.alvarioOnDemandLogon = null;
            return -2147467263;
        }
        /// <summary>
        /// Every field is shown whether the tile is selected or not, and only the password field
        /// gets focus.
        /// </summary>
        public int GetFieldState(
          uint dwFieldID,
          out _CREDENTIAL_PROVIDER_FIELD_STATE pcpfs,
          out _CREDENTIAL_PROVIDER_FIELD_INTERACTIVE_STATE pcpfis)
        {
            Log.LogMethodCall(null);
            if (dwFieldID == DWFIELD_PASSWORD_TEXT_ID)
            {
                pcpfis = _CREDENTIAL_PROVIDER_FIELD_INTERACTIVE_STATE.CPFIS_FOCUSED;
                pcpfs = _CREDENTIAL_PROVIDER_FIELD_STATE.CPFS_DISPLAY_IN_BOTH;
            }
            else
            {
                pcpfis = _CREDENTIAL_PROVIDER_FIELD_INTERACTIVE_STATE.CPFIS_NONE;
                pcpfs = _CREDENTIAL_PROVIDER_FIELD_STATE.CPFS_DISPLAY_IN_BOTH;
            }
            return 0;
        }
        /// <summary>
        /// Only small- or large-text fields match. An ID absent from the current layout, or of
        /// another type, returns 1 with an empty string. For example, ID 2 yields the live
        /// tileSmallText.
        /// </summary>
        public int GetStringValue(uint dwFieldID, out string ppsz)
        {
            Log.LogMethodCall(null);
            Func<_CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR, bool> predicate = this.FieldSearchFunctionGenerator(dwFieldID, _CREDENTIAL_PROVIDER_FIELD_TYPE.CPFT_SMALL_TEXT, _CREDENTIAL_PROVIDER_FIELD_TYPE.CPFT_LARGE_TEXT);
            if (!this.CredentialProviderFieldDescriptorList.Any<_CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR>(predicate))
            {
                ppsz = string.Empty;
                return 1;
            }
            _CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR descriptorFieldSearchResult = this.CredentialProviderFieldDescriptorList.First<_CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR>(predicate);
            ppsz = descriptorFieldSearchResult.pszLabel;
            return 0;
        }
        /// <summary>
        /// Keeps the caller's pointer so later bitmap changes can be written into it by ShowBitmap.
        /// IDs that are not the tile image return a failure code.
        /// </summary>
        public int GetBitmapValue(uint dwFieldID, IntPtr phbmp)
        {
            Log.LogMethodCall(null);
            Func<_CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR, bool> predicate = this.FieldSearchFunctionGenerator(dwFieldID, _CREDENTIAL_PROVIDER_FIELD_TYPE.CPFT_TILE_IMAGE);
            if (!this.CredentialProviderFieldDescriptorList.Any<_CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR>(predicate))
            {
                phbmp = IntPtr.Zero;
                return -2147467263;
            }
            this.tileBitmapPointer = phbmp;
            this.ShowBitmap();
            return 0;
        }
        /// <summary>
        /// No layout contains a checkbox, so the predicate never matches and both paths return the
        /// same failure code with pbChecked 0.
        /// </summary>
        public int GetCheckboxValue(uint dwFieldID, out int pbChecked, out string ppszLabel)
        {
            Log.LogMethodCall(null);
            Func<_CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR, bool> predicate = this.FieldSearchFunctionGenerator(dwFieldID, _CREDENTIAL_PROVIDER_FIELD_TYPE.CPFT_CHECKBOX);
            if (!this.CredentialProviderFieldDescriptorList.Any<_CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR>(predicate))
            {
                pbChecked = 0;
                ppszLabel = string.Empty;
                return -2147467263;
            }
            _CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR credentialProviderFieldDescriptor = this.CredentialProviderFieldDescriptorList.First<_CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR>(predicate);
            pbChecked = 0;
            ppszLabel = credentialProviderFieldDescriptor.pszLabel;
            return -2147467263;
        }
        /// <summary>
        /// Adjacency is the ID minus one: submit ID 5 sits beside password ID 4.
        /// </summary>
        public int GetSubmitButtonValue(uint dwFieldID, out uint pdwAdjacentTo)
        {
            Log.LogMethodCall(null);
            Func<_CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR, bool> predicate = this.FieldSearchFunctionGenerator(dwFieldID, _CREDENTIAL_PROVIDER_FIELD_TYPE.CPFT_SUBMIT_BUTTON);
            if (!this.CredentialProviderFieldDescriptorList.Any<_CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR>(predicate))
            {
                pdwAdjacentTo = 0U;
                return -2147467263;
            }
            _CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR providerFieldDescriptor = this.CredentialProviderFieldDescriptorList.First<_CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR>(predicate);
            pdwAdjacentTo = providerFieldDescriptor.dwFieldID - 1U;
            return 0;
        }
        /// <summary>
        /// Only the certificate layout has a combobox. The count is the logon object's certificate
        /// list size, 0 when there is no list, and item 0 is preselected.
        /// </summary>
        public int GetComboBoxValueCount(
          uint dwFieldID,
          out uint pcItems,
          out uint pdwSelectedItem)
        {
            Log.LogMethodCall(null);
            Func<_CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR, bool> predicate = this.FieldSearchFunctionGenerator(dwFieldID, _CREDENTIAL_PROVIDER_FIELD_TYPE.CPFT_COMBOBOX);
            if (!this.CredentialProviderFieldDescriptorList.Any<_CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR>(predicate))
            {
                pcItems = 0U;
                pdwSelectedItem = 0U;
                return -2147467263;
            }
            pcItems = GetCertificates() != null ? (uint)this.GetCertificates().Count<CertificateItem>() : 0U;
            pdwSelectedItem = 0U;
            return 0;
        }
        /// <summary>
        /// Indexes the certificate list directly, so dwItem must be below the count reported by
        /// GetComboBoxValueCount. Each entry shows the certificate's Container in the CertItem
        /// format.
        /// </summary>
        public int GetComboBoxValueAt(uint dwFieldID, uint dwItem, out string ppszItem)
        {
            Log.LogMethodCall(null);
            CertificateItem certificateItem = GetCertificates()[(int)dwItem];
            ppszItem = string.Format(Resources.Tile.CertItem, certificateItem.Container);
            return 0;
        }
        /// <summary>
        /// Runs for every edit and ignores dwFieldID. While a PIN is required it calls VerifyPin
        /// with false on each change, whereas GetSerialization calls it with true.
        /// </summary>
        public int SetStringValue(uint dwFieldID, string psz)
        {
            Log.LogMethodCall(null);
            this.selectedPassword = psz;
            if (this.IsPinRequired() && this.alvarioOnDemandLogon != null)
                this.alvarioOnDemandLogon.VerifyPin(this.selectedPassword, false);
            return 0;
        }
        public int SetCheckboxValue(uint dwFieldID, int bChecked)
        {
            Log.LogMethodCall(null);
            return -2147467263;
        }
        /// <summary>
        /// The index is stored as is. GetSerialization compares it with the certificate count
        /// before using it.
        /// </summary>
        public int SetComboBoxSelectedValue(uint dwFieldID, uint dwSelectedItem)
        {
            Log.LogMethodCall(dwSelectedItem.ToString());
            this.selectedCertIndex = (int)dwSelectedItem;
            return 0;
        }
        public int CommandLinkClicked(uint dwFieldID)
        {
            Log.LogMethodCall(null);
            return -2147467263;
        }
        /// <summary>
        /// Has two paths. With no credentials, the typed value is only passed on for verification.
        /// With credentials, they are packed and the logon is finished or fails.
        /// </summary>
        public int GetSerialization(
          out _CREDENTIAL_PROVIDER_GET_SERIALIZATION_RESPONSE pcpgsr,
          out _CREDENTIAL_PROVIDER_CREDENTIAL_SERIALIZATION pcpcs,
          out string ppszOptionalStatusText,
          out _CREDENTIAL_PROVIDER_STATUS_ICON pcpsiOptionalStatusIcon)
        {
            Log.LogMethodCall(null);
            // With no credentials yet, the typed value is only passed on for verification.
            // Credentials appear here only after ALVARIODemandLogon_OnLogon has stored them.
            if (this.credentials == null)
            {
                // An empty password field ends here with the "not finished" result at the bottom.
                if (!string.IsNullOrEmpty(this.selectedPassword))
                {
                    List<CertificateItem> certificates = this.GetCertificates();
                    // Certificate verification wins when the list is longer than the selected
                    // index, e.g. 2 certificates and index 1. With 0 certificates it falls through
                    // to PIN verification, if one is required.
                    if (certificates != null && certificates.Count > this.selectedCertIndex)
                    {
                        Log.LogFile("CERT VERIFICATION: (" + this.selectedCertIndex.ToString() + ")");
                        this.alvarioOnDemandLogon.VerifyCertificate(this.GetCertificates()[this.selectedCertIndex], this.selectedPassword);
                    }
                    else if (this.IsPinRequired())
                    {
                        Log.LogFile("PIN VERIFICATION");
                        this.alvarioOnDemandLogon.VerifyPin(this.selectedPassword, true);
                    }
                }
            }
            else
            {
                try
                {
                    // Resets the status text to the device-based login text before packing.
                    this.SetDefaultLoginText();
                    if (string.IsNullOrEmpty(this.credentials.Domain) || this.credentials.Domain == "*")
                    {
                        string name = WindowsIdentity.GetCurrent().Name;
                        if (name.Contains("\\"))
                        {
                            string[] strArray = name.Split('\\');
                            this.credentials.Domain = strArray[0];
                        }
                    }
                    pcpcs = new _CREDENTIAL_PROVIDER_CREDENTIAL_SERIALIZATION();
                    // CredPack fills the serialization buffer, its size and the authentication
                    // package in place; a status of 0 means success.
                    uint packStatus = new KerbPackUnlockLogonBufferProvider().CredPack(this.credentials.Domain, this.credentials.User, this.credentials.Password, this.usageScenario, ref pcpcs.rgbSerialization, ref pcpcs.cbSerialization, ref pcpcs.ulAuthenticationPackage);
                    if (packStatus == 0)
                    {
                        this.loginParams.SetSignInDevice(this.deviceID);
                        // Login history is written only for Local storage, on both success and
                        // failure.
                        if (this.alvarioOnDemandLogon.GetStorageType() == StorageTypes.Local)
                        {
                            LoginHistoryModel loginHistoryModel = new LoginHistoryModel()
                            {
                                Stamp = DateTime.UtcNow,
                                Domain = this.credentials.Domain,
                                User = this.credentials.User,
                                Host = Environment.MachineName,
                                Identifier = this.credentials.Name,
                                Type = (LoginHistoryType)this.credentials.CredentialType,
                                Status = LoginHistoryStatus.Success
                            };
                            // The history record is queued on a background task, so the return to
                            // the logon UI does not wait for it.
                            Task.Run(() => LoginHistoryQueue.AddRecordAsync(loginHistoryModel).ConfigureAwait(false));
                        }
                        // A finished response with a filled serialization tells the logon UI to
                        // submit these credentials.
                        pcpgsr = _CREDENTIAL_PROVIDER_GET_SERIALIZATION_RESPONSE.CPGSR_RETURN_CREDENTIAL_FINISHED;
                        ppszOptionalStatusText = string.Empty;
                        pcpsiOptionalStatusIcon = _CREDENTIAL_PROVIDER_STATUS_ICON.CPSI_SUCCESS;
                        return 0;
                    }
                    if (this.alvarioOnDemandLogon.GetStorageType() == StorageTypes.Local)
                    {
                        LoginHistoryModel loginHistoryModel = new LoginHistoryModel()
                        {
                            Stamp = DateTime.UtcNow,
                            Domain = this.credentials.Domain,
                            User = this.credentials.User,
                            Host = Environment.MachineName,
                            Identifier = this.credentials.Name,
                            Type = (LoginHistoryType)this.credentials.CredentialType,
                            Status = LoginHistoryStatus.Error
                        };
                        Task.Run(() => LoginHistoryQueue.AddRecordAsync(loginHistoryModel).ConfigureAwait(false));
                    }
                    // A failed pack returns "not finished" with an error icon, the status text and
                    // a negative HRESULT.
                    pcpgsr = _CREDENTIAL_PROVIDER_GET_SERIALIZATION_RESPONSE.CPGSR_NO_CREDENTIAL_NOT_FINISHED;
                    ppszOptionalStatusText = "Failed to pack credentials";
                    pcpsiOptionalStatusIcon = _CREDENTIAL_PROVIDER_STATUS_ICON.CPSI_ERROR;
                    return -2147467259;
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Clears auto-logon whether packing succeeded, failed or threw, so the next
                    // selection auto-logs on only if OnLogon fires again.
                    this.shouldAutoLogin = false;
                }
            }
            // Reached when no credentials are stored, and also after an exception, because the
            // catch block falls through to here.
            pcpgsr = _CREDENTIAL_PROVIDER_GET_SERIALIZATION_RESPONSE.CPGSR_NO_CREDENTIAL_NOT_FINISHED;
            pcpcs = new _CREDENTIAL_PROVIDER_CREDENTIAL_SERIALIZATION();
            ppszOptionalStatusText = string.Empty;
            pcpsiOptionalStatusIcon = _CREDENTIAL_PROVIDER_STATUS_ICON.CPSI_NONE;
            return -2147467263;
        }
        /// <summary>
        /// Ignores ntsStatus and ntsSubstatus, shows no status text and returns a failure code.
        /// </summary>
        public int ReportResult(
          int ntsStatus,
          int ntsSubstatus,
          out string ppszOptionalStatusText,
          out _CREDENTIAL_PROVIDER_STATUS_ICON pcpsiOptionalStatusIcon)
        {
            Log.LogMethodCall(null);
            ppszOptionalStatusText = string.Empty;
            pcpsiOptionalStatusIcon = _CREDENTIAL_PROVIDER_STATUS_ICON.CPSI_NONE;
            return -2147467263;
        }
        /// <summary>
        /// Builds a predicate that matches a descriptor only when both the ID matches and its type
        /// is in the allowed set. For example, ID 2 matches the small-text lookup but not the
        /// tile-image lookup.
        /// </summary>
        private Func<_CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR, bool> FieldSearchFunctionGenerator(
          uint dwFieldID,
          params _CREDENTIAL_PROVIDER_FIELD_TYPE[] allowedFieldTypes)
        {
            return x =>
            {
                if (x.dwFieldID == dwFieldID)
                    return allowedFieldTypes.Contains(x.cpft);
                return false;
            };
        }
        /// <summary>
        /// Returns 1 with a null SID when the current process identity is unauthenticated or is the
        /// system account; otherwise returns 0 with the user's SID string.
        /// </summary>
        public int GetUserSid(out string sid)
        {
            WindowsIdentity current = WindowsIdentity.GetCurrent();
            if (!current.IsAuthenticated || current.IsSystem)
            {
                sid = null;
                return 1;
            }
            sid = current.User.ToString();
            return 0;
        }
        /// <summary>
        /// Devices are keyed by the string form of DeviceID, so two devices with the same ID make
        /// ToDictionary throw. If the config lookup fails, deviceConfigurations stays null.
        /// </summary>
        private void InitDevices()
        {
            this.devices = DeviceUtils.GetDevices(DeviceTypes.Any).ToDictionary(k => k.DeviceID.ToString(), v => v);
            IList<DeviceConfig> deviceConfigs;
            if (new ALVARIOReaderConfig().TryToGet(AppTypes.CredentialProvider, out deviceConfigs))
                this.deviceConfigurations = deviceConfigs;
            this.devicesStatus = this.GetDevicesStatus();
        }
        /// <summary>
        /// Checks run in order: license, then device configuration, then empty local storage. Only
        /// when all pass does the tile get device text and a bitmap and enable logon.
        /// </summary>
        private void InitTile()
        {
            Log.LogMethodCall(null);
            if (!ALVARIOWindowsCredentialProviderTile.validLicense.HasValue)
            {
                using (LicenseInfo licenseInfo = new LicenseInfo(false))
                {
                    // A valid license must be active and must list the "Login" module.
                    if (licenseInfo.IsLicenseActive() && licenseInfo.GetModules().Contains("Login"))
                        ALVARIOWindowsCredentialProviderTile.validLicense = new bool?(true);
                    else
                        ALVARIOWindowsCredentialProviderTile.validLicense = new bool?(false);
                }
            }
            if (ALVARIOWindowsCredentialProviderTile.validLicense.HasValue && ALVARIOWindowsCredentialProviderTile.validLicense.Value)
            {
                if (this.deviceConfigurations == null || this.deviceConfigurations.Count == 0)
                {
                    this.tileSmallText = CredentialProvider.Resources.DevicesStatus.NoDeviceConfigured;
                    this.tileBitmapType = ALVARIOTileBitmapTypes.None;
                }
                else if (new StorageClientConfig().GetStorageType() == StorageTypes.Local && new StorageLocal().IsLocalStorageEmpty())
                {
                    this.tileSmallText = CredentialProvider.Resources.Global.NoCredentialError;
                    this.tileBitmapType = ALVARIOTileBitmapTypes.None;
                }
                else
                {
                    this.tileSmallText = this.GetLoginText();
                    this.tileBitmapType = this.GetBitmapType();
                    this.logonEnabled = true;
                }
            }
            else
            {
                this.tileSmallText = CredentialProvider.Resources.Global.LicenseError;
                this.tileBitmapType = ALVARIOTileBitmapTypes.None;
            }
        }

        /// <summary>
        /// Only configured devices that are also present in the enumerated dictionary are counted.
        /// Config entries for absent IDs are skipped, and a null config list yields an empty set.
        /// </summary>
        private DevicesStatus GetDevicesStatus()
        {
            List<IDeviceBase> chosenDevices = new List<IDeviceBase>();
            if (this.deviceConfigurations != null)
            {
                foreach (var config in this.deviceConfigurations)
                {
                    IDeviceBase baseDevice = null;
                    if (this.devices.TryGetValue(config.DeviceID, out baseDevice))
                    {
                        if (baseDevice != null)
                            chosenDevices.Add(baseDevice);
                    }
                }
            }
            return DeviceUtils.GetDevicesStatus(chosenDevices);
        }
        private string GetLoginText()
        {
            return GetLoginText(this.devicesStatus);
        }
        /// <summary>
        /// "Connected" states are checked before any "Found" state, then all three devices, then
        /// pairs, then singles. For example, card connected and finger only found gives
        /// UseCardDevice. With nothing found, it returns NoDeviceFound.
        /// </summary>
        private string GetLoginText(DevicesStatus status)
        {
            if (status.CardDevice.Connected && status.FingerDevice.Connected && status.CertificateDevice.Connected)
                return CredentialProvider.Resources.DevicesStatus.UseAnyDevice;
            if (status.CardDevice.Connected && status.FingerDevice.Connected)
                return CredentialProvider.Resources.DevicesStatus.UseCardOrFingerDevice;
            if (status.CardDevice.Connected && status.CertificateDevice.Connected)
                return CredentialProvider.Resources.DevicesStatus.UseCardOrCertificateDevice;
            if (status.FingerDevice.Connected && status.CertificateDevice.Connected)
                return CredentialProvider.Resources.DevicesStatus.UseFingerOrCertificateDevice;
            if (status.CardDevice.Connected)
                return CredentialProvider.Resources.DevicesStatus.UseCardDevice;
            if (status.FingerDevice.Connected)
                return CredentialProvider.Resources.DevicesStatus.UseFingerDevice;
            if (status.CertificateDevice.Connected)
                return CredentialProvider.Resources.DevicesStatus.UseCertificateDevice;
            if (status.CardDevice.Found && status.FingerDevice.Found && status.CertificateDevice.Found)
                return CredentialProvider.Resources.DevicesStatus.ConnectAnyDevice;
            if (status.CardDevice.Found && status.FingerDevice.Found)
                return CredentialProvider.Resources.DevicesStatus.ConnectCardOrFingerDevice;
            if (status.CardDevice.Found && status.CertificateDevice.Found)
                return CredentialProvider.Resources.DevicesStatus.ConnectCardOrCertificateDevice;
            if (status.FingerDevice.Found && status.CertificateDevice.Found)
                return CredentialProvider.Resources.DevicesStatus.ConnectFingerOrCertificateDevice;
            if (status.CardDevice.Found)
                return CredentialProvider.Resources.DevicesStatus.ConnectCardDevice;
            if (status.FingerDevice.Found)
                return CredentialProvider.Resources.DevicesStatus.ConnectFingerDevice;
            if (status.CertificateDevice.Found)
                return CredentialProvider.Resources.DevicesStatus.ConnectCertificateDevice;
            return CredentialProvider.Resources.DevicesStatus.NoDeviceFound;
        }
        private ALVARIOTileBitmapTypes GetBitmapType()
        {
            return this.GetBitmapType(this.devicesStatus);
        }
        /// <summary>
        /// Priority is finger, then certificate, then card. With card and finger both connected the
        /// bitmap is Finger, while the text says card or finger.
        /// </summary>
        private ALVARIOTileBitmapTypes GetBitmapType(DevicesStatus status)
        {
            if (status.FingerDevice.Connected)
                return ALVARIOTileBitmapTypes.Finger;
            if (status.CertificateDevice.Connected)
                return ALVARIOTileBitmapTypes.Certificate;
            if (status.CardDevice.Connected)
                return ALVARIOTileBitmapTypes.Card;
            return ALVARIOTileBitmapTypes.None;
        }
        /// <summary>
        /// These three setters use the default PopulateLoginTextAndBitmap arguments. That means a
        /// direct field update on Windows 10 and no visible change on other versions.
        /// </summary>
        public void SetLoginText(string text)
        {
            this.tileSmallText = text;
            this.PopulateLoginTextAndBitmap();
        }
        public void SetDefaultLoginText()
        {
            this.tileSmallText = this.GetLoginText();
            this.PopulateLoginTextAndBitmap();
        }
        public void SetErrorLoginText(string error)
        {
            this.tileSmallText = error;
            this.PopulateLoginTextAndBitmap();
        }
        /// <summary>
        /// Polled through UpdateStatus. It returns early unless the device status or one of the
        /// five snapshotted logon-object values differs from the last call.
        /// </summary>
        public void UpdateDefaultLoginText()
        {
            DevicesStatus deviceStatus = this.GetDevicesStatus();
            if (this.devicesStatus.Equals(deviceStatus) && this.isSmartCardInField == this.IsSmartCardInField() && (this.isSmartCardLoading == this.IsSmartCardLoading() && this.isSmartCardVerifying == this.IsSmartCardVerifying()) && (this.certificateError == this.GetCertificateError() && this.isPinRequired == this.IsPinRequired()))
                return;
            this.devicesStatus = deviceStatus;
            ALVARIOWindowsCredentialProviderTile.TileTypes tileType = ALVARIOWindowsCredentialProviderTile.TileTypes.DEFAULT_TILE;
            // The smart-card path checks, in order: certificate error, loading, no certificates,
            // verifying, then ready. Only the ready case switches to the certificate layout; every
            // other case keeps the default layout.
            if (this.IsSmartCardInField())
            {
                if (!string.IsNullOrEmpty(this.GetCertificateError()))
                {
                    this.tileSmallText = this.GetCertificateError();
                }
                else if (this.IsSmartCardLoading())
                {
                    this.tileSmallText = CredentialProvider.Resources.DevicesStatus.CertStatusLoading;
                }
                else
                {
                    if (this.GetCertificates() == null || this.GetCertificates().Count == 0)
                    {
                        this.tileSmallText = CredentialProvider.Resources.DevicesStatus.CertStatusNotFound;
                    }
                    else if (this.IsSmartCardVerifying())
                    {
                        this.tileSmallText = CredentialProvider.Resources.DevicesStatus.CertStatusVerifying;
                    }
                    else
                    {
                        this.tileSmallText = CredentialProvider.Resources.DevicesStatus.CertStatusVerify;
                        tileType = ALVARIOWindowsCredentialProviderTile.TileTypes.CERTIFICATE_TILE;
                    }
                }
            }
            else if (this.IsPinRequired())
            {
                this.tileSmallText = CredentialProvider.Resources.DevicesStatus.PinEnter;
                tileType = ALVARIOWindowsCredentialProviderTile.TileTypes.PIN_TILE;
            }
            else
                this.tileSmallText = this.GetLoginText();
            // Snapshots are re-read from the logon object after the text is chosen and become the
            // baseline for the next early-return check.
            this.isPinRequired = this.IsPinRequired();
            this.isSmartCardInField = this.IsSmartCardInField();
            this.isSmartCardLoading = this.IsSmartCardLoading();
            this.isSmartCardVerifying = this.IsSmartCardVerifying();
            this.certificateError = this.GetCertificateError();
            bool repopulateTile = true;
            // The bitmap is rewritten through the stored pointer only when its type changes.
            ALVARIOTileBitmapTypes bitmapType = this.GetBitmapType();
            if (bitmapType != this.tileBitmapType)
            {
                repopulateTile = true;
                this.tileBitmapType = bitmapType;
                this.ShowBitmap();
            }
            if (tileType != this.TileType)
            {
                this.TileType = tileType;
                repopulateTile = true;
            }
            Log.LogFile("PopulateTile (" + repopulateTile.ToString() + "): " + this.tileSmallText);
            // Passing win10only false means that on versions other than Windows 10 a change still
            // reaches the logon UI through CredentialsChanged.
            this.PopulateLoginTextAndBitmap(repopulateTile, false);
        }
        /// <summary>
        /// Repopulating asks the provider to fire CredentialsChanged, so the logon UI re-enumerates
        /// and re-reads every field and layout. Otherwise, on major version 10, only the small text
        /// is pushed through the advised sink, which must be non-null by then.
        /// </summary>
        private void PopulateLoginTextAndBitmap(bool repopulateTile = false, bool win10only = true)
        {
            if (repopulateTile)
                this.credentialProvider.CredentialProviderEvents.CredentialsChanged(this.credentialProvider.CredentialProviderEventsAdviseContext);
            else if (Environment.OSVersion.Version.Major == 10)
                this.credentialProviderCredentialEvents.SetFieldString(this, DWFIELD_SMALL_TEXT_ID, this.tileSmallText);
            else if (!win10only)
                this.credentialProvider.CredentialProviderEvents.CredentialsChanged(this.credentialProvider.CredentialProviderEventsAdviseContext);
        }
        /// <summary>
        /// Card, finger and certificate map to their own image; None and any other value map to
        /// TileNone.
        /// </summary>
        private Bitmap GetBitmapByTileType(ALVARIOTileBitmapTypes type)
        {
            switch (type)
            {
                case ALVARIOTileBitmapTypes.Card:
                    return CredentialProvider.Resources.Assets.TileCard;
                case ALVARIOTileBitmapTypes.Finger:
                    return CredentialProvider.Resources.Assets.TileFinger;
                case ALVARIOTileBitmapTypes.Certificate:
                    return CredentialProvider.Resources.Assets.TileCertificate;
                case ALVARIOTileBitmapTypes.None:
                    return CredentialProvider.Resources.Assets.TileNone;
                default:
                    return CredentialProvider.Resources.Assets.TileNone;
            }
        }
        /// <summary>
        /// Does nothing until GetBitmapValue has supplied a slot, then writes a fresh HBITMAP for
        /// the current bitmap type into it.
        /// </summary>
        private void ShowBitmap()
        {
            if (!(this.tileBitmapPointer != IntPtr.Zero))
                return;
            Marshal.WriteIntPtr(this.tileBitmapPointer, this.GetBitmapByTileType(this.tileBitmapType).GetHbitmap());
        }
        /// <summary>
        /// Forces re-enumeration so the new layout's fields appear. A later UpdateDefaultLoginText
        /// that sees changed state sets the layout again.
        /// </summary>
        public void ChangeTileType(ALVARIOWindowsCredentialProviderTile.TileTypes tileType)
        {
            this.TileType = tileType;
            this.credentialProvider.CredentialProviderEvents.CredentialsChanged(this.credentialProvider.CredentialProviderEventsAdviseContext);
        }

        /// <summary>
        /// These helpers treat a missing logon object as "not required", "not present" or "not
        /// busy", so callers need no null checks.
        /// </summary>
        private bool IsPinRequired()       => this.alvarioOnDemandLogon != null && this.alvarioOnDemandLogon.IsPinRequired();
        private bool IsSmartCardInField()  => this.alvarioOnDemandLogon != null && this.alvarioOnDemandLogon.IsSmartCardInField();
        private bool IsSmartCardLoading()  => this.alvarioOnDemandLogon != null && this.alvarioOnDemandLogon.isSmartCardLoading;
        private bool IsSmartCardVerifying() => this.alvarioOnDemandLogon != null && this.alvarioOnDemandLogon.isSmartCardVerifying;

        /// <summary>
        /// Returns the logon object's own certificate list, or null when there is no logon object;
        /// callers check both null and Count.
        /// </summary>
        private List<CertificateItem> GetCertificates()
        {
            if (this.alvarioOnDemandLogon != null)
                return this.alvarioOnDemandLogon.certificates;
            return null;
        }

        private string GetCertificateError()
        {
            if (this.alvarioOnDemandLogon != null)
                return this.alvarioOnDemandLogon.certificateError;
            return null;
        }

        /// <summary>
        /// DEFAULT_TILE is 0, so it is the initial TileType.
        /// </summary>
        public enum TileTypes
        {
            DEFAULT_TILE,
            CERTIFICATE_TILE,
            PIN_TILE,
        }

        /// <summary>
        /// Public entry point that refreshes the tile from current device and smart-card state.
        /// </summary>
        public void UpdateStatus()
        {
            this.UpdateDefaultLoginText();
        }
    }
}
