using ALVARIO.CredentialStorage;
using ALVARIO.CredentialStorage.Entities;
using ALVARIO.CredentialStorage.Interfaces;
using ALVARIO.Server.Shared;
using ALVARIO.Server.Shared.Enums;
using ALVARIO.Server.Shared.Requests;
using ALVARIO.Server.Shared.Responses;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using StorageErrors = ALVARIO.CredentialStorage.Resources.Errors;

namespace ALVARIO.Tests.Storage
{
    /// <summary>
    /// The client side of the ALVARIO server (ALVARIO.Server.Shared ServerComm, ALVARIO.CredentialStorage StorageRemote, StorageSync) against the suite's own
    /// encrypted TCP server on 127.0.0.1, whose answers the tests give.
    /// </summary>
    [Collection("storage-registry")]
    public class ServerClientTests
    {
        static ALVARIOCredentialIdentity NewUser() => new ALVARIOCredentialIdentity("CORP", "user" + Guid.NewGuid().ToString("N").Substring(0, 8));

        [Fact]
        public void PingHelloAndARequestWithItsResponse()
        {
            var user = NewUser();
            var card = new ALVARIOCredentialsCard("Badge", "card-42", user, "Secret1");
            using (var server = new LoopbackServer(request =>
            {
                switch (request.RequestType)
                {
                    case ServerRequestTypes.Hello:
                        return new ResponseHello { Success = true }.SerializeAsByteArray();
                    case ServerRequestTypes.GetById:
                        var asked = new RequestGetById(request.Data);
                        return new ResponseGetById
                        {
                            Success = asked.Id == "card-42" && asked.LoginRequest && asked.HostName == "PC1",
                            AlvarioCredentials = new ALVARIOCredentialsCompat(card),
                            SubKey = "0f8fad5b-d9cb-469f-a165-70867728950e"
                        }.SerializeAsByteArray();
                    default:
                        return null;
                }
            }))
            using (var remote = new StorageRemote("127.0.0.1", server.Port))
            {
                Assert.True(remote.PingServer().Result);
                Assert.True(remote.HelloAsync().Result.Success);

                var found = remote.GetByIdAsync("card-42", true, "PC1").Result;
                Assert.True(found.Success);
                Assert.Equal("0f8fad5b-d9cb-469f-a165-70867728950e", found.SubKey);
                Assert.Equal("Badge", found.AlvarioCredentials.Name);
                Assert.Equal(user.User, found.AlvarioCredentials.User);
                Assert.Equal("Secret1", found.AlvarioCredentials.Password);
                Assert.Equal(new[] { "Hello", "GetById" }, server.Requests.Select(x => x.RequestType.ToString()));
            }
        }

        [Fact]
        public void UnreachableServerIsCodeOneAndALoginFallsBackToTheLocalStore()
        {
            var user = NewUser();
            var card = new ALVARIOCredentialsCard("Badge", "card-" + Guid.NewGuid().ToString("N"), user, "Secret1");
            Assert.True(new StorageLocal().SaveAsync(card).Result.Success);

            using (var remote = new StorageRemote("127.0.0.1", LoopbackServer.FreePort(), autoSwitch: true))
            {
                var hello = remote.HelloAsync().Result;
                Assert.Equal(1, hello.ErrorCode);
                var list = remote.GetByIdentityAsync(user, "Secret1").Result;
                Assert.False(list.Success);
                Assert.Equal(1, list.ErrorCode);
                Assert.Equal(StorageErrors.ServerError, list.Error);

                // Only a login lookup switches to the local store.
                Assert.Equal(1, remote.GetByIdAsync(card.Id).Result.ErrorCode);
                var login = remote.GetByIdAsync(card.Id, loginRequest: true).Result;
                Assert.True(login.Success);
                Assert.Equal("Badge", login.AlvarioCredentials.Name);
            }
        }

        [Fact]
        public void ServerThatDoesNotAnswerIsCodeTwo()
        {
            using (var server = new LoopbackServer())
            using (IStorage remote = new StorageRemote("127.0.0.1", server.Port))
            {
                var result = remote.GetByIdsAsync(new List<string> { "card-1" }).Result;
                Assert.False(result.Success);
                Assert.Equal(2, result.ErrorCode);
                Assert.Equal(StorageErrors.ServerError, result.Error);
                Assert.Equal("GetByIds", server.Requests.Single().RequestType.ToString());
            }
        }

        [Fact]
        public void SynchronisesIdentifiersBetweenTheLocalAndTheRemoteStore()
        {
            var user = NewUser();
            var localOnly = new ALVARIOCredentialsCard("Laptop badge", "card-" + Guid.NewGuid().ToString("N"), user, "Secret1");
            var remoteOnly = new ALVARIOCredentialsCard("Office badge", "card-" + Guid.NewGuid().ToString("N"), user, "Secret1")
            {
                Created = DateTime.UtcNow.Ticks
            };
            IStorage local = new StorageLocal();
            Assert.True(local.SaveAsync(localOnly).Result.Success);

            var uploaded = new List<ALVARIOCredentialsCompat>();
            using (var server = new LoopbackServer(request =>
            {
                switch (request.RequestType)
                {
                    case ServerRequestTypes.GetByStamp:
                        return new ResponseGetByStamp
                        {
                            Success = true,
                            Credentials = new List<ALVARIOCredentialsCompat> { new ALVARIOCredentialsCompat(remoteOnly) },
                            Timestamp = DateTime.UtcNow.Ticks
                        }.SerializeAsByteArray();
                    case ServerRequestTypes.SaveCredentials:
                        uploaded.AddRange(new RequestSaveCredentials(request.Data).AlvarioCredentials);
                        return new ResponseSaveCredentials { Success = true }.SerializeAsByteArray();
                    default:
                        return null;
                }
            }))
            using (var remote = new StorageRemote("127.0.0.1", server.Port))
            {
                var settings = new ClientSetting();
                Assert.True(StorageSync.Synchronize(user, "Secret1", settings, local, remote).Result);

                Assert.Equal(new[] { localOnly.Id }, uploaded.Select(x => x.Id));
                Assert.Equal(new[] { "Laptop badge", "Office badge" },
                    local.GetByIdentityAsync(user, "Secret1").Result.Credentials.Select(x => x.Name).OrderBy(x => x));
                Assert.True(settings.GetLastSyncStamp(user) > 0);
            }
        }
    }
}
