using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ALVARIO.Comm.Enums;
using ALVARIO.Comm.Helpers;
using ALVARIO.Comm.Packets;



namespace ALVARIO.Comm
{
    class ServerClient : IDisposable
    {
        public delegate void ConnectedCallback(Guid uid);

        public delegate void DisconnectedCallback(Guid uid);

        public delegate void MessageCallback(Guid uid, string message);

        public delegate void ErrorCallback(Guid uid, string error);

        public ConnectedCallback Connected = null;
        public DisconnectedCallback Disconnected = null;
        public ErrorCallback Error = null;
        public MessageCallback Message = null;

        private bool IsConnected = false;

        private DateTime PingSent = DateTime.UtcNow;
        private DateTime PingReceived = DateTime.UtcNow;

        private readonly RSACryptoServiceProvider RsaProvider;
        
        private readonly string RsaKey;
        
        public Guid Uid { get; set; }

        private TcpClient Client { get; set; }

        CancellationTokenSource ReadingLoopTokenSource { get; set; } = new CancellationTokenSource();
        CancellationTokenSource BroadcastLoopTokenSource { get; set; } = new CancellationTokenSource();

        private byte[] Key { get; set; }
        private byte[] IV { get; set; }
        private bool HandShakeReceived { get; set; }

        private BlockingCollection<string> BroadcastQueue { get; } = new BlockingCollection<string>();

        private Dictionary<Guid, MessageItem> Messages = new Dictionary<Guid, MessageItem>();
        private ReaderWriterLockSlim MessagesLock = new ReaderWriterLockSlim();

        internal ServerClient(Guid uid, TcpClient client, RSACryptoServiceProvider rsaProvider, string rsaKey, ConnectedCallback onConnected, DisconnectedCallback onDisconnected, MessageCallback onMessage, ErrorCallback onError)
        {
            // Store
            Uid = uid;
            Client = client;
            HandShakeReceived = false;

            // Store RSA
            RsaProvider = rsaProvider;
            RsaKey = rsaKey;

            // Init ping
            PingSent = DateTime.UtcNow;
            PingReceived = DateTime.UtcNow;

            // Store callbacks
            Connected = onConnected;
            Disconnected = onDisconnected;
            Message = onMessage;
            Error = onError;

            // Start reading loop
            Task.Run(() => ReadingLoopAsync().ConfigureAwait(false));

            // Start broadcast loop
            Task.Run(() => BroadcastLoopAsync().ConfigureAwait(false));
        }

        private async Task ReadingLoopAsync()
        {
            // Get token
            var cancellationToken = this.ReadingLoopTokenSource.Token;

            // Start message data
            string receivedMessage = string.Empty;

            while (cancellationToken.IsCancellationRequested == false)
            {
                try
                {
                    if (Client.Connected == true)
                    {
                        var bytes = new byte[Consts.BUFFER_SIZE];
                        await Client.GetStream().ReadAsync(bytes, 0, bytes.Length);
                        receivedMessage += Encoding.UTF8.GetString(bytes).Trim(Consts.NULL_CHAR);

                        while (receivedMessage.IndexOf(Consts.END_OF_PACKET) > -1)
                        {
                            // Get message
                            int length = receivedMessage.IndexOf(Consts.END_OF_PACKET);
                            string message = receivedMessage.Substring(0, length);

                            // Process remaining message
                            if (receivedMessage.Length > (length + 1))
                            {
                                receivedMessage = receivedMessage.Substring(length + 1, receivedMessage.Length - (length + 1));
                            }
                            // Empty message
                            else
                            {
                                receivedMessage = string.Empty;
                            }

                            if (message.Length > 0)
                            {
                                // Pong
                                PingReceived = DateTime.UtcNow;

                                // Parse packet
                                var packet = new Packet(message);
                                if (packet.Type != PacketTypes.Ping)
                                {
                                    // Check if not processed handshake
                                    if (HandShakeReceived == false)
                                    {
                                        // Process handshake
                                        if (packet.Type == PacketTypes.Handshake)
                                        {
                                            // Yes
                                            HandShakeReceived = true;

                                            // Send handshake
                                            var packetHandShake = new PacketHandshake().ToPacket() + Consts.END_OF_PACKET;
                                            var packetHandShakeBytes = Encoding.UTF8.GetBytes(packetHandShake);
                                            await Client.GetStream().WriteAsync(packetHandShakeBytes, 0, packetHandShakeBytes.Length);

                                            // Send RSA
                                            var packetRsa = new PacketRSA(RsaKey).ToPacket() + Consts.END_OF_PACKET;
                                            var packetRsaBytes = Encoding.UTF8.GetBytes(packetRsa);
                                            await Client.GetStream().WriteAsync(packetRsaBytes, 0, packetRsaBytes.Length);
                                        }
                                        else
                                        {
                                            // No
                                            // Call back
                                            Error?.Invoke(Uid, "Invalid Handshake.");
                                            // Client invalid
                                            DoDisconnect();
                                        }
                                    }
                                    // Check if AES key not exchanged
                                    else if (Key == null)
                                    {
                                        // Process AES keys
                                        if (packet.Type == PacketTypes.AES)
                                        {
                                            try
                                            {
                                                var packetAES = (PacketAES)packet.Data;

                                                // Store AES keys
                                                Key = RsaProvider.Decrypt(packetAES.Key, false);
                                                IV = RsaProvider.Decrypt(packetAES.IV, false);

                                                // Connected
                                                IsConnected = true;

                                                // Callback
                                                Connected?.Invoke(Uid);
                                            }
                                            catch (Exception e)
                                            {
                                                // Callback
                                                Error?.Invoke(Uid, "Invalid AES keys.");
                                                // Client invalid
                                                DoDisconnect();
                                            }
                                        }
                                        else
                                        {
                                            // Callback
                                            Error?.Invoke(Uid, "Invalid AES keys.");
                                            // Client invalid
                                            DoDisconnect();
                                        }
                                    }
                                    // Already connected
                                    else
                                    {
                                        // Message part received
                                        if (packet.Type == PacketTypes.MessagePartial)
                                        {
                                            // Message part received
                                            var packetMessagePartial = (PacketMessagePartial)packet.Data;

                                            // Add message
                                            MessagesLock.EnterWriteLock();
                                            try
                                            {
                                                bool errorIndex = false;
                                                MessageItem messageItem;
                                                if (Messages.TryGetValue(packetMessagePartial.Uid, out messageItem))
                                                {
                                                    if (packetMessagePartial.Index == (messageItem.Index + 1))
                                                    {
                                                        // Ok
                                                        // Update index
                                                        messageItem.Index = packetMessagePartial.Index;
                                                        messageItem.Message.Append(packetMessagePartial.Message);
                                                    }
                                                    else
                                                    {
                                                        errorIndex = true;
                                                    }
                                                }
                                                else
                                                {
                                                    // Check if index is 0
                                                    if (packetMessagePartial.Index == 0)
                                                    {
                                                        Messages.Add(packetMessagePartial.Uid, new MessageItem(packetMessagePartial.Message));
                                                    }
                                                    else
                                                    {
                                                        errorIndex = true;
                                                    }
                                                }

                                                // Error
                                                if (errorIndex == true)
                                                {
                                                    // Error
                                                    Log.Error($"Invalid partial message index.");

                                                    // Remove message
                                                    Messages.Remove(packetMessagePartial.Uid);
                                                }
                                            }
                                            finally
                                            {
                                                MessagesLock.ExitWriteLock();
                                            }
                                        }
                                        // Last (or only) message received
                                        else if (packet.Type == PacketTypes.Message)
                                        {
                                            // Message received
                                            var packetMessage = (PacketMessage)packet.Data;

                                            bool errorIndex = false;
                                            MessagesLock.EnterWriteLock();
                                            try
                                            {
                                                MessageItem messageItem;
                                                if (Messages.TryGetValue(packetMessage.Uid, out messageItem))
                                                {
                                                    if (packetMessage.Index == (messageItem.Index + 1))
                                                    {
                                                        // Ok
                                                        // Update index
                                                        messageItem.Index = packetMessage.Index;
                                                        messageItem.Message.Append(packetMessage.Message);
                                                    }
                                                    else
                                                    {
                                                        errorIndex = true;
                                                    }
                                                }
                                                else
                                                {
                                                    // Check if index is 0
                                                    if (packetMessage.Index == 0)
                                                    {
                                                        Messages.Add(packetMessage.Uid, new MessageItem(packetMessage.Message));
                                                    }
                                                    else
                                                    {
                                                        errorIndex = true;
                                                    }
                                                }
                                            }
                                            finally
                                            {
                                                MessagesLock.ExitWriteLock();
                                            }

                                            // Error index
                                            if (errorIndex == true)
                                            {
                                                // Error
                                                Log.Error($"Invalid message index.");
                                            }
                                            else
                                            {
                                                // Ok
                                                MessagesLock.EnterReadLock();
                                                try
                                                {
                                                    // Get message
                                                    MessageItem messageItem;
                                                    if (Messages.TryGetValue(packetMessage.Uid, out messageItem))
                                                    {
                                                        // Deliver message async
                                                        Task.Run(() =>
                                                        {
                                                            // Decrypt it
                                                            var decryptedMessage = Cryptography.Decrypt(Key, IV, messageItem.Message.ToString());

                                                            // Callback
                                                            Message?.Invoke(Uid, decryptedMessage);
                                                        });
                                                    }
                                                }
                                                finally
                                                {
                                                    MessagesLock.ExitReadLock();
                                                }
                                            }

                                            // Remove message
                                            MessagesLock.EnterWriteLock();
                                            try
                                            {
                                                Messages.Remove(packetMessage.Uid);
                                            }
                                            finally
                                            {
                                                MessagesLock.ExitWriteLock();
                                            }
                                        }
                                        // Invalid packet
                                        else
                                        {
                                            // Error
                                            Log.Error($"Invalid message received.");
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        ReadingLoopTokenSource.Cancel();
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    var innerException = e as Win32Exception ?? e.InnerException as Win32Exception;
                    var code = 0;
                    if (innerException != null)
                    {
                        code = innerException.ErrorCode;
                    }

                    switch (code)
                    {
                        // Client closed as we are doing blocking I/O.
                        case 10004:
                            break;
                        // Client closed as we are doing blocking I/O.
                        case 10053:
                            break;
                        // Client disconnected
                        case 10054:
                            break;
                        default:
                            Log.Exception(e);
                            break;
                    }
                }
            }

            // Done (in case an exception happened, process it before)
            DoDisconnect();
        }

        private async Task BroadcastLoopAsync()
        {
            // Get token
            var cancellationToken = this.BroadcastLoopTokenSource.Token;

            while (cancellationToken.IsCancellationRequested == false)
            {
                try
                {
                    await Task.Delay(Consts.BROADCAST_TRANSMIT_INTERVAL_MS, cancellationToken);

                    // Time now
                    var now = DateTime.UtcNow;

                    // Check before writing
                    if (cancellationToken.IsCancellationRequested == false)
                    {
                        // Available data to send
                        string broadcastData;
                        if (IsConnected == true && BroadcastQueue.TryTake(out broadcastData) == true)
                        {
                            var bytes = Encoding.UTF8.GetBytes(broadcastData + Consts.END_OF_PACKET);
                            await Client.GetStream().WriteAsync(bytes, 0, bytes.Length);
                            PingSent = now;
                        }
                        // Sent ping
                        else if (PingSent.AddMilliseconds(Consts.PING_INTERVAL) <= now)
                        {
                            var bytes = Encoding.UTF8.GetBytes(new PacketPing().ToPacket() + Consts.END_OF_PACKET);
                            await Client.GetStream().WriteAsync(bytes, 0, bytes.Length);
                            PingSent = now;
                        }

                        // Reading timeout
                        if (PingReceived.AddMilliseconds(Consts.PING_TIMEOUT) < now)
                        {
                            // Client invalid
                            ReadingLoopTokenSource.Cancel();
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                }
            }
        }

        internal void Broadcast(string message)
        {
            // Check if empty message
            if (string.IsNullOrEmpty(message) == true)
            {
                return;
            }

            Task.Run(() =>
            {
                // Generate new uid
                var uid = Guid.NewGuid();

                try
                {
                    // Encrypt message
                    var encryptedMessage = Cryptography.Encrypt(Key, IV, message);

                    // Start index
                    ushort index = 0;

                    // Messages bigger than 32kB
                    // Send partial messages
                    while (encryptedMessage.Length > Consts.MESSAGE_BLOCK_SIZE)
                    {
                        var packetMessagePartial = new PacketMessagePartial(uid, index++, encryptedMessage.Substring(0, Consts.MESSAGE_BLOCK_SIZE));
                        BroadcastQueue.Add(packetMessagePartial.ToPacket());

                        // Remove first 32kB, as it is sent
                        encryptedMessage = encryptedMessage.Substring(Consts.MESSAGE_BLOCK_SIZE, encryptedMessage.Length - Consts.MESSAGE_BLOCK_SIZE);
                    }

                    // Remaining
                    var packetMessage = new PacketMessage(uid, index, encryptedMessage);
                    BroadcastQueue.Add(packetMessage.ToPacket());
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                }
            });
        }

        private void DoDisconnect()
        {
            // Dispose everything
            Dispose();
        }

        public void Disconnect()
        {
            // Callback
            Disconnected?.Invoke(Uid);

            // Clean
            IsConnected = false;

            // Stop loops
            ReadingLoopTokenSource.Cancel();
            BroadcastLoopTokenSource.Cancel();

            // Clean
            Messages.Clear();

            try
            {
                // Close
                Client?.Close();
            }
            catch { }

            // Clean
            Client = null;
            Key = null;
            IV = null;
            HandShakeReceived = false;
        }

        public void Dispose()
        {
            Disconnect();

            try
            {
                // Dispose
                Client?.Dispose();
            }
            catch { }

            // Clean
            Connected = null;
            Disconnected = null;
            Message = null;
            Error = null;
        }
    }
}
