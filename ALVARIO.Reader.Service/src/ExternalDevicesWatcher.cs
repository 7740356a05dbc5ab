using Microsoft.Win32;
using System;
using System.Net.NetworkInformation;
using DevicesConfiguration = ALVARIO.Devices.Configuration;

namespace ALVARIO.Reader.Service
{
    /// <summary>
    /// Keeps the "Connected" value of each external (TCP) reader in the registry up to date by
    /// pinging its host every few seconds; the reader's own TCP connection is left alone.
    /// </summary>
    class ExternalDevicesWatcher : IDisposable
    {
        private const int PERIOD = 5000;
        private const int PING_TIMEOUT = 1000;

        private System.Threading.Timer timer;
        private int running;

        public void Start()
        {
            Stop();
            this.timer = new System.Threading.Timer(Timer_Elapsed, null, 0, PERIOD);
        }

        public void Stop()
        {
            this.timer?.Dispose();
            this.timer = null;
        }

        private void Timer_Elapsed(object state)
        {
            if (System.Threading.Interlocked.Exchange(ref this.running, 1) == 1)
                return;
            try
            {
                string path = DevicesConfiguration.REGISTRY_ROOT_SUBKEY + "\\" + DevicesConfiguration.REGISTRY_BRARIBEX_SUBKEY + "\\" + DevicesConfiguration.REGISTRY_ALVARIO_SUBKEY + "\\" + DevicesConfiguration.REGISTRY_EXTERNAL_DEVICES;
                using (RegistryKey devicesKey = RegistryKey.OpenBaseKey(DevicesConfiguration.REGISTRY_HIVE, DevicesConfiguration.REGISTRY_VIEW).OpenSubKey(path, true))
                {
                    if (devicesKey == null)
                        return;

                    foreach (string instance in devicesKey.GetSubKeyNames())
                    {
                        using (RegistryKey deviceKey = devicesKey.OpenSubKey(instance, true))
                        {
                            bool? reachable = IsReachable(deviceKey?.GetValue(DevicesConfiguration.REGISTRY_EXTERNAL_DEVICE_TCP_HOST) as string);
                            if (reachable.HasValue)
                                deviceKey.SetValue(DevicesConfiguration.REGISTRY_EXTERNAL_DEVICE_TCP_CONNECTED, reachable.Value ? 1 : 0, RegistryValueKind.DWord);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                this.running = 0;
            }
        }

        /// <summary>
        /// Null when the host cannot be pinged from here at all (then the value stays as it is).
        /// </summary>
        private static bool? IsReachable(string host)
        {
            if (string.IsNullOrEmpty(host))
                return null;
            try
            {
                using (var ping = new Ping())
                {
                    return ping.Send(host, PING_TIMEOUT).Status == IPStatus.Success;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
