using ALVARIO.CredentialStorage;
using ALVARIO.CredentialStorage.Entities;
using ALVARIO.Reader;
using ALVARIO.Reader.Service;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Server.Shared.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using Xunit;

namespace ALVARIO.Tests.ReaderService
{
    /// <summary>
    /// The reader service's login bookkeeping, driven the way the service drives it: session changes from the service
    /// manager, reader status from the readers. Locking the workstation is handed to loginctl; a loginctl of the test's
    /// own, first on the PATH, records the call instead of locking this machine.
    /// </summary>
    [Collection("storage-registry")]
    public class LoginServiceTests : IDisposable
    {
        // An OMNIKEY 3121 smart-card reader: one of the readers that can sign out.
        const string SignOutReader = @"USB\\VID_076B&PID_3031\\signout1";

        readonly string folder = Path.Combine(Path.GetTempPath(), "alvario-login-" + Guid.NewGuid().ToString("N"));
        readonly string path = Environment.GetEnvironmentVariable("PATH");

        public LoginServiceTests()
        {
            Directory.CreateDirectory(folder);
            var loginctl = Path.Combine(folder, "loginctl");
            File.WriteAllText(loginctl, "#!/bin/sh\necho \"$@\" >> \"" + Path.Combine(folder, "loginctl.calls") + "\"\n");
            Process.Start("chmod", "+x " + loginctl).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PATH", path);
            new LoginParams().ClearSignOutDevice();
            Directory.Delete(folder, true);
        }

        static bool WaitFor(Func<bool> condition)
        {
            var end = DateTime.UtcNow.AddSeconds(15);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        [Fact]
        public void SignInReaderBecomesSignOutReaderAndTakingTheCardAwayLocks()
        {
            var ran = Path.Combine(folder, "ran");
            var identity = new ALVARIOCredentialIdentity(Workstation.GetIdentity());
            using (var storage = new StorageLocal())
                Assert.True(storage.SaveUserSettingsAsync(identity, new SettingsUserModel { AutoSignout = true, FullSignout = false, OnLoginCmd = "echo \"$USER\" > " + ran }).Result.Success);
            // What the sign-in tile leaves for the service when the user signs in with a card.
            new LoginParams().SetSignInDevice(SignOutReader);

            using (var loginService = new LoginService())
            {
                loginService.OnSessionChange(SessionChangeReason.SessionLogon);

                Assert.Equal(SignOutReader, loginService.GetSignOutDeviceID());
                Assert.True(WaitFor(() => File.Exists(ran)), "the on-login command did not run");

                // A card leaving another reader changes nothing; leaving the sign-out reader locks.
                loginService.AlvarioReaderOnStatus(new ReaderStatusEventArgs(@"USB\\VID_076B&PID_3031\\other", StatusEventTypes.OutFieldSmartcard));
                loginService.AlvarioReaderOnStatus(new ReaderStatusEventArgs(SignOutReader, StatusEventTypes.OutFieldSmartcard));
                var calls = Path.Combine(folder, "loginctl.calls");
                Assert.True(WaitFor(() => File.Exists(calls)), "the workstation was not locked");
                Assert.Equal("lock-sessions", File.ReadAllText(calls).Trim());
            }
        }
    }
}
