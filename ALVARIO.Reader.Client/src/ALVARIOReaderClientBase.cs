/*
 * Core of the reader service clients. It turns raw text messages from a transport into events and
 * matches command replies to their callers. Subclasses supply the transport through
 * SendCommand(ServiceCommandRequest) and OnDataReceivedHandlersChanged, and pass each message they
 * receive to ReceivedData. The public SendCommand stores its callback under a fresh Guid that
 * travels as the request tag. When a COMMAND_RESPONSE with that tag arrives,
 * CommandResponseReceived removes the entry and invokes the callback once. Sending and receiving
 * threads share the callbacks dictionary, and this class only touches it under callbacksLock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Responses;
using Commands = ALVARIO.Reader.Shared.Enums.Commands;
using ALVARIO.Log;
using System.Runtime.InteropServices;

namespace ALVARIO.Reader.Client
{
	internal abstract class ALVARIOReaderClientBase : IRDXReaderClient
	{
		protected readonly ALVARIOEventLog eventLog;

		protected string serverName;

		private LogonScreenApi logonScreenApi;

		protected readonly ServiceConnectRequest connectRequest = new ServiceConnectRequest();

		/// <summary>
		/// Pending command callbacks keyed by request tag. An entry is removed when its reply
		/// arrives, and all entries are cleared on Dispose. A value is null when the command was
		/// sent without a callback.
		/// </summary>
		protected IDictionary<Guid, Action<byte[]>> callbacks = new Dictionary<Guid, Action<byte[]>>();

		protected ReaderWriterLockSlim callbacksLock = new ReaderWriterLockSlim();



		#region Events

		protected EventHandler<DataEventArgs> dataReceived;
		/// <summary>
		/// Each add or remove recounts the subscribers and reports the count to the subclass, which
		/// starts or stops listening. For example, with two subscribers, removing one reports 1,
		/// and removing the last reports 0.
		/// </summary>
		public event EventHandler<DataEventArgs> DataReceived
		{
			add
			{
				dataReceived += value;
				int listeners = dataReceived == null ? 0 : dataReceived.GetInvocationList().Length;
				OnDataReceivedHandlersChanged(listeners);
			}

			remove
			{
				dataReceived -= value;
				int listeners = dataReceived == null ? 0 : dataReceived.GetInvocationList().Length;
				OnDataReceivedHandlersChanged(listeners);
			}
		}

		public event EventHandler<StatusEventArgs> StatusReceived;
		#endregion

		public ALVARIOReaderClientBase(AppTypes appType = AppTypes.NONE, ClientTypes clientType = ClientTypes.NONE, ReaderTypes readerType = ReaderTypes.NONE, string serverName = ".")
		{
			eventLog = new ALVARIOEventLog();

			connectRequest.ClientType = clientType;
			connectRequest.AppType = appType;
			connectRequest.ReaderType = readerType;
			this.serverName = serverName;
			this.serverName = serverName;

			// The logon screen check is built only for the local name "."; any other server name
			// leaves it null, so the lock check in ReceivedData is skipped.
			if (serverName == ".")
			{
				logonScreenApi = new LogonScreenApi();
			}
		}

		public ALVARIOReaderClientBase(ServiceConnectRequest serviceConnectRequest, string serverName = ".")
		{
			eventLog = new ALVARIOEventLog();

			connectRequest = serviceConnectRequest;
			this.serverName = serverName;

			if (serverName == ".")
			{
				logonScreenApi = new LogonScreenApi();
			}
		}

		/// <summary>
		/// Drops all pending callbacks, so a reply that arrives later finds no entry and invokes
		/// nothing.
		/// </summary>
		public virtual void Dispose()
		{
			ClearCallbacks();
			logonScreenApi?.Dispose();
		}

		[DllImport("user32.dll")]
		public static extern nint GetForegroundWindow();

		protected abstract void OnDataReceivedHandlersChanged(int countOfListeners);

		protected void ReceivedData(string receivedData)
		{
			// A message that arrives while the local workstation is locked is dropped, unless
			// AllowOnLockedWorkstation is true.
			if (!AllowOnLockedWorkstation && logonScreenApi != null && logonScreenApi.IsWorkstationLocked())
			{
				return;
			}

			// Embedded NUL characters are stripped first, and a message that is empty after that
			// is ignored.
			receivedData = receivedData.Replace("\0", "");
			if (!String.IsNullOrEmpty(receivedData))
			{
				var response = new ServiceResponse(receivedData);


				// Response types other than these three are ignored. Events are raised with a null
				// sender.
				switch (response.ResponseType)
				{
					case ServiceResponseTypes.DATA:
						{
							var e = new DataEventArgs(response.Data);
							dataReceived?.Invoke(null, e);
						}
						break;

					case ServiceResponseTypes.COMMAND_RESPONSE:
						{
							var commandResponse = new ServiceCommandResponse(response.Data);
							CommandResponseReceived(commandResponse);
						}
						break;

					case ServiceResponseTypes.STATUS:
						{
							var e = new StatusEventArgs(response.Data);
							StatusReceived?.Invoke(null, e);
						}
						break;
				}
			}
		}




		public void SendCommand(Commands command, byte[] data = null, Action<byte[]> callback = null)
		{
			Guid uid = Guid.Empty;

			// Only one thread can hold the upgradeable read lock at a time, so the collision check
			// and the Add below cannot interleave with another sender doing the same.
			callbacksLock.EnterUpgradeableReadLock();
			try
			{
				// Guid.Empty marks "not yet chosen", and the loop repeats until the new Guid is
				// not already pending.
				while (uid == Guid.Empty)
				{
					uid = Guid.NewGuid();
					if (callbacks.ContainsKey(uid))
					{
						uid = Guid.Empty;
					}
				}

				callbacksLock.EnterWriteLock();
				try
				{
					callbacks.Add(uid, callback);
				}
				finally
				{
					callbacksLock.ExitWriteLock();
				}
			}
			finally
			{
				callbacksLock.ExitUpgradeableReadLock();
			}

			// The chosen Guid becomes the request tag, which the reply carries back to
			// CommandResponseReceived.
			var serviceCommandRequest = new ServiceCommandRequest(connectRequest.AppType, command, data, uid);
			SendCommand(serviceCommandRequest);
		}

		protected abstract void SendCommand(ServiceCommandRequest serviceCommandRequest);

		/// <summary>
		/// Looks up and removes the callback for the reply's tag, so each callback runs at most
		/// once. An unknown or already handled tag does nothing.
		/// </summary>
		protected void CommandResponseReceived(ServiceCommandResponse serviceCommandResponse)
		{
			Guid uid = serviceCommandResponse.Tag;
			Action<byte[]> callback = null;

			callbacksLock.EnterUpgradeableReadLock();
			try
			{
				if (callbacks.TryGetValue(uid, out callback))
				{
					callbacksLock.EnterWriteLock();
					try
					{
						callbacks.Remove(uid);
					}
					finally
					{
						callbacksLock.ExitWriteLock();
					}
				}
			}
			finally
			{
				callbacksLock.ExitUpgradeableReadLock();
			}


			// The callback is invoked after the lock is released, so it can call SendCommand
			// without re-entering callbacksLock.
			if (callback != null)
			{
				callback(serviceCommandResponse.Data);
			}
		}

		private void ClearCallbacks()
		{
			callbacksLock.EnterWriteLock();
			try
			{
				callbacks.Clear();
			}
			finally
			{
				callbacksLock.ExitWriteLock();
			}
		}


		/// <summary>
		/// Builds a serialized error reply shaped like the normal reply for the request's command,
		/// wrapping the exception and the decoded original request, so the caller's callback can
		/// parse it as usual. Commands not listed get a generic CommandExceptionResponse.
		/// </summary>
		protected byte[] GetCommandExceptionResponse(ServiceCommandRequest request, Exception e)
		{
			byte[] result = null;
			switch (request.Command)
			{
				case Commands.GET_DEVICES:
					result = new CommandGetDevicesResponse(e, new CommandGetDevicesRequest(request.Data)).SerializeAsByteArray();
					break;

				case Commands.GET_DEVICES_CONFIG:
					result = new CommandGetDevicesConfigResponse(e, new CommandGetDevicesConfigRequest(request.Data)).SerializeAsByteArray();
					break;

				case Commands.POST_REFRESH_CONFIG:
					result = new CommandRefreshConfigResponse(e, new CommandRefreshConfigRequest(request.Data)).SerializeAsByteArray();
					break;

				case Commands.POST_SEND_DATA:
					result = new CommandSendDataResponse(e, new CommandSendDataRequest(request.Data)).SerializeAsByteArray();
					break;

				case Commands.POST_SET_DEVICES_CONFIG:
					result = new CommandSetDevicesConfigResponse(e, new CommandSetDevicesConfigRequest(request.Data)).SerializeAsByteArray();
					break;

				case Commands.POST_SET_FPTF:
					result = new CommandSetFingerprintTemplateFormatResponse(e, new CommandSetFingerprintTemplateFormatRequest(request.Data)).SerializeAsByteArray();
					break;

				case Commands.GET_FPTF:
					result = new CommandGetFingerprintTemplateFormatResponse(e, new CommandGetFingerprintTemplateFormatRequest(request.Data)).SerializeAsByteArray();
					break;

				case Commands.POST_REFRESH_FPTF:
					result = new CommandRefreshFingerprintTemplateFormatsResponse(e, new CommandRefreshFingerprintTemplateFormatsRequest(request.Data)).SerializeAsByteArray();
					break;

				case Commands.POST_ADD_LISTENER:
					result = new CommandAddListenerResponse(e, new CommandAddListenerRequest(request.Data)).SerializeAsByteArray();
					break;

				case Commands.POST_REMOVE_LISTENER:
					result = new CommandRemoveListenerResponse(e, new CommandRemoveListenerRequest(request.Data)).SerializeAsByteArray();
					break;

				case Commands.POST_ADD_EXTERNAL_DEVICE:
					result = new CommandAddExternalDeviceResponse(e, new CommandAddExternalDeviceRequest(request.Data)).SerializeAsByteArray();
					break;

				case Commands.POST_REMOVE_EXTERNAL_DEVICE:
					result = new CommandRemoveExternalDeviceResponse(e, new CommandRemoveExternalDeviceRequest(request.Data)).SerializeAsByteArray();
					break;

				default:
					result = new CommandExceptionResponse(e).SerializeAsByteArray();
					break;
			}

			return result;
		}


        /// <summary>
        /// ReceivedData checks this on each incoming message. It has no effect when the logon
        /// screen check was not created.
        /// </summary>
        public bool AllowOnLockedWorkstation { get; set; } = false;


        /// <summary>
        /// Probes whether the service is reachable; each transport decides how.
        /// </summary>
        public abstract bool HelloService(out string error, int timeout);
	}
}
