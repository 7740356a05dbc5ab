/*
 * Drives a serial-port card reader by opening the port, watching it, and passing commands and
 * replies through a queue. Start opens the port with the configuration and then schedules one-shot
 * status timers. While the port is open they re-check it every 100 ms; otherwise they retry Start
 * every 1000 ms. SendData queues commands and sends one at a time. Each command ends with a reply,
 * a 500 ms timeout, a write error, or at once when no reply is wanted. SendResponse then raises
 * ResponseReceived, dequeues the item and sends the next. Bytes that arrive while no command is
 * pending are raised through DataReceived.
 */
#pragma warning disable IDE0005
using ALVARIO.Devices.Interfaces;
using ALVARIO.Log;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Resources;
using ALVARIO.Reader.Spec;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;




namespace ALVARIO.Reader
{
    internal class ALVARIOCardReader : IRDXReader, IDisposable
    {
        #region private properties

        private readonly ALVARIOEventLog eventLog;

        private readonly IDeviceBase device;
        /// <summary>
        /// Created on the first Start and reused by later restarts; Dispose sets it back to null,
        /// which also ends the status-timer chain.
        /// </summary>
        private SafeSerialPort serialPort;

        /// <summary>
        /// Always created as a one-shot timer; each callback schedules the next one by replacing
        /// this field.
        /// </summary>
        private Timer statusTimer;
        /// <summary>
        /// Holds a timer only while a sent command waits for its reply; whichever of the reply or
        /// the timeout swaps it to null first completes the command.
        /// </summary>
        private Timer timeoutTimer;
        private readonly SerialPortConfiguration serialPortConfiguration;
        /// <summary>
        /// Gathers bytes across several DataReceived events until a message is complete; set to
        /// null between messages.
        /// </summary>
        private byte[] data;

        /// <summary>
        /// True from the start of DoSendData until the command completes; SendData and SendResponse
        /// read and change it under the lock on writeDataQueue.
        /// </summary>
        private bool writeDataInProgress;

        #endregion

        #region public properties

        public Devices.DeviceIdentity DeviceID => device.DeviceID;

        #endregion

        #region events

        public event EventHandler<ReaderDataEventArgs> DataReceived;
        public event EventHandler<ReaderResponseEventArgs> ResponseReceived;
        public event EventHandler OnStarted;
        public event EventHandler OnStopped;

        #endregion

        #region constructors & start & stop & send data



        public bool IsConnected => serialPort != null && serialPort.IsOpen;

        /// <summary>
        /// Set to true after a failed or thrown open and to false after a successful Open call.
        /// </summary>
        public bool IsPortOccupied { get; private set; }

        public ALVARIOCardReader(IDeviceBase device)
        {
            this.eventLog = new ALVARIOEventLog();

            this.device = device;

            this.serialPortConfiguration = new SerialPortConfiguration();
        }

        /// <summary>
        /// Only the first of consecutive open failures is logged; a successful open sets this back
        /// to true, so a later failure is logged again.
        /// </summary>
        private bool logOpenFailure = true;
        public void Start()
        {
            if (serialPort == null)
            {
                serialPort = new SafeSerialPort();
            }

            // we should check if device is connected
            if (!this.device.IsConnected())
            {
                // After 1000 ms StatusTimer_Callback finds the port closed and calls Start again,
                // so this keeps polling until the device reports connected.
                statusTimer = new Timer(StatusTimer_Callback, null, 1000, Timeout.Infinite);
                return;
            }

            if (!this.serialPort.IsOpen)
            {
                try
                {
                    // The port name is asked from the device on each open attempt rather than kept
                    // from an earlier one.
                    serialPortConfiguration.PortName = this.device.GetPortName();

                    serialPort.BaudRate = serialPortConfiguration.BaudRate;
                    serialPort.DataBits = serialPortConfiguration.DataBits;
                    serialPort.Handshake = serialPortConfiguration.Handshake;
                    serialPort.Parity = serialPortConfiguration.Parity;
                    serialPort.PortName = serialPortConfiguration.PortName;
                    serialPort.StopBits = serialPortConfiguration.StopBits;

                    this.serialPort.Open();

                    // OnStarted is raised with a null sender right after Open, before IsOpen is
                    // checked below.
                    this.OnStarted?.Invoke(null, EventArgs.Empty);

                    IsPortOccupied = false;

                    if (serialPort.IsOpen)
                    {
                        this.serialPort.DiscardInBuffer();
                        this.serialPort.DiscardOutBuffer();

                        // Removing before adding keeps repeated Start calls on the reused port
                        // from attaching the handler twice.
                        this.serialPort.DataReceived -= SerialPort_DataReceived;
                        this.serialPort.DataReceived += SerialPort_DataReceived;
                        logOpenFailure = true;
                        // Starts the 100 ms open-port check loop.
                        statusTimer = new Timer(StatusTimer_Callback, null, 100, Timeout.Infinite);
                    }
                    else
                    {
                        // logging
                        if (logOpenFailure)
                        {
                            eventLog?.LogEntry($"Failed to open serial port ({serialPortConfiguration.PortName}).",
                                EventLogEntryType.Error);
                            logOpenFailure = false;
                        }

                        IsPortOccupied = true;

                        // restart reader
                        statusTimer = new Timer(StatusTimer_Callback, null, 1000, Timeout.Infinite);
                    }
                }
                catch (Exception ex)
                {
                    if (logOpenFailure)
                    {
                        eventLog?.LogEntry($"Failed to open serial port ({serialPortConfiguration.PortName}).\n{ex}",
                            EventLogEntryType.Error);
                        logOpenFailure = false;
                    }

                    IsPortOccupied = true;

                    // restart reader
                    statusTimer = new Timer(StatusTimer_Callback, null, 1000, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// If the port is open it reschedules itself in 100 ms. If the port is closed, Start either
        /// reopens it or schedules a 1000 ms retry. A null port (after Dispose) schedules nothing,
        /// so the chain stops.
        /// </summary>
        private void StatusTimer_Callback(object state)
        {
            if (serialPort != null)
            {
                if (serialPort.IsOpen)
                {
                    // re-initialize status timer again
                    statusTimer = new Timer(StatusTimer_Callback, null, 100, Timeout.Infinite);
                }
                else
                {
                    // restart port
                    Start();
                }
            }
        }

        public void Stop()
        {
            // dispose status timer; no more reader connection checking
            statusTimer?.Dispose();
            statusTimer = null;

            if (serialPort != null && serialPort.IsOpen)
            {
                try
                {
                    this.serialPort.Close();

                    this.OnStopped?.Invoke(null, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    eventLog?.LogEntry($"Failed to close serial port ({serialPortConfiguration.PortName}).\n{ex}",
                        EventLogEntryType.Error);
                }
            }
        }

        /// <summary>
        /// Every command is queued first; its completion is reported later through
        /// ResponseReceived, carrying pipeUid and tag back to the caller.
        /// </summary>
        public void SendData(Guid pipeUid, byte[] data, Guid tag, bool waitForResponse)
        {
            var item = new SendDataQueueItem(pipeUid, data, tag, waitForResponse);

            EnqueueSendDataItem(item);

            // Only starts sending when idle; otherwise the item waits until the current command
            // completes and SendResponse sends the next one, under the same lock as this test.
            lock (writeDataQueue)
            {
                if (!writeDataInProgress)
                {
                    DoSendData();
                }
            }
        }

        /// <summary>
        /// Always called while holding the lock on writeDataQueue. The item is only peeked; it
        /// stays at the head of the queue as the command in flight until SendResponse dequeues it.
        /// </summary>
        private void DoSendData()
        {
            writeDataInProgress = true;

            var item = PeekSendDataItem();
            if (item != null && serialPort != null && serialPort.IsOpen)
            {
                try
                {
                    if (item.WaitForResponse)
                    {
                        // A Timer built with only a callback passes itself as the callback state,
                        // which lets TimeoutTimer_Callback recognise whether it is still the
                        // current timer. It is armed before Write, so a fast reply already finds
                        // it in the field.
                        var timer = new Timer(TimeoutTimer_Callback);
                        this.timeoutTimer = timer;
                        timer.Change(500, Timeout.Infinite);
                    }

                    serialPort.Write(item.Data, 0, item.Data.Length);

                    if (!item.WaitForResponse)
                    {
                        // NoResponseRequired makes SendResponse dequeue the item without raising
                        // ResponseReceived and go on to the next command.
                        SendResponse(ResponseStatus.NoResponseRequired, null);
                    }
                }
                catch (Exception e)
                {
                    // A failed write is reported as ResponseStatus.Error with the exception
                    // message.
                    SendResponse(e);

                    timeoutTimer?.Dispose();
                    timeoutTimer = null;
                    writeDataInProgress = false;
                }
            }
            else
            {
                writeDataInProgress = false;
            }
        }

        private void TimeoutTimer_Callback(object state)
        {
            // A reply that already completed this command has cleared or replaced the timer.
            var timer = (Timer)state;
            // The field is cleared only if it still holds this exact timer. Otherwise a reply has
            // already completed the command, or a newer command owns the field.
            if (Interlocked.CompareExchange(ref timeoutTimer, null, timer) != timer)
            {
                return;
            }

            // Reports Exceptions.SendDataNoResponseException as the error text with status
            // Timeout.
            SendResponse(ResponseStatus.Timeout, Exceptions.SendDataNoResponseException);
        }

        private void SendResponse(Exception e)
        {
            SendResponse(ResponseStatus.Error, e.Message);
        }

        /// <summary>
        /// Exchange claims the timeout timer. If it was already null, because the timeout fired or
        /// no reply was wanted, the reply is ignored rather than completing the command twice.
        /// </summary>
        private void SendResponse(byte[] data)
        {
            // A reply ends the command only while its timeout has not ended it already.
            if (Interlocked.Exchange(ref timeoutTimer, null) is Timer timer)
            {
                timer.Dispose();
                SendResponse(ResponseStatus.Success, null, data);
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Shared completion path for all outcomes. It disposes any leftover timeout and removes
        /// the head command. It raises ResponseReceived except for NoResponseRequired, discards
        /// both port buffers, then clears the busy flag and starts the next queued command.
        /// </summary>
        private void SendResponse(ResponseStatus status, string error, byte[] data = null)
        {
            Interlocked.Exchange(ref timeoutTimer, null)?.Dispose();

            var item = DequeueSendDataItem();

            if (status != ResponseStatus.NoResponseRequired && item != null)
            {
                var args = new ReaderResponseEventArgs(item.PipeUid, status, error, DeviceID.ToString(), item.Data, data, item.Tag);

                ResponseReceived?.Invoke(null, args);
            }

            try
            {
                // flush/clear buffers
                if (serialPort != null & serialPort.IsOpen)
                {
                    serialPort.DiscardInBuffer();
                    serialPort.DiscardOutBuffer();
                }
            }
            catch
            {
                // No need to catch this error
            }

            // Monitor locks are re-entrant. When this runs inside DoSendData, already under
            // SendData's lock on the same thread, it re-enters instead of blocking, and chains of
            // no-reply commands send one after another.
            lock (writeDataQueue)
            {
                // switch off
                writeDataInProgress = false;

                // try to send next item
                DoSendData();
            }
        }

        /// <summary>
        /// SerialPort raises this on a thread separate from the callers of SendData.
        /// </summary>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (data == null)
            {
                data = new byte[0];
            }

            try
            {
                // The 200 ms pause lets more of the message arrive, so one Read call tends to get
                // more of it.
                System.Threading.Thread.Sleep(200);
                var addData = new byte[serialPort.ReadBufferSize];
                int count = serialPort.Read(addData, 0, addData.Length);

                // Appends the new bytes. For example, with 3 bytes held and count 5, data grows to
                // 8 and the new bytes are copied from offset 3.
                Array.Resize(ref data, data.Length + count);

                Buffer.BlockCopy(addData, 0, data, data.Length - count, count);

                var item = PeekSendDataItem();
                // With no queued command, or none in flight, the bytes are treated as unsolicited
                // reader output such as a scanned card.
                if (item == null || !writeDataInProgress)
                {
                    // command was not sent; probably unsolicited response from the reader - card scanned!

                    // check if we have complete response
                    if (ByteUtils.IndexOfLF(data) != -1 || device.DeviceType == Devices.Enums.DeviceTypes.OmnikeyCardReaders)
                    {
                        data = ByteUtils.TrimAfterLF(data);

                        if (device.DeviceType == Devices.Enums.DeviceTypes.OmnikeyCardReaders)
                        {
                            data = ByteUtils.ConvertOmnikeyBytes(data);
                        }

                        serialPort.DiscardInBuffer();
                        serialPort.DiscardOutBuffer();

                        var args = new ReaderDataEventArgs(DeviceID.ToString(), data);

                        DataReceived?.Invoke(null, args);

                        // set null; we want to parse for another incoming data
                        data = null;
                    }
                }
                else
                {
                    // A reply is complete when CompareByteArrays matches it against the sent
                    // command bytes or when it contains a line feed.
                    if (ByteUtils.CompareByteArrays(item.Data, data) || ByteUtils.IndexOfLF(data) != -1)
                    {
                        // we have full response; send it back
                        data = ByteUtils.TrimAfterLF(data);

                        SendResponse(data);
                        data = null;
                    }
                }
            }
            catch (Exception ex)
            {
                eventLog?.LogEntry($"Exception when reading data from serial port.\n{ex}",
                    EventLogEntryType.Error);
            }
        }

        #endregion

        #region private methods for read & write data queues

        /// <summary>
        /// The head of this queue is the command in flight. The queue object also serves as the
        /// monitor guarding writeDataInProgress.
        /// </summary>
        private readonly Queue<SendDataQueueItem> writeDataQueue = new Queue<SendDataQueueItem>();
        /// <summary>
        /// Guards the queue contents only; the send-or-wait decision uses the separate lock on
        /// writeDataQueue.
        /// </summary>
        private readonly System.Threading.ReaderWriterLockSlim writeDataQueueLock = new System.Threading.ReaderWriterLockSlim();
        private void EnqueueSendDataItem(SendDataQueueItem item)
        {
            writeDataQueueLock.EnterWriteLock();
            try
            {
                writeDataQueue.Enqueue(item);
            }
            finally
            {
                writeDataQueueLock.ExitWriteLock();
            }
        }

        private SendDataQueueItem PeekSendDataItem()
        {
            writeDataQueueLock.EnterReadLock();
            try
            {
                if (writeDataQueue.Count > 0)
                {
                    // Returns Clone of the head item and leaves the queue unchanged.
                    return writeDataQueue.Peek().Clone();
                }
                else
                {
                    return null;
                }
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
                {
                    return writeDataQueue.Dequeue().Clone();
                }
                else
                {
                    return null;
                }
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

        #endregion

        #region IDisposable

        /// <summary>
        /// Clears the pending timeout and the queue before Stop, so no command is left waiting. It
        /// then closes the port (raising OnStopped), disposes the port, and disposes the event log.
        /// </summary>
        public void Dispose()
        {
            this.timeoutTimer?.Dispose();
            this.timeoutTimer = null;
            this.writeDataInProgress = false;

            ClearSendDataItemQueue();

            Stop();

            data = null;

            serialPort?.Dispose();
            serialPort = null;

            this.eventLog?.Dispose();
        }

        #endregion
    }
}
