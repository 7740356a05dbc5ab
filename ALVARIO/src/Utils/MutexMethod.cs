using System;
using System.Threading;

namespace ALVARIO.Utils
{
    internal class MutexMethod
    {
        /// <summary>
        /// Runs func under a named system mutex; timeout -1 waits forever, otherwise
        /// TimeoutException after that many ms.
        /// </summary>
        public static T Perform<T>(string mutexName, Func<T> func, int timeout = -1)
        {
            bool acquiredMutex = false;

            using (Mutex mutex = new Mutex(false, mutexName))
            {
                try
                {
                    // Block the thread until we acquire the mutex.
                    acquiredMutex = mutex.WaitOne(timeout);
                    if (!acquiredMutex)
                    {
                        throw new TimeoutException(string.Format("Failed to acquire Mutex: {0} within timeout {1} ms.",
                            mutexName,
                            timeout));
                    }

                    return func();
                }
                catch (AbandonedMutexException)
                {
                    // Another process close without releasing the mutex.
                    acquiredMutex = true;
                    return func();
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    // Release only when this thread holds the mutex; when abandonment was caught,
                    // the mutex is owned and acquiredMutex is set, so it is released as well.
                    if (acquiredMutex)
                    {
                        try
                        {
                            mutex.ReleaseMutex();
                        }
                        catch (ApplicationException)
                        {
                        }
                    }
                }
            }
        }
    }
}
