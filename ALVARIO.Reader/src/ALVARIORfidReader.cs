/*
 * Two IRDXReader implementations. The first drives a serial-port RFID reader: it opens the port,
 * reopens it on a one-shot status timer, writes queued commands one at a time with an optional
 * reply timeout, and turns incoming bytes into card data or in-field status events. The second
 * polls a smart card reader through SCardLib calls on timers, raising status events when a card
 * arrives or leaves and raising its UID as data. Both answer an IsInField SendData request from
 * their cached card state without device traffic. The serial reader shares the card code for each
 * device ID across all its instances through a static dictionary.
 */
using ALVARIO.Devices;
using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Log;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Interfaces;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Response;
using ALVARIO.Reader.Shared.Resources;
using ALVARIO.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace ALVARIO.Reader
{
	/// <summary>
	/// RFID reader connected through a serial port
	/// </summary>
	internal class ALVARIORfidReader : IRDXReader, IDisposable
	{
		#region Private Members
		private readonly ALVARIOEventLog eventLog;
		private readonly IDeviceBase device;
		IRDXReaderServiceXferLayer readerService;

		/// <summary>
		/// Created lazily in Start and nulled in Dispose; several callbacks test it for null before
		/// use.
		/// </summary>
		private SafeSerialPort serialPort;
		/// <summary>
		/// One-shot timer that is re-armed on every pass, either to recheck an open port or to
		/// retry Start.
		/// </summary>
		private Timer statusTimer;
		/// <summary>
		/// Set only while a command waits for its reply. Whichever of the reply or the timeout
		/// swaps it to null first completes that command.
		/// </summary>
		private Timer timeoutTimer;
		/// <summary>
		/// Debounces DataReceived. Each event restarts it, so the port is read WAIT_BEFORE_READ
		/// after the last event.
		/// </summary>
		private Timer readTimer;
		private Timer checkTimer;
		/// <summary>
		/// Sends the in-field query a second time, CHECK_IN_FIELD_TIMER_CONFIRM after checkTimer. A
		/// T00 reply disposes it.
		/// </summary>
		private Timer checkTimerConfirm;
		/// <summary>
		/// Once set, in-field checks scheduled after a read wait CHECK_IN_FIELD_TIMER instead of
		/// 100 ms.
		/// </summary>
		private bool fieldCheckStarted;
		private readonly SerialPortConfiguration serialPortConfiguration;
		/// <summary>
		/// Accumulates bytes across reads until a frame is complete. Null means nothing is pending.
		/// </summary>
		private byte[] data;
		/// <summary>
		/// True from DoSendData until SendResponse finishes the head item. It is tested and set
		/// under the monitor of writeDataQueue.
		/// </summary>
		private bool writeDataInProgress;
		private bool cardConnected;
		/// <summary>
		/// Set after the first in-field or out-of-field event, so an out-of-field state with no
		/// earlier card is reported only once.
		/// </summary>
		private bool fieldStateReported;

		private bool logOpenFailure = true;
		private Queue<SendDataQueueItem> writeDataQueue = new Queue<SendDataQueueItem>();
		/// <summary>
		/// Guards the queue contents. The monitor on writeDataQueue separately serializes
		/// writeDataInProgress and DoSendData.
		/// </summary>
		private ReaderWriterLockSlim writeDataQueueLock = new ReaderWriterLockSlim();

		private static ReaderWriterLockSlim cardConnectedRfidCodesLock = new ReaderWriterLockSlim();
		/// <summary>
		/// Keyed by DeviceID string and shared by every reader instance in the process. A null
		/// value means the card has left.
		/// </summary>
		private static Dictionary<string, string> cardConnectedRfidCodes = new Dictionary<string, string>();
		#endregion

		#region Public Members

		public DeviceIdentity DeviceID
		{
			get { return device.DeviceID; }
		}

		#endregion

		#region Events

		public event EventHandler<ReaderDataEventArgs> DataReceived;
		public event EventHandler<ReaderResponseEventArgs> ResponseReceived;
		public event EventHandler<ReaderStatusEventArgs> OnStatus;

		#endregion

		#region Public Properties

		public bool IsConnected
		{
			get { return serialPort != null && serialPort.IsOpen; }
		}

		/// <summary>
		/// Set true when opening fails or throws, and false as soon as Open returns.
		/// </summary>
		public bool IsPortOccupied
		{
			get;
			private set;
		}
		#endregion

		#region Constructor

		public ALVARIORfidReader(IDeviceBase device, IRDXReaderServiceXferLayer readerService)
		{
			eventLog = new ALVARIOEventLog();
			this.device = device;
			this.readerService = readerService;
			serialPortConfiguration = new SerialPortConfiguration();
		}

		#endregion

		#region Public Methods
		public void Start()
		{
			if (serialPort == null)
				serialPort = new SafeSerialPort();

			// With the device absent, the port is left alone, and Start runs again from
			// StatusTimer_Callback after STATUS_TIME_RECONNECT.
			if (!device.IsConnected())
			{
				statusTimer = new Timer(StatusTimer_Callback, null, Configuration.STATUS_TIME_RECONNECT, Timeout.Infinite);
				return;
			}

			// Only a closed port is configured, so calling Start on an open port does nothing
			// more.
			if (serialPort != null && !serialPort.IsOpen)
			{
				try
				{
					// The port name is read from the device on each attempt, so a changed name is
					// picked up on the next open.
					serialPortConfiguration.PortName = device.GetPortName();
					serialPort.BaudRate = serialPortConfiguration.BaudRate;
					serialPort.DataBits = serialPortConfiguration.DataBits;
					serialPort.Handshake = serialPortConfiguration.Handshake;
					serialPort.Parity = serialPortConfiguration.Parity;
					serialPort.PortName = serialPortConfiguration.PortName;
					serialPort.StopBits = serialPortConfiguration.StopBits;
					serialPort.Open();
					IsPortOccupied = false;

					if (serialPort.IsOpen)
					{
						serialPort.DiscardInBuffer();
						serialPort.DiscardOutBuffer();
						// Removing the handler before adding it keeps exactly one subscription
						// across repeated Starts.
						serialPort.DataReceived -= SerialPort_DataReceived;
						serialPort.DataReceived += SerialPort_DataReceived;

						logOpenFailure = true;
						statusTimer?.Dispose();
						statusTimer = new Timer(StatusTimer_Callback, null, Configuration.STATUS_TIME_CHECK, Timeout.Infinite);

						// For devices with in-field support, the first query goes out after 100
						// ms.
						if (InFieldSupported())
						{
							fieldCheckStarted = true;
							CheckIsInField(true);
						}
					}
					else
					{
						// Logs the open failure only once until a later successful open sets
						// logOpenFailure again.
						if (logOpenFailure)
						{
							eventLog?.LogEntry("Failed to open serial port (" + serialPortConfiguration.PortName + ").", EventLogEntryType.Error);
							logOpenFailure = false;
						}

						IsPortOccupied = true;
						statusTimer = new Timer(StatusTimer_Callback, null, Configuration.STATUS_TIME_RECONNECT, Timeout.Infinite);
					}
				}
				catch (Exception e)
				{
					if (logOpenFailure)
					{
						eventLog?.LogEntry("Failed to open serial port (" + serialPortConfiguration.PortName + ").\n" + e, EventLogEntryType.Error);
						logOpenFailure = false;
					}
					IsPortOccupied = true;
					statusTimer?.Dispose();
					statusTimer = new Timer(StatusTimer_Callback, null, Configuration.STATUS_TIME_RECONNECT, Timeout.Infinite);
				}
			}
		}

		/// <summary>
		/// Disposing the status timer first ends the cycle that would call Start again. Close
		/// errors are logged, not thrown. The queue and other timers are left to Dispose.
		/// </summary>
		public void Stop()
		{
			statusTimer?.Dispose();
			statusTimer = null;

			if (serialPort != null && serialPort.IsOpen)
			{
				try
				{
					serialPort.Close();
				}
				catch (Exception e)
				{
					eventLog?.LogEntry("Failed to close serial port (" + serialPortConfiguration.PortName + ").\n" + e, EventLogEntryType.Error);
				}
			}
		}

		/// <summary>
		/// Data that parses as a command request is answered here and never written to the port:
		/// IsInField from cached state, anything else as a bad request. Only when building or
		/// answering the request throws does the data reach the write queue.
		/// </summary>
		public void SendData(Guid pipeUid, byte[] data, Guid tag, bool waitForResponse)
		{
			if (data == null)
				return;

			bool handled = false;
			try
			{
				ReaderResponseEventArgs response = null;
				BaseSendDataCommandRequest request = new BaseSendDataCommandRequest(data);
				if (request.Command == SendDataCommands.IsInField)
					response = SendData_IsInField(pipeUid, data, tag);

				if (response == null || response.Status == ResponseStatus.None)
					response = new ReaderResponseEventArgs(pipeUid, ResponseStatus.Error, Exceptions.SendDataBadRequest, DeviceID.ToString(), data, null, tag);

				handled = true;
				ResponseReceived?.Invoke(null, response);
			}
			catch (Exception)
			{
			}

			if (!handled)
			{
				var queueItem = new SendDataQueueItem(pipeUid, data, tag, waitForResponse);
				EnqueueSendDataItem(queueItem);

				// Only one command is on the wire at a time. Later items wait in the queue until
				// SendResponse dequeues the current one and calls DoSendData again, under the same
				// lock as this test of the flag.
				lock (writeDataQueue)
				{
					if (!writeDataInProgress)
						DoSendData();
				}
			}
		}

		/// <summary>
		/// Timers are disposed first so no callback writes to the port. The queue is then cleared,
		/// Stop closes the port, and the port is disposed. The event log goes last because Stop may
		/// log.
		/// </summary>
		public void Dispose()
		{
			checkTimer?.Dispose();
			checkTimer = null;
			checkTimerConfirm?.Dispose();
			checkTimerConfirm = null;
			cardConnected = false;

			timeoutTimer?.Dispose();
			timeoutTimer = null;
			writeDataInProgress = false;
			ClearSendDataItemQueue();

			try
			{
				Stop();
			}
			catch { }

			data = null;
			serialPort?.Dispose();
			serialPort = null;

			eventLog?.Dispose();
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// A null port, as after Dispose, ends the cycle. An open port schedules a recheck after
		/// STATUS_TIME_CHECK. A closed one calls Start, which arms the next timer itself.
		/// </summary>
		private void StatusTimer_Callback(object state)
		{
			if (serialPort != null)
			{
				if (serialPort.IsOpen)
				{
					statusTimer = new Timer(StatusTimer_Callback, null, Configuration.STATUS_TIME_CHECK, Timeout.Infinite);
					return;
				}

				Start();
			}
		}

		/// <summary>
		/// Built from cardConnected and the shared code for this device ID, with no port traffic.
		/// </summary>
		private ReaderResponseEventArgs SendData_IsInField(Guid pipeUid, byte[] data, Guid tag)
		{
			var isInField = new SendDataIsInFieldResponse
			{
				IsInFieldRfid = cardConnected,
				RfidCodeInField = GetCardConnectedRfidCode(DeviceID.ToString())
			};
			byte[] responseData = isInField.SerializeAsByteArray();

			return new ReaderResponseEventArgs(pipeUid, ResponseStatus.Success, null, DeviceID.ToString(), data, responseData, tag);
		}

		/// <summary>
		/// Callers hold the monitor on writeDataQueue. The head item is only peeked, so it stays
		/// queued while its reply is read and is compared against it in ReadTimer_Callback. With an
		/// empty queue or a closed port, the flag is cleared and any item waits for the next
		/// SendData.
		/// </summary>
		private void DoSendData()
		{
			writeDataInProgress = true;

			SendDataQueueItem queueItem = PeekSendDataItem();
			if (queueItem != null && serialPort != null && serialPort.IsOpen)
			{
				try
				{
					if (queueItem.WaitForResponse)
					{
						// The one-argument Timer constructor passes the timer itself as callback
						// state. TimeoutTimer_Callback compares that state with the field to tell
						// a current timeout from a stale one. The timer is armed before Write so
						// that a quick reply finds it to clear.
						var timer = new Timer(TimeoutTimer_Callback);
						timeoutTimer = timer;
						timer.Change(Configuration.WAIT_FOR_RESPONSE, Timeout.Infinite);
					}

					serialPort.Write(queueItem.Data, 0, queueItem.Data.Length);

					// A command needing no reply is completed at once with status None, which
					// dequeues it without raising an event.
					if (!queueItem.WaitForResponse)
						SendResponse(ResponseStatus.None, null, null);
				}
				catch (Exception e)
				{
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
			if (Interlocked.CompareExchange(ref timeoutTimer, null, (Timer)state) != state)
				return;
			// Reports NoResponse for the head item and moves on to the next queued command.
			SendResponse(ResponseStatus.NoResponse, Exceptions.SendDataNoResponseException, null);
		}

		private void SendResponse(Exception e)
		{
			SendResponse(ResponseStatus.Error, e.Message, null);
		}

		private void SendResponse(byte[] data)
		{
			// A reply ends the command only while its timeout has not ended it already.
			if (Interlocked.Exchange(ref timeoutTimer, null) is Timer timer)
			{
				timer.Dispose();
				SendResponse(ResponseStatus.Success, null, data);
			}
		}

		/// <summary>
		/// Completes the head command and then starts the next one. For example, with A (waiting)
		/// and B (not waiting) queued, A's reply raises Success for A, DoSendData writes B, and B
		/// completes at once with no event. DoSendData then finds the queue empty and clears the
		/// flag.
		/// </summary>
		private void SendResponse(ResponseStatus status, string error, byte[] data = null)
		{
			Interlocked.Exchange(ref timeoutTimer, null)?.Dispose();

			SendDataQueueItem queueItem = DequeueSendDataItem();
			if (status != ResponseStatus.None && queueItem != null)
			{
				var response = new ReaderResponseEventArgs(queueItem.PipeUid, status, error, DeviceID.ToString(), queueItem.Data, data, queueItem.Tag);
				ResponseReceived?.Invoke(null, response);
			}

			try
			{
				if (serialPort != null & serialPort.IsOpen)
				{
					// Discarding here keeps leftover bytes of one exchange from joining the next
					// reply.
					serialPort.DiscardInBuffer();
					serialPort.DiscardOutBuffer();
				}
			}
			catch { }

			lock (writeDataQueue)
			{
				writeDataInProgress = false;
				DoSendData();
			}
		}

		/// <summary>
		/// Only records that data arrived. The actual read happens in ReadTimer_Callback once the
		/// port has been quiet for WAIT_BEFORE_READ.
		/// </summary>
		private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			readTimer?.Dispose();
			readTimer = new Timer(ReadTimer_Callback, e, Configuration.WAIT_BEFORE_READ, Timeout.Infinite);
		}

		private void ReadTimer_Callback(object state)
		{
			readTimer?.Dispose();
			readTimer = null;

			if (data == null)
				data = new byte[0];

			bool checkInField = true;
			try
			{
				if (serialPort == null)
					return;

				byte[] buffer = new byte[serialPort.ReadBufferSize];
				// Appends the new bytes to the tail of data. For example, with 3 bytes pending and
				// 5 read, data is resized to 8 and the new bytes are copied from offset 3.
				int bytesRead = serialPort.Read(buffer, 0, buffer.Length);
				Array.Resize(ref data, data.Length + bytesRead);
				Buffer.BlockCopy(buffer, 0, data, data.Length - bytesRead, bytesRead);

				SendDataQueueItem queueItem = PeekSendDataItem();
				if (queueItem == null || !writeDataInProgress)
				{
					// With no command waiting for its reply (none queued, or one left from while the
					// port was closed), a frame is taken as complete once a line feed arrives. Omnikey
					// devices send no line feed, so whatever has arrived is processed straight away.
					if (ByteUtils.IndexOfLF(data) != -1 || device.DeviceType == DeviceTypes.OMNIKEY_5x21)
					{
						data = ByteUtils.TrimAfterLF(data);
						if (device.DeviceType == DeviceTypes.OMNIKEY_5x21)
							data = ByteUtils.ConvertOmnikeyBytes(data);

						serialPort.DiscardInBuffer();
						serialPort.DiscardOutBuffer();

						// CR and LF are stripped. An exact T00 or T01 is handled as a field
						// status, and any other text as a card code.
						string text = Encoding.ASCII.GetString(data).Replace("\r", "").Replace("\n", "");

						if (InFieldSupported() && (text == "T00" || text == "T01"))
						{
							if (text == "T00")
							{
								// With a card present, its cached code is cleared and OutFieldRfid
								// is raised. checkInField false also skips rescheduling the
								// in-field query below.
								if (cardConnected)
								{
									// card has left the field
									cardConnected = false;
									SetCardConnectedRfidCode(DeviceID.ToString(), null);
									checkTimerConfirm?.Dispose();
									checkInField = false;

									OnStatus?.Invoke(null, new ReaderStatusEventArgs(DeviceID, StatusEventTypes.OutFieldRfid));
									fieldStateReported = true;
								}
								else
								{
									checkTimerConfirm?.Dispose();
									checkInField = false;

									if (!fieldStateReported)
									{
										OnStatus?.Invoke(null, new ReaderStatusEventArgs(DeviceID, StatusEventTypes.OutFieldRfid));
										fieldStateReported = true;
									}
								}
							}
							else if (!cardConnected)
							{
								// card is in the field
								if (GetCardConnectedRfidCode(DeviceID.ToString()) != null)
									cardConnected = true;
								else
									SendLastCard();
							}
						}
						else
						{
							// The first card text while no card is connected becomes the cached
							// code and raises InFieldRfid.
							if (InFieldSupported() && !cardConnected)
							{
								SetCardConnectedRfidCode(DeviceID.ToString(), text);
								cardConnected = true;
								OnStatus?.Invoke(null, new ReaderStatusEventArgs(DeviceID, StatusEventTypes.InFieldRfid));
								fieldStateReported = true;
							}

							// Text of four characters or fewer, or all '0', raises no data. For
							// example, "0000000" is dropped and "1A2B3" is raised. The event
							// carries the byte array, not the stripped text.
							if (text.Length > 4 && text.Any(x => x != '0'))
							{
								var args = new ReaderDataEventArgs(DeviceID.ToString(), data, ReaderDataEventArgs.DATA_TYPE_CARD, 0);
								DataReceived?.Invoke(null, args);
							}
						}

						// Resets the buffer so the next frame starts empty. This also allows the
						// in-field check below to be rescheduled.
						data = null;
					}
				}
				else if (ByteUtils.CompareByteArrays(queueItem.Data, data) || ByteUtils.IndexOfLF(data) != -1)
				{
					data = ByteUtils.TrimAfterLF(data);
					SendResponse(data);
					data = null;
				}
			}
			catch (Exception e)
			{
				// The bytes read so far stay in data, so they join the next read, and no in-field
				// check is scheduled after this pass.
				eventLog?.LogEntry("Exception when reading data from serial port.\n" + e, EventLogEntryType.Error);
			}

			if (data == null && InFieldSupported() && checkInField)
			{
				// An immediate 100 ms query happens only when no card is connected and no check
				// has been scheduled before. Otherwise the next query waits CHECK_IN_FIELD_TIMER.
				bool checkImmediately = !cardConnected && !fieldCheckStarted;
				fieldCheckStarted = true;
				CheckIsInField(checkImmediately);
			}
		}

		/// <summary>
		/// Supported for RD3, and for RD5 only when the device name equals DEVICE_NAME_RH5MC. This
		/// gates all in-field handling.
		/// </summary>
		private bool InFieldSupported()
		{
			if (device.DeviceType == DeviceTypes.RD3)
				return true;

			if (device.DeviceType == DeviceTypes.RD5 && device.DeviceName == DeviceRD5.DEVICE_NAME_RH5MC)
				return true;

			return false;
		}

		/// <summary>
		/// With checkImmediately, the query fires at 100 ms and the confirm at 100 +
		/// CHECK_IN_FIELD_TIMER_CONFIRM. Each call replaces both timers, so only the latest
		/// schedule fires.
		/// </summary>
		private void CheckIsInField(bool checkImmediately = false)
		{
			int dueTime = checkImmediately ? 100 : Configuration.CHECK_IN_FIELD_TIMER;
			int confirmDueTime = dueTime + Configuration.CHECK_IN_FIELD_TIMER_CONFIRM;

			checkTimer?.Dispose();
			checkTimer = new Timer(CheckIsInField_Callback, null, dueTime, Timeout.Infinite);

			checkTimerConfirm?.Dispose();
			checkTimerConfirm = new Timer(CheckIsInFieldConfirm_Callback, null, confirmDueTime, Timeout.Infinite);
		}

		private void CheckIsInField_Callback(object state)
		{
			// Writes directly, bypassing the queue and writeDataInProgress. Write errors are
			// ignored.
			if (serialPort != null && serialPort.IsOpen)
			{
				try
				{
					byte[] command = Encoding.ASCII.GetBytes("$FST\r\n");
					serialPort.Write(command, 0, command.Length);
				}
				catch (Exception)
				{
				}
			}
		}

		private void CheckIsInFieldConfirm_Callback(object state)
		{
			CheckIsInField_Callback(state);
		}

		/// <summary>
		/// Like the in-field query, this write goes straight to the port outside the queue, and its
		/// errors are ignored.
		/// </summary>
		private void SendLastCard()
		{
			if (serialPort != null && serialPort.IsOpen)
			{
				try
				{
					byte[] command = Encoding.ASCII.GetBytes("?");
					serialPort.Write(command, 0, command.Length);
				}
				catch (Exception)
				{
				}
			}
		}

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

		/// <summary>
		/// Returns a clone, so callers never hold the instance stored in the queue.
		/// </summary>
		private SendDataQueueItem PeekSendDataItem()
		{
			writeDataQueueLock.EnterReadLock();
			try
			{
				if (writeDataQueue.Count > 0)
					return writeDataQueue.Peek().Clone();
				return null;
			}
			finally
			{
				writeDataQueueLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Also returns a clone, taken under the write lock.
		/// </summary>
		private SendDataQueueItem DequeueSendDataItem()
		{
			writeDataQueueLock.EnterWriteLock();
			try
			{
				if (writeDataQueue.Count > 0)
					return writeDataQueue.Dequeue().Clone();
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
		/// Adds the entry or overwrites it. Null is stored to mark that the card has left.
		/// </summary>
		private void SetCardConnectedRfidCode(string deviceId, string cardCode)
		{
			cardConnectedRfidCodesLock.EnterWriteLock();
			try
			{
				if (cardConnectedRfidCodes.ContainsKey(deviceId))
				{
					cardConnectedRfidCodes[deviceId] = cardCode;
					return;
				}
				cardConnectedRfidCodes.Add(deviceId, cardCode);
			}
			finally
			{
				cardConnectedRfidCodesLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Returns null both when there is no entry and when the entry holds null.
		/// </summary>
		private string GetCardConnectedRfidCode(string deviceId)
		{
			cardConnectedRfidCodesLock.EnterReadLock();
			try
			{
				string cardCode;
				if (cardConnectedRfidCodes.TryGetValue(deviceId, out cardCode))
					return cardCode;
			}
			finally
			{
				cardConnectedRfidCodesLock.ExitReadLock();
			}
			return null;
		}

		#endregion Private Methods
	}

	/// <summary>
	/// MIFARE reader accessed through the smart card subsystem
	/// </summary>
	internal class ALVARIOMifareReader : IRDXReader, IDisposable
	{
		#region Private Members
		private readonly ALVARIOEventLog eventLog;
		private readonly IDeviceBase device;
		IRDXReaderServiceXferLayer readerService;

		private Timer statusTimer;
		private Timer readTimer;
		/// <summary>
		/// Set by Start and cleared by Stop. StatusTimer_Callback re-initializes only while it is
		/// set.
		/// </summary>
		private bool started;
		/// <summary>
		/// True once a context is established and at least one reader name matches the device name.
		/// </summary>
		private bool isConnected;
		private bool cardConnected;
		private IntPtr hContext;
		private IntPtr hCard;
		private int protocol;
		private string cardConnectedMifareCode;
		/// <summary>
		/// Chosen once from readers[deviceIndex]. deviceIndex advances past unknown readers in
		/// connectCard, and both keep their values across reconnects.
		/// </summary>
		private string deviceName;
		private int deviceIndex;
		private List<string> readers;
		/// <summary>
		/// Null until the first card arrival or removal, so each InitializeReader pass reports
		/// OutFieldMifare until then.
		/// </summary>
		private bool? inFieldMifareInitied;

		private static SCardLib.SCARD_IO_REQUEST pioSendRequest;
		private static int Aprotocol;

		/// <summary>
		/// 263-byte buffers used by selectApdu and zeroed by ClearBuffers.
		/// </summary>
		private byte[] sendBuff = new byte[263];
		private byte[] recvBuff = new byte[263];
		/// <summary>
		/// readerLock serializes connecting and disconnecting in InitializeReader. readLock
		/// serializes readCard.
		/// </summary>
		private object readerLock = new object();
		private object readLock = new object();

		private static byte[] CLA_INS_P1_P2 = new byte[] { 0x00, 0xA4, 0x04, 0x00 };
		private static byte[] AID_ANDROID = new byte[] { 0xF0, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06 };
		#endregion

		#region Public Members

		public DeviceIdentity DeviceID
		{
			get { return device.DeviceID; }
		}

		#endregion

		#region Events

		public event EventHandler<ReaderDataEventArgs> DataReceived;
		public event EventHandler<ReaderResponseEventArgs> ResponseReceived;
		public event EventHandler<ReaderStatusEventArgs> OnStatus;

		#endregion

		#region Public Properties

		public bool IsConnected
		{
			get { return isConnected; }
		}

		/// <summary>
		/// Mirrors IsConnected; no port is held open.
		/// </summary>
		public bool IsPortOccupied
		{
			get { return IsConnected; }
		}
		#endregion

		#region Constructor

		public ALVARIOMifareReader(IDeviceBase device, IRDXReaderServiceXferLayer readerService)
		{
			eventLog = new ALVARIOEventLog();
			this.device = device;
			this.readerService = readerService;
		}

		#endregion

		#region Public Methods
		public void Start()
		{
			// Set before InitializeReader so the status timer it arms keeps re-initializing.
			started = true;
			InitializeReader();
		}

		/// <summary>
		/// Copies the APDU from createSelectAidApdu into sendBuff, sends it over hCard, and prints
		/// both directions as hex. recvLength starts at 8, the byte count offered for the reply; on
		/// success it holds the count received, which the loop prints.
		/// </summary>
		public void selectApdu()
		{
			Console.WriteLine("SELECT APDU");
			ClearBuffers();

			byte[] apdu = createSelectAidApdu();
			int sendLength = apdu.Length;
			for (int i = 0; i < sendLength; i++)
				sendBuff[i] = apdu[i];

			string hex = "";
			for (int i = 0; i < apdu.Length; i++)
				hex = hex + " " + string.Format("{0:X2}", sendBuff[i]);
			Console.WriteLine(hex);

			pioSendRequest.dwProtocol = Aprotocol;
			pioSendRequest.cbPciLength = 8;
			int recvLength = 8;

			if (SCardLib.SCardTransmit(hCard, ref pioSendRequest, ref sendBuff[0], sendLength, ref pioSendRequest, ref recvBuff[0], ref recvLength) != 0)
			{
				Console.WriteLine("APDU Error");
				return;
			}

			Console.WriteLine("APDU Sent");
			hex = "";
			for (int i = 0; i < recvLength; i++)
				hex = hex + " " + string.Format("{0:X2}", recvBuff[i]);
			Console.WriteLine("**=" + hex);
		}

		/// <summary>
		/// Each step has its own try, so one failure does not skip the rest. Clearing started and
		/// isConnected makes pending status and read callbacks do nothing.
		/// </summary>
		public void Stop()
		{
			try
			{
				statusTimer?.Dispose();
			}
			catch { }

			try
			{
				readTimer?.Dispose();
			}
			catch { }

			try
			{
				SCardLib.SCardDisconnect(hCard, SCardLib.SCARD_RESET_CARD);
			}
			catch { }

			try
			{
				ReleaseContext();
			}
			catch { }

			started = false;
			isConnected = false;
		}

		/// <summary>
		/// Never writes to the device. Any exception becomes an Error response, so ResponseReceived
		/// is raised once for each non-null request.
		/// </summary>
		public void SendData(Guid pipeUid, byte[] data, Guid tag, bool waitForResponse)
		{
			if (data == null)
				return;

			ReaderResponseEventArgs response = null;
			try
			{
				BaseSendDataCommandRequest request = new BaseSendDataCommandRequest(data);
				if (request.Command == SendDataCommands.IsInField)
					response = SendData_IsInField(pipeUid, data, tag);

				if (response == null || response.Status == ResponseStatus.None)
					response = new ReaderResponseEventArgs(pipeUid, ResponseStatus.Error, Exceptions.SendDataBadRequest, DeviceID.ToString(), data, null, tag);
			}
			catch (Exception e)
			{
				response = new ReaderResponseEventArgs(pipeUid, ResponseStatus.Error, e.Message, DeviceID.ToString(), data, null, tag);
			}

			ResponseReceived?.Invoke(null, response);
		}

		public void Dispose()
		{
			try
			{
				Stop();
			}
			catch { }

			eventLog?.Dispose();
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Connects when the device is present and not yet connected, disconnects when it is gone
		/// while connected, and otherwise changes nothing. The status timer is re-armed after 1000
		/// ms on every pass, so this runs about once a second while started.
		/// </summary>
		private void InitializeReader()
		{
			bool deviceConnected = device.IsConnected();

			lock (readerLock)
			{
				if (!isConnected && deviceConnected)
				{
					int retCode = SCardLib.SCardEstablishContext(SCardLib.SCARD_SCOPE_SYSTEM, 0, 0, ref hContext);
					if (retCode == SCardLib.SCARD_S_SUCCESS)
					{
						// Finding at least one matching reader starts the read polling through
						// readCard. Otherwise the context is released again.
						readers = getReaders(hContext, device.DeviceName);
						if (readers != null && readers.Count > 0)
						{
							eventLog?.WriteEntry("MIFARE Reader connected.");
							isConnected = true;
							readCard();
						}
						else
						{
							eventLog?.WriteEntry("MIFARE Reader failed to detect devices.");
							ReleaseContext();
						}
					}
					else
					{
						eventLog?.WriteEntry(string.Format("MIFARE Reader failed to connect (retcode: {0}).", retCode));
					}
				}
				else if (isConnected && !deviceConnected)
				{
					eventLog?.WriteEntry("MIFARE Reader disconnected.");
					isConnected = false;
					ReleaseContext();
				}
			}

			if (!inFieldMifareInitied.HasValue)
				OnStatus?.Invoke(null, new ReaderStatusEventArgs(DeviceID, StatusEventTypes.OutFieldMifare));

			statusTimer = new Timer(StatusTimer_Callback, null, 1000, Timeout.Infinite);
		}

		/// <summary>
		/// Uses two calls to the smart card API: the first, with a null buffer, gets the size of
		/// the multi-string of names, and the second fills it. Matching ignores case. For example,
		/// "*PICC 0" matches "Desk Reader PICC 0". The result is null on a null name or a failed
		/// call, and empty when nothing matches.
		/// </summary>
		private List<string> getReaders(IntPtr hContext, string devName)
		{
			List<string> result = new List<string>();
			if (devName == null)
				return null;

			int size = 0;
			if (SCardLib.SCardListReaders(hContext, null, null, ref size) != 0)
				return null;

			byte[] buffer = new byte[size];
			if (SCardLib.SCardListReaders(hContext, null, buffer, ref size) != 0)
				return null;

			string[] names = Encoding.UTF8.GetString(buffer).Split('\0');

			// a leading '*' matches every reader whose name ends with the given text
			bool matchEnd = false;
			if (devName.IndexOf('*') == 0)
			{
				matchEnd = true;
				devName = devName.Substring(1, devName.Length - 1);
			}

			string lowerName = devName.ToLower();
			foreach (string name in names)
			{
				if (string.IsNullOrEmpty(name))
					continue;

				if ((!matchEnd && name.ToLower().Equals(lowerName)) || (matchEnd && name.ToLower().EndsWith(lowerName)))
					result.Add(name);
			}

			return result;
		}

		/// <summary>
		/// On a new connection, raises InFieldMifare and, when a UID is read, raises it upper-cased
		/// as ASCII data. When a connect fails after a card was connected, disconnects and raises
		/// OutFieldMifare. Either way, polling continues after READ_TIME.
		/// </summary>
		private void readCard()
		{
			lock (readLock)
			{
				if (connectCard())
				{
					if (!cardConnected)
					{
						cardConnected = true;
						OnStatus?.Invoke(null, new ReaderStatusEventArgs(DeviceID, StatusEventTypes.InFieldMifare));
						inFieldMifareInitied = true;

						string uid = getCardUID();
						if (!string.IsNullOrEmpty(uid))
						{
							cardConnectedMifareCode = uid.ToUpper();
							byte[] codeData = Encoding.ASCII.GetBytes(cardConnectedMifareCode);
							var args = new ReaderDataEventArgs(DeviceID.ToString(), codeData, ReaderDataEventArgs.DATA_TYPE_CARD, 0);
							DataReceived?.Invoke(null, args);
						}
						else
						{
							cardConnectedMifareCode = null;
						}
					}
				}
				else if (cardConnected)
				{
					SCardLib.SCardDisconnect(hCard, 0);
					cardConnected = false;
					cardConnectedMifareCode = null;
					OnStatus?.Invoke(null, new ReaderStatusEventArgs(DeviceID, StatusEventTypes.OutFieldMifare));
					inFieldMifareInitied = false;
				}
			}

			readTimer = new Timer(ReadTimer_Callback, null, Configuration.READ_TIME, Timeout.Infinite);
		}

		/// <summary>
		/// While a card is connected, SCardStatus probes the existing handle; otherwise
		/// SCardConnect opens a new one. For example, with readers ["A","B"] and A unknown, index 1
		/// is tried. If B is unknown too, the index reaches 2, the loop ends and false is returned.
		/// </summary>
		private bool connectCard()
		{
			if (readers == null || readers.Count == 0)
				return false;

			if (deviceName == null)
				deviceName = readers[deviceIndex];

			int readerLength = 0;
			int state = 0;
			byte atr = 0;
			int atrLength = 0;

			int retCode = cardConnected
				? SCardLib.SCardStatus(hCard, deviceName, ref readerLength, ref state, ref protocol, ref atr, ref atrLength)
				: SCardLib.SCardConnect(hContext, deviceName, SCardLib.SCARD_SHARE_SHARED, SCardLib.SCARD_PROTOCOL_T0 | SCardLib.SCARD_PROTOCOL_T1, ref hCard, ref protocol);

			if (retCode != SCardLib.SCARD_S_SUCCESS)
			{
				// try the next matching reader while the current one is unknown
				while (!cardConnected && retCode == (int)SCardRetValue.SCARD_E_UNKNOWN_READER && ++deviceIndex < readers.Count)
				{
					deviceName = readers[deviceIndex];
					retCode = SCardLib.SCardConnect(hContext, deviceName, SCardLib.SCARD_SHARE_SHARED, SCardLib.SCARD_PROTOCOL_T0 | SCardLib.SCARD_PROTOCOL_T1, ref hCard, ref protocol);
				}

				if (retCode != SCardLib.SCARD_S_SUCCESS)
					return false;
			}

			return true;
		}

		private string getCardUID()
		{
			byte[] receive = new byte[256];

			// The request header declares protocol T1, with a length taken from the marshalled
			// struct size.
			SCardLib.SCARD_IO_REQUEST ioRequest = default(SCardLib.SCARD_IO_REQUEST);
			ioRequest.dwProtocol = SCardLib.SCARD_PROTOCOL_T1;
			ioRequest.cbPciLength = Marshal.SizeOf(typeof(SCardLib.SCARD_IO_REQUEST));

			byte[] command = new byte[] { 0xFF, 0xCA, 0x00, 0x00, 0x00 };
			int receiveLength = receive.Length;

			// A reply that does not end in status 90 00 holds no UID.
			if (SCardLib.SCardTransmit(hCard, ref ioRequest, ref command[0], command.Length, ref ioRequest, ref receive[0], ref receiveLength) != 0
				|| receiveLength < 2 || receive[receiveLength - 2] != 0x90 || receive[receiveLength - 1] != 0x00)
				return null;

			// Takes the first 4 bytes of the reply in reverse order as upper-case hex and pads to
			// 16 characters. For example, bytes 01 02 03 04 give "04030201" followed by eight
			// zeros.
			return BitConverter.ToString(receive.Take(4).Reverse().ToArray()).Replace("-", string.Empty).ToLower().PadRight(16, '0');
		}

		/// <summary>
		/// Zeroing the handle makes repeated calls do nothing.
		/// </summary>
		private void ReleaseContext()
		{
			if (hContext != IntPtr.Zero)
			{
				SCardLib.SCardReleaseContext(hContext);
				hContext = IntPtr.Zero;
			}
		}

		private void ClearBuffers()
		{
			for (long i = 0; i <= 262; i++)
			{
				recvBuff[i] = 0;
				sendBuff[i] = 0;
			}
		}

		/// <summary>
		/// Builds the header bytes, one length byte, the AID bytes and a trailing 0: 4 + 1 + 7 + 1
		/// = 13 bytes.
		/// </summary>
		private static byte[] createSelectAidApdu()
		{
			List<byte> apdu = new List<byte>();
			apdu.AddRange(CLA_INS_P1_P2);
			apdu.Add((byte)AID_ANDROID.Length);
			apdu.AddRange(AID_ANDROID);
			apdu.Add(0);
			return apdu.ToArray();
		}

		private void StatusTimer_Callback(object state)
		{
			if (started)
				InitializeReader();
		}

		/// <summary>
		/// The read loop ends once isConnected is false, as after Stop or a device disconnect.
		/// </summary>
		private void ReadTimer_Callback(object state)
		{
			if (isConnected)
				readCard();
		}

		/// <summary>
		/// Answers from the cached connection flag and UID, with no card traffic.
		/// </summary>
		private ReaderResponseEventArgs SendData_IsInField(Guid pipeUid, byte[] data, Guid tag)
		{
			var isInField = new SendDataIsInFieldResponse
			{
				IsInFieldMifare = cardConnected,
				MifareCodeInField = cardConnectedMifareCode
			};
			byte[] responseData = isInField.SerializeAsByteArray();

			return new ReaderResponseEventArgs(pipeUid, ResponseStatus.Success, null, DeviceID.ToString(), data, responseData, tag);
		}

		#endregion Private Methods
	}
}
