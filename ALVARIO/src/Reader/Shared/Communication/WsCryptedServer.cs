/*
 * Runs an encrypted message layer over WebSocketServer, where each client passes through a
 * handshake before its messages are decrypted and raised as events. Clients live in a shared
 * static dictionary keyed by Guid and guarded by a reader-writer lock. Request handlers work on a
 * clone of the client and write changes back through UpdateClient_Locked. The client sends a
 * greeting and the server answers with its RSA public key; the client then sends its AES key and
 * IV encrypted with RSA and the server replies with an empty message. After that, the first AES
 * message reports the connection and later ones are ordinary messages.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ALVARIO.API;

namespace ALVARIO.Reader.Shared.Communication
{
    /// <summary>
    /// Handshake stages in order; each handled request moves a client forward at most one step.
    /// </summary>
    enum ClientStatus
    {
        NewClient = 0,
        Hello1Sent = 1,
        KeysReceived = 2,
        Connected = 3,
    }

    class WsCryptedServer
    {
        static bool isRunning = false;
        /// <summary>
        /// Holds each client's handshake stage and AES key by Guid; entries are added on connect
        /// and removed on disconnect, always under ClientsLock.
        /// </summary>
        static Dictionary<Guid, Client> Clients = new Dictionary<Guid, Client>();
        static System.Threading.ReaderWriterLockSlim ClientsLock = new System.Threading.ReaderWriterLockSlim();

        public delegate void OnClientConnectedCallback(ConnectedClientEventArgs client, string message);
        public static OnClientConnectedCallback OnClientConnected;

        public delegate void OnClientDisconnectedCallback(ConnectedClientEventArgs clientUid);
        public static OnClientDisconnectedCallback OnClientDisconnected;

        public delegate void OnMessageCallback(ConnectedClientEventArgs client, string message);
        public static OnMessageCallback OnMessage;

        /// <summary>
        /// Binds to the first IPv4 address of this host rather than to all interfaces; a second
        /// call while running does nothing.
        /// </summary>
        public static void Start(int port)
        {
            if (!isRunning)
            {
                var ipAddress = GetLocalIPAddress();
                WebSocketServer.ProcessClientRequest = processClientRequest;
                WebSocketServer.OnClientConnected += onClientConnected;
                WebSocketServer.OnClientDisconnect += onClientDisconnect;
                WebSocketServer.Start($"http://{ipAddress}:{port}/");
                isRunning = true;
            }
        }

        public static async Task StopAsync()
        {
            if (isRunning)
            {
                // Hooks are detached before the server stops, so no further requests or connect
                // events reach the handlers below.
                WebSocketServer.ProcessClientRequest = null;
                WebSocketServer.OnClientConnected -= onClientConnected;
                WebSocketServer.OnClientDisconnect -= onClientDisconnect;
                await WebSocketServer.StopAsync();
                isRunning = false;
            }
        }

        /// <summary>
        /// Takes the first InterNetwork (IPv4) entry in DNS order; a host with only IPv6 addresses
        /// or none at all throws.
        /// </summary>
        private static string GetLocalIPAddress()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            throw new Exception("No network adapters with an IPv4 address in the system!");
        }

        /// <summary>
        /// Dispatches on the client's current stage. Empty frames and Guids not in the dictionary
        /// are dropped silently. Working on a clone means the lock is not held while decrypting or
        /// invoking callbacks.
        /// </summary>
        private static async Task processClientRequest(Guid clientUid, byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return;
            }

            var client = GetClientClone_Locked(clientUid);
            if (client == null)
            {
                return;
            }
            else
            {
                switch (client.Status)
                {
                    case ClientStatus.NewClient:
                        processClientRequest_NewClient(client, data);
                        break;
                    case ClientStatus.Hello1Sent:
                        processClientRequest_Hello1Sent(client, data);
                        break;
                    case ClientStatus.KeysReceived:
                        processClientRequest_KeysReceived(client, data);
                        break;
                    case ClientStatus.Connected:
                        processClientRequest_Connected(client, data);
                        break;
                }
            }
        }

        private static void processClientRequest_NewClient(Client client, byte[] data)
        {
            bool updateClient = false;
            Hello1Response response = new Hello1Response();
            // The greeting must open the message (IndexOf equals 0), and trailing text is
            // accepted. Any other message gets Status 1 and leaves the client in NewClient, so it
            // can send the greeting again.
            if (data != null && Encoding.UTF8.GetString(data).IndexOf("HELLO FROM ALVARIO") == 0)
            {
                response.Status = 0;
                response.RsaPublicKey = Keys.PublicKey;

                client.Status = ClientStatus.Hello1Sent;
                updateClient = true;
            }
            else
            {
                response.Status = 1;
                response.Error = "Unexpected command.";
            }
            if (updateClient)
            {
                // The stage is saved before the reply goes out, so the client's next message
                // already reaches the Hello1Sent handler.
                UpdateClient_Locked(client);
            }

            WebSocketServer.Broadcast(response.ToJson(), client.ClientUid);

            System.Diagnostics.Debugger.Log(1, "ALVARIO", "KEYS SENT" + Environment.NewLine);
        }

        private static void processClientRequest_Hello1Sent(Client client, byte[] data)
        {
            // Expects Base64 text of an RSA ciphertext whose plaintext is the AES key immediately
            // followed by the IV. The plaintext must hold at least AesKeySize + AesIVSize bytes
            // for both copies to succeed.
            byte[] encrypted = Convert.FromBase64String(Encoding.UTF8.GetString(data));
            byte[] decrypted = Keys.Provider.Decrypt(encrypted, false);

            byte[] key = new byte[Consts.AesKeySize];
            byte[] iv = new byte[Consts.AesIVSize];

            Array.Copy(decrypted, key, Consts.AesKeySize);
            Array.Copy(decrypted, Consts.AesKeySize, iv, 0, Consts.AesIVSize);

            client.Key = key;
            client.IV = iv;
            client.Status = ClientStatus.KeysReceived;
            UpdateClient_Locked(client);

            System.Diagnostics.Debugger.Log(1, "ALVARIO", "PING BACK" + Environment.NewLine);

            // This empty reply acknowledges the keys and is sent without encryption.
            WebSocketServer.Broadcast(String.Empty, client.ClientUid);
        }

        private static void processClientRequest_KeysReceived(Client client, byte[] data)
        {
            var crypted = new Utils.Cryptography.CryptoProvider();
            // The first AES message after the key exchange goes to OnClientConnected as its
            // message, not to OnMessage.
            var message = crypted.Decrypt(client.Key, client.IV, Encoding.UTF8.GetString(data));

            System.Diagnostics.Debugger.Log(1, "ALVARIO", "ON CONNECTED #1" + Environment.NewLine);
            // The stage changes only after decryption succeeds, so a failing Decrypt leaves the
            // client in KeysReceived.
            client.Status = ClientStatus.Connected;
            UpdateClient_Locked(client);

            OnClientConnected?.Invoke(new ConnectedClientEventArgs(client.ClientUid), message);
        }

        private static void processClientRequest_Connected(Client client, byte[] data)
        {
            System.Diagnostics.Debugger.Log(1, "ALVARIO", "ON CONNECTED" + Environment.NewLine);

            var crypted = new Utils.Cryptography.CryptoProvider();
            var message = crypted.Decrypt(client.Key, client.IV, Encoding.UTF8.GetString(data));

            OnMessage?.Invoke(new ConnectedClientEventArgs(client.ClientUid), message);
        }

        /// <summary>
        /// Sends to a single client despite the name, encrypting the message with that client's own
        /// key and IV; unknown Guids are skipped.
        /// </summary>
        public static void Broadcast(Guid clientUid, string message)
        {
            var client = GetClientClone_Locked(clientUid);
            if (client != null)
            {
                var crypted = new Utils.Cryptography.CryptoProvider();
                WebSocketServer.Broadcast(crypted.Encrypt(client.Key, client.IV, message), clientUid);
            }
        }

        /// <summary>
        /// Returns a copy made under the read lock, or null for an unknown Guid, so callers can
        /// read and change it without holding the lock.
        /// </summary>
        private static Client GetClientClone_Locked(Guid clientUid)
        {
            Client clonedClient = null;

            ClientsLock.EnterReadLock();
            try
            {
                Client client;
                if (Clients.TryGetValue(clientUid, out client))
                {
                    clonedClient = client.Clone();
                }
            }
            finally
            {
                ClientsLock.ExitReadLock();
            }
            return clonedClient;
        }

        /// <summary>
        /// Applies the changed clone to the stored entry under the write lock. If the client
        /// disconnected in the meantime, the change is discarded rather than re-adding the client.
        /// </summary>
        private static void UpdateClient_Locked(Client client)
        {
            ClientsLock.EnterWriteLock();
            try
            {
                Client originalClient;
                if (Clients.TryGetValue(client.ClientUid, out originalClient))
                {
                    originalClient.Update(client);
                }
            }
            finally
            {
                ClientsLock.ExitWriteLock();
            }
        }

        private static void onClientConnected(object sender, ConnectedClientEventArgs eventArgs)
        {
            ClientsLock.EnterWriteLock();
            try
            {
                Client client;
                if (!Clients.TryGetValue(eventArgs.ClientUid, out client))
                {
                    // A repeated connect event for the same Guid keeps the existing entry and its
                    // handshake stage.
                    Clients.Add(eventArgs.ClientUid, new Client(eventArgs.ClientUid));
                }
            }
            finally
            {
                ClientsLock.ExitWriteLock();
            }
        }

        private static void onClientDisconnect(object sender, ConnectedClientEventArgs eventArgs)
        {
            ClientsLock.EnterWriteLock();
            try
            {
                Client client;
                if (Clients.TryGetValue(eventArgs.ClientUid, out client))
                {
                    Clients.Remove(eventArgs.ClientUid);
                }
            }
            finally
            {
                ClientsLock.ExitWriteLock();
            }

            // Raised after the lock is released, and raised even when the Guid was not being
            // tracked.
            OnClientDisconnected?.Invoke(eventArgs);
        }
    }
}
