using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ALVARIO.CredentialStorage;
using ALVARIO.CredentialStorage.Entities.Enums;
using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.CredentialStorage.Interfaces;
using ALVARIO.Devices.Enums;
using ALVARIO.Server.Shared.Results;

namespace ALVARIO.CredentialProvider.ALVARIOLogon
{
    /// <summary>
    /// The stored credentials a kind of reader can read: card identifiers for card readers, fingerprints for
    /// fingerprint readers, certificates for smart card readers.
    /// </summary>
    internal class ResultGetByReaderType : BaseResult
    {
        public List<IRDXCredentialsSimple> AlvarioCredentials { get; set; }
    }

    internal static class StorageReaderTypeExtensions
    {
        /// <summary>
        /// This machine's registry holds both its local credentials and those taken from the server, so the local
        /// store answers for either storage.
        /// </summary>
        public static Task<ResultGetByReaderType> GetByReaderType(this IStorage storage, DeviceUsageTypes readerType)
        {
            CredentialTypes[] credentialTypes;
            switch (readerType)
            {
                case DeviceUsageTypes.FingerprintReader:
                    credentialTypes = new[] { CredentialTypes.Finger };
                    break;
                case DeviceUsageTypes.SmartcardReader:
                    credentialTypes = new[] { CredentialTypes.Certificate };
                    break;
                case DeviceUsageTypes.CombinedMifareSmartcardReader:
                    credentialTypes = new[] { CredentialTypes.Card, CredentialTypes.Certificate };
                    break;
                default:
                    credentialTypes = new[] { CredentialTypes.Card };
                    break;
            }
            using (var storageLocal = new StorageLocal())
            {
                var credentials = storageLocal.GetCredentialsByType(new[] { EntityTypes.Local, EntityTypes.Remote }, (OriginTypes?)null);
                return Task.FromResult(new ResultGetByReaderType()
                {
                    Success = true,
                    AlvarioCredentials = credentials.Where(x => credentialTypes.Contains(x.CredentialType)).ToList()
                });
            }
        }
    }
}
