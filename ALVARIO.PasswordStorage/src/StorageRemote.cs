/*
 * Implements the storage contract by forwarding each operation to a server through the inherited
 * ServerComm connection. Every method awaits PingServer first and, if that fails, returns at once
 * with a SERVER_ERROR_PING result. Otherwise it fills a typed request object and serializes it
 * into the Data of a ServerRequest tagged with the matching request type. It then sends that
 * request with BroadcastServerRequest inside Task.Run. A null reply becomes a SERVER_ERROR_TIMEOUT
 * result, and any other reply is wrapped in the matching typed response and converted by
 * Mapper.Map, so both failure points reach callers as result objects with Error and ErrorCode set.
 */
using ALVARIO.PasswordStorage.Entities;
using ALVARIO.PasswordStorage.Entities.Enums;
using ALVARIO.PasswordStorage.Entities.Interfaces;
using ALVARIO.PasswordStorage.Interfaces;
using ALVARIO.PasswordStorage.Results;
using ALVARIO.Server.Shared;
using ALVARIO.Server.Shared.Enums;
using ALVARIO.Server.Shared.Requests;
using ALVARIO.Server.Shared.Responses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ALVARIO.PasswordStorage
{
	internal class StorageRemote : ServerComm, IStorage
	{
		private StorageLocal storageLocal;
		/// <summary>
		/// Identifies this backend as network storage to code holding only an IStorage.
		/// </summary>
		public StorageTypes StorageType => StorageTypes.Network;
		/// <summary>
		/// Relies on ServerComm's parameterless constructor for the connection target.
		/// </summary>
		public StorageRemote() : base()
		{
			this.storageLocal = new StorageLocal();
		}
		/// <summary>
		/// Passes host and port through to ServerComm's constructor.
		/// </summary>
		public StorageRemote(string host, int port) : base(host, port)
		{
			this.storageLocal = new StorageLocal();
		}
		#region Read
		/// <summary>
		/// Looks up one entry for a target window: the window model, user, group type and password
		/// travel in a RequestGetEntry, and the mapped ResultGetEntry comes back.
		/// </summary>
		public async Task<ResultGetEntry> GetEntryAsync(string user, TargetWindowModel window, GroupTypes groupType, string password)
		{
			// Checks reachability before anything else, so an unreachable server yields a ping
			// error without building or serializing a request; the same guard opens every method
			// here.
			if (!await this.PingServer())
			{
				return new ResultGetEntry() { Error = Resources.Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_PING };
			}

			// Task.Run takes the async lambda and unwraps its inner task, so the awaited value is
			// the ResultGetEntry itself, and the synchronous BroadcastServerRequest call runs on a
			// thread-pool thread instead of the caller's.
			return await Task<ResultGetEntry>.Run(async () =>
			{
				var getRequest = new RequestGetEntry();
				getRequest.GroupType = groupType;
				getRequest.User = user;
				getRequest.Window = window;
				getRequest.Password = password;

				var req = new ServerRequest();
				req.RequestType = ServerRequestTypes.GetEntry;
				// The typed request travels as a byte array inside the generic ServerRequest, and
				// RequestType names which typed request those bytes hold.
				req.Data = getRequest.SerializeAsByteArray();

				var resp = this.BroadcastServerRequest(req);

				// A null reply is reported as SERVER_ERROR_TIMEOUT, distinct from
				// SERVER_ERROR_PING, so ErrorCode shows which of the two steps failed.
				if (resp == null)
				{
					return new ResultGetEntry() { Error = Resources.Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_TIMEOUT };
				}

				// The typed response constructor parses the raw reply, and Mapper.Map turns it
				// into the result type the interface returns.
				var getResponse = new ResponseGetEntry(resp);
				return Mapper.Map(getResponse);
			});
		}

		/// <summary>
		/// Fetches the user's groups of one group type; deleteInvalidated is forwarded unchanged in
		/// the request and defaults to false.
		/// </summary>
		public async Task<ResultGetGroups> GetGroupsAsync(string user, GroupTypes groupType, string password, bool deleteInvalidated = false)
		{
			if (!await this.PingServer())
			{
				return new ResultGetGroups() { Error = Resources.Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_PING };
			}

			return await Task<ResultGetGroups>.Run(async () =>
			{
				var getRequest = new RequestGetGroups();
				getRequest.GroupType = groupType;
				getRequest.User = user;
				getRequest.Password = password;
				getRequest.DeleteInvalidated = deleteInvalidated;

				var req = new ServerRequest();
				req.RequestType = ServerRequestTypes.GetGroups;
				req.Data = getRequest.SerializeAsByteArray();

				var resp = this.BroadcastServerRequest(req);

				if (resp == null)
				{
					return new ResultGetGroups() { Error = Resources.Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_TIMEOUT };
				}

				var getResponse = new ResponseGetGroups(resp);
				return Mapper.Map(getResponse);
			});
		}

		/// <summary>
		/// Fetches the entries of the single group identified by groupUid.
		/// </summary>
		public async Task<ResultGetEntries> GetEntriesAsync(string user, Guid groupUid, GroupTypes groupType, string password)
		{
			if (!await this.PingServer())
			{
				return new ResultGetEntries() { Error = Resources.Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_PING };
			}

			return await Task<ResultGetEntries>.Run(async () =>
			{
				var getRequest = new RequestGetEntries();
				getRequest.GroupType = groupType;
				getRequest.User = user;
				getRequest.GroupUid = groupUid;
				getRequest.Password = password;

				var req = new ServerRequest();
				req.RequestType = ServerRequestTypes.GetEntries;
				req.Data = getRequest.SerializeAsByteArray();

				var resp = this.BroadcastServerRequest(req);

				if (resp == null)
				{
					return new ResultGetEntries() { Error = Resources.Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_TIMEOUT };
				}

				var getResponse = new ResponseGetEntries(resp);
				return Mapper.Map(getResponse);
			});
		}

		/// <summary>
		/// Fetches entries for several groups in one round trip; the groupUids list is placed on
		/// the request as given and serialized with it.
		/// </summary>
		public async Task<ResultGetEntriesByGroups> GetEntriesByGroupsAsync(string user, List<Guid> groupUids, GroupTypes groupType, string password)
		{
			if (!await this.PingServer())
			{
				return new ResultGetEntriesByGroups() { Error = Resources.Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_PING };
			}

			return await Task<ResultGetEntriesByGroups>.Run(async () =>
			{
				var getRequest = new RequestGetEntriesByGroups();
				getRequest.GroupType = groupType;
				getRequest.User = user;
				getRequest.GroupUids = groupUids;
				getRequest.Password = password;

				var req = new ServerRequest();
				req.RequestType = ServerRequestTypes.GetEntriesByGroups;
				req.Data = getRequest.SerializeAsByteArray();

				var resp = this.BroadcastServerRequest(req);

				if (resp == null)
				{
					return new ResultGetEntriesByGroups() { Error = Resources.Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_TIMEOUT };
				}

				var getResponse = new ResponseGetEntriesByGroups(resp);
				return Mapper.Map(getResponse);
			});
		}

		/// <summary>
		/// Fetches groups and their entries together in one request, sending only user, group type
		/// and password.
		/// </summary>
		public async Task<ResultGetGroupsAndEntries> GetGroupsAndEntriesAsync(string user, GroupTypes groupType, string password)
		{
			if (!await this.PingServer())
			{
				return new ResultGetGroupsAndEntries() { Error = Resources.Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_PING };
			}

			return await Task<ResultGetGroupsAndEntries>.Run(async () =>
			{
				var getRequest = new RequestGetGroupsAndEntries();
				getRequest.GroupType = groupType;
				getRequest.User = user;
				getRequest.Password = password;

				var req = new ServerRequest();
				req.RequestType = ServerRequestTypes.GetGroupsAndEntries;
				req.Data = getRequest.SerializeAsByteArray();

				var resp = this.BroadcastServerRequest(req);

				if (resp == null)
				{
					return new ResultGetGroupsAndEntries() { Error = Resources.Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_TIMEOUT };
				}

				var getResponse = new ResponseGetGroupsAndEntries(resp);
				return Mapper.Map(getResponse);
			});
		}

		#endregion

		#region Write
		/// <summary>
		/// Saves one group, following the same ping, serialize, broadcast and map sequence as the
		/// reads.
		/// </summary>
		public async Task<ResultSaveGroup> SaveGroupAsync(string user, IPasswordGroupModel groupModel, GroupTypes groupType, string password)
		{
			if (!await this.PingServer())
			{
				return new ResultSaveGroup() { Error = Resources.Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_PING };
			}

			return await Task<ResultSaveGroup>.Run(async () =>
			{
				var saveRequest = new RequestSaveGroup();
				saveRequest.GroupType = groupType;
				saveRequest.User = user;
				// Wraps the interface-typed model in a concrete PasswordGroupCompat, the type the
				// request's PasswordGroup property holds.
				saveRequest.PasswordGroup = new PasswordGroupCompat(groupModel);
				saveRequest.Password = password;

				var req = new ServerRequest();
				req.RequestType = ServerRequestTypes.SaveGroup;
				req.Data = saveRequest.SerializeAsByteArray();

				var resp = this.BroadcastServerRequest(req);

				if (resp == null)
				{
					return new ResultSaveGroup() { Error = Resources.Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_TIMEOUT };
				}

				var saveResponse = new ResponseSaveGroup(resp);
				return Mapper.Map(saveResponse);
			});
		}

		/// <summary>
		/// Saves one entry into the group given by groupUid, wrapping the entry model in
		/// PasswordEntryCompat the same way SaveGroupAsync wraps groups.
		/// </summary>
		public async Task<ResultSaveEntry> SaveEntryAsync(string user, IPasswordEntryModel entryModel, Guid groupUid, GroupTypes groupType, string password)
		{
			if (!await this.PingServer())
			{
				return new ResultSaveEntry() { Error = Resources.Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_PING };
			}

			return await Task<ResultSaveEntry>.Run(async () =>
			{
				var saveRequest = new RequestSaveEntry();
				saveRequest.GroupType = groupType;
				saveRequest.PasswordEntry = new PasswordEntryCompat(entryModel);
				saveRequest.User = user;
				saveRequest.GroupUid = groupUid;
				saveRequest.Password = password;

				var req = new ServerRequest();
				req.RequestType = ServerRequestTypes.SaveEntry;
				req.Data = saveRequest.SerializeAsByteArray();

				var resp = this.BroadcastServerRequest(req);

				if (resp == null)
				{
					return new ResultSaveEntry() { Error = Resources.Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_TIMEOUT };
				}

				var saveResponse = new ResponseSaveEntry(resp);
				return Mapper.Map(saveResponse);
			});
		}

		/// <summary>
		/// Sends all groups and their entries in a single request instead of one call per group or
		/// entry.
		/// </summary>
		public async Task<ResultSaveGroupsAndEntries> SaveGroupsAndEntriesAsync(string user, List<IPasswordGroupModel> passwordGroups, Dictionary<string, List<IPasswordEntryModel>> passwordEntriesByGroups, GroupTypes groupType, string password)
		{
			if (!await this.PingServer())
			{
				return new ResultSaveGroupsAndEntries() { Error = Resources.Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_PING };
			}

			return await Task<ResultSaveGroupsAndEntries>.Run(async () =>
			{
				var saveRequest = new RequestSaveGroupsAndEntries();
				saveRequest.GroupType = groupType;
				saveRequest.User = user;
				// A null groups list stays null on the request rather than becoming empty;
				// otherwise each group is wrapped in PasswordGroupCompat, keeping its order.
				saveRequest.PasswordGroups = passwordGroups != null ? passwordGroups.Select(x => new PasswordGroupCompat(x)).ToList() : null;
				// Keys are copied unchanged and each entry list is converted element by element,
				// with a null list kept as null: {"a": [e1, e2], "b": null} becomes {"a": [compat
				// e1, compat e2], "b": null}. A null dictionary stays null.
				saveRequest.PasswordEntriesByGroups = passwordEntriesByGroups != null ? passwordEntriesByGroups.ToDictionary(k => k.Key, v => v.Value != null ? v.Value.Select(x => new PasswordEntryCompat(x)).ToList() : null) : null;
				saveRequest.Password = password;

				var req = new ServerRequest();
				req.RequestType = ServerRequestTypes.SaveGroupsAndEntries;
				req.Data = saveRequest.SerializeAsByteArray();

				var resp = this.BroadcastServerRequest(req);

				if (resp == null)
				{
					return new ResultSaveGroupsAndEntries() { Error = Resources.Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_TIMEOUT };
				}

				var saveResponse = new ResponseSaveGroupsAndEntries(resp);
				return Mapper.Map(saveResponse);
			});
		}

		/// <summary>
		/// Deletes a group by uid; unlike reads and saves, delete requests carry no password.
		/// </summary>
		public async Task<ResultDeleteGroup> DeleteGroupAsync(string user, Guid groupUid, GroupTypes groupType)
		{
			if (!await this.PingServer())
			{
				return new ResultDeleteGroup() { Error = Resources.Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_PING };
			}

			return await Task<ResultDeleteGroup>.Run(async () =>
			{
				var deleteRequest = new RequestDeleteGroup();
				deleteRequest.GroupType = groupType;
				deleteRequest.User = user;
				deleteRequest.Uid = groupUid;

				var req = new ServerRequest();
				req.RequestType = ServerRequestTypes.DeleteGroup;
				req.Data = deleteRequest.SerializeAsByteArray();

				var resp = this.BroadcastServerRequest(req);

				if (resp == null)
				{
					return new ResultDeleteGroup() { Error = Resources.Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_TIMEOUT };
				}

				var deleteResponse = new ResponseDeleteGroup(resp);
				return Mapper.Map(deleteResponse);
			});
		}

		/// <summary>
		/// Deletes one entry, sending the entry uid in the request's Uid field together with the
		/// uid of its group.
		/// </summary>
		public async Task<ResultDeleteEntry> DeleteEntryAsync(string user, Guid entryUid, Guid groupUid, GroupTypes groupType)
		{
			if (!await this.PingServer())
			{
				return new ResultDeleteEntry() { Error = Resources.Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_PING };
			}

			return await Task<ResultDeleteEntry>.Run(async () =>
			{
				var deleteRequest = new RequestDeleteEntry();
				deleteRequest.GroupType = groupType;
				deleteRequest.User = user;
				deleteRequest.Uid = entryUid;
				deleteRequest.GroupUid = groupUid;

				var req = new ServerRequest();
				req.RequestType = ServerRequestTypes.DeleteEntry;
				req.Data = deleteRequest.SerializeAsByteArray();

				var resp = this.BroadcastServerRequest(req);

				if (resp == null)
				{
					return new ResultDeleteEntry() { Error = Resources.Errors.ServerError, ErrorCode = ServerErrorCodes.SERVER_ERROR_TIMEOUT };
				}

				var deleteResponse = new ResponseDeleteEntry(resp);
				return Mapper.Map(deleteResponse);
			});
		}
		#endregion
	}
}
