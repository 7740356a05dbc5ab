using ALVARIO.CredentialProvider;
using ALVARIO.CredentialProvider.ALVARIOLogon;
using ALVARIO.CredentialProvider.CredPackProviders;
using ALVARIO.CredentialStorage;
using ALVARIO.CredentialStorage.Entities;
using ALVARIO.Devices;
using ALVARIO.Reader.Config;
using ALVARIO.Reader.Shared;
using ALVARIO.Server.Shared.Models;
using ALVARIO.Services.Shared;
using ALVARIO.Tests.ReaderService;
using ALVARIO.Utils.Cryptography;
using CredentialProvider.Interop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Xunit;
using Global = ALVARIO.CredentialProvider.Resources.Global;
using DevicesStatus = ALVARIO.CredentialProvider.Resources.DevicesStatus;

namespace ALVARIO.Tests.CredentialProvider
{
    /// <summary>
    /// The logon plug-in (ALVARIO.CredentialProvider) as LogonUI drives it: the provider, its tile, the packed credential and, behind the
    /// licence gate, the on-demand logon fed by the reader pipe. It writes the test registry, so it runs alone.
    /// </summary>
    [Collection("storage-registry")]
    public class CredentialProviderTests
    {
        const int E_NOTIMPL = -2147467263;

        sealed class ProviderEvents : ICredentialProviderEvents
        {
            public int Changed;

            public int CredentialsChanged(UIntPtr upAdviseContext)
            {
                Interlocked.Increment(ref Changed);
                return 0;
            }
        }

        static ALVARIOWindowsCredentialProviderTile Tile(ICredentialProvider provider)
        {
            Assert.Equal(0, provider.SetUsageScenario(_CREDENTIAL_PROVIDER_USAGE_SCENARIO.CPUS_LOGON, 0));
            provider.Advise(new ProviderEvents(), new UIntPtr(1));
            Assert.Equal(0, provider.GetCredentialAt(0, out var credential));
            return (ALVARIOWindowsCredentialProviderTile)credential;
        }

        static _CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR[] Descriptors(ICredentialProvider provider)
        {
            provider.GetFieldDescriptorCount(out uint count);
            var result = new _CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR[count];
            for (uint i = 0; i < count; i++)
            {
                Assert.Equal(0, provider.GetFieldDescriptorAt(i, out IntPtr pointer));
                result[i] = (_CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR)Marshal.PtrToStructure(pointer, typeof(_CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR));
                Marshal.DestroyStructure(pointer, typeof(_CREDENTIAL_PROVIDER_FIELD_DESCRIPTOR));
                Marshal.FreeCoTaskMem(pointer);
            }
            return result;
        }

        static string Text(ALVARIOWindowsCredentialProviderTile tile)
        {
            tile.GetStringValue(ALVARIOWindowsCredentialProviderTile.DWFIELD_SMALL_TEXT_ID, out string text);
            return text;
        }

        static bool WaitFor(Func<bool> condition)
        {
            var end = DateTime.UtcNow.AddSeconds(20);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        [Fact]
        public void TileShowsTheLicenceErrorAndOffersNoCredential()
        {
            ICredentialProvider provider = new ALVARIOWindowsCredentialProvider();
            var tile = Tile(provider);

            var fields = Descriptors(provider);
            Assert.Equal(new[] { _CREDENTIAL_PROVIDER_FIELD_TYPE.CPFT_TILE_IMAGE, _CREDENTIAL_PROVIDER_FIELD_TYPE.CPFT_SMALL_TEXT }, Array.ConvertAll(fields, x => x.cpft));
            Assert.Equal(Global.LicenseError, fields[1].pszLabel);
            Assert.Equal(Global.LicenseError, Text(tile));

            IntPtr slot = Marshal.AllocCoTaskMem(IntPtr.Size);
            Marshal.WriteIntPtr(slot, IntPtr.Zero);
            Assert.Equal(0, tile.GetBitmapValue(ALVARIOWindowsCredentialProviderTile.DWFIELD_TILE_IMAGE_ID, slot));
            Assert.NotEqual(IntPtr.Zero, Marshal.ReadIntPtr(slot));

            tile.SetSelected(out int autoLogon);
            Assert.Equal(0, autoLogon);
            Assert.Equal(E_NOTIMPL, tile.GetSerialization(out var response, out _, out _, out _));
            Assert.Equal(_CREDENTIAL_PROVIDER_GET_SERIALIZATION_RESPONSE.CPGSR_NO_CREDENTIAL_NOT_FINISHED, response);
            tile.SetDeselected();
            provider.UnAdvise();
            Marshal.FreeCoTaskMem(slot);
        }

        /// <summary>Reads back a KERB_INTERACTIVE_UNLOCK_LOGON: message type, then three UNICODE_STRINGs whose Buffer is an offset.</summary>
        static (int MessageType, string Domain, string User, string Password) Unpack(IntPtr buffer)
        {
            string Read(int at)
            {
                int length = (ushort)Marshal.ReadInt16(buffer, at);
                long offset = Marshal.ReadIntPtr(buffer, at + IntPtr.Size).ToInt64();
                return Marshal.PtrToStringUni(new IntPtr(buffer.ToInt64() + offset), length / 2);
            }
            int size = 2 * IntPtr.Size;
            return (Marshal.ReadInt32(buffer), Read(IntPtr.Size), Read(IntPtr.Size + size), Read(IntPtr.Size + 2 * size));
        }

        [Fact]
        public void CredPackPacksDomainUserAndPasswordForLogonAndUnlock()
        {
            IntPtr buffer = IntPtr.Zero;
            uint size = 0, package = 99;
            Assert.Equal(0u, new KerbPackUnlockLogonBufferProvider().CredPack("CORP", "anna", "Secret1", _CREDENTIAL_PROVIDER_USAGE_SCENARIO.CPUS_UNLOCK_WORKSTATION, ref buffer, ref size, ref package));
            // The structure (message type, three strings, logon id) and then the strings themselves.
            Assert.Equal(IntPtr.Size * 7 + 8 + 2 * ("CORP".Length + "anna".Length + "Secret1".Length), (int)size);
            Assert.Equal(0u, package);
            Assert.Equal((7, "CORP", "anna", "Secret1"), Unpack(buffer));
            Marshal.FreeCoTaskMem(buffer);

            Assert.Equal(0u, new KerbPackUnlockLogonBufferProvider().CredPack("", "bob", "", _CREDENTIAL_PROVIDER_USAGE_SCENARIO.CPUS_LOGON, ref buffer, ref size, ref package));
            Assert.Equal((2, "", "bob", ""), Unpack(buffer));
            Marshal.FreeCoTaskMem(buffer);
        }

        [Fact]
        public void TileTellsTheUserSidExceptForSystem()
        {
            ICredentialProvider provider = new ALVARIOWindowsCredentialProvider();
            var tile = Tile(provider);
            var identity = WindowsIdentity.GetCurrent();
            int result = tile.GetUserSid(out string sid);
            if (identity.IsSystem)
            {
                Assert.Equal(1, result);
                Assert.Null(sid);
            }
            else
            {
                Assert.Equal(0, result);
                Assert.Equal(identity.User.Value, sid);
            }
            provider.UnAdvise();
        }

        [Fact]
        public void CardReadAsksForThePinRefusesAWrongOneAndLogsOnWithTheRightOne()
        {
            var user = new ALVARIOCredentialIdentity("CORP", "user" + Guid.NewGuid().ToString("N").Substring(0, 8));
            var card = new ALVARIOCredentialsCard("Badge", "card-" + Guid.NewGuid().ToString("N"), user, "Secret1");
            using (var storage = new StorageLocal())
            {
                Assert.True(storage.SaveAsync(card).Result.Success);
                Assert.True(storage.SaveUserSettingsAsync(user, new SettingsUserModel { PinUse = true, PinHash = new HashProvider().ComputeHash("1234") }).Result.Success);
            }

            // The logon's reader, configured for it, as in the reader service's registry (one machine has one registry).
            Assert.Equal(@"EXTERNAL\\VID_0000&PID_0001\\1", ExternalDeviceUtils.AddTcpDevice("127.0.0.1", 1));
            new ALVARIOReaderConfig().Save(AppTypes.CredentialProvider, new List<IDeviceConfig> { new DeviceConfig(@"EXTERNAL\\VID_0000&PID_0001\\1") });
            ICredentialProvider provider = new ALVARIOWindowsCredentialProvider();
            var events = new ProviderEvents();
            provider.SetUsageScenario(_CREDENTIAL_PROVIDER_USAGE_SCENARIO.CPUS_LOGON, 0);
            provider.Advise(events, new UIntPtr(1));
            provider.GetCredentialAt(0, out var credential);
            var tile = (ALVARIOWindowsCredentialProviderTile)credential;
            try
            {
                using (var host = new ReaderServiceHost(licensed: true))
                {
                    // A TCP reader for the logon, in the service's registry (as in the logon's, above).
                    var reader = host.TcpReaderFor(AppTypes.CredentialProvider);
                    // Behind the licence gate: what SetSelected does once InitTile has enabled the logon.
                    var logon = new ALVARIOOnDemandLogon((ALVARIOWindowsCredentialProvider)provider, tile);
                    typeof(ALVARIOWindowsCredentialProviderTile).GetField("alvarioOnDemandLogon", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(tile, logon);
                    logon.OnLogon += (ALVARIOLogonDelegate)Delegate.CreateDelegate(typeof(ALVARIOLogonDelegate), tile,
                        typeof(ALVARIOWindowsCredentialProviderTile).GetMethod("ALVARIODemandLogon_OnLogon", BindingFlags.Instance | BindingFlags.NonPublic));
                    // The logon's client registers with the reader service, which starts the reader (anew after each read); the
                    // card is presented on it until the tile asks for the PIN.
                    TcpClient connection = null;
                    void Read(string id) => Assert.True(ReaderServiceHost.Present(reader, ref connection, id + "\r\n", () => Text(tile) == DevicesStatus.PinEnter), Text(tile));

                    // The card finds the stored credential, whose owner uses a PIN: the tile turns into the PIN tile.
                    Read(card.Id);
                    Assert.Equal(4, Descriptors(provider).Length);

                    // A wrong PIN typed and submitted: refused, no credential.
                    tile.SetStringValue(ALVARIOWindowsCredentialProviderTile.DWFIELD_PASSWORD_TEXT_ID, "0000");
                    Assert.Equal(E_NOTIMPL, tile.GetSerialization(out var response, out _, out _, out _));
                    Assert.Equal(_CREDENTIAL_PROVIDER_GET_SERIALIZATION_RESPONSE.CPGSR_NO_CREDENTIAL_NOT_FINISHED, response);
                    Assert.Equal(DevicesStatus.PinInvalid, Text(tile));

                    // The card again and the right PIN: granted, the tile asks LogonUI to log on and packs the credential.
                    Read(card.Id);
                    int changed = events.Changed;
                    tile.SetStringValue(ALVARIOWindowsCredentialProviderTile.DWFIELD_PASSWORD_TEXT_ID, "1234");
                    Assert.Equal(Global.LoginAccessGranted, Text(tile));
                    Assert.True(events.Changed > changed);
                    tile.SetSelected(out int autoLogon);
                    Assert.Equal(1, autoLogon);
                    Assert.Equal(0, tile.GetSerialization(out response, out var serialization, out _, out _));
                    Assert.Equal(_CREDENTIAL_PROVIDER_GET_SERIALIZATION_RESPONSE.CPGSR_RETURN_CREDENTIAL_FINISHED, response);
                    Assert.Equal((2, "CORP", user.User, "Secret1"), Unpack(serialization.rgbSerialization));
                    Marshal.FreeCoTaskMem(serialization.rgbSerialization);

                    // The logon goes to the local login history.
                    Assert.True(WaitFor(() => LoginHistoryQueue.GetRecordsAsync().Result.Any(x => x.User == user.User && x.Type == LoginHistoryType.Card && x.Status == LoginHistoryStatus.Success)));
                    LoginHistoryQueue.DeleteAsync().Wait();
                }
            }
            finally
            {
                provider.UnAdvise();
                using (var key = TestRegistry.Open())
                    key.DeleteSubKeyTree("ExternalDevices", false);
                using (var storage = new StorageLocal())
                    storage.DeleteAsync(card.Id).Wait();
            }
        }
    }
}
