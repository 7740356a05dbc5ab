using ALVARIO.Server.Shared;
using ALVARIO.Server.Shared.Enums;
using ALVARIO.Server.Shared.Requests;
using ALVARIO.Server.Shared.Responses;
using ALVARIO.Server.Shared.Results;
using System.Threading.Tasks;


namespace ALVARIO.AutoUpdater
{
	/// <summary>
	/// Class that holds all server side endpoints that the client can call
	/// </summary>
	internal class RemoteMethods : ServerComm
	{
		/// <summary>
		/// Thirty seconds, in milliseconds.
		/// </summary>
		private const int GET_CLIENT_UPDATE_TIMEOUT = 30000;

		/// <summary>
		/// The default constructor that uses the servers configured in the app.config file
		/// </summary>
		public RemoteMethods()
			: base()
		{ }

		/// <summary>
		/// A more specialized constructor where a different ALVARIO Server installation can be used
		/// </summary>
		/// <param name="host">The hostname or IP of the server installation</param>
		/// <param name="port">The port used by the server installation</param>
		public RemoteMethods(string host, int port)
			: base(host, port)
		{ }

		public async Task<ResultGetClientUpdate> GetClientUpdate(string version, bool x64bit, int blockIndex, int blockSize)
		{
			// If the ping fails, no update request is sent.
			if (!await this.PingServer())
				return new ResultGetClientUpdate()
				{
					Error = "Unexpected server error",
					ErrorCode = (int)ResultError.SERVER_ERROR
				};

			// The broadcast call is synchronous, so it runs on the thread pool instead of the
			// caller's thread.
			return await Task.Run(() =>
			{
				RequestGetClientUpdate req = new RequestGetClientUpdate()
				{
					Version = version,
					X64Bit = x64bit,
					BlockIndex = blockIndex,
					BlockSize = blockSize
				};

				var res = base.BroadcastServerRequest(new ServerRequest() { RequestType = ServerRequestTypes.GetClientUpdate, Data = req.SerializeAsByteArray() }, GET_CLIENT_UPDATE_TIMEOUT);

				// A null reply comes back as CLIENT_ERROR, while a failed ping gives SERVER_ERROR
				// with the same message, so callers must tell the two cases apart by ErrorCode.
				if (res == null)
					return new ResultGetClientUpdate()
					{
						Error = "Unexpected server error",
						ErrorCode = (int)ResultError.CLIENT_ERROR
					};

				return Mapper.Map(new ResponseGetClientUpdate(res));
			});
		}

	}
}
