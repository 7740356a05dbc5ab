/*
 * Chooses which storage backend serves a group, from its group type and the running edition. A
 * caller-supplied instance is returned when given, and a new one is created otherwise.
 */
using ALVARIO.PasswordManager.Shared.Enums;
using ALVARIO.PasswordStorage;
using ALVARIO.PasswordStorage.Entities.Enums;
using ALVARIO.PasswordStorage.Interfaces;

namespace ALVARIO.PasswordManager.Shared.Helpers
{
    internal class StorageHelpers
    {
        /// <summary>
        /// Remote groups always use remote storage. Server groups use remote storage on the client
        /// and local storage on the server. Every other group type uses local storage.
        /// </summary>
        public static IStorage GetStorageInstanceByType(PasswordAppTypes passwordAppType, GroupTypes groupType, IStorage localStorage = null, IStorage remoteStorage = null)
        {
            switch (groupType)
            {
                case GroupTypes.Remote:
                    // always remote
                    return remoteStorage == null ? new StorageRemote() : remoteStorage;

                case GroupTypes.Server:
                    // client and shared is remote
                    if (passwordAppType == PasswordAppTypes.Client) return remoteStorage == null ? new StorageRemote() : remoteStorage;

                    // server and shared is local
                    return localStorage ?? new StorageLocal();

                default:
                    // is local or any is default is also local
                    return localStorage ?? new StorageLocal();
            }
        }
    }
}
