using ALVARIO.CredentialStorage;
using ALVARIO.Server.Shared;
using ALVARIO.Server.Shared.Enums;
using ALVARIO.Services.Shared;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ALVARIO.Reader.Service
{
    /// <summary>
    /// While the storage is the ALVARIO Server, forwards the login history records that
    /// LoginService queues to the server, and takes from the queue what the server accepted.
    /// </summary>
    class LoginHistoryQueueService : IDisposable
    {
        private const int START_DELAY = 2000;
        private const int PERIOD = 30000;

        private readonly StorageClientConfig storageClientConfig;
        private System.Threading.Timer timer;
        private int running;

        public LoginHistoryQueueService()
        {
            this.storageClientConfig = new StorageClientConfig();
            this.timer = new System.Threading.Timer(Timer_Elapsed, null, START_DELAY, PERIOD);
        }

        private void Timer_Elapsed(object state)
        {
            // A slow server must not make the runs overlap.
            if (System.Threading.Interlocked.Exchange(ref this.running, 1) == 1)
                return;
            try
            {
                if (this.storageClientConfig.GetStorageType() == StorageTypes.Network)
                {
                    ForwardRecordsAsync().Wait();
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
        /// Sends the queued records; returns how many reached the server and left the queue.
        /// </summary>
        internal static async Task<int> ForwardRecordsAsync()
        {
            var records = (await LoginHistoryQueue.GetRecordsAsync())?.ToList();
            if (records == null || records.Count == 0)
                return 0;

            using (var remoteMethods = new RemoteMethods())
            {
                var result = await remoteMethods.AddLoginHistory(records);
                if (!result.Success)
                    return 0;
            }

            // Records queued meanwhile stay: only the sent ones are taken from the front.
            await LoginHistoryQueue.DeleteAsync(records.Count);
            return records.Count;
        }

        public void Dispose()
        {
            this.timer?.Dispose();
            this.timer = null;
        }
    }
}
