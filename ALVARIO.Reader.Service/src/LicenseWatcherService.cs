using ALVARIO.License;
using ALVARIO.Server.Shared;
using ALVARIO.Server.Shared.Enums;
using System;
using System.Threading.Tasks;

namespace ALVARIO.Reader.Service
{
    /// <summary>
    /// For a licence that the ALVARIO Server issued (RemoteLicensingService then switched the
    /// storage to the server and disabled server licensing), reports to the server now and then
    /// that this workstation is alive, so the server can keep its list of licensed clients.
    /// </summary>
    class LicenseWatcherService : IDisposable
    {
        private const int START_DELAY = 10000;
        private const int PERIOD = 3600000;

        private readonly StorageClientConfig storageClientConfig;
        private readonly ServerConfig serverConfig;
        private readonly ILicenseInfo licenseInfo;
        private System.Threading.Timer timer;

        public LicenseWatcherService()
        {
            this.storageClientConfig = new StorageClientConfig();
            this.serverConfig = new ServerConfig();
            this.licenseInfo = new LicenseInfo(true);
            this.timer = new System.Threading.Timer(Timer_Elapsed, null, START_DELAY, PERIOD);
        }

        private void Timer_Elapsed(object state)
        {
            try
            {
                if (this.serverConfig.GetServerLicensingDisabled() && this.storageClientConfig.GetStorageType() == StorageTypes.Network)
                {
                    using (var remoteMethods = new RemoteMethods())
                    {
                        string licenseCode = this.licenseInfo.IsLicenseActive() ? this.licenseInfo.GetLicenseCode() : null;
                        Task.Run(async () => await remoteMethods.ImAlive(this.licenseInfo.GetHardwareStamp(), Environment.MachineName, licenseCode)).Wait();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            this.timer?.Dispose();
            this.timer = null;
            this.licenseInfo.Dispose();
        }
    }
}
