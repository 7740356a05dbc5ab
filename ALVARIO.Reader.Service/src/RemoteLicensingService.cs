/*
 * Obtains and activates a license from a remote server once, shortly after startup.
 * StartActivation arms a one-shot timer whose callback disposes it and runs the activation on a
 * thread-pool thread. While server licensing is not yet disabled, a missing license is requested
 * with the machine name and hardware stamp and then activated; success switches storage to Network
 * and disables server licensing, and an existing license just disables it. Dispose stops a pending
 * timer and releases the license info.
 */
using ALVARIO.License;
using System;
using System.Threading.Tasks;
using ALVARIO.Server.Shared.Results;

namespace ALVARIO.Reader.Service
{
    class RemoteLicensingService : IDisposable
    {
        private readonly Server.Shared.StorageClientConfig storageClientConfig;
        private readonly ALVARIO.Server.Shared.ServerConfig serverConfig;
        private ILicenseInfo licenseInfo;

        public RemoteLicensingService()
        {
            this.storageClientConfig = new Server.Shared.StorageClientConfig();
            this.serverConfig = new Server.Shared.ServerConfig();

            this.licenseInfo = new LicenseInfo(true);
        }

        private const int INIT_START_DELAY = 1000;
        private System.Threading.Timer timerInit;
        public void StartActivation()
        {
            // A period of Infinite makes the callback fire only once, 1000 ms after this call.
            this.timerInit = new System.Threading.Timer(TimerInit_Ended, null, RemoteLicensingService.INIT_START_DELAY, System.Threading.Timeout.Infinite);
        }

        private void TimerInit_Ended(object state)
        {
            this.timerInit?.Dispose();
            this.timerInit = null;

            this.TryToActivateLicense();
        }

        private void TryToActivateLicense()
        {
            if (this.serverConfig.GetServerLicensingDisabled() == false)
            {
                if (this.licenseInfo.IsLicenseExists() == false)
                {
                    string hardwareInfo = Environment.MachineName;
                    string hardwareStamp = this.licenseInfo.GetHardwareStamp();
                    using (var rms = new RemoteMethods())
                    {
                        ResultGetLicense resultGetLicense =
                            Task.Run(async () => await rms.GetLicense(hardwareStamp, hardwareInfo)).Result;
                        // A null LicenseCode makes the length comparison false, so activation
                        // needs both success and a non-empty code.
                        if (resultGetLicense.Success && (resultGetLicense.LicenseCode?.Length > 0))
                        {
                            string licenseCode = resultGetLicense.LicenseCode;
                            var actRes = System.Threading.Tasks.Task.Run(async () =>
                                await LicenseInfo.ActivateAsync(licenseCode, hardwareStamp, hardwareInfo, true)).Result;
                            // A null or empty result from ActivateAsync counts as success; any
                            // other string leaves both settings unchanged.
                            if (string.IsNullOrEmpty(actRes))
                            {
                                this.storageClientConfig.SetStorageType(Server.Shared.Enums.StorageTypes.Network);
                                this.serverConfig.SetServerLicensingDisabled(true);
                            }
                        }
                    }
                }
                else
                {
                    // With a license already present only the flag is set, so later runs skip the
                    // remote request.
                    this.serverConfig.SetServerLicensingDisabled(true);
                }
            }
        }

        public void Dispose()
        {
            this.timerInit?.Dispose();
            this.timerInit = null;

            this.licenseInfo.Dispose();
        }
    }
}
