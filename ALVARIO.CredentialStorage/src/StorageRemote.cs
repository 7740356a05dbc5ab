/*
 * Implements IStorage by sending each storage operation to a server through the ServerComm members
 * it inherits. Each remote operation first awaits PingServer and returns a result carrying
 * SERVER_ERROR_PING if that fails. Otherwise, on a thread-pool task, it builds a typed request,
 * serializes it into a ServerRequest tagged with the matching request type, and sends it with
 * BroadcastServerRequest. A null reply becomes SERVER_ERROR_TIMEOUT; any other reply is parsed by
 * the matching Response class and converted by Mapper. A private StorageLocal is used only as a
 * fallback for failed login lookups and as a mirror for bulk credential saves, each controlled by
 * a flag fixed at construction.
 */
namespace ALVARIO.CredentialStorage
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Entities;
    using Entities.Enums;
    using Entities.Interfaces;
    using Interfaces;
    using Resources;
    using Results;
    using ALVARIO.Server.Shared;
    using ALVARIO.Server.Shared.Enums;
    using ALVARIO.Server.Shared.Models;
    using ALVARIO.Server.Shared.Requests;
    using ALVARIO.Server.Shared.Responses;

    internal class StorageRemote : ServerComm, IStorage
    {
        /// <summary>
        /// When true, GetByIdAsync repeats a failed login lookup against storageLocal. It is
        /// readonly, so the choice cannot change after a constructor sets it.
        /// </summary>
        private readonly bool serverAutoSwitch;
        /// <summary>
        /// When true, SaveCredentialsAsync also writes the same credential list to storageLocal
        /// once the server has answered. SaveAsync does not read this flag.
        /// </summary>
        private readonly bool serverAutoSave;
        /// <summary>
        /// Created in both constructors, so it is never null. It is only consulted under the two
        /// flags above.
        /// </summary>
        private readonly StorageLocal storageLocal;

        /// <summary>
        /// Reports Network for every instance, whatever the flags are, even when a lookup was
        /// actually answered by storageLocal.
        /// </summary>
        public StorageTypes StorageType { get => StorageTypes.Network; }

        /// <summary>
        /// Uses the base class's parameterless constructor and reads both flags from a new
        /// StorageConfig instead of taking them as arguments.
        /// </summary>
        public StorageRemote()
        {
            storageLocal = new StorageLocal();
            var storageConfig = new StorageConfig();
            serverAutoSwitch = storageConfig.GetStorageAutoSwitch();
            serverAutoSave = storageConfig.GetStorageAutoSave();
        }

        /// <summary>
        /// Host and port go to the base constructor. Both flags default to false, so a caller
        /// passing only host and port gets no local fallback and no local mirroring.
        /// </summary>
        public StorageRemote(string host, int port, bool autoSwitch = false, bool autoSave = false) : base(host, port)
        {
            storageLocal = new StorageLocal();
            serverAutoSwitch = autoSwitch;
            serverAutoSave = autoSave;
        }

        /// <summary>
        /// Always tries the server first. When switching applies, the local result replaces the
        /// remote one entirely, including its error fields.
        /// </summary>
        public async Task<ResultGetById> GetByIdAsync(string id, bool loginRequest = false, string hostName = null, CredentialTypes? credentialType = null)
        {
            var result = await GetByIdInnerAsync(id, loginRequest, hostName, credentialType);

            // For bool operands `&` evaluates both sides and binds tighter than `&&`, so this
            // reads (failed and loginRequest) and serverAutoSwitch. Example: a remote failure with
            // loginRequest true and serverAutoSwitch true goes to storageLocal. The same failure
            // with loginRequest false is returned as is.
            if (!result.Success & loginRequest && serverAutoSwitch)
            {
                result = await storageLocal.GetByIdAsync(id, loginRequest, hostName, credentialType);
            }

            return result;
        }

        /// <summary>
        /// Holds the remote-only lookup so GetByIdAsync can decide about the fallback afterwards. A
        /// ping failure here also counts as a failed result that can trigger that fallback.
        /// </summary>
        private async Task<ResultGetById> GetByIdInnerAsync(string id, bool loginRequest = false, string hostName = null, CredentialTypes? credentialType = null)
        {
            if (!await PingServer())
            {
                return new ResultGetById { Error = Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_PING };
            }

            return await Task.Run(() =>
            {
                // A null credentialType is sent as 0. Otherwise the enum's integer value is sent,
                // so the request field is never null.
                var requestData = new RequestGetById
                {
                    LoginRequest = loginRequest,
                    HostName = hostName,
                    CredentialType = credentialType != null ? (int)credentialType : 0,
                    Id = id,
                };

                // The request object is serialized to bytes before sending. The server learns
                // which operation is wanted only from RequestType, so the type and the Data
                // payload must match.
                var requestSrv = new ServerRequest { RequestType = ServerRequestTypes.GetById, Data = requestData.SerializeAsByteArray() };

                // BroadcastServerRequest is a synchronous call taking 5000 as its second argument.
                // Running it inside Task.Run keeps the caller's thread free while it waits.
                var responseRaw = BroadcastServerRequest(requestSrv, 5000);
                // Only a null reply is reported as a timeout. A non-null reply is always handed to
                // the response parser, which decides success or failure.
                if (responseRaw == null)
                {
                    return new ResultGetById { Error = Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_TIMEOUT };
                }

                var response = new ResponseGetById(responseRaw);
                return Mapper.Map(response);
            });
        }

        /// <summary>
        /// Sends the whole id list in one request rather than one request per id. There is no local
        /// fallback here, even with auto-switch enabled.
        /// </summary>
        public async Task<ResultGetByIds> GetByIdsAsync(List<string> ids)
        {
            if (!await PingServer())
            {
                return new ResultGetByIds { Error = Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_PING };
            }

            // Uses the same ping, Task.Run, broadcast and map sequence as the other calls, so a
            // ping failure and a timeout produce different error codes.
            return await Task.Run(() =>
            {

                var requestData = new RequestGetByIds
                {
                    Ids = ids
                };

                var requestSrv = new ServerRequest { RequestType = ServerRequestTypes.GetByIds, Data = requestData.SerializeAsByteArray() };

                var responseRaw = BroadcastServerRequest(requestSrv, 5000);
                if (responseRaw == null)
                {
                    return new ResultGetByIds { Error = Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_TIMEOUT };
                }

                var response = new ResponseGetByIds(responseRaw);
                return Mapper.Map(response);
            });
        }

        /// <summary>
        /// Sends the template string unchanged and returns whatever id the server maps back.
        /// Resolution happens entirely on the server.
        /// </summary>
        public async Task<ResultGetIdByTemplate> GetIdByTemplateAsync(string template)
        {
            if (!await PingServer())
            {
                return new ResultGetIdByTemplate { Error = Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_PING };
            }

            return await Task.Run(() =>
            {
                var requestData = new RequestGetIdByTemplate
                {
                    Template = template
                };

                var requestSrv = new ServerRequest { RequestType = ServerRequestTypes.GetIdByTemplate, Data = requestData.SerializeAsByteArray() };

                var responseRaw = BroadcastServerRequest(requestSrv, 5000);
                if (responseRaw == null)
                {
                    return new ResultGetIdByTemplate { Error = Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_TIMEOUT };
                }

                var response = new ResponseGetIdByTemplate(responseRaw);
                return Mapper.Map(response);
            });
        }

        /// <summary>
        /// Saves a single entry on the server only. Unlike SaveCredentialsAsync, this never writes
        /// to storageLocal, even when serverAutoSave is true.
        /// </summary>
        public async Task<ResultSave> SaveAsync(IRDXCredentialsBase alvarioCredentials)
        {
            if (!await PingServer())
            {
                return new ResultSave { Error = Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_PING };
            }

            return await Task.Run(async () =>
            {
                // The incoming credentials are wrapped in ALVARIOCredentialsCompat, which is the
                // type the request carries.
                var requestData = new RequestSave
                {
                    AlvarioCredentials = new ALVARIOCredentialsCompat(alvarioCredentials),
                };

                var requestSrv = new ServerRequest { RequestType = ServerRequestTypes.Save, Data = requestData.SerializeAsByteArray() };

                var responseRaw = BroadcastServerRequest(requestSrv, 5000);
                if (responseRaw == null)
                {
                    return new ResultSave { Error = Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_TIMEOUT };
                }

                return Mapper.Map(new ResponseSave(responseRaw));
            });
        }

        /// <summary>
        /// Sends all entries in a single request, then mirrors them locally when auto-save is
        /// enabled.
        /// </summary>
        public async Task<ResultSaveCredentials> SaveCredentialsAsync(List<IRDXCredentialsBase> credentials)
        {
            if (!await PingServer())
            {
                return new ResultSaveCredentials { Error = Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_PING };
            }

            return await Task.Run(async () =>
            {

                // Select and ToList convert every credential to ALVARIOCredentialsCompat before
                // serialization, so the request holds a concrete list.
                var requestData = new RequestSaveCredentials
                {
                    AlvarioCredentials = credentials.Select(x => new ALVARIOCredentialsCompat(x)).ToList()
                };
                var requestSrv = new ServerRequest { RequestType = ServerRequestTypes.SaveCredentials, Data = requestData.SerializeAsByteArray() };

                var responseRaw = BroadcastServerRequest(requestSrv, 5000);
                if (responseRaw == null)
                {
                    return new ResultSaveCredentials { Error = Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_TIMEOUT };
                }

                // Mirroring runs only after a non-null reply, whether or not that reply reports
                // success. A ping failure or timeout returns before it, so nothing is saved
                // locally then. The local save's own result is not inspected.
                if (serverAutoSave)
                {
                    await storageLocal.SaveCredentialsAsync(credentials);
                }

                // The returned result always comes from the server's response, never from the
                // local save.
                return Mapper.Map(new ResponseSaveCredentials(responseRaw));
            });
        }

        /// <summary>
        /// Removes the entry on the server only. Any copy previously mirrored into storageLocal is
        /// left as it was.
        /// </summary>
        public async Task<ResultDelete> DeleteAsync(string id)
        {
            if (!await PingServer())
            {
                return new ResultDelete { Error = Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_PING };
            }

            return await Task.Run(async () =>
            {
                var requestData = new RequestDelete
                {
                    Id = id,
                };

                var requestSrv = new ServerRequest { RequestType = ServerRequestTypes.Delete, Data = requestData.SerializeAsByteArray() };

                var responseRaw = BroadcastServerRequest(requestSrv, 5000);
                if (responseRaw == null)
                {
                    return new ResultDelete { Error = Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_TIMEOUT };
                }

                return Mapper.Map(new ResponseDelete(responseRaw));
            });
        }

        /// <summary>
        /// The password travels inside the serialized request. Whether invalidated entries are
        /// removed is decided by the server from the DeleteInvalidated flag, which is false by
        /// default.
        /// </summary>
        public async Task<ResultGetByIdentity> GetByIdentityAsync(IRDXCredentialIdentity credentialIdentity, string password, bool deleteInvalidated = false)
        {
            // As in the other calls, the ping runs before any request is built, so an unreachable
            // server never receives the password.
            if (!await PingServer())
            {
                return new ResultGetByIdentity { Error = Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_PING };
            }

            return await Task.Run(() =>
           {
               // The caller's identity is wrapped in ALVARIOCredentialIdentity for serialization.
               // The three inputs are copied into the request as given.
               var requestData = new RequestGetByIdentity
               {
                   CredentialIdentity = new ALVARIOCredentialIdentity(credentialIdentity),
                   Password = password,
                   DeleteInvalidated = deleteInvalidated
               };

               var requestSrv = new ServerRequest { RequestType = ServerRequestTypes.GetByIdentity, Data = requestData.SerializeAsByteArray() };

               var responseRaw = BroadcastServerRequest(requestSrv, 5000);
               if (responseRaw == null)
               {
                   return new ResultGetByIdentity { Error = Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_TIMEOUT };
               }

               var response = new ResponseGetByIdentity(responseRaw);
               return Mapper.Map(response);
           });
        }

        /// <summary>
        /// Sends identity, password and timestamp together. When the caller omits the timestamp, -1
        /// is sent unchanged; this method does no timestamp handling of its own.
        /// </summary>
        public async Task<ResultGetByStamp> GetByStampAsync(IRDXCredentialIdentity credentialIdentity, string password, long timestamp = -1)
        {
            if (!await PingServer())
            {
                return new ResultGetByStamp { Error = Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_PING };
            }

            return await Task.Run(() =>
                {
                    // Same identity wrapping as GetByIdentityAsync, with Timestamp in place of
                    // DeleteInvalidated.
                    var requestData = new RequestGetByStamp
                    {
                        CredentialIdentity = new ALVARIOCredentialIdentity(credentialIdentity),
                        Password = password,
                        Timestamp = timestamp
                    };

                    var requestSrv = new ServerRequest { RequestType = ServerRequestTypes.GetByStamp, Data = requestData.SerializeAsByteArray() };

                    var responseRaw = BroadcastServerRequest(requestSrv, 5000);
                    if (responseRaw == null)
                    {
                        return new ResultGetByStamp { Error = Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_TIMEOUT };
                    }

                    var response = new ResponseGetByStamp(responseRaw);
                    return Mapper.Map(response);
                });
        }

        /// <summary>
        /// Settings are looked up by identity alone, with no password in the request.
        /// </summary>
        public async Task<ResultGetUserSettings> GetUserSettingsAsync(IRDXCredentialIdentity credentialIdentity)
        {
            if (!await PingServer())
            {
                return new ResultGetUserSettings { Error = Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_PING };
            }

            return await Task.Run(() =>
            {
                var requestData = new RequestGetUserSettings
                {
                    CredentialIdentity = new ALVARIOCredentialIdentity(credentialIdentity),
                };

                var requestSrv = new ServerRequest { RequestType = ServerRequestTypes.GetUserSettings, Data = requestData.SerializeAsByteArray() };

                var responseRaw = BroadcastServerRequest(requestSrv, 5000);
                if (responseRaw == null)
                {
                    return new ResultGetUserSettings { Error = Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_TIMEOUT };
                }

                var response = new ResponseGetUserSettings(responseRaw);
                return Mapper.Map(response);
            });
        }

        /// <summary>
        /// Machine settings are keyed only by the machineName string, which is passed through
        /// unchecked.
        /// </summary>
        public async Task<ResultGetMachineSettings> GetMachineSettingsAsync(string machineName)
        {
            if (!await PingServer())
            {
                return new ResultGetMachineSettings { Error = Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_PING };
            }

            return await Task.Run(() =>
            {
                var requestData = new RequestGetMachineSettings
                {
                    MachineName = machineName,
                };

                var requestSrv = new ServerRequest { RequestType = ServerRequestTypes.GetMachineSettings, Data = requestData.SerializeAsByteArray() };

                var responseRaw = BroadcastServerRequest(requestSrv, 5000);
                if (responseRaw == null)
                {
                    return new ResultGetMachineSettings { Error = Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_TIMEOUT };
                }

                var response = new ResponseGetMachineSettings(responseRaw);
                return Mapper.Map(response);
            });
        }

        /// <summary>
        /// Sends the identity together with the whole SettingsUserModel. Settings are written only
        /// on the server, with no local copy.
        /// </summary>
        public async Task<ResultSaveUserSettings> SaveUserSettingsAsync(IRDXCredentialIdentity credentialIdentity, SettingsUserModel model)
        {
            if (!await PingServer())
            {
                return new ResultSaveUserSettings { Error = Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_PING };
            }

            return await Task.Run(() =>
            {
                var requestData = new RequestSaveUserSettings
                {
                    CredentialIdentity = new ALVARIOCredentialIdentity(credentialIdentity),
                    Model = model
                };

                var requestSrv = new ServerRequest { RequestType = ServerRequestTypes.SaveUserSettings, Data = requestData.SerializeAsByteArray() };

                var responseRaw = BroadcastServerRequest(requestSrv, 5000);
                if (responseRaw == null)
                {
                    return new ResultSaveUserSettings { Error = Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_TIMEOUT };
                }

                var response = new ResponseSaveUserSettings(responseRaw);
                return Mapper.Map(response);
            });
        }

        /// <summary>
        /// Mirrors SaveUserSettingsAsync but is keyed by machine name. The model is stored remotely
        /// only, and a failed ping or null reply returns before anything is sent or saved.
        /// </summary>
        public async Task<ResultSaveMachineSettings> SaveMachineSettingsAsync(string machineName, SettingsMachineModel model)
        {
            if (!await PingServer())
            {
                return new ResultSaveMachineSettings { Error = Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_PING };
            }

            return await Task.Run(() =>
            {
                var requestData = new RequestSaveMachineSettings
                {
                    MachineName = machineName,
                    Model = model
                };

                var requestSrv = new ServerRequest { RequestType = ServerRequestTypes.SaveMachineSettings, Data = requestData.SerializeAsByteArray() };

                var responseRaw = BroadcastServerRequest(requestSrv, 5000);
                if (responseRaw == null)
                {
                    return new ResultSaveMachineSettings { Error = Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_TIMEOUT };
                }

                var response = new ResponseSaveMachineSettings(responseRaw);
                return Mapper.Map(response);
            });
        }
    }
}
