/*
 * Defines the operations a password storage backend offers: reading, saving and deleting password
 * groups and their entries for a user. Each operation is asynchronous and returns its own result
 * object from the Results namespace. Every operation is scoped by a GroupTypes value; reads and
 * saves also take a password, while the two deletes do not. StorageType reports which kind of
 * backend an instance is, and Dispose is redeclared on top of IDisposable.
 */
using ALVARIO.PasswordStorage.Entities;
using ALVARIO.PasswordStorage.Entities.Enums;
using ALVARIO.PasswordStorage.Entities.Interfaces;
using ALVARIO.PasswordStorage.Results;
using ALVARIO.Server.Shared.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ALVARIO.PasswordStorage.Interfaces
{
	interface IStorage : IDisposable
	{
		StorageTypes StorageType { get; }

		Task<ResultGetEntry> GetEntryAsync(string user, TargetWindowModel window, GroupTypes groupType, string password);

		Task<ResultGetGroups> GetGroupsAsync(string user, GroupTypes groupType, string password, bool deleteInvalidated = false);

		Task<ResultGetEntries> GetEntriesAsync(string user, Guid groupUid, GroupTypes groupType, string password);

		Task<ResultGetEntriesByGroups> GetEntriesByGroupsAsync(string user, List<Guid> groupUids, GroupTypes groupType, string password);

		Task<ResultGetGroupsAndEntries> GetGroupsAndEntriesAsync(string user, GroupTypes groupType, string password);

		Task<ResultSaveGroup> SaveGroupAsync(string user, IPasswordGroupModel groupModel, GroupTypes groupType, string password);

		Task<ResultSaveEntry> SaveEntryAsync(string user, IPasswordEntryModel entryModel, Guid groupUid, GroupTypes groupType, string password);

		Task<ResultSaveGroupsAndEntries> SaveGroupsAndEntriesAsync(string user, List<IPasswordGroupModel> passwordGroups, Dictionary<string, List<IPasswordEntryModel>> passwordEntriesByGroups, GroupTypes groupType, string password);

		Task<ResultDeleteGroup> DeleteGroupAsync(string user, Guid groupUid, GroupTypes groupType);

		Task<ResultDeleteEntry> DeleteEntryAsync(string user, Guid entryUid, Guid groupUid, GroupTypes groupType);

		/// <summary>
		/// Redeclaring with new hides IDisposable.Dispose on this interface; a single public
		/// Dispose on the implementing class satisfies both.
		/// </summary>
		new void Dispose();
	}
}
