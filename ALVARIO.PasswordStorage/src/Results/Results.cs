/*
 * Defines the result objects that storage operations return, each built on BaseResult, which
 * carries the Error and ErrorCode set on failures. Read results create their lists and
 * dictionaries empty in the constructor, so even an error result can be enumerated without a null
 * check. ResultGetEntry leaves PasswordEntry null until something sets it. Save results for a
 * single group or entry expose a Uid; the bulk save and both delete results add nothing beyond the
 * base.
 */
using ALVARIO.PasswordStorage.Entities;
using ALVARIO.PasswordStorage.Entities.Enums;
using ALVARIO.PasswordStorage.Entities.Interfaces;
using ALVARIO.Server.Shared.Results;
using System;
using System.Collections.Generic;

namespace ALVARIO.PasswordStorage.Results
{
	#region Read
	class ResultGetGroups : BaseResult
	{
		public List<IPasswordGroupModel> PasswordGroups { get; set; }
		public bool InvalidPasswordExists { get; set; }

		public ResultGetGroups() : base()
		{
			this.PasswordGroups = new List<IPasswordGroupModel>();
		}
	}

	class ResultGetEntry : BaseResult
	{
		public IPasswordEntryModel PasswordEntry { get; set; }

		public ResultGetEntry() : base()
		{

		}
	}

	class ResultGetEntries : BaseResult
	{
		public List<IPasswordEntryModel> PasswordEntries { get; set; }

		public ResultGetEntries() : base()
		{
			this.PasswordEntries = new List<IPasswordEntryModel>();
		}
	}

	class ResultGetGroupsAndEntries : BaseResult
	{
		public List<IPasswordGroupModel> PasswordGroups { get; set; }
		/// <summary>
		/// Entry lists are keyed by string rather than Guid, the same dictionary shape that
		/// SaveGroupsAndEntriesAsync accepts.
		/// </summary>
		public Dictionary<string, List<IPasswordEntryModel>> PasswordEntriesByGroups { get; set; }

		public ResultGetGroupsAndEntries() : base()
		{
			this.PasswordGroups = new List<IPasswordGroupModel>();
			this.PasswordEntriesByGroups = new Dictionary<string, List<IPasswordEntryModel>>();
		}
	}

	class ResultGetEntriesByGroups : BaseResult
	{
		public Dictionary<string, List<IPasswordEntryModel>> PasswordEntriesByGroups { get; set; }

		public ResultGetEntriesByGroups() : base()
		{
			this.PasswordEntriesByGroups = new Dictionary<string, List<IPasswordEntryModel>>();
		}
	}
	#endregion

	#region Write
	class ResultSaveGroup : BaseResult
	{
		public Guid Uid { get; set; }

		public ResultSaveGroup() : base()
		{

		}
	}

	class ResultSaveEntry : BaseResult
	{
		public Guid Uid { get; set; }

		public ResultSaveEntry() : base()
		{

		}
	}

	class ResultSaveGroupsAndEntries : BaseResult
	{
		public ResultSaveGroupsAndEntries() : base()
		{

		}
	}

	class ResultDeleteGroup : BaseResult
	{
		public ResultDeleteGroup() : base()
		{

		}
	}

	class ResultDeleteEntry : BaseResult
	{
		public ResultDeleteEntry() : base()
		{

		}
	}
	#endregion
}
