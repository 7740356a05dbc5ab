/*
 * Turns session changes and reader status events into automatic workstation lock or logout. On
 * logon or unlock, the reader that signed the user in becomes the sign-out device, but only if the
 * user's settings allow auto sign-out and the device supports it. Configured on-login commands
 * then run in the background. On logoff or lock, all per-session state is cleared. When the
 * sign-out device reports a card leaving its field, or disconnects, the settings choose between an
 * immediate lock or logout and a polling timer that waits on the post-sign-out flag. With network
 * storage, logon and logout are also queued as login history records.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading.Tasks;

using ALVARIO.Log;
using ALVARIO.Devices;
using ALVARIO.Server.Shared;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Services.Shared;
using ALVARIO.CredentialStorage;
using ALVARIO.CredentialStorage.Entities;
using ALVARIO.CredentialStorage.Results;
using ALVARIO.CredentialStorage.Interfaces;
using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.Server.Shared.Enums;

#pragma warning disable CA1031 // Do not catch general exception types

namespace ALVARIO.Reader.Service
{
    /// <summary>
    /// Fields are shared by the session-change path, the reader event callbacks and the timer
    /// callback on a pool thread; only AlvarioReaderOnStatus takes statusLock.
    /// </summary>
    internal class LoginService : IDisposable
    {
        private readonly LoginParams loginParams;
        private ALVARIOEventLog eventLog;
        /// <summary>
        /// Null after every logon or logout, since OnLogin consumes the sign-in device from
        /// loginParams rather than from this field.
        /// </summary>
        private string signInDeviceID;
        /// <summary>
        /// Reader events are matched against this ID; null means no auto sign-out device for the
        /// session, and OnLogout then records a plain Logout rather than LogoutAuto.
        /// </summary>
        private string signOutDeviceID;
        private string identity;
        private readonly StorageClientConfig storageClientConfig;
        /// <summary>
        /// Last successful network settings and the identity they belong to, reused by
        /// GetUserSettings when a later network fetch for the same identity fails.
        /// </summary>
        private ResultGetUserSettings remoteUserSetting;
        private string remoteUserSettingIdentity;
        private System.Threading.Timer timer;
        /// <summary>
        /// Milliseconds before the one-shot timer fires; Timer_Ended re-arms with the same delay,
        /// so the post-sign-out state is polled every 2 s.
        /// </summary>
        private const int TIMER_DELAY = 2000;
        private object statusLock = new object();

        /// <summary>
        /// Starts from whatever sign-in and sign-out devices loginParams currently holds, so events
        /// can match a sign-out device set before this instance existed.
        /// </summary>
        public LoginService()
        {
            eventLog = new ALVARIOEventLog();
            loginParams = new LoginParams();
            identity = Workstation.GetIdentity();
            storageClientConfig = new StorageClientConfig();

            signOutDeviceID = loginParams.GetSignOutDevice();
            signInDeviceID = loginParams.GetSignInDevice();
        }

        /// <summary>
        /// Any other change reason is ignored.
        /// </summary>
        public void OnSessionChange(SessionChangeReason changeReason)
        {
            switch (changeReason)
            {
                case SessionChangeReason.SessionLogon:
                case SessionChangeReason.SessionUnlock:
                    OnLogin();
                    break;
                case SessionChangeReason.SessionLogoff:
                case SessionChangeReason.SessionLock:
                    OnLogout();
                    break;
            }
        }

        private void OnLogin()
        {
            identity = Workstation.GetIdentity();

            // Read before the clears below, which would erase it.
            string currentSignInDeviceID = loginParams.GetSignInDevice();

            // All four values are reset so post-sign-out state from an earlier session cannot
            // trigger a lock or logout in this one.
            loginParams.ClearSignInDevice();
            loginParams.ClearSignOutDevice();
            loginParams.ClearPostSignOutDevice();
            loginParams.ClearPostSignOutInfo();

            signOutDeviceID = null;
            if (!string.IsNullOrEmpty(currentSignInDeviceID))
            {
                // AutoSignOutAllowed fetches settings from storage synchronously, so this check
                // blocks the session-change call until storage answers.
                if (AutoSignOutAllowed(out _) && DeviceUtils.GetDevice(currentSignInDeviceID).IsSignOutSupportingDevice())
                {
                    loginParams.SetSignOutDevice(currentSignInDeviceID);
                    signOutDeviceID = currentSignInDeviceID;
                }
            }
            else if (this.storageClientConfig.GetStorageType() == ALVARIO.Server.Shared.Enums.StorageTypes.Network)
            {
                // A logon without a reader sign-in is only recorded with network storage, with
                // type Other and an empty identifier.
                ALVARIOCredentialIdentity credentialIdentity = new ALVARIOCredentialIdentity(identity);
                LoginHistoryModel loginHistoryModel = new LoginHistoryModel
                {
                    Stamp = DateTime.UtcNow,
                    Domain = credentialIdentity.Domain,
                    User = credentialIdentity.User,
                    Host = Environment.MachineName,
                    Identifier = string.Empty,
                    Type = LoginHistoryType.Other,
                    Status = LoginHistoryStatus.Success
                };
                // The record is queued from a pool task that nothing waits on, so logon handling
                // continues at once.
                _ = Task.Run(() => { return LoginHistoryQueue.AddRecordAsync(loginHistoryModel).ConfigureAwait(false); });
            }

            signInDeviceID = null;
            // Runs on the pool because GetUserSettings blocks on storage and each command is
            // waited on until it exits.
            _ = Task.Run(() =>
            {
                PerformOnLoginCmd();
            });
        }

        private void OnLogout()
        {
            // Cancels a pending post-sign-out poll so it cannot lock or log out after the session
            // has already ended.
            timer?.Dispose();
            timer = null;

            loginParams.ClearSignInDevice();
            loginParams.ClearSignOutDevice();
            loginParams.ClearPostSignOutDevice();
            loginParams.ClearPostSignOutInfo();

            if (this.storageClientConfig.GetStorageType() == ALVARIO.Server.Shared.Enums.StorageTypes.Network)
            {
                // Built before identity is cleared below, since the domain and user come from it.
                ALVARIOCredentialIdentity credentialIdentity = new ALVARIOCredentialIdentity(identity);
                LoginHistoryModel loginHistoryModel = new LoginHistoryModel
                {
                    Stamp = DateTime.UtcNow,
                    Domain = credentialIdentity.Domain,
                    User = credentialIdentity.User,
                    Host = Environment.MachineName,
                    Identifier = string.Empty,
                    Type = signOutDeviceID is null ? LoginHistoryType.Logout : LoginHistoryType.LogoutAuto,
                    Status = LoginHistoryStatus.Success
                };
                _ = Task.Run(() => { return LoginHistoryQueue.AddRecordAsync(loginHistoryModel).ConfigureAwait(false); });
            }

            identity = null;
            signOutDeviceID = null;
            signInDeviceID = null;
        }

        /// <summary>
        /// Returns null for an empty identity. Otherwise it tries network storage first, then the
        /// cached remote result, then local storage. Example: user A fetched settings from the
        /// network earlier, and now the network call fails; A gets the cached settings. User B, who
        /// has no cache entry, falls through to local storage. If local also fails, the result is
        /// null.
        /// </summary>
        private ResultGetUserSettings GetUserSettings()
        {
            ResultGetUserSettings userSettings = null;

            if (!string.IsNullOrEmpty(identity))
            {
                var credentialIdentity = new ALVARIOCredentialIdentity(identity);
                IStorage storage = Storage.GetInstance();
                try
                {
                    if (storage.StorageType == StorageTypes.Network)
                    {
                        // .Result blocks the calling thread until the network call completes.
                        var getUserSettingsRemoteResult = Task.Run(async () => { return await storage.GetUserSettingsAsync(credentialIdentity); }).Result;
                        if (getUserSettingsRemoteResult.Success)
                        {
                            userSettings = getUserSettingsRemoteResult;
                            remoteUserSetting = getUserSettingsRemoteResult;
                            remoteUserSettingIdentity = identity;
                        }

                        // Not found in remote storage, fall back to the last remote settings
                        if (string.Equals(remoteUserSettingIdentity, identity, StringComparison.OrdinalIgnoreCase))
                        {
                            // Only fills a null, so a fresh successful result is never replaced by
                            // the cached one.
                            userSettings ??= remoteUserSetting;
                        }
                    }

                    if (userSettings == null)
                    {
                        using (StorageLocal storageLocal = new StorageLocal())
                        {
                            var getUserSettingsLocalResult = Task.Run(async () => { return await storageLocal.GetUserSettingsAsync(credentialIdentity); }).Result;
                            if (getUserSettingsLocalResult.Success)
                            {
                                userSettings = getUserSettingsLocalResult;
                            }
                        }
                    }
                }
                finally
                {
                    // Disposed after every call, so each call gets its storage anew from
                    // Storage.GetInstance.
                    storage?.Dispose();
                }
            }

            return userSettings;
        }

        /// <summary>
        /// The global command runs before the user command, and each is waited on, so they run one
        /// after the other; blank commands are skipped.
        /// </summary>
        private void PerformOnLoginCmd()
        {
            ResultGetUserSettings userSetting = GetUserSettings();

            if (userSetting != null)
            {
                if (!string.IsNullOrWhiteSpace(userSetting.G_OnLoginCmd))
                {
                    LoginService.ExecuteCommand(userSetting.G_OnLoginCmd, true);
                }
                if (!string.IsNullOrWhiteSpace(userSetting.OnLoginCmd))
                {
                    LoginService.ExecuteCommand(userSetting.OnLoginCmd, true);
                }
            }
        }

        public static void ExecuteCommand(string command, bool waitForExit)
        {
            // Any exception, including failure to start the process, is swallowed, so callers
            // cannot tell whether the command ran.
            try
            {
                // cmd.exe exists on Windows only; elsewhere the command goes to the POSIX shell.
                ProcessStartInfo procStartInfo = Environment.OSVersion.Platform == PlatformID.Win32NT
                    ? new ProcessStartInfo("cmd.exe", "/c " + command)
                    : new ProcessStartInfo("/bin/sh", "-c \"" + command.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                // Disposing the Process object releases only its handle; when waitForExit is false
                // the child keeps running.
                using (Process proc = Process.Start(procStartInfo))
                {
                    if (proc != null)
                    {
                        if (waitForExit)
                        {
                            proc.WaitForExit();
                        }
                    }
                }
            }
            catch
            {
                //eat it
            }
        }

        /// <summary>
        /// Settings are fetched again for every event. A card leaving the field either locks or
        /// logs out at once, or, when the post-sign-out info is "true", starts a 2 s poll. A card
        /// re-entering the field clears the post-sign-out device, which makes the pending poll end
        /// without action.
        /// </summary>
        public void AlvarioReaderOnStatus(ReaderStatusEventArgs args)
        {
            if (args.DeviceID == signOutDeviceID)
            {
                lock (statusLock)
                {
                    if (AutoSignOutAllowed(out ResultGetUserSettings userSettings))
                    {
                        if (args.EventType == StatusEventTypes.OutFieldMifare
                            || args.EventType == StatusEventTypes.OutFieldRfid
                            || args.EventType == StatusEventTypes.OutFieldSmartcard)
                        {
                            var performPostSignOut = this.loginParams.GetPostSignOutInfo();
                            // Case-insensitive match against "true", so "True" and "TRUE" both
                            // qualify.
                            if (!string.IsNullOrEmpty(performPostSignOut) && performPostSignOut.ToLower() == bool.TrueString.ToLower())
                            {
                                if (string.IsNullOrEmpty(this.loginParams.GetPostSignOutDevice()))
                                {
                                    // Only the first departure records the device; later ones keep
                                    // the existing value.
                                    this.loginParams.SetPostSignOutDevice(signOutDeviceID);
                                }
                                // Replaces any pending timer, so repeated departures restart the 2
                                // s wait rather than stacking callbacks.
                                timer?.Dispose();
                                timer = null;
                                timer = new System.Threading.Timer(Timer_Ended, userSettings, TIMER_DELAY, System.Threading.Timeout.Infinite);
                            }
                            else
                            {
                                PerformLogout(userSettings);
                            }
                        }
                        else if (args.EventType == StatusEventTypes.InFieldMifare
                            || args.EventType == StatusEventTypes.InFieldRfid
                            || args.EventType == StatusEventTypes.InFieldSmartcard)
                        {
                            if (!string.IsNullOrEmpty(this.loginParams.GetPostSignOutDevice()))
                            {
                                this.loginParams.ClearPostSignOutDevice();
                            }
                        }
                    } 
                }
            }
        }

        public void ALVARIOReaderDataReceived(ReaderDataEventArgs args)
        {
            if (args.DeviceID == signOutDeviceID)
            {
                //Source of signout did something
            }
        }

        /// <summary>
        /// A disconnect of the sign-out device acts at once, with no post-sign-out wait.
        /// </summary>
        public void AlvarioReaderDisconnected(System.Collections.Generic.List<string> disconnectedDevices)
        {
            if (disconnectedDevices.Any() && disconnectedDevices.Contains(signOutDeviceID))
            {
                if (AutoSignOutAllowed(out ResultGetUserSettings userSettings))
                {
                    PerformLogout(userSettings);
                }
            }
        }

        /// <summary>
        /// State carries the settings captured when the timer was armed; they are not fetched again
        /// here. Example: a card leaves at t=0 with info "true", so the timer fires at 2 s and
        /// re-arms while the flag stays "true" and the device is set. Once the flag is no longer
        /// "true", the next tick clears both values and locks or logs out. If the card returns
        /// first, the device is cleared and polling stops without action.
        /// </summary>
        private void Timer_Ended(object state)
        {
            ResultGetUserSettings userSettings = (ResultGetUserSettings)state;

            // Disposed before any re-arm, so at most one timer is held.
            timer?.Dispose();
            timer = null;

            var performPostSignOut = this.loginParams.GetPostSignOutInfo();
            bool performPostSignOutParam = !string.IsNullOrEmpty(performPostSignOut) && performPostSignOut.ToLower() == bool.TrueString.ToLower();
            bool isPostSignOutDeviceEmpty = string.IsNullOrEmpty(this.loginParams.GetPostSignOutDevice());

            if(!performPostSignOutParam)
            {
                if (!isPostSignOutDeviceEmpty)
                {                    
                    this.loginParams.ClearPostSignOutDevice();
                    this.loginParams.ClearPostSignOutInfo();
                    PerformLogout(userSettings);
                }                
            }
            else
            {
                if (!isPostSignOutDeviceEmpty)
                {
                    timer = new System.Threading.Timer(Timer_Ended, state, TIMER_DELAY, System.Threading.Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// True if either the user or the global AutoSignout is set; false when no settings are
        /// found. Each call reads storage.
        /// </summary>
        private bool AutoSignOutAllowed(out ResultGetUserSettings userSetting)
        {
            userSetting = GetUserSettings();

            if (userSetting != null)
            {
                if (userSetting.AutoSignout || userSetting.G_AutoSignout)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The loginParams sign-out device is cleared, but the signOutDeviceID field is kept. Full
        /// logout needs the user FullSignout, or the global AutoSignout and FullSignout together.
        /// Example: user FullSignout false, G_AutoSignout false, G_FullSignout true gives a lock.
        /// </summary>
        private void PerformLogout(ResultGetUserSettings userSetting)
        {
            this.loginParams.ClearSignOutDevice();
            if (userSetting.FullSignout || (userSetting.G_AutoSignout && userSetting.G_FullSignout))
            {
                this.eventLog.LogEntry("Workstation logout operation performed.", EventLogEntryType.Information);
                Workstation.Logout();
            }
            else
            {
                this.eventLog.LogEntry("Workstation lock operation performed.", EventLogEntryType.Information);
                Workstation.Lock();
            }
        }

        public string GetSignOutDeviceID()
        {
            return signOutDeviceID;
        }

        public string GetSignInDeviceID()
        {
            return signInDeviceID;
        }

        public void Dispose()
        {
            identity = null;
            this.eventLog?.Dispose();
        }
    }
}
