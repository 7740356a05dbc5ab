/*
 * Hosts a network request server as a Windows service that answers credential, settings,
 * password-group and license requests from clients. OnStart creates the license checker, listener,
 * discovery server and the two local stores, then Start binds the listener to the configured port.
 * A one-shot timer re-reads that port every two seconds and rebinds when it changes. Each incoming
 * message is handed to the thread pool, parsed, checked against the license, routed by request
 * type to the credential store, the password store or ServerRemoteMethods, and the mapped result
 * goes back to the same client under the request's Uid. OnStop disposes everything OnStart
 * created.
 */
using ALVARIO.CredentialStorage;
using ALVARIO.CredentialStorage.Entities;
using ALVARIO.CredentialStorage.Entities.Enums;
using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.CredentialStorage.Results;
using ALVARIO.License;
using ALVARIO.PasswordStorage;
using ALVARIO.PasswordStorage.Entities;
using ALVARIO.PasswordStorage.Entities.Interfaces;
using ALVARIO.PasswordStorage.Results;
using ALVARIO.Server.Db;
using ALVARIO.Server.Service.Resources;
using ALVARIO.Server.Shared;
using ALVARIO.Server.Shared.Enums;
using ALVARIO.Server.Shared.Requests;
using ALVARIO.Server.Shared.Responses;
using ALVARIO.Server.Shared.Results;
using ALVARIO.Services.Shared;
using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace ALVARIO.Server.Service
{
    /// <summary>
    /// Service whose OnStart and OnStop create and tear down all listeners and stores; every
    /// request handler relies on the fields set in OnStart, so no message can be served before
    /// OnStart has run.
    /// </summary>
    public class ALVARIOServerService : ServiceBase
    {
        /// <summary>
        /// Listener whose ClientMessage callback is the only entry point for requests;
        /// PortTimer_Ended stops it and Start binds it again on a new port.
        /// </summary>
        private ALVARIO.Comm.Server wsServer;
        /// <summary>
        /// Read by GetPort on every timer tick, so a changed port setting takes effect without
        /// restarting the service.
        /// </summary>
        private readonly ServerSetting setting;
        /// <summary>
        /// Started in OnStart and disposed in OnStop; nothing else in this class touches it.
        /// </summary>
        private DiscoveryServer discoveryServer;

        /// <summary>
        /// Port the listener was last bound to, compared by PortTimer_Ended against the freshly
        /// read setting.
        /// </summary>
        private int currentPort;
        /// <summary>
        /// One-shot timer that is replaced on every tick instead of repeating, so a new check is
        /// only scheduled after the previous one has finished.
        /// </summary>
        private Timer portTimer;
        /// <summary>
        /// Delay in milliseconds between the end of one port check and the next.
        /// </summary>
        private const int PORT_TIMER_DELAY = 2000;

        /// <summary>
        /// Queried on every request, so a license that lapses or changes its module list affects
        /// the next request without a restart.
        /// </summary>
        private ILicenseInfo licenseInfo;
        /// <summary>
        /// Created in the constructor together with the settings object, before OnStart runs.
        /// </summary>
        private readonly LoginHistoryDatabase loginLog;

        /// <summary>
        /// Created in OnStart and disposed first in OnStop.
        /// </summary>
        private ImportServiceProvider importServiceProvider;

        /// <summary>
        /// Backs the credential, template and user/machine settings requests.
        /// </summary>
        private CredentialStorage.StorageLocal storage;

        /// <summary>
        /// Backs the password group and entry requests; their user strings pass through
        /// UpdateIgnoredDomainInUser before reaching it.
        /// </summary>
        private PasswordStorage.StorageLocal pstorage;

        /// <summary>
        /// The constructor only sets service flags and creates the settings and login history
        /// objects. The listener, stores and license checker are created later, in OnStart.
        /// </summary>
        public ALVARIOServerService()
        {
            this.InitializeComponent();

            // Only start and stop are supported, so the service controller will not offer pause or
            // continue.
            this.CanPauseAndContinue = false;
            this.CanStop = true;

            this.loginLog = new LoginHistoryDatabase();
            this.setting = new ServerSetting();
        }

        /// <summary>
        /// Runs the same OnStart and OnStop pair the service controller would call, with a key
        /// press in between. This lets the service run from a console; the call blocks until a key
        /// is pressed and then disposes everything.
        /// </summary>
        public void RunAsConsole(string[] args)
        {
            OnStart(args);
            Console.WriteLine("Press any key to exit...");
            Console.ReadKey();
            OnStop();
        }

        protected override void OnStart(string[] args)
        {
            // The license object is built with true. IsLicenseActive is called once here with its
            // result discarded; the real check repeats on every request.
            licenseInfo = new LicenseInfo(true);
            licenseInfo.IsLicenseActive();

            wsServer = new ALVARIO.Comm.Server();
            // The handler is attached before Start binds the listener, so every message that
            // arrives is routed to ClientMessageWS.
            wsServer.ClientMessage = ClientMessageWS;

            discoveryServer = new DiscoveryServer();
            discoveryServer.Start();

            importServiceProvider = new ImportServiceProvider();

            // Both stores exist before Start is called, because a request can reach the handlers
            // as soon as the listener is bound.
            storage = new CredentialStorage.StorageLocal();

            pstorage = new PasswordStorage.StorageLocal();

            // Binding is the last step of OnStart, after every object the handlers use has been
            // created.
            Start();
        }

        /// <summary>
        /// Binds the listener on all interfaces at the port from GetPort, records that port and
        /// arms the first one-shot check. PortTimer_Ended calls it again after stopping the
        /// listener, which rebinds and re-arms in one step.
        /// </summary>
        private void Start()
        {
            System.Net.IPAddress ipAddress = System.Net.IPAddress.Any;
            var port = GetPort();
            wsServer.Start(ipAddress, port);
            Console.WriteLine($"Server listening on port {port}.");
            currentPort = port;
            // A period of -1 is Timeout.Infinite, so the timer fires once after 2000 ms;
            // PortTimer_Ended creates the next one.
            portTimer = new Timer(PortTimer_Ended, this, PORT_TIMER_DELAY, -1);
        }

        /// <summary>
        /// Runs on a thread-pool thread. It disposes the timer that just fired and re-reads the
        /// port. If the port changed, it stops the listener and lets Start bind it and arm a new
        /// timer; otherwise it arms the next check. For example, with currentPort 8080 and the
        /// setting changed to 9090, the listener stops, Start binds 9090 and currentPort becomes
        /// 9090.
        /// </summary>
        private void PortTimer_Ended(object state)
        {
            portTimer?.Dispose();
            if (GetPort() != currentPort)
            {
                wsServer.Stop();
                Start();
                // Returning here keeps a second timer from being created, since Start has already
                // armed one.
                return;
            }
            portTimer = new Timer(PortTimer_Ended, this, PORT_TIMER_DELAY, -1);
        }

        /// <summary>
        /// Returns the stored port when the setting parses as an integer and the shared default
        /// otherwise. For example, "9090" gives 9090, while an empty, null or non-numeric setting
        /// gives DEFAULT_SERVER_PORT.
        /// </summary>
        private int GetPort()
        {
            if (int.TryParse(setting.GetServerPort(), out int res))
            {
                return res;
            }
            return ALVARIO.Server.Shared.Configuration.DEFAULT_SERVER_PORT;
        }

        /// <summary>
        /// When the ignore-domain setting is on, overwrites the identity's Domain in place with "*"
        /// before the identity reaches storage. A new ServerSetting is read on each call, so
        /// toggling the setting affects the next request.
        /// </summary>
        private void UpdateIgnoredDomain(IRDXCredentialIdentity identity)
        {
            if (new ServerSetting().GetServerIgnoreDomain())
            {
                identity.Domain = "*";
            }
        }

        private string UpdateIgnoredDomainInUser(string user)
        {
            if (new ServerSetting().GetServerIgnoreDomain())
            {
                var temp = user.Split(new[] { '\\' });
                temp[0] = "*";
                return string.Join("\\", temp);
            }
            return user;
        }

        /// <summary>
        /// Returns at once and processes the message on the thread pool. Several messages, even
        /// from one client, can therefore run concurrently and finish in any order; the client
        /// pairs replies with requests by the request Uid.
        /// </summary>
        private void ClientMessageWS(Guid clientUid, string message)
        {
            Task.Run(() =>
            {
                ProcessClientMessageWS(clientUid, message);
            });
        }

        /// <summary>
        /// Parses the envelope and switches on RequestType. Each case first checks the license,
        /// then parses its typed request from request.Data, calls the matching store or remote
        /// method, maps the result and serializes it to bytes. The bytes are then wrapped with the
        /// request Uid, encoded as base64 and sent to the client that sent the message. Any
        /// exception is logged and no reply is sent.
        /// </summary>
        private void ProcessClientMessageWS(Guid clientUid, string message)
        {
            try
            {
                // A message that cannot be parsed throws here and is handled by the catch block
                // below.
                var request = new ServerRequest(message);

                byte[] response = null;
                string base64 = null;

                // A RequestType with no case leaves response null, so nothing is sent back.
                switch (request.RequestType)
                {
                    case ServerRequestTypes.GetById:
                        // The license gate needs an active license whose module list contains
                        // "Server". When it fails, a typed result carrying LicenseError is still
                        // serialized and sent, so the client receives an error result of the
                        // expected shape.
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultGetById() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestGetById = new RequestGetById(request.Data);
                            // Task.Run(...).Result blocks this worker thread until the async store
                            // call completes. A failure surfaces as an AggregateException, which
                            // the catch block below logs.
                            response = Mapper.Map(Task.Run(async () =>
                            {
                                return await storage.GetByIdAsync(requestGetById.Id, EntityTypes.Remote, false,
                                    requestGetById.LoginRequest,
                                    requestGetById.HostName,
                                    requestGetById.CredentialType != 0 ? (CredentialTypes?)requestGetById.CredentialType : null);
                            }).Result).SerializeAsByteArray();
                        }
                        break;
                    case ServerRequestTypes.GetByIds:
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultGetById() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestGetByIds = new RequestGetByIds(request.Data);
                            // The id list is passed to the store as received, always with
                            // EntityTypes.Remote like the other credential calls.
                            response = Mapper.Map(Task.Run(async () =>
                            {
                                return await storage.GetByIdsAsync(requestGetByIds.Ids, EntityTypes.Remote);
                            }).Result).SerializeAsByteArray();
                        }
                        break;
                    case ServerRequestTypes.GetByIdentity:
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultGetByIdentity() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestGetByIdentity = new RequestGetByIdentity(request.Data);
                            // The domain is rewritten before the lookup, so with the setting on,
                            // reads use "*" as the domain, the same value Save and SaveCredentials
                            // write.
                            UpdateIgnoredDomain(requestGetByIdentity.CredentialIdentity);
                            response = Mapper.Map(Task.Run(async () =>
                            {
                                return await storage.GetByIdentityAsync(requestGetByIdentity.CredentialIdentity,
                                    requestGetByIdentity.Password, requestGetByIdentity.DeleteInvalidated, EntityTypes.Remote);
                            }).Result).SerializeAsByteArray();
                        }
                        break;
                    case ServerRequestTypes.GetByStamp:
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultGetByStamp() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestGetByStamp = new RequestGetByStamp(request.Data);
                            // Same domain rewrite as GetByIdentity, applied before the timestamp
                            // lookup.
                            UpdateIgnoredDomain(requestGetByStamp.CredentialIdentity);
                            response = Mapper.Map(Task.Run(async () =>
                            {
                                return await storage.GetByStampAsync(requestGetByStamp.CredentialIdentity,
                                    requestGetByStamp.Password, requestGetByStamp.Timestamp, EntityTypes.Remote);
                            }).Result).SerializeAsByteArray();
                        }
                        break;
                    case ServerRequestTypes.GetIdByTemplate:
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultGetIdByTemplate() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestGetIdByTemplate = new RequestGetIdByTemplate(request.Data);
                            // The template is passed to the store unchanged.
                            response = Mapper.Map(Task.Run(async () =>
                            {
                                return await storage.GetIdByTemplateAsync(requestGetIdByTemplate.Template, EntityTypes.Remote);
                            }).Result).SerializeAsByteArray();
                        }
                        break;
                    case ServerRequestTypes.Save:
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultSave() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestSave = new RequestSave(request.Data);
                            // Save applies the same rewrite as the reads, so a record stored with
                            // the setting on is found later by a lookup that also has the setting
                            // on.
                            UpdateIgnoredDomain(requestSave.AlvarioCredentials);
                            response = Mapper.Map(Task.Run(async () =>
                            {
                                return await storage.SaveAsync(requestSave.AlvarioCredentials, EntityTypes.Remote);
                            }).Result).SerializeAsByteArray();
                        }
                        break;
                    case ServerRequestTypes.SaveCredentials:
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultSaveCredentials() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestSaveCredentials = new RequestSaveCredentials(request.Data);
                            // Each credential in the batch is rewritten in place before the list
                            // is cast.
                            for (int i = 0; i < requestSaveCredentials.AlvarioCredentials.Count(); i++)
                            {
                                UpdateIgnoredDomain(requestSaveCredentials.AlvarioCredentials[i]);
                            }
                            // The rewritten credentials are cast to IRDXCredentialsBase so
                            // SaveCredentialsAsync receives a list of the base interface.
                            var credentials = requestSaveCredentials.AlvarioCredentials.Select(x => (IRDXCredentialsBase)x).ToList();
                            response = Mapper.Map(Task.Run(async () =>
                            {
                                return await storage.SaveCredentialsAsync(credentials, EntityTypes.Remote);
                            }).Result).SerializeAsByteArray();
                        }
                        break;
                    case ServerRequestTypes.Delete:
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultDelete() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestDelete = new RequestDelete(request.Data);
                            // Deletion is by id only, so no domain rewrite applies.
                            response = Mapper.Map(Task.Run(async () =>
                            {
                                return await storage.DeleteAsync(requestDelete.Id, EntityTypes.Remote);
                            }).Result).SerializeAsByteArray();
                        }
                        break;
                    case ServerRequestTypes.Hello:
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultHello() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestHello = new RequestHello(request.Data);
                            // Hello answers Success = true whenever the license gate passes and
                            // calls no store, so it only tells the client that the server is
                            // reachable and licensed.
                            response = Mapper.Map(new ResultHello() { Success = true }).SerializeAsByteArray();
                        }
                        break;
                    case ServerRequestTypes.GetUserSettings:
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultGetUserSettings() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestGetUserSettings = new RequestGetUserSettings(request.Data);
                            // User settings are keyed by identity, so they get the same domain
                            // rewrite as credential lookups; every settings call passes true as
                            // its last argument.
                            UpdateIgnoredDomain(requestGetUserSettings.CredentialIdentity);
                            response = Mapper.Map(Task.Run(async () =>
                            {
                                return await storage.GetUserSettingsAsync(requestGetUserSettings.CredentialIdentity, true);
                            }).Result).SerializeAsByteArray();
                        }
                        break;
                    case ServerRequestTypes.GetMachineSettings:
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultGetMachineSettings() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestGetMachineSettings = new RequestGetMachineSettings(request.Data);
                            // Machine settings are keyed by machine name, so no domain rewrite is
                            // applied.
                            response = Mapper.Map(Task.Run(async () =>
                            {
                                return await storage.GetMachineSettingsAsync(requestGetMachineSettings.MachineName, true);
                            }).Result).SerializeAsByteArray();
                        }
                        break;
                    case ServerRequestTypes.SaveUserSettings:
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultSaveUserSettings() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestSaveUserSettings = new RequestSaveUserSettings(request.Data);
                            // Saving user settings rewrites the domain just as reading them does,
                            // so both use the same key.
                            UpdateIgnoredDomain(requestSaveUserSettings.CredentialIdentity);
                            response = Mapper.Map(Task.Run(async () =>
                            {
                                return await storage.SaveUserSettingsAsync(requestSaveUserSettings.CredentialIdentity, requestSaveUserSettings.Model, true);
                            }).Result).SerializeAsByteArray();
                        }
                        break;
                    case ServerRequestTypes.SaveMachineSettings:
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultSaveMachineSettings() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestSaveMachineSettings = new RequestSaveMachineSettings(request.Data);
                            response = Mapper.Map(Task.Run(async () =>
                            {
                                return await storage.SaveMachineSettingsAsync(requestSaveMachineSettings.MachineName, requestSaveMachineSettings.Model, true);
                            }).Result).SerializeAsByteArray();
                        }
                        break;
                    case ServerRequestTypes.GetLicense:
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultGetLicense() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestGetLicense = new RequestGetLicense(request.Data);
                            response = Mapper.Map(Task.Run(async () =>
                            {
                                // GetLicense, ImAlive, AddLoginHistory and GetClientUpdate are
                                // handled by ServerRemoteMethods rather than the local stores.
                                return await ServerRemoteMethods.GetLicenseAsync(requestGetLicense);
                            }).Result).SerializeAsByteArray();
                        }
                        break;
                    case ServerRequestTypes.ImAlive:
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultImAlive() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestImAlive = new RequestImAlive(request.Data);
                            response = Mapper.Map(Task.Run(async () =>
                            {
                                // ImAlive also receives this server's own license code from
                                // licenseInfo.
                                return await ServerRemoteMethods.ImAlive(requestImAlive, licenseInfo.GetLicenseCode());
                            }).Result).SerializeAsByteArray();
                        }
                        break;
                    case ServerRequestTypes.AddLoginHistory:
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultAddLoginHistory() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestAddLoginHistory = new RequestAddLoginHistory(request.Data);
                            response = Mapper.Map(Task.Run(async () =>
                            {
                                return await ServerRemoteMethods.AddLoginHistory(requestAddLoginHistory);
                            }).Result).SerializeAsByteArray();
                        }
                        break;
                    case ServerRequestTypes.GetClientUpdate:
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultGetClientUpdate() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestGetClientUpdate = new RequestGetClientUpdate(request.Data);
                            response = Mapper.Map(Task.Run(async () =>
                            {
                                return await ServerRemoteMethods.GetClientUpdate(requestGetClientUpdate);
                            }).Result).SerializeAsByteArray();
                        }
                        break;
                    case ServerRequestTypes.GetEntry:
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultGetEntry() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestGetEntry = new RequestGetEntry(request.Data);

                            // Password-store requests carry the user as one string, so the string
                            // form of the domain rewrite is used and the request's User is
                            // replaced before the call.
                            requestGetEntry.User = UpdateIgnoredDomainInUser(requestGetEntry.User);

                            response = Mapper.Map(Task.Run(async () =>
                            {
                                return await pstorage.GetEntryAsync(
                                    requestGetEntry.User, requestGetEntry.Window, requestGetEntry.GroupType, requestGetEntry.Password);
                            }).Result).SerializeAsByteArray();
                        }
                        break;
                    case ServerRequestTypes.GetGroups:
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultGetGroups() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestGetGroups = new RequestGetGroups(request.Data);

                            // Same user rewrite as GetEntry, done before the groups are read; this
                            // call passes false as its last argument.
                            requestGetGroups.User = UpdateIgnoredDomainInUser(requestGetGroups.User);

                            response = Mapper.Map(Task.Run(async () =>
                            {
                                return await pstorage.GetGroupsAsync(
                                    requestGetGroups.User, requestGetGroups.GroupType, requestGetGroups.Password, false);
                            }).Result).SerializeAsByteArray();
                        }
                        break;
                    case ServerRequestTypes.GetEntries:
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultGetEntries() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestGetEntries = new RequestGetEntries(request.Data);

                            // The rewritten user, group uid, group type and password go to the
                            // password store together.
                            requestGetEntries.User = UpdateIgnoredDomainInUser(requestGetEntries.User);

                            response = Mapper.Map(Task.Run(async () =>
                            {
                                return await pstorage.GetEntriesAsync(
                                    requestGetEntries.User, requestGetEntries.GroupUid, requestGetEntries.GroupType, requestGetEntries.Password);
                            }).Result).SerializeAsByteArray();
                        }
                        break;
                    case ServerRequestTypes.GetEntriesByGroups:
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultGetEntriesByGroups() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestGetEntriesByGroups = new RequestGetEntriesByGroups(request.Data);

                            // The whole list of group uids is passed along with the rewritten
                            // user.
                            requestGetEntriesByGroups.User = UpdateIgnoredDomainInUser(requestGetEntriesByGroups.User);

                            response = Mapper.Map(Task.Run(async () =>
                            {
                                return await pstorage.GetEntriesByGroupsAsync(
                                    requestGetEntriesByGroups.User, requestGetEntriesByGroups.GroupUids, requestGetEntriesByGroups.GroupType, requestGetEntriesByGroups.Password);
                            }).Result).SerializeAsByteArray();
                        }
                        break;
                    case ServerRequestTypes.GetGroupsAndEntries:
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultGetGroupsAndEntries() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestGetGroupsAndEntries = new RequestGetGroupsAndEntries(request.Data);

                            // Groups and entries are fetched together for the rewritten user.
                            requestGetGroupsAndEntries.User = UpdateIgnoredDomainInUser(requestGetGroupsAndEntries.User);

                            response = Mapper.Map(Task.Run(async () =>
                            {
                                return await pstorage.GetGroupsAndEntriesAsync(
                                    requestGetGroupsAndEntries.User, requestGetGroupsAndEntries.GroupType, requestGetGroupsAndEntries.Password);
                            }).Result).SerializeAsByteArray();
                        }
                        break;
                    case ServerRequestTypes.SaveGroup:
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultSaveGroup() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestSaveGroup = new RequestSaveGroup(request.Data);

                            // The group is saved under the rewritten user, so later reads with the
                            // setting on find it.
                            requestSaveGroup.User = UpdateIgnoredDomainInUser(requestSaveGroup.User);

                            response = Mapper.Map(Task.Run(async () =>
                            {
                                return await pstorage.SaveGroupAsync(
                                    requestSaveGroup.User, requestSaveGroup.PasswordGroup, requestSaveGroup.GroupType, requestSaveGroup.Password);
                            }).Result).SerializeAsByteArray();
                        }
                        break;
                    case ServerRequestTypes.SaveEntry:
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultSave() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestSaveEntry = new RequestSaveEntry(request.Data);

                            // The entry is saved into the given group under the rewritten user;
                            // its license-failure reply uses ResultSave.
                            requestSaveEntry.User = UpdateIgnoredDomainInUser(requestSaveEntry.User);

                            response = Mapper.Map(Task.Run(async () =>
                            {
                                return await pstorage.SaveEntryAsync(
                                    requestSaveEntry.User, requestSaveEntry.PasswordEntry, requestSaveEntry.GroupUid, requestSaveEntry.GroupType, requestSaveEntry.Password);
                            }).Result).SerializeAsByteArray();
                        }
                        break;
                    case ServerRequestTypes.SaveGroupsAndEntries:
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultSave() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestSaveGroupsAndEntries = new RequestSaveGroupsAndEntries(request.Data);

                            requestSaveGroupsAndEntries.User = UpdateIgnoredDomainInUser(requestSaveGroupsAndEntries.User);

                            // Null collections stay null. Otherwise each group becomes an
                            // IPasswordGroupModel, and each dictionary value becomes a list of
                            // IPasswordEntryModel, keeping keys and null values. For example, {g1:
                            // [e1, e2], g2: null} becomes {g1: [e1, e2] as IPasswordEntryModel,
                            // g2: null}.
                            var requestSaveGroupsAndEntries_PasswordGroups = requestSaveGroupsAndEntries.PasswordGroups != null ? requestSaveGroupsAndEntries.PasswordGroups.Select(x => (IPasswordGroupModel)x).ToList() : null;
                            var requestSaveGroupsAndEntries_PasswordEntriesByGroups = requestSaveGroupsAndEntries.PasswordEntriesByGroups != null ? requestSaveGroupsAndEntries.PasswordEntriesByGroups.ToDictionary(k => k.Key, v => v.Value == null ? null : v.Value.Select(x => (IPasswordEntryModel)x).ToList()) : null;

                            response = Mapper.Map(Task.Run(async () =>
                            {
                                return await pstorage.SaveGroupsAndEntriesAsync(
                                    requestSaveGroupsAndEntries.User,
                                    requestSaveGroupsAndEntries_PasswordGroups,
                                    requestSaveGroupsAndEntries_PasswordEntriesByGroups,
                                    requestSaveGroupsAndEntries.GroupType,
                                    requestSaveGroupsAndEntries.Password);
                            }).Result).SerializeAsByteArray();
                        }
                        break;
                    case ServerRequestTypes.DeleteGroup:
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultDeleteGroup() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestDeleteGroup = new RequestDeleteGroup(request.Data);

                            // Deletes pass no password, only the rewritten user, uid and group
                            // type.
                            requestDeleteGroup.User = UpdateIgnoredDomainInUser(requestDeleteGroup.User);

                            response = Mapper.Map(Task.Run(async () =>
                            {
                                return await pstorage.DeleteGroupAsync(
                                    requestDeleteGroup.User, requestDeleteGroup.Uid, requestDeleteGroup.GroupType);
                            }).Result).SerializeAsByteArray();
                        }
                        break;
                    case ServerRequestTypes.DeleteEntry:
                        if (!licenseInfo.IsLicenseActive() || !licenseInfo.GetModules().Contains("Server"))
                        {
                            response = Mapper.Map(new ResultDelete() { Error = Resources.Errors.LicenseError }).SerializeAsByteArray();
                        }
                        else
                        {
                            var requestDeleteEntry = new RequestDeleteEntry(request.Data);

                            // An entry delete needs both the entry uid and its group uid under the
                            // rewritten user.
                            requestDeleteEntry.User = UpdateIgnoredDomainInUser(requestDeleteEntry.User);

                            response = Mapper.Map(Task.Run(async () =>
                            {
                                return await pstorage.DeleteEntryAsync(
                                    requestDeleteEntry.User, requestDeleteEntry.Uid, requestDeleteEntry.GroupUid, requestDeleteEntry.GroupType);
                            }).Result).SerializeAsByteArray();
                        }
                        break;
                }
                // Response is null only when no case matched the request type.
                if (response != null)
                {
                    // The request's Uid is echoed in the envelope so the client can match this
                    // reply to its request despite concurrent handling.
                    base64 = new ServerResponse(request.Uid, response).SerializeAsBase64();
                    wsServer.Send(clientUid, base64);
                }
            }
            catch (Exception ex)
            {
                // Failures in parsing, storage, mapping, serialization or sending all end here;
                // they are written to the console and the client gets no reply.
                Console.WriteLine($"Error processing client message: {ex}");
            }
        }

        /// <summary>
        /// Disposes everything OnStart created. The port timer goes before the listener so no
        /// further tick is scheduled once the listener is gone, and the stores go last.
        /// </summary>
        protected override void OnStop()
        {
            importServiceProvider?.Dispose();
            portTimer?.Dispose();
            wsServer.Dispose();
            discoveryServer.Dispose();
            ((IDisposable)licenseInfo).Dispose();
            storage.Dispose();
            pstorage.Dispose();
        }


        /// <summary>
        /// Releases only the component container; the objects created in OnStart are released by
        /// OnStop, not here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Container created in InitializeComponent and released in Dispose when disposing is true.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Creates the component container and sets ServiceName, the name this service is
        /// registered under with the service controller.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }

        #endregion Component Designer generated code
    }
}
