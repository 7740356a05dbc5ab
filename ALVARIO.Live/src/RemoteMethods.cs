/*
 * Asks the server for a license for a hardware stamp and description. It pings first, then builds
 * a serialized GetLicense request, broadcasts it on a pool thread and maps the reply to a result.
 */
using ALVARIO.Server.Shared.Requests;
using ALVARIO.Server.Shared.Responses;
using ALVARIO.Server.Shared;
using System;
using System.Threading.Tasks;
using ALVARIO.Server.Shared.Results;

namespace ALVARIO.Live
{
	internal class RemoteMethods : ServerComm
	{
		public RemoteMethods() { }
		public RemoteMethods(string host, int port) : base(host, port) { }

		public async Task<ResultGetLicense> GetLicense(string hardwareStamp, string hardwareInfo)
		{
			// Error code 1 marks a failed ping, returned before any request is built.
			if (!await PingServer())
				return new ResultGetLicense() { Error = Resources.Errors.ServerError, ErrorCode = 1 };

			// The blocking broadcast runs inside Task.Run so the awaiting caller isn't held while
			// waiting for the reply.
			return await Task.Run(() =>
			{
				var requestGetLicense = new RequestGetLicense();
				requestGetLicense.HardwareInfo = hardwareInfo;
				requestGetLicense.HardwareStamp = hardwareStamp;
				var serverRequest = new ServerRequest();
				serverRequest.RequestType = Server.Shared.Enums.ServerRequestTypes.GetLicense;
				serverRequest.Data = requestGetLicense.SerializeAsByteArray();

				byte[] reply = BroadcastServerRequest(serverRequest, 5000);

				// A null reply, unlike a failed ping, yields error code 2.
				if (reply == null)
					return new ResultGetLicense() { Error = Resources.Errors.ServerError, ErrorCode = 2 };

				var responseGetLicense = new ResponseGetLicense(reply);
				return Mapper.Map(responseGetLicense);
			});
		}
	}
}
