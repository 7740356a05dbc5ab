using ALVARIO.CredentialStorage.Interfaces;

namespace ALVARIO.CredentialStorage
{
    /// <summary>
    /// Represents storage management methods.
    /// </summary>
    internal static class Storage
    {
        /// <summary>
        /// Get an instance of a storage by stored configuration type. <see cref="StorageLocal"/> or <see cref="StorageRemote"/>
        /// </summary>
        /// <returns>An instance that implements <see cref="IStorage"/> interface.</returns>
        public static IStorage GetInstance()
        {
            // Only Remote selects remote storage. Local and any other value, including an unknown
            // one, fall back to local.
            Server.Shared.Enums.StorageTypes type = new Server.Shared.StorageClientConfig().GetStorageType();
            if (Server.Shared.Enums.StorageTypes.Network == type)
            {
                return new StorageRemote();
            }
            else
            {
                return new StorageLocal();
            }
        }
    }
}
