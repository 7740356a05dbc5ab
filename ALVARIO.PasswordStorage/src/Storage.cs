namespace ALVARIO.PasswordStorage
{
    using Interfaces;
    using Server.Shared.Enums;

    /// <summary>
    /// Chooses the storage backend from the configured storage type.
    /// </summary>
    static class Storage
    {
        public static IStorage GetInstance(StorageTypes storageType)
        {
            // Only Network selects remote storage; every other value falls back to local.
            if (storageType == StorageTypes.Network)
            {
                return new StorageRemote();
            }

            return new StorageLocal();
        }
    }
}
