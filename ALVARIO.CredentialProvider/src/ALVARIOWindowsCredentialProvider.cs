using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using CredentialProvider.Interop;

namespace ALVARIO.CredentialProvider
{
    /// <summary>
    /// The credential provider LogonUI creates. It offers one tile, built on first use for the usage scenario LogonUI
    /// set, takes the fields LogonUI lays out from that tile, and keeps LogonUI's events sink for the tile and the
    /// on-demand logon.
    /// </summary>
    [ComVisible(true)]
    [Guid("5B2D8E1C-7A34-4F0B-9C61-3E8A1D47B2F6")]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class ALVARIOWindowsCredentialProvider : ICredentialProvider
    {
        private const int E_NOTIMPL = -2147467263;
        private const int E_INVALIDARG = -2147024809;
        private _CREDENTIAL_PROVIDER_USAGE_SCENARIO usageScenario;
        private ALVARIOWindowsCredentialProviderTile tile;

        internal ICredentialProviderEvents CredentialProviderEvents { get; private set; }

        internal UIntPtr CredentialProviderEventsAdviseContext { get; private set; }

        /// <summary>
        /// LogonUI asks for the field descriptors before the credential, so the tile is made by whichever comes first.
        /// </summary>
        private ALVARIOWindowsCredentialProviderTile Tile
        {
            get
            {
                if (this.tile == null)
                    this.tile = new ALVARIOWindowsCredentialProviderTile(this, this.usageScenario);
                return this.tile;
            }
        }

        public int SetUsageScenario(_CREDENTIAL_PROVIDER_USAGE_SCENARIO cpus, uint dwFlags)
        {
            Log.LogMethodCall(cpus.ToString());
            // The tile packs logon and unlock credentials only.
            if (cpus != _CREDENTIAL_PROVIDER_USAGE_SCENARIO.CPUS_LOGON && cpus != _CREDENTIAL_PROVIDER_USAGE_SCENARIO.CPUS_UNLOCK_WORKSTATION)
                return E_NOTIMPL;
            this.usageScenario = cpus;
            return 0;
        }

        public int SetSerialization(ref _CREDENTIAL_PROVIDER_CREDENTIAL_SERIALIZATION pcpcs)
        {
            Log.LogMethodCall(null);
            return E_NOTIMPL;
        }

        public int Advise(ICredentialProviderEvents pcpe, UIntPtr upAdviseContext)
        {
            Log.LogMethodCall(null);
            this.CredentialProviderEvents = pcpe;
            this.CredentialProviderEventsAdviseContext = upAdviseContext;
            return 0;
        }

        public int UnAdvise()
        {
            Log.LogMethodCall(null);
            // The tile's on-demand logon raises CredentialsChanged from its timers, so it goes before the sink.
            this.tile?.UnAdviseProvider();
            this.CredentialProviderEvents = null;
            this.CredentialProviderEventsAdviseContext = UIntPtr.Zero;
            return 0;
        }

        public int GetFieldDescriptorCount(out uint pdwCount)
        {
            Log.LogMethodCall(null);
            pdwCount = (uint)this.Tile.CredentialProviderFieldDescriptorList.Count;
            return 0;
        }

        public int GetFieldDescriptorAt(uint dwIndex, out IntPtr ppcpfd)
        {
            Log.LogMethodCall(dwIndex.ToString());
            // The list depends on the tile's layout, so it is read again on every call; LogonUI frees the copy.
            List<_CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR> descriptors = this.Tile.CredentialProviderFieldDescriptorList;
            if (dwIndex >= descriptors.Count)
            {
                ppcpfd = IntPtr.Zero;
                return E_INVALIDARG;
            }
            ppcpfd = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(_CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR)));
            Marshal.StructureToPtr(descriptors[(int)dwIndex], ppcpfd, false);
            return 0;
        }

        public int GetCredentialCount(out uint pdwCount, out uint pdwDefault, out int pbAutoLogonWithDefault)
        {
            Log.LogMethodCall(null);
            // One tile, selected by default; the tile itself asks for auto-logon once a logon is ready.
            pdwCount = 1;
            pdwDefault = 0;
            pbAutoLogonWithDefault = 0;
            return 0;
        }

        public int GetCredentialAt(uint dwIndex, out ICredentialProviderCredential ppcpc)
        {
            Log.LogMethodCall(dwIndex.ToString());
            if (dwIndex != 0)
            {
                ppcpc = null;
                return E_INVALIDARG;
            }
            ppcpc = this.Tile;
            return 0;
        }
    }
}
