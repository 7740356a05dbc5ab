using ALVARIO.Comm.Enums;
using ALVARIO.Comm.Packets;
using ALVARIO.Utils.Cryptography;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ALVARIO.Comm
{
    /// <summary>
    /// Connection order: TCP connect, send handshake, receive handshake, receive RSA public key,
    /// send encrypted AES key and IV, then raise Connected. After that, messages go out encrypted,
    /// split into chunks, queued and written by the broadcast loop.
    /// </summary>
    internal class Client : IDisposable
    {
        public delegate void ConnectedCallback();
        public delegate void DisconnectedCallback();
        public delegate void ErrorCallback(string error);
        public delegate void MessageCallback(string message);

        public ConnectedCallback Connected;
        public DisconnectedCallback Disconnected;
        public ErrorCallback Error;
        public MessageCallback Message;

        /// <summary>
        /// Outgoing packet text, filled by Broadcast. The broadcast loop writes at most one packet
        /// per tick.
        /// </summary>
        private BlockingCollection<string> BroadcastQueue { get; } = new BlockingCollection<string>();
        /// <summary>
        /// Incoming messages still being reassembled, keyed by message Uid. Access goes through
        /// MessagesLock.
        /// </summary>
        private Dictionary<Guid, MessageItem> Messages = new Dictionary<Guid, MessageItem>();
        private ReaderWriterLockSlim MessagesLock = new ReaderWriterLockSlim();

        private System.Threading.Timer autoReconnectTimer;
        private const int AUTO_RECONNECT_TIMER_DELAY = 5000;
        public bool AutoReconnect { get; set; }

        // TCP client
        private TcpClient client;
        private bool HandShakeReceived;
        private bool isConnected;
        /// <summary>
        /// Null until the RSA exchange completes. Broadcast drops messages while both are null.
        /// </summary>
        private byte[] Key { get; set; }
        private byte[] IV { get; set; }
        private DateTime PingSent;
        private DateTime PingReceived;

        // asynchronous loops
        private CancellationTokenSource ReadingLoopTokenSource;
        private CancellationTokenSource BroadcastLoopTokenSource;

        // stored info fro reconnection
        private String Host;
        private int Port;

        public Client()
        {
        }

        public Client(Client.ConnectedCallback onConnected, Client.DisconnectedCallback onDisconnected, Client.MessageCallback onMessage, Client.ErrorCallback onError)
        {
            Connected = onConnected;
            Disconnected = onDisconnected;
            Message = onMessage;
            Error = onError;
        }
        /// <summary>
        /// Connect to given host:port
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        public void Connect(String host, int port)
        {
            // stop reconnection timer if running
            autoReconnectTimer?.Dispose();

            // reset values
            PingSent = DateTime.UtcNow;
            PingReceived = DateTime.UtcNow;
            HandShakeReceived = false;
            // New token sources for each connection. Each loop reads its token once at start, so
            // older loops stay bound to their own sources.
            ReadingLoopTokenSource = new CancellationTokenSource();
            BroadcastLoopTokenSource = new CancellationTokenSource();
            Host = host;
            Port = port;

            // if already connected, disconnect
            if (isConnected)
            {
                Dispose();
            }

            // connect
            try
            {
                client = new TcpClient();
                // Completion arrives in AcceptedClient on another thread. Any failure there goes
                // through DoDisconnect and can schedule a reconnect.
                client.BeginConnect(host, port, AcceptedClient, null);
            }
            catch (Exception ex)
            {
                Error?.Invoke(ex.Message);
                Log.Exception(ex);
                DoDisconnect();
            }
        }
        /// <summary>
        /// Called when connecting is done.
        /// </summary>
        /// <param name="result"></param>
        private void AcceptedClient(IAsyncResult result)
        {
            try
            {
                // Throws if the connection failed, which leads to the catch below.
                client?.EndConnect(result);

                // connected!
                Log.Info($"CONNECTED");

                // thread for reading in
                Task.Run(() => ReadingLoopAsync());

                // thread for broadcasting
                Task.Run(() => BroadcastLoopAsync());

                // send handshake
                if (client == null) return;

                // The handshake is the first packet this side sends. Every packet is UTF-8 text
                // ended by a newline.
                byte[] handshake = Encoding.UTF8.GetBytes(new PacketHandshake().ToPacket() + Consts.END_OF_PACKET);
                Task.Run(async () =>
                {
                    try
                    {
                        // Exceptions on this task can't reach the surrounding catch, so they are
                        // handled here.
                        await client.GetStream().WriteAsync(handshake, 0, handshake.Length);
                    }
                    catch (Exception ex)
                    {
                        Error?.Invoke(ex.Message);
                        Log.Exception(ex);
                        DoDisconnect();
                    }
                });
            }
            catch (Exception ex)
            {
                Error?.Invoke(ex.Message);
                Log.Exception(ex);
                DoDisconnect();
            }
        }

        /// <summary>
        /// Reads the stream and splits it into packets on newlines. Order is enforced: pings are
        /// skipped, then the handshake must come first, then the RSA key, then message chunks.
        /// </summary>
        private async Task ReadingLoopAsync()
        {
            CancellationToken token = ReadingLoopTokenSource.Token;
            String receivedMessage = String.Empty;

            while (!token.IsCancellationRequested)
            {
                try
                {
                    if (client.Connected)
                    {
                        // read data from network stream
                        byte[] receiveBuffer = new byte[Consts.BUFFER_SIZE];
                        await client.GetStream().ReadAsync(receiveBuffer, 0, receiveBuffer.Length);
                        // Text is appended to receivedMessage, which keeps a trailing partial
                        // packet until its newline arrives. The unfilled tail of the buffer is
                        // zero bytes, which the trim removes.
                        receivedMessage += Encoding.UTF8.GetString(receiveBuffer).Trim(Consts.NULL_CHAR);

                        // loop through messages
                        while (receivedMessage.IndexOf(Consts.END_OF_PACKET) > -1)
                        {
                            int index = receivedMessage.IndexOf(Consts.END_OF_PACKET);
                            string packet = receivedMessage.Substring(0, index);
                            // Keeps whatever follows the newline: "abc\nde" gives packet "abc" and
                            // leaves "de".
                            if (receivedMessage.Length > index + 1)
                            {
                                receivedMessage = receivedMessage.Substring(index + 1, receivedMessage.Length - index - 1);
                            }
                            else
                            {
                                receivedMessage = String.Empty;
                            }

                            if (packet.Length > 0)
                            {
                                // update received ping
                                PingReceived = DateTime.UtcNow;

                                // parse packet
                                Packet data = new Packet(packet);

                                // IGNORE PINGS!
                                if (data.Type == PacketTypes.Ping)
                                {
                                    continue;
                                }

                                // have not received handshake, so check if it is
                                if (!this.HandShakeReceived)
                                {
                                    if (data.Type == PacketTypes.Handshake)
                                    {
                                        this.HandShakeReceived = true;
                                        continue;
                                    }

                                    Error?.Invoke("Invalid Handshake.");
                                    DoDisconnect();
                                    continue;
                                }

                                // check if we received encryption keys
                                if (Key == null)
                                {
                                    if (data.Type == PacketTypes.RSA)
                                    {
                                        var rsa = (PacketRSA)data.Data;

                                        // A random GUID string seeds this session's AES key and
                                        // IV, so each connection gets new ones.
                                        Guid key_iv = Guid.NewGuid();
                                        byte[][] hashkeys = Cryptography.GetHashKeys(key_iv.ToString());
                                        Key = hashkeys[0];
                                        IV = hashkeys[1];

                                        // encrypt keys with asymmetric key
                                        RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider();
                                        rsaProvider.FromXmlString(rsa.RsaPublicKey);
                                        // false selects PKCS#1 v1.5 padding. Key and IV are
                                        // encrypted separately, and each must fit within the RSA
                                        // key's size limit.
                                        var encryptedKey = rsaProvider.Encrypt(Key, false);
                                        var encryptedIV = rsaProvider.Encrypt(IV, false);

                                        // build packet with the key
                                        PacketAES aesKeyPacket = new PacketAES(encryptedKey, encryptedIV);
                                        byte[] aesKey = Encoding.UTF8.GetBytes(aesKeyPacket.ToPacket() + Consts.END_OF_PACKET);

                                        // send symmetric key
                                        await client.GetStream().WriteAsync(aesKey, 0, aesKey.Length);

                                        // let the world know!
                                        isConnected = true;

                                        Connected?.Invoke();
                                        continue;
                                    }
                                    Error?.Invoke("Invalid RSA keys.");
                                    DoDisconnect();
                                    continue;
                                }

                                // Chunks of one message share a Uid and must arrive with indexes
                                // 0, 1, 2 and so on. A gap, a repeat, or a non-zero first index
                                // drops everything gathered for that Uid.
                                if (data.Type == PacketTypes.MessagePartial)
                                {
                                    PacketMessagePartial p = (PacketMessagePartial)data.Data;

                                    MessagesLock.EnterWriteLock();
                                    try
                                    {
                                        bool error = false;
                                        MessageItem mi;
                                        if (Messages.TryGetValue(p.Uid, out mi))
                                        {
                                            if (p.Index == mi.Index + 1)
                                            {
                                                mi.Index = p.Index;
                                                mi.Message.Append(p.Message);
                                            }
                                            else
                                            {
                                                error = true;
                                            }
                                        }
                                        else if (p.Index == 0)
                                        {
                                            Messages.Add(p.Uid, new MessageItem(p.Message));
                                        }
                                        else
                                        {
                                            error = true;
                                        }

                                        if (error)
                                        {
                                            Log.Error("Invalid partial message index.");
                                            Messages.Remove(p.Uid);
                                        }
                                    }
                                    finally
                                    {
                                        MessagesLock.ExitWriteLock();
                                    }
                                    continue;
                                }
                                else if (data.Type == PacketTypes.Message)
                                {
                                    PacketMessage p = (PacketMessage)data.Data;

                                    bool error = false;
                                    MessagesLock.EnterWriteLock();
                                    try
                                    {
                                        MessageItem mi;
                                        if (Messages.TryGetValue(p.Uid, out mi))
                                        {
                                            if (p.Index == mi.Index + 1)
                                            {
                                                mi.Index = p.Index;
                                                mi.Message.Append(p.Message);
                                            }
                                            else
                                            {
                                                error = true;
                                            }
                                        }
                                        else if (p.Index == 0)
                                        {
                                            Messages.Add(p.Uid, new MessageItem(p.Message));
                                        }
                                        else
                                        {
                                            error = true;
                                        }
                                    }
                                    finally
                                    {
                                        MessagesLock.ExitWriteLock();
                                    }

                                    if (error)
                                    {
                                        Log.Error("Invalid message index.");
                                    }
                                    else
                                    {
                                        // Decryption and the Message callback run on their own
                                        // task, so a slow handler doesn't hold up reading. The
                                        // task keeps mi, which survives the removal below.
                                        MessagesLock.EnterReadLock();
                                        try
                                        {
                                            MessageItem mi;
                                            if (Messages.TryGetValue(p.Uid, out mi))
                                            {
                                                Task.Run(() =>
                                                {
                                                    string message = Cryptography.Decrypt(Key, IV, mi.Message.ToString());
                                                    Message?.Invoke(message);
                                                });
                                            }
                                        }
                                        finally
                                        {
                                            MessagesLock.ExitReadLock();
                                        }
                                    }
                                    // The entry is removed whether or not the message was
                                    // complete, so a Uid never stays in the table after its final
                                    // chunk.
                                    MessagesLock.EnterWriteLock();
                                    try
                                    {
                                        Messages.Remove(p.Uid);
                                    }
                                    finally
                                    {
                                        MessagesLock.ExitWriteLock();
                                    }
                                    continue;
                                }
                                Log.Error("Invalid message received.");
                            }
                        }
                        continue;
                    }
                    // The socket is no longer connected, so the loop ends and falls through to
                    // DoDisconnect.
                    ReadingLoopTokenSource.Cancel();
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    switch ((ex as Win32Exception ?? ex.InnerException as Win32Exception)?.ErrorCode ?? 0)
                    {
                        case 10004:
                        case 10053:
                            break;
                    }
                }
            }
            // break from loop, so we are disconnected!
            DoDisconnect();
        }

        /// <summary>
        /// Every 1 ms tick sends one queued packet, or a ping if nothing was sent for
        /// PING_INTERVAL. Any packet sent resets the ping clock.
        /// </summary>
        private async Task BroadcastLoopAsync()
        {
            CancellationToken token = BroadcastLoopTokenSource.Token;
            while (!token.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(Consts.BROADCAST_TRANSMIT_INTERVAL_MS, token);

                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    var now = DateTime.UtcNow;

                    string packet;
                    if (isConnected && BroadcastQueue.TryTake(out packet))
                    {
                        byte[] buffer = Encoding.UTF8.GetBytes(packet + Consts.END_OF_PACKET);
                        await client.GetStream().WriteAsync(buffer, 0, buffer.Length);
                        PingSent = now;
                    }
                    else if (PingSent.AddMilliseconds(Consts.PING_INTERVAL) <= now)
                    {
                        byte[] ping = Encoding.UTF8.GetBytes(new PacketPing().ToPacket() + Consts.END_OF_PACKET);
                        await client.GetStream().WriteAsync(ping, 0, ping.Length);
                        PingSent = now;
                    }

                    // If nothing has arrived for more than PING_TIMEOUT, cancelling the reading
                    // loop makes it disconnect.
                    if (PingReceived.AddMilliseconds(Consts.PING_TIMEOUT) < now)
                    {
                        ReadingLoopTokenSource.Cancel();
                    }
                }
                catch (OperationCanceledException) { break; }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Returns at once; the work runs on a task. Null or empty messages are ignored. Chunks of
        /// one message are queued back to back in index order.
        /// </summary>
        public void Broadcast(string message)
        {
            if (String.IsNullOrEmpty(message)) return;
            Task.Run(() =>
            {
                Guid guid = Guid.NewGuid();
                try
                {
                    if (Key == null && IV == null)
                    {
                        return;
                    }

                    string encryptedMessage = Cryptography.Encrypt(Key, IV, message);

                    ushort index = 0;
                    // 70000 encrypted characters become partials 0 and 1 of 32768 each, then a
                    // final message 2 of 4464. Exactly 32768 characters go as one final packet
                    // with index 0.
                    while (encryptedMessage.Length > Consts.MESSAGE_BLOCK_SIZE)
                    {
                        PacketMessagePartial partial = new PacketMessagePartial(guid, index++, encryptedMessage.Substring(0, Consts.MESSAGE_BLOCK_SIZE));
                        BroadcastQueue.Add(partial.ToPacket());
                        encryptedMessage = encryptedMessage.Substring(Consts.MESSAGE_BLOCK_SIZE, encryptedMessage.Length - Consts.MESSAGE_BLOCK_SIZE);
                    }

                    PacketMessage p = new PacketMessage(guid, index, encryptedMessage);
                    BroadcastQueue.Add(p.ToPacket());
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            });
        }

        /// <summary>
        /// Called from the reading and writing threads if an error occurs.
        /// </summary>
        private void DoDisconnect()
        {
            // Used after errors. With AutoReconnect set, it schedules a new Connect to the same
            // host and port after 5 seconds.
            Disconnect();

            // should we auto reconnect?
            if (AutoReconnect)
            {
                autoReconnectTimer?.Dispose();
                // A period of -1 makes the timer fire once.
                autoReconnectTimer = new System.Threading.Timer(AutoReconnectTimer_Ended, this, AUTO_RECONNECT_TIMER_DELAY, -1);
            }
        }
        private void AutoReconnectTimer_Ended(object state)
        {
            Connect(Host, Port);
        }

        /// <summary>
        /// Disconnect from server.
        /// </summary>
        public void Disconnect()
        {
            // let the world know!
            Disconnected?.Invoke();

            // mark no longer connected
            isConnected = false;

            // stop threads
            ReadingLoopTokenSource?.Cancel();
            BroadcastLoopTokenSource?.Cancel();

            Messages.Clear();

            // store old client for disposal
            try
            {
                client?.Close();
            }
            catch { }
            // Cleared so a pending AcceptedClient sees no client and skips the handshake.
            client = null;

            // clear keys
            Key = null;
            IV = null;
        }
        /// <summary>
        /// Check if Client is connected to Server.
        /// </summary>
        /// <returns>True iff Client is connected to Server.</returns>
        public bool IsConnected()
        {
            return isConnected;
        }

        public void Dispose()
        {
            // Turned off first so the Disconnect below can't lead to a reconnect. The callbacks
            // are then cleared so no more events reach the owner.
            AutoReconnect = false;
            Disconnect();
            Connected = null;
            Disconnected = null;
            Message = null;
            Error = null;
            try
            {
                client?.Dispose();
            }
            catch { }
        }
    }
}
