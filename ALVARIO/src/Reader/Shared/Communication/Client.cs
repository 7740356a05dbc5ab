using System;
using System.Runtime.InteropServices;

namespace ALVARIO.Reader.Shared.Communication
{
    /// <summary>
    /// Communication client.
    /// </summary>
    [ComVisible(false)]
    public class Client
    {
        /// <summary>
        /// Client unique identification.
        /// </summary>
        public Guid ClientUid { get; private set; }

        /// <summary>
        /// User defined client name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Current client status.
        /// </summary>
        internal ClientStatus Status { get; set; }

        /// <summary>
        /// AES key used for message encryption.
        /// </summary>
        internal byte[] Key { get; set; }

        /// <summary>
        /// AES IV used for message encryption.
        /// </summary>
        internal byte[] IV { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="clientUid">Unique client identification.</param>
        public Client(Guid clientUid)
        {
            ClientUid = clientUid;
            Status = ClientStatus.NewClient;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>Client.</returns>
        public Client Clone()
        {
            Client result = new Client(ClientUid);
            result.Status = Status;
            result.Name = Name;

            if (Key != null)
            {
                result.Key = new byte[Key.Length];
                Buffer.BlockCopy(Key, 0, result.Key, 0, Key.Length);
            }
            else result.Key = null;

            if (IV != null)
            {
                result.IV = new byte[IV.Length];
                Buffer.BlockCopy(IV, 0, result.IV, 0, IV.Length);
            }
            else result.IV = null;

            return result;
        }

        /// <summary>
        /// Updates the specified client.
        /// </summary>
        /// <param name="client">The client.</param>
        internal void Update(Client client)
        {
            ClientUid = client.ClientUid;
            Status = client.Status;
            Name = client.Name;
            Key = client.Key;
            IV = client.IV;
        }
    }
}
