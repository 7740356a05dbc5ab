/*
 * Named-pipe transport that talks to the pipe "ALVARIOPipe" on the given server. Each exchange
 * opens a fresh connection and writes one Base64 request line. It then reads until the server
 * closes the pipe and passes the whole text to ReceivedData. While there are DataReceived
 * subscribers, a background thread repeats a service-connect exchange in a loop, and each command
 * runs on its own thread. Open stream readers are tracked under readersLock, so removing the last
 * subscriber or calling Dispose can dispose them and cut short a pending read.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO.Pipes;
using System.IO;
using System.Security.Principal;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Responses;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Resources;

namespace ALVARIO.Reader.Client
{
	internal class ALVARIOReaderClientNP : ALVARIOReaderClientBase
	{
		internal enum PipeServerType
		{
			NAMED_PIPE_SERVER,
			WEB_SOCKET_SERVER
		}

		/// <summary>
		/// Reports WEB_SOCKET_SERVER for any non-empty name other than ".", and NAMED_PIPE_SERVER
		/// otherwise.
		/// </summary>
		public ALVARIOReaderClientNP.PipeServerType ServerType
		{
			get
			{
				if (!String.IsNullOrEmpty(base.serverName) && base.serverName != ".")
					return ALVARIOReaderClientNP.PipeServerType.WEB_SOCKET_SERVER;
				return ALVARIOReaderClientNP.PipeServerType.NAMED_PIPE_SERVER;
			}
		}



		#region Variables

		private Thread readerThread;
		private volatile bool readerThreadRunning = false;
		private const int CONNECTION_TIMEOUT = 5000;

		/// <summary>
		/// Stream readers currently reading a reply, keyed by Guid, so DisposeReaders can close
		/// them from another thread.
		/// </summary>
		IDictionary<Guid, StreamReader> readers = new Dictionary<Guid, StreamReader>();
		ReaderWriterLockSlim readersLock = new ReaderWriterLockSlim();

		private bool disposed = false;
		#endregion

		public ALVARIOReaderClientNP(AppTypes appType = AppTypes.NONE, ClientTypes clientType = ClientTypes.NONE, ReaderTypes readerType = ReaderTypes.NONE, string serverName = ".")
			: base(appType, clientType, readerType, serverName)
		{
		}

		public ALVARIOReaderClientNP(ServiceConnectRequest serviceConnectRequest, string serverName = ".") : base(serviceConnectRequest, serverName)
		{
		}

		protected override void OnDataReceivedHandlersChanged(int countOfListeners)
		{
			if (countOfListeners > 0)
			{
				// The listening loop starts only when both AppType and ClientType are set.
				// Otherwise subscribers receive no data from this client.
				if ((!readerThreadRunning) && (this.connectRequest.AppType != AppTypes.NONE) && (this.connectRequest.ClientType != ClientTypes.NONE))
				{
					StartReadingThread();
				}
			}
			else
			{
				// Clearing the flag ends the loop after its current pass, and disposing the
				// readers cuts short a read that is still waiting.
				readerThreadRunning = false;
				DisposeReaders();
			}
		}

		/// <summary>
		/// Connects within the timeout and closes at once. A timeout or other failure returns false
		/// with the exception message.
		/// </summary>
		public override bool HelloService(out string error, int timeout = 5000)
		{
			try
			{
				NamedPipeClientStream pipeClient = new NamedPipeClientStream(serverName, "ALVARIOPipe", PipeDirection.InOut, PipeOptions.Asynchronous);

				pipeClient.Connect(timeout);
				if (pipeClient.IsConnected)
				{
					pipeClient.Close();
					error = null;
					return true;
				}
				else
				{
					error = Exceptions.PipeNotConnectedException;
					return false;
				}
			}
			catch (Exception ex)
			{
				error = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// ReadToEnd completes only when the server closes the pipe or the reader is disposed, so
		/// each reply is dispatched whole. After Dispose, no new read starts.
		/// </summary>
		private void ReadPipeResponse(NamedPipeClientStream pipeClient)
		{
			if (disposed) return;

			using (StreamReader streamReader = new StreamReader(pipeClient))
			{
				Guid readerUid = AddReader(streamReader);
				var receivedData = streamReader.ReadToEnd();
				ReceivedData(receivedData);
				RemoveReader(readerUid);
			}
		}

		#region Background thread
		private void StartReadingThread()
		{
			readerThread = new Thread(new ThreadStart(ReadingThread));
			readerThread.Priority = ThreadPriority.Normal;
			readerThreadRunning = true;
			readerThread.Start();
		}

		private void ReadingThread()
		{
			// The identity check also ends an older loop once a newer thread has replaced
			// readerThread.
			while (readerThreadRunning && readerThread == Thread.CurrentThread)
			{
				// Any failure in a pass, such as a connect timeout, is swallowed, and the loop
				// connects again.
				try
				{
					NamedPipeClientStream pipeClient = new NamedPipeClientStream(serverName, "ALVARIOPipe", PipeDirection.InOut, PipeOptions.Asynchronous);
					pipeClient.Connect(CONNECTION_TIMEOUT);

					if (pipeClient.IsConnected)
					{
						StreamWriter streamWriter = new StreamWriter(pipeClient);
						// Each pass announces the client with a service-connect request, and the
						// reply stream then carries data for subscribers.
						string reqStr = new ServiceRequest(ServiceRequestTypes.SERVICE_CONNECT_REQUEST, connectRequest.SerializeAsByteArray()).SerializeAsBase64();
						streamWriter.WriteLine(reqStr);
						streamWriter.Flush();

						ReadPipeResponse(pipeClient);
						pipeClient.Close();
					}

					pipeClient.Dispose();
				}
				catch (Exception)
				{
				}
			}
		}
		#endregion


		private Guid AddReader(StreamReader reader)
		{
			Guid uid = Guid.Empty;

			readersLock.EnterUpgradeableReadLock();
			try
			{
				uid = CreateReaderUid_ReqReadLock();

				readersLock.EnterWriteLock();
				try
				{
					readers.Add(uid, reader);
				}
				finally
				{
					readersLock.ExitWriteLock();
				}
			}
			finally
			{
				readersLock.ExitUpgradeableReadLock();
			}

			return uid;
		}

		private void RemoveReader(Guid uid)
		{
			readersLock.EnterWriteLock();
			try
			{
				readers.Remove(uid);
			}
			finally
			{
				readersLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// The caller must hold at least the upgradeable read lock on readersLock, as AddReader
		/// does, so the uniqueness check stays valid until the Add.
		/// </summary>
		private Guid CreateReaderUid_ReqReadLock()
		{
			Guid reaerUid = Guid.Empty;

			reaerUid = Guid.NewGuid();
			while (readers.ContainsKey(reaerUid))
			{
				Thread.Sleep(1);
				reaerUid = Guid.NewGuid();
			}

			return reaerUid;
		}

		private void DisposeReaders()
		{
			readersLock.EnterWriteLock();
			try
			{
				foreach (var reader in this.readers)
				{
					reader.Value?.Dispose();
				}
				readers.Clear();
			}
			finally
			{
				readersLock.ExitWriteLock();
			}
		}



		/// <summary>
		/// Each command gets its own thread and pipe connection, so SendCommand returns at once and
		/// the reply arrives through ReceivedData.
		/// </summary>
		protected override void SendCommand(ServiceCommandRequest serviceCommandRequest)
		{
			var thread = new Thread(SendCommandThread);
			thread.Priority = ThreadPriority.Normal;
			thread.Start(serviceCommandRequest);
		}

		private void SendCommandThread(object serviceCommandRequest)
		{
			var request = ((ServiceCommandRequest)serviceCommandRequest);

			try
			{
				NamedPipeClientStream pipeClient = new NamedPipeClientStream(serverName, "ALVARIOPipe", PipeDirection.InOut, PipeOptions.Asynchronous);

				pipeClient.Connect(CONNECTION_TIMEOUT);
				if (pipeClient.IsConnected)
				{
					StreamWriter streamWriter = new StreamWriter(pipeClient);
					string reqStr = new ServiceRequest(ServiceRequestTypes.COMMAND_REQUEST, request.SerializeAsByteArray()).SerializeAsBase64();
					streamWriter.WriteLine(reqStr);
					streamWriter.Flush();

					ReadPipeResponse(pipeClient);
					pipeClient.Close();
				}
				else
				{
					// When the pipe is not connected, a synthetic error reply with the request's
					// tag goes to CommandResponseReceived, so the caller's callback still fires.
					var ex = new Exception(Exceptions.PipeNotConnectedException);
					byte[] exceptionResp = GetCommandExceptionResponse(request, ex);
					var resp = new ServiceCommandResponse(request.Command, exceptionResp, request.Tag);
					CommandResponseReceived(resp);
				}

				pipeClient.Dispose();
			}
			catch (Exception ex)
			{
				// Thrown failures, such as a connect timeout, are turned into the same kind of
				// tagged error reply.
				byte[] exceptionResp = GetCommandExceptionResponse(request, ex);
				var resp = new ServiceCommandResponse(request.Command, exceptionResp, request.Tag);
				CommandResponseReceived(resp);
			}
		}

		/// <summary>
		/// disposed is set before the loop is stopped and the readers are disposed, so a pass
		/// already underway does not start a new read.
		/// </summary>
		public override void Dispose()
		{
			disposed = true;

			readerThreadRunning = false;

			base.Dispose();
			DisposeReaders();
			eventLog?.Dispose();
		}





	}
}
