/*
 * WebSocket transport built on ALVARIO.Comm.Client with automatic reconnect. The constructor
 * connects to the host and port taken from the server name. On each connect or reconnect, the
 * client sends its service-connect request again and re-registers its listener state with the
 * service. Each command is sent from its own thread. Replies come back as ordinary messages
 * through OnMessage and ReceivedData, where the base class matches them to callbacks.
 */
using System;
using System.Threading;
using ALVARIO.Comm;
using ALVARIO.Log;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Resources;

namespace ALVARIO.Reader.Client
{
	internal class ALVARIOReaderClientWS : ALVARIOReaderClientBase
	{
		ALVARIO.Comm.Client wsClient;
		bool disposed = false;

		private const int CONNECTION_TIMEOUT = 5000;

		public ALVARIOReaderClientWS(AppTypes appType = AppTypes.NONE, ClientTypes clientType = ClientTypes.NONE, ReaderTypes readerType = ReaderTypes.NONE, string serverName = ".")
			: base(appType, clientType, readerType, serverName)
		{
			wsClient = new ALVARIO.Comm.Client();
			wsClient.AutoReconnect = true;							// If enabled app will reconnect to last connected server when connection lost
			wsClient.Message = OnMessage;							// Will callback when server send some data

			var serviceConnectRequest = new ServiceRequest(ServiceRequestTypes.SERVICE_CONNECT_REQUEST, connectRequest.SerializeAsByteArray());
			string serviceRequestSerialized = serviceConnectRequest.SerializeAsBase64();

			var serverInfo = serverName.Split(':');
			string ip = serverInfo[0];
			int port = 8080;
			if (serverInfo.Length > 1)
			{
				int portTmp;
				if (Int32.TryParse(serverInfo[1], out portTmp)) port = portTmp;
			}

			// This runs on every connect, including reconnects, so the service learns of this
			// client and its listener state again after a lost connection.
			wsClient.Connected = () =>
			{
				wsClient.Broadcast(serviceRequestSerialized);
				SetListeners();
			};

			wsClient.Connect(ip, port);
		}

		public ALVARIOReaderClientWS(ServiceConnectRequest serviceConnectRequest, string serverName = ".") : base(serviceConnectRequest, serverName)
		{
			wsClient = new ALVARIO.Comm.Client();
			wsClient.AutoReconnect = true;							// If enabled app will reconnect to last connected server when connection lost
			wsClient.Message = OnMessage;							// Will callback when server send some data

			var serviceConnectRequestObj = new ServiceRequest(ServiceRequestTypes.SERVICE_CONNECT_REQUEST, connectRequest.SerializeAsByteArray());
			string serviceRequestSerialized = serviceConnectRequestObj.SerializeAsBase64();

			var serverInfo = serverName.Split(':');
			string ip = serverInfo[0];
			int port = 8080;
			if (serverInfo.Length > 1)
			{
				int portTmp;
				if (Int32.TryParse(serverInfo[1], out portTmp)) port = portTmp;
			}

			wsClient.Connected = () =>
			{
				wsClient.Broadcast(serviceRequestSerialized);
				SetListeners();
			};

			wsClient.Connect(ip, port);
		}

		private void SetListeners()
		{
			int listeners = dataReceived == null ? 0 : dataReceived.GetInvocationList().Length;
			OnDataReceivedHandlersChanged(listeners);
		}

		/// <summary>
		/// Listening here is a registration on the service: POST_ADD_LISTENER while any subscriber
		/// exists and POST_REMOVE_LISTENER when none remain, both sent without a callback.
		/// </summary>
		protected override void OnDataReceivedHandlersChanged(int countOfListeners)
		{
			if (countOfListeners > 0)
			{
				SendCommand(Commands.POST_ADD_LISTENER);
			}
			else
			{
				SendCommand(Commands.POST_REMOVE_LISTENER);
			}
		}

		private void OnMessage(string message)
		{
			if (disposed) return;

			ReceivedData(message);
		}

		/// <summary>
		/// Reports only the current connection state and does not use the timeout.
		/// </summary>
		public override bool HelloService(out string error, int timeout = 5000)
		{
			error = Exceptions.PipeNotConnectedException;
			return wsClient.IsConnected();
		}

		protected override void SendCommand(ServiceCommandRequest serviceCommandRequest)
		{
			var thread = new Thread(SendCommandThread);
			thread.Priority = ThreadPriority.Normal;
			thread.Start(serviceCommandRequest);
		}

		/// <summary>
		/// Polls every millisecond for up to CONNECTION_TIMEOUT (5000 ms) until the socket is
		/// connected, then sends the request once. On success, the reply arrives later through
		/// OnMessage.
		/// </summary>
		private void SendCommandThread(object serviceCommandRequest)
		{
			var request = (ServiceCommandRequest)serviceCommandRequest;

			DateTime connectionMoment = DateTime.UtcNow;
			bool isSocketAvailable = false;
			bool exceededConnectingMoment = false;

			while ((!isSocketAvailable) && (!exceededConnectingMoment))
			{
				if (wsClient.IsConnected())
				{
					string reqStr = new ServiceRequest(ServiceRequestTypes.COMMAND_REQUEST, request.SerializeAsByteArray()).SerializeAsBase64();
					wsClient.Broadcast(reqStr);
					isSocketAvailable = true;
				}
				else
				{
					DateTime exceedingConnectingMoment = connectionMoment.AddMilliseconds(CONNECTION_TIMEOUT);
					if (DateTime.UtcNow > exceedingConnectingMoment)
					{
						exceededConnectingMoment = true;
					}
					else
					{
						System.Threading.Thread.Sleep(1);
					}
				}
			}

			// If the wait runs out, a synthetic error reply with the request's tag completes the
			// caller's callback.
			if (exceededConnectingMoment)
			{
				var ex = new Exception(Exceptions.PipeNotConnectedException);
				byte[] exceptionResp = GetCommandExceptionResponse(request, ex);
				var resp = new ServiceCommandResponse(request.Command, exceptionResp, request.Tag);
				CommandResponseReceived(resp);
			}
		}

		/// <summary>
		/// disposed is set first so that messages arriving during shutdown are ignored. Errors from
		/// closing the socket are swallowed.
		/// </summary>
		public override void Dispose()
		{
			disposed = true;
			try
			{
				wsClient?.Dispose();
			}
			catch { }

			base.Dispose();
		}
	}
}
