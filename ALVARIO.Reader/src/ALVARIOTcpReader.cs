/*
 * Talks to a line-based reader over TCP, taking the address and port from the device's port name.
 * Start connects asynchronously and AcceptedClient launches a background reading loop, which
 * buffers incoming ASCII text and either matches it to the command at the head of a send queue or
 * raises it as unsolicited DataReceived once a line is complete. SendData only queues commands;
 * DoSendData writes one at a time, and the SendResponse overloads dequeue it, raise
 * ResponseReceived and send the next. A one-shot status timer reruns Start while the device is
 * absent or after a lost connection.
 */
using ALVARIO.Log;
using ALVARIO.Devices;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Interfaces;
using ALVARIO.Reader.Shared.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ALVARIO.Reader
{
    class ALVARIOTcpReader : IRDXReader, IDisposable
    {
        // Event logger
        private readonly ALVARIOEventLog eventLog;

        // Parent device
        private readonly IDeviceBase device;
        private IRDXReaderServiceXferLayer readerService;

        // Reader
        private TcpClient client = null;

        // Cancellation token source for the reading loop
        private CancellationTokenSource ReadingLoopTokenSource;

        // Read/write parameters
        private const int BUFFER_SIZE = 2048;
        private const int READ_TIMEOUT = 1000;
        private const int WRITE_TIMEOUT = 2000;

        // Connection status timer
        private System.Threading.Timer statusTimer;

        // Timeout timer
        private System.Threading.Timer timeoutTimer;

        // Write data in progress flag
        private bool writeDataInProgress = false;

        /// <summary>
        /// Set as soon as a connect is begun, before it completes; AcceptedClient clears it again
        /// if the connect fails.
        /// </summary>
        private bool isConnected = false;

        // Public device id
        public DeviceIdentity DeviceID
        {
            get { return device.DeviceID; }
        }

        // Public events
        public event EventHandler<ReaderDataEventArgs> DataReceived;
        public event EventHandler<ReaderResponseEventArgs> ResponseReceived;
        public event EventHandler<ReaderStatusEventArgs> OnStatus;

        // Public connected status
        public bool IsConnected
        {
            get { return isConnected; }
        }

        public bool IsPortOccupied { get { return IsConnected; } }

        // A queue for the send data operations
        private Queue<SendDataQueueItem> writeDataQueue = new Queue<SendDataQueueItem>();
        /// <summary>
        /// Guards only the queue; writeDataInProgress is tested and set under a lock on the queue.
        /// </summary>
        private ReaderWriterLockSlim writeDataQueueLock = new ReaderWriterLockSlim();

        public ALVARIOTcpReader(IDeviceBase device, IRDXReaderServiceXferLayer readerService)
        {
            eventLog = new ALVARIOEventLog();

            this.device = device;
            this.readerService = readerService;
        }

        public void Start()
        {
            if (!isConnected)
            {
                if (device.IsConnected())
                {
                    string portName = device.GetPortName();
                    if (portName != null && portName.IndexOf(':') > -1)
                    {
                        string[] tokens = portName.Split(':');
                        string address = tokens[0];
                        if (Int32.TryParse(tokens[1], out int port))
                        {
                            // Each connection gets its own token source, and Stop cancels the
                            // current one.
                            ReadingLoopTokenSource = new CancellationTokenSource();

                            client = new TcpClient();
                            client.BeginConnect(address, port, new AsyncCallback(AcceptedClient), null);

                            isConnected = true;
                        }
                    }
                } else { 
                // Start status timer
                statusTimer = new System.Threading.Timer(StatusTimer_Callback, null, READ_TIMEOUT, -1);
                }
            }
        }

        private void StatusTimer_Callback(object state)
        {
            statusTimer?.Dispose();
            statusTimer = null;
            Start();
        }

        private void AcceptedClient(IAsyncResult result)
        {
            try
            {
                // EndConnect throws when the connect failed; the catch then clears isConnected and
                // arms a retry after READ_TIMEOUT instead of starting the reading loop.
                if (client != null && client.Client != null)
                {
                    client.EndConnect(result);
                }

                Task.Run(() => ReadingLoopAsync().ConfigureAwait(false));
            }
            catch (Exception ex)
            {
                isConnected = false;

                // Start status timer
                statusTimer = new System.Threading.Timer(StatusTimer_Callback, null, READ_TIMEOUT, -1);
            }
        }

        private async Task ReadingLoopAsync()
        {
            // The token is captured once, so a Stop followed by Start ends this loop at its next
            // check while the new connection gets its own loop and token.
            CancellationToken token = ReadingLoopTokenSource.Token;

            string respCarry = string.Empty;
            while (!token.IsCancellationRequested)
            {
                try
                {
                    if (client.Connected && device.IsConnected())
                    {
                        byte[] buffer = new byte[BUFFER_SIZE];

                        NetworkStream stream = client.GetStream();
                        stream.ReadTimeout = READ_TIMEOUT;

                        // Sync read
                        int bytesRead = stream.Read(buffer, 0, buffer.Length);
                        if (bytesRead > 0)
                        {

                            // Received data
                            byte[] respCurr = new byte[bytesRead];
                            Array.Copy(buffer, 0, respCurr, 0, bytesRead);
                            // respCarry joins text across reads: with an empty queue, "AB"
                            // followed by "C\n" raises nothing on the first read and one 4-byte
                            // DataReceived on the second.
                            respCarry += Encoding.ASCII.GetString(respCurr);

                            byte[] data = Encoding.ASCII.GetBytes(respCarry);
                            SendDataQueueItem qItem = PeekSendDataItem();
                            if (qItem == null)
                            {
                                // No item on the queue, received unsolicited data
                                if (respCarry[respCarry.Length - 1] == '\n')
                                {
                                    // Raise received data event
                                    ReaderDataEventArgs readerDataEventArgs =
                                        new ReaderDataEventArgs(DeviceID.ToString(), data, ReaderDataEventArgs.DATA_TYPE_CARD);
                                    DataReceived?.Invoke(null, readerDataEventArgs);

                                    // Reset response carry
                                    respCarry = string.Empty;

                                    continue;
                                }
                            }
                            else
                            {
                                // Check for echo response
                                bool isEchoResponse = ByteUtils.CompareByteArrays(qItem.Data, data);

                                if (isEchoResponse || ByteUtils.IndexOfLF(data) != -1)
                                {
                                    // Trim response after the first '\n' found since the response may be followed
                                    // by unsolicited data, which will be handled in the next read cycle.
                                    data = ByteUtils.TrimAfterLF(data);

                                    // Raise response event
                                    SendResponse(data);

                                    // Keep what follows the response for the next read cycle
                                    respCarry = respCarry.Substring(data.Length);

                                    continue;
                                }
                            }
                        }
                        else
                        {
                            // Zero bytes means the peer closed the connection; unless a Stop is
                            // already under way, the reader reconnects at once through Stop and
                            // Start.
                            if (token.IsCancellationRequested)
                            {
                                break;
                            }
                            else
                            {
                                Stop();
                                Start();
                            }
                        }
                    }
                    else
                    {
                        // A dropped client or absent device is handled once: Stop clears
                        // isConnected so later passes skip this branch, its cancellation ends this
                        // loop, and the status timer then drives reconnection.
                        if (isConnected)
                        {
                            Stop();

                            // Start status timer
                            statusTimer = new System.Threading.Timer(StatusTimer_Callback, null, READ_TIMEOUT, -1);
                        }
                    }
                }
                catch (OperationCanceledException ex)
                {
                }
                catch (Exception ex)
                {
                    // SocketException derives from Win32Exception, so socket failures arrive here
                    // with their socket error code; every code, listed or not, is absorbed and the
                    // loop keeps reading until cancelled.
                    Win32Exception win32Ex = ex as Win32Exception ?? ex.InnerException as Win32Exception;
                    int win32ErrorCode = win32Ex != null ? win32Ex.ErrorCode : 0;
                    switch (win32ErrorCode)
                    {
                        case 10004:
                            // Error 10004: An operation was attempted on something that is not a socket
                            // This may indicate that the reader disconnected
                            break;
                        case 10053:
                            // Software caused connection abort
                            // This just may happen when closing the device in another thread
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        public void Stop()
        {
            // Clearing isConnected first keeps a reading loop that sees the closed socket from
            // arming its own reconnection timer; the send queue is left as it is.
            isConnected = false;

            statusTimer?.Dispose();
            statusTimer = null;

            ReadingLoopTokenSource?.Cancel();
            try
            {
                client?.Close();
                client?.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// The result follows in a later ResponseReceived.
        /// </summary>
        public void SendData(Guid pipeUid, byte[] data, Guid tag, bool waitForResponse)
        {
            // Queue request
            SendDataQueueItem qItem = new SendDataQueueItem(pipeUid, data, tag, waitForResponse);
            EnqueueSendDataItem(qItem);

            // Only one command is in flight: a new one is just queued while another awaits its
            // reply. The flag is tested under the lock that a finished command opens it with.
            lock (writeDataQueue)
            {
                if (!writeDataInProgress)
                    DoSendData();
            }
        }

        /// <summary>
        /// Runs only under lock(writeDataQueue) and sends the head item without removing it,
        /// leaving removal to SendResponse; when nothing is queued or the link is down, it just
        /// reopens the queue and the item waits for the next SendData or reply.
        /// </summary>
        private void DoSendData()
        {
            // Lock send queue
            writeDataInProgress = true;

            SendDataQueueItem qItem = PeekSendDataItem();
            if (qItem != null && client != null && client.Connected && device.IsConnected())
            {
                try
                {
                    // Start timeout timer if a response is going to be expected,
                    // otherwise send response with no error
                    if (qItem.WaitForResponse)
                    {
                        var timer = new System.Threading.Timer(TimeoutTimer_Callback);
                        timeoutTimer = timer;
                        timer.Change(Configuration.WAIT_FOR_RESPONSE, -1);
                    }

                    NetworkStream stream = client.GetStream();
                    stream.WriteTimeout = WRITE_TIMEOUT;
                    stream.Write(qItem.Data, 0, qItem.Data.Length);

                    // A command that expects no reply is completed at once with status None, which
                    // dequeues it and sends the next without raising ResponseReceived; consecutive
                    // such commands drain recursively through SendResponse and DoSendData.
                    if (!qItem.WaitForResponse)
                        SendResponse(ResponseStatus.None, null);
                }
                catch (Exception ex)
                {
                    SendResponse(ex);

                    timeoutTimer?.Dispose();
                    timeoutTimer = null;

                    // Open send queue
                    writeDataInProgress = false;
                }
            }
            else
            {
                // Open send queue
                writeDataInProgress = false;
            }
        }

        private void TimeoutTimer_Callback(object state)
        {
            // A reply that already completed this command has cleared or replaced the timer.
            if (Interlocked.CompareExchange(ref timeoutTimer, null, (System.Threading.Timer)state) != state)
                return;
            SendResponse(ResponseStatus.NoResponse, Exceptions.SendDataNoResponseException, null);
        }

        private void SendResponse(Exception e)
        {
            SendResponse(ResponseStatus.Error, e.Message);
        }

        /// <summary>
        /// A reply that finds no timer, because the timeout already completed the command, is
        /// dropped, although the reading loop has already taken it out of respCarry.
        /// </summary>
        private void SendResponse(byte[] data)
        {
            // A reply ends the command only while its timeout has not ended it already.
            if (Interlocked.Exchange(ref timeoutTimer, null) is System.Threading.Timer timer)
            {
                timer.Dispose();
                SendResponse(ResponseStatus.Success, null, data);
            }
        }

        private void SendResponse(ResponseStatus status, string error,
            byte[] data = null)
        {
            // Each completion clears the timer first, then removes the head item; no event is
            // raised for status None or when the queue was empty.
            Interlocked.Exchange(ref timeoutTimer, null)?.Dispose();

            SendDataQueueItem qItem = DequeueSendDataItem();
            if (status != ResponseStatus.None && qItem != null)
            {
                // Send response
                ReaderResponseEventArgs responseEventArgs = new ReaderResponseEventArgs(qItem.PipeUid, status, error,
                    DeviceID.ToString(), qItem.Data, data, qItem.Tag);
                ResponseReceived?.Invoke(null, responseEventArgs);
            }

            // Reopening the queue and sending the next item happen under the lock SendData checks,
            // so a concurrent SendData cannot start a second command in between.
            lock (writeDataQueue)
            {
                // Open send queue
                writeDataInProgress = false;

                // Process pending items in the send queue, if any
                DoSendData();
            }
        }

        private void EnqueueSendDataItem(SendDataQueueItem item)
        {
            writeDataQueueLock.EnterWriteLock();
            try
            {
                // Add the new item to the queue
                writeDataQueue.Enqueue(item);
            }
            finally
            {
                writeDataQueueLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Peek and Dequeue hand out Clone results rather than the queued instances; the read lock
        /// lets the reading loop and DoSendData peek at the same time.
        /// </summary>
        private SendDataQueueItem PeekSendDataItem()
        {
            writeDataQueueLock.EnterReadLock();
            try
            {
                if (writeDataQueue.Count > 0)
                    return writeDataQueue.Peek().Clone();
                else
                    return null;
            }
            finally
            {
                writeDataQueueLock.ExitReadLock();
            }
        }

        private SendDataQueueItem DequeueSendDataItem()
        {
            writeDataQueueLock.EnterWriteLock();
            try
            {
                if (writeDataQueue.Count > 0)
                    return writeDataQueue.Dequeue().Clone();
                else
                    return null;
            }
            finally
            {
                writeDataQueueLock.ExitWriteLock();
            }
        }

        private void ClearSendDataItemQueue()
        {
            writeDataQueueLock.EnterWriteLock();
            try
            {
                writeDataQueue.Clear();
            }
            finally
            {
                writeDataQueueLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// The queue is cleared before Stop, so commands still waiting never get a
        /// ResponseReceived.
        /// </summary>
        public void Dispose()
        {
            writeDataInProgress = false;
            ClearSendDataItemQueue();
            try { Stop(); }
            catch { }
            eventLog?.Dispose();
        }
    }
}
