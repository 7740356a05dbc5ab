/*
 * Wraps three server calls as async methods over the inherited server connection: license fetch,
 * keep-alive and login-history upload. Each method first pings the server. It then runs a
 * thread-pool task that builds a request object, serializes it to bytes and sends it through
 * BroadcastServerRequest with a request type. The raw response is wrapped in a response model and
 * mapped to a result. Failures detected here come back as result objects with Error set to
 * ServerError.
 */
using ALVARIO.Server.Shared.Resources;
using ALVARIO.Server.Shared;
using ALVARIO.Server.Shared.Enums;
using ALVARIO.Server.Shared.Requests;
using ALVARIO.Server.Shared.Responses;
using ALVARIO.Server.Shared.Results;
using ALVARIO.Services.Shared;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ALVARIO.Reader.Service
{
    class RemoteMethods : ServerComm
    {
        public RemoteMethods() : base() {}

        public RemoteMethods(string host, int port) : base(host, port) {}

        public async Task<ResultGetLicense> GetLicense(string hardwareStamp, string hardwareInfo)
        {
            // A failed ping returns ErrorCode 1 without sending the request, and a null response
            // later yields ErrorCode 2, so callers can tell which stage failed.
            if (!await PingServer())
                return new ResultGetLicense { Error = Errors.ServerError, ErrorCode = 1 };

            // BroadcastServerRequest returns its response directly rather than a task, so it runs
            // inside Task.Run to keep the awaiting caller's thread free.
            var result = await Task.Run(() =>
            {
                var request = new RequestGetLicense
                {
                    HardwareInfo = hardwareInfo,
                    HardwareStamp = hardwareStamp,
                };

                var response = BroadcastServerRequest(new ServerRequest
                {
                    RequestType = ServerRequestTypes.GetLicense,
                    Data = request.SerializeAsByteArray()
                });

                if (response == null)
                    return new ResultGetLicense { Error = Errors.ServerError, ErrorCode = 2 };

                var responseModel = new ResponseGetLicense(response);

                return Mapper.Map(responseModel);
            });

            return result;
        }

        public async Task<ResultImAlive> ImAlive(string hardwareStamp, string hardwareInfo, string licenseCode)
        {
            if (!await PingServer())
                return new ResultImAlive { Error = Errors.ServerError, ErrorCode = 1 };

            var result = await Task.Run(() =>
            {
                // LicenseCode is sent along with both hardware fields, and otherwise the call
                // follows the same ping, send, map path as GetLicense.
                var request = new RequestImAlive
                {
                    HardwareInfo = hardwareInfo,
                    HardwareStamp = hardwareStamp,
                    LicenseCode = licenseCode
                };

                var response = BroadcastServerRequest(new ServerRequest
                {
                    RequestType = ServerRequestTypes.ImAlive,
                    Data = request.SerializeAsByteArray()
                });

                if (response == null)
                    return new ResultImAlive { Error = Errors.ServerError, ErrorCode = 2 };

                var responseModel = new ResponseImAlive(response);

                return Mapper.Map(responseModel);
            });

            return result;
        }


        public async Task<ResultAddLoginHistory> AddLoginHistory(IList<LoginHistoryModel> items)
        {
            // Unlike the other two methods, codes here come from ResultError: SERVER_ERROR when
            // the ping fails and CLIENT_ERROR when the response is null.
            if (!await PingServer())
                return new ResultAddLoginHistory { Error = Errors.ServerError, ErrorCode = (int)ResultError.SERVER_ERROR };

            return await Task.Run(() =>
            {
                // The list is handed over as given and its contents are serialized in the next
                // step.
                var request = new RequestAddLoginHistory { Items = items };

                var response = BroadcastServerRequest(new ServerRequest
                {
                    RequestType = ServerRequestTypes.AddLoginHistory,
                    Data = request.SerializeAsByteArray()
                });

                if (response == null)
                    return new ResultAddLoginHistory { Error = Errors.ServerError, ErrorCode = (int)ResultError.CLIENT_ERROR };

                var responseModel = new ResponseAddLoginHistory(response);

                return Mapper.Map(responseModel);
            });
        }
    }
}
