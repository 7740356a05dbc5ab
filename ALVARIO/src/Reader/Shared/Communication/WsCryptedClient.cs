using ALVARIO.Utils.Cryptography;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace ALVARIO.Reader.Shared.Communication
{
    internal class WsCryptedClient : IDisposable
    {
        /// <summary>
        /// Stored AES key used in message communication.
        /// </summary>
        private byte[] aesKey;

        /// <summary>
        /// Stored AES IV used in message communication.
        /// </summary>
        private byte[] aesIV;

        /// <summary>
        /// Is client connected?
        /// </summary>
        private bool connected = false;

        /// <summary>
        /// Initial sent.
        /// </summary>
        private bool initialSent = false;

        /// <summary>
        /// Client implementation.
        /// </summary>
        private WebSocketClient client;

        /// <summary>
        /// Thread-safe FIFO for broadcasting requests.
        /// </summary>
        private BlockingCollection<string> BroadcastQueue { get; } = new BlockingCollection<string>();

        /// <summary>
        /// Data sent on connection.
        /// </summary>
        private string onConnectedData = null;

        /// <summary>
        /// On client connect.
        /// </summary>
        public delegate void OnClientConnectedCallback();

        /// <summary>
        /// On client disconnect.
        /// </summary>
        public delegate void OnClientDisconnectedCallback();

        /// <summary>
        /// On message received (from server).
        /// </summary>
        /// <param name="message"></param>
        public delegate void OnMessageCallback(string message);

        /// <summary>
        /// On client connected.
        /// </summary>
        public OnClientConnectedCallback OnClientConnected;

        /// <summary>
        /// On client disconnect.
        /// </summary>
        public OnClientDisconnectedCallback OnClientDisconnected;

        /// <summary>
        /// On messsage from server.
        /// </summary>
        public OnMessageCallback OnMessage;

        /// <summary>
        /// Connects the specified ALVARIO Server.
        /// </summary>
        /// <param name="serverName">Name of the host.</param>
        /// <param name="port">Listening port.</param>
        public void Connect(string serverName, int port, string onConnectedData)
        {
            client = new WebSocketClient();

            this.onConnectedData = onConnectedData;
            client.OnClientConnected += onClientConnected;
            client.OnClientDisconnect += onClientDisconnect;
            client.ProcessServerRequest = processServerRequestAsync;
            client.Connect($"ws://{serverName}:{port}");

        }

        /// <summary>
        /// Determines whether is connected.
        /// </summary>
        /// <returns>True if connected.</returns>
        public bool IsConnected()
        {
            return connected && initialSent;
        }

        /// <summary>
        /// On client connected.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Args</param>
        private void onClientConnected(object sender, EventArgs e)
        {
            connected = false;
            initialSent = false;
            var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            var handshake = $"HELLO FROM ALVARIO.v{version}";
            client.Broadcast(handshake);
        }

        /// <summary>
        /// On client disconnect.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Args</param>
        private void onClientDisconnect(object sender, EventArgs e)
        {
            connected = false;
            initialSent = false;
            OnClientDisconnected?.Invoke();
        }

        /// <summary>
        /// Processes the server request for incoming data.
        /// </summary>
        /// <param name="data">Data.</param>
        private async Task processServerRequestAsync(byte[] data)
        {
            await Task.Run(() =>
            {
                processServerRequest(data);
            });
        }

        private void processServerRequest(byte[] data)
        {
            if (!connected) // first-time hello answer
            {
                if (data != null && data.Length != 0)
                {
                    var response = new Hello1Response();
                    response.FromJson(data);
                    if (response.Status == 0)
                    {
                        // generate encrypter & send it back
                        var newKey = Guid.NewGuid();
                        var backgroundCryptoProvider = new CryptoProvider();
                        var keys = backgroundCryptoProvider.GetHashKeys(newKey.ToString());
                        aesKey = keys[0];
                        aesIV = keys[1];

                        var fullKey = new byte[Consts.AesKeySize + Consts.AesIVSize];
                        Array.Copy(keys[0], fullKey, Consts.AesKeySize);
                        Array.Copy(keys[1], 0, fullKey, Consts.AesKeySize, Consts.AesIVSize);

                        var rsaX = new RSACryptoServiceProvider();
                        rsaX.FromXmlString(response.RsaPublicKey);

                        var encryptedKey = Convert.ToBase64String(rsaX.Encrypt(fullKey, false));
                        Debugger.Log(1, "ALVARIO", $"Keys Sent{Environment.NewLine}");

                        client.Broadcast(encryptedKey);
                        connected = true;
                    }
                }
            }
            else if (!initialSent)
            {
                if (data.Length == 0)
                {
                    initialSent = true;
                    // The server takes the first message after the keys as the on-connect data,
                    // so it is sent even when empty.
                    Debugger.Log(1, "ALVARIO", $"Initial On Connected Data{Environment.NewLine}");
                    Broadcast(onConnectedData ?? string.Empty);

                    Debugger.Log(1, "ALVARIO", $"Initial Sent{Environment.NewLine}");
                    OnClientConnected?.Invoke();
                }
            }
            else if (connected && initialSent)
            {
                var cryptoProvider = new CryptoProvider();
                var decrypted = cryptoProvider.Decrypt(aesKey, aesIV, Encoding.UTF8.GetString(data));

                Debugger.Log(1, "ALVARIO", $"OnMessage{Environment.NewLine}");
                OnMessage?.Invoke(decrypted);
            }
        }

        /// <summary>
        /// Broadcasts the specified message.
        /// </summary>
        /// <param name="message">Message.</param>
        public void Broadcast(string message)
        {
            if (connected)
            {
                // send client request packet (encrypted)
                var cryptoProvider = new CryptoProvider();
                var encrypted = cryptoProvider.Encrypt(aesKey, aesIV, message);
                client.Broadcast(encrypted);


                while (BroadcastQueue.TryTake(out string queued))
                {
                    Debugger.Log(1, "ALVARIO", $"SENDING QUEUE{Environment.NewLine}");
                    encrypted = cryptoProvider.Encrypt(aesKey, aesIV, queued);
                    client.Broadcast(encrypted);
                }

            }
            else
            {
                Debugger.Log(1, "ALVARIO", $"ADD QUEUE{Environment.NewLine}");
                BroadcastQueue.Add(message);
            }
        }

        /// <summary>
        /// Disconnects this instance.
        /// </summary>
        public void Disconnect()
        {
            if (client != null)
            {
                client.Disconnect();
                client = null;
            }
        }

        /// <summary>
        /// Disconnects and releases this instance.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
        }

    }
}
