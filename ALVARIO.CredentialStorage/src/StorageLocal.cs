/*
 * Stores credential records in the Windows registry under HKLM, one subkey per record, each named
 * like a GUID. Local records go in one identifiers key; Remote and Pending records share a network
 * identifiers key and are told apart by their ET value. Every lookup scans the GUID-shaped subkeys
 * and skips any without a CI_H value or with a nonzero TS_D deletion stamp. It then matches stored
 * hashes and turns the values into models through the mapper. Saves look up an existing record
 * first, enforce the licensed count for new ones, write the non-empty values and remove the empty
 * ones. Deletes are soft and only stamp TS_D; user and machine settings are passed through to
 * ClientSetting.
 */
using ALVARIO.Biometrics;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using ALVARIO.CredentialStorage.Entities;
using ALVARIO.CredentialStorage.Entities.Enums;
using ALVARIO.CredentialStorage.Entities.Extensions;
using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.CredentialStorage.Interfaces;
using ALVARIO.CredentialStorage.Results;
using ALVARIO.Server.Shared.Enums;
using ALVARIO.Server.Shared.Models;
using ALVARIO.Utils.Cryptography;
using Errors = ALVARIO.CredentialStorage.Resources.Errors;
using ClientSetting = ALVARIO.Server.Shared.ClientSetting;
using ALVARIO.License;
using ALVARIO.Log;

namespace ALVARIO.CredentialStorage
{
	internal class StorageLocal : IStorage, IDisposable
	{
		#region Fields

		/// <summary>
		/// Registry failures are logged here and returned as error results instead of being thrown;
		/// Dispose disposes it.
		/// </summary>
		private readonly ALVARIOEventLog eventLog;

		private readonly IMapper mapper;

		private readonly IHashProvider hashProvider;

		/// <summary>
		/// Opened once, read-only, in the constructor. If it is null, GetIdentifiersRegistryKey
		/// returns null on every call, and each caller reports that as a registry error.
		/// </summary>
		private readonly RegistryKey baseRegistryKey;

		private readonly ClientSetting clientSetting;

        private readonly ICryptoProvider cryptoProvider;

		private readonly ILicenseInfo licenseInfo;

		/// <summary>
		/// Caps how many threads each Parallel.ForEach scan over the identifiers subkeys may use at
		/// once.
		/// </summary>
		private const Int32 MAX_DEGREE_OF_PARALLELISM = 3;

		/// <summary>
		/// Fixed password for imported Pending records: it is hashed with the identity to recognise
		/// them, and it decrypts their stored ID_E before GetIdentifiers re-encrypts it with the
		/// user's password.
		/// </summary>
		private const string IMPORT_PASS = "<IMPORT_PASSWORD_PLACEHOLDER>";
		#endregion

		#region Properties

		public ALVARIO.Server.Shared.Enums.StorageTypes StorageType => ALVARIO.Server.Shared.Enums.StorageTypes.Local;

		#endregion

		#region Constructors

		public StorageLocal()
		{
			this.eventLog = new ALVARIOEventLog();
			this.mapper = new Entities.Mapper();
			this.hashProvider = new HashProvider();
			this.clientSetting = new ClientSetting();
			this.cryptoProvider = new CryptoProvider();
			// SaveAsync uses its GetModulesParam value as the maximum number of stored
			// identifiers; a null value means no limit is checked.
			this.licenseInfo = new LicenseInfo(false, null);

			try
			{
				// The key is opened read-only. GetIdentifiersRegistryKey opens the ALVARIO subkey for
				// writing.
				this.baseRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Configuration.REGISTRY_VIEW)
					.OpenSubKey("SOFTWARE", false)
					.OpenSubKey("Braribex", false);
			}
			catch (Exception ex)
			{
				// The constructor does not throw on registry failure; later calls see the null key
				// and fail with their own error results.
				this.baseRegistryKey = null;
				this.eventLog?.LogEntry($"Failed to open registry.\n{ex}", EventLogEntryType.Error);
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Returns the first record whose ET equals entityType and whose ID_H matches the hash of
		/// id; deleted records are skipped unless includeDeleted is set. When nothing matches, the
		/// result is still Success with null AlvarioCredentials and SubKey, and SaveAsync relies on
		/// that to mean a new record. Only an unreadable identifiers key gives Success false.
		/// </summary>
		public Task<ResultGetById> GetByIdAsync(string id,
			EntityTypes entityType,
			bool includeDeleted = false,
			bool loginRequest = false,
			string hostName = null,
			CredentialTypes? credentialType = null)
		{
			return Task.Run(() =>
			{
				var noResult = new ResultGetById()
				{
					Success = true,
				};

				// The id is hashed once, and each stored ID_H is checked with CompareHash instead
				// of a plain string comparison.
				var idHash = this.hashProvider.ComputeHash(id);
				var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = MAX_DEGREE_OF_PARALLELISM };

				using (var registryKey = this.GetIdentifiersRegistryKey(entityType, false))
				{
					if (registryKey == null)
					{
						return new ResultGetById()
						{
							Error = Errors.ErrorRegistryRead,
							Success = false
						};
					}

					// The names are read once; subkeys added or removed during the scan are not
					// seen, and a removed one makes OpenSubKey return null.
					var subKeyNames = registryKey.GetSubKeyNames();
					var foundFlag = 0;
					ResultGetById winner = null;

					// Every worker opens its own child handle from the shared parent key and
					// disposes it before returning.
					Parallel.ForEach(subKeyNames, parallelOptions, (subKey, state) =>
					{
						// Child keys whose names are not GUID-shaped are ignored.
						if (!LooksLikeGuid(subKey)) return;

						using (var currentRegKey = registryKey.OpenSubKey(subKey, false))
						{
							if (currentRegKey == null) return;
							// A missing CI_H value means the subkey is not treated as a credential
							// record.
							if (currentRegKey.GetValue("CI_H") == null) return;

							// A nonzero TS_D marks a soft-deleted record, as written by
							// DeleteAsync and DeleteCredentialBySubKey.
							var timestampDeleted = Entities.Mapper.ParseTimestamp(currentRegKey.GetValue("TS_D"));
							if (!includeDeleted && timestampDeleted != 0) return;

							var currentEntityType = Entities.Mapper.ParseEntityType(currentRegKey.GetValue("ET"));
							if (currentEntityType != entityType) return;

							var currentIdHash = currentRegKey.GetValue("ID_H")?.ToString();
							if (currentIdHash == null || !this.hashProvider.CompareHash(idHash, currentIdHash)) return;

							// Only the first thread to switch foundFlag from 0 to 1 builds the
							// result. If two subkeys match, thread timing decides which one wins.
							// Threads that match later find the flag already set and do nothing.
							if (Interlocked.CompareExchange(ref foundFlag, 1, 0) == 0)
							{
								// All values are copied as strings, keyed by registry value name,
								// so the entity can parse the whole record at once.
								var values = new Dictionary<string, string>(StringComparer.Ordinal);
								foreach (var name in currentRegKey.GetValueNames())
								{
									var value = currentRegKey.GetValue(name);
									if (value != null) values[name] = value.ToString();
								}

								var entity = new ALVARIOCredentialsEntity();
								entity.EntityFromKeyValuePairs(values);

								// Only one thread ever assigns winner, and it is read only after
								// Parallel.ForEach returns, which waits for every running
								// iteration.
								winner = new ResultGetById
								{
									AlvarioCredentials = this.mapper.MapUsingId(entity, subKey, id),
									SubKey = subKey,
									Success = true
								};

								// Stop prevents new iterations from starting; iterations already
								// running finish their own checks.
								state.Stop();
							}
						}
					});

					return winner ?? noResult;
				}
			});
		}

		/// <summary>
		/// Local-type shortcut that never returns deleted records.
		/// </summary>
		public async Task<ResultGetById> GetByIdAsync(string id,
			bool loginRequest = false,
			string hostName = null,
			CredentialTypes? credentialType = null)
			=> await this.GetByIdAsync(id, EntityTypes.Local, false, loginRequest, hostName, credentialType);

		/// <summary>
		/// Looks the ids up one at a time, in order. An id with no match adds a null entry instead
		/// of failing. The first failed lookup returns Success false, and the list keeps the
		/// entries gathered up to that point. An empty list returns Success with an empty list.
		/// </summary>
		public async Task<ResultGetByIds> GetByIdsAsync(List<string> ids, EntityTypes entityType)
		{
			var result = new ResultGetByIds();
			result.AlvarioCredentials = new List<IRDXCredentialsBase>();

			foreach (var id in ids)
			{
				var partialResult = await this.GetByIdAsync(id, entityType);
				if (!partialResult.Success)
				{
					result.Error = partialResult.Error;
					result.Success = false;
					return result;
				}

				result.AlvarioCredentials.Add(partialResult.AlvarioCredentials);
			}

			result.Success = true;
			return result;
		}

		public async Task<ResultGetByIds> GetByIdsAsync(List<string> ids) => await this.GetByIdsAsync(ids, EntityTypes.Local);

		/// <summary>
		/// Finds the subkey of a non-deleted fingerprint record, of the given entity type, whose
		/// stored template verifies against the given one. Records of any other credential type
		/// never match. Success with no Id means no match; the Id returned is the subkey name.
		/// </summary>
		public Task<ResultGetIdByTemplate> GetIdByTemplateAsync(string template, EntityTypes entityType)
		{
			return Task.Run(() =>
			{
				var noResult = new ResultGetIdByTemplate
				{
					Success = true
				};

				var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = MAX_DEGREE_OF_PARALLELISM };

				using (var registryKey = this.GetIdentifiersRegistryKey(entityType, false))
				{
					if (registryKey == null)
					{
						return new ResultGetIdByTemplate
						{
							Error = Errors.ErrorRegistryRead,
							Success = false
						};
					}

					var subKeyNames = registryKey.GetSubKeyNames();
					var foundFlag = 0;
					ResultGetIdByTemplate winner = null;

					Parallel.ForEach(subKeyNames, parallelOptions, (subKey, state) =>
					{
						if (!LooksLikeGuid(subKey)) return;

						using (var currentRegKey = registryKey.OpenSubKey(subKey, false))
						{
							if (currentRegKey == null) return;
							if (currentRegKey.GetValue("CI_H") == null) return;

							var timestampDeleted = Entities.Mapper.ParseTimestamp(currentRegKey.GetValue("TS_D"));
							if (timestampDeleted != 0) return;

							var currentEntityType = Entities.Mapper.ParseEntityType(currentRegKey.GetValue("ET"));
							if (currentEntityType != entityType) return;

							// Only the Finger case can reach the match step; every other
							// credential type returns in the default branch.
							var credentialType = Entities.Mapper.ParseCredentialType(currentRegKey.GetValue("CT"));
							switch (credentialType)
							{
								case CredentialTypes.Finger:
									var ciFingerprintTemplate = currentRegKey.GetValue("C_F_T");
									if (ciFingerprintTemplate == null) return;

									var storedTemplate = ciFingerprintTemplate.ToString();
									// Both templates are compared as ISO 19794-2 finger minutiae
									// records; the stored template comes from the C_F_T value.
									if (!FingerprintComparerEngine.Verify(TemplateTypes.ISO_19794_2_FMR, storedTemplate, template)) return;
									break;

								default:
									return;
							}

							// Same first-winner guard as in GetByIdAsync; only one subkey name is
							// returned even if several templates verify.
							if (Interlocked.CompareExchange(ref foundFlag, 1, 0) == 0)
							{
								winner = new ResultGetIdByTemplate
								{
									Success = true,
									Id = subKey
								};

								state.Stop();
							}
						}
					});

					return winner ?? noResult;
				}
			});
		}

		public async Task<ResultGetIdByTemplate> GetIdByTemplateAsync(string template) =>
			await this.GetIdByTemplateAsync(template, EntityTypes.Local);

		/// <summary>
		/// Creates a record or updates one, in the key chosen by entityType. The lookup includes
		/// deleted records, so saving an id that was soft-deleted writes to the same subkey instead
		/// of creating another. New records pass a licence count check and get a subkey and Created
		/// ticks. Existing ones get Updated ticks and Deleted reset to 0.
		/// </summary>
		public async Task<ResultSave> SaveAsync(IRDXCredentialsBase alvarioCredentials, EntityTypes entityType)
		{
			return await Task.Run(async () =>
			{
				var result = new ResultSave();
				// The passed object is changed in place: its EntityType, and for new records its
				// Id and Created, stay visible to the caller.
				alvarioCredentials.EntityType = entityType;

				var getByIdResult = new ResultGetById();

				// Generar SubKey si no viene de arriba
				if (!string.IsNullOrEmpty(alvarioCredentials.Id))
				{
					getByIdResult = await this.GetByIdAsync(
						alvarioCredentials.Id,
						alvarioCredentials.EntityType,
						includeDeleted: true
					);

					// A failed lookup means the identifiers key could not be read, so no write is
					// attempted.
					if (!getByIdResult.Success)
					{
						result.Error = Errors.UnknownExceptionSave;
						result.Success = false;
						return result;
					}
				}

				// Se un alta crea subkey y modelo y se asignan TS de creacion
				if (getByIdResult.AlvarioCredentials == null)
				{
					// A non-null value is the maximum number of stored identifiers and is checked
					// only when a new record is created.
					var modulesParam = this.licenseInfo.GetModulesParam();

					// Validacion de licencia con clave de producto
					if (modulesParam != null)
					{
						// Obtencion de conteo de identificadores locales remotos y locales pendientes de mezclar
						if (entityType == EntityTypes.Remote)
						{
							// Remote and Pending records both count toward one limit. For example,
							// with a limit of 10, 7 Remote plus 3 Pending gives 10, which is >=
							// 10, so the save is refused.
							var remoteTask = Task.Run(() => this.GetCountOfIdentifiers(EntityTypes.Remote));
							var pendingTask = Task.Run(() => this.GetCountOfIdentifiers(EntityTypes.Pending));
							await Task.WhenAll(remoteTask, pendingTask);
							var countRemote = remoteTask.Result;
							var countPending = pendingTask.Result;

							if (countRemote + countPending >= modulesParam.Value)
							{
								result.Error = Errors.ErrorMaxCountOfCredentials;
								result.Success = false;
								return result;
							}
						}
						// Obtencion de  identificadores locales
						else
						{
							// Here only records of the same entity type are counted, so a limit of
							// 5 refuses the sixth one.
							if (this.GetCountOfIdentifiers(entityType) >= modulesParam.Value)
							{
								result.Error = Errors.ErrorMaxCountOfCredentials;
								result.Success = false;
								return result;
							}
						}
					}

					// A new fingerprint record that comes with an Id uses that Id as its subkey
					// name. GetIdByTemplateAsync returns subkey names, so it then returns this
					// same Id. All other new records get a fresh GUID that no subkey uses yet.
					if (alvarioCredentials.CredentialType == CredentialTypes.Finger && !string.IsNullOrEmpty(alvarioCredentials.Id))
					{
						getByIdResult.SubKey = alvarioCredentials.Id;
					}
					else
					{
						getByIdResult.SubKey = this.CreateUniqueSubKey(entityType);
					}

					// A caller that gave no Id gets the subkey name as the record's Id, and it is
					// returned in result.Id.
					if (string.IsNullOrEmpty(alvarioCredentials.Id))
					{
						alvarioCredentials.Id = getByIdResult.SubKey;
					}

					// Times are stored as UTC ticks; DeleteAsync writes the same unit to TS_D.
					alvarioCredentials.Created = DateTime.UtcNow.Ticks;
				}
				// Para null en una actualizacion, se utilizan los valores grabados en otro caso se mergean los valores existetes con los actualizados
				else
				{
					// An update that leaves Created at 0 keeps the creation time read from the
					// stored record.
					if (alvarioCredentials.Created == 0)
					{
						alvarioCredentials.Created = getByIdResult.AlvarioCredentials.Created;
					}

					alvarioCredentials.Updated = DateTime.UtcNow.Ticks;
					// Resetting Deleted on the model that is written is what lets a save restore a
					// soft-deleted record found by the includeDeleted lookup.
					alvarioCredentials.Deleted = 0;
				}

				result.Id = alvarioCredentials.Id;
				result.SubKey = getByIdResult.SubKey;

				// Writable handle; the identifiers key is created if it is missing.
				using (var registryKey = this.GetIdentifiersRegistryKey(entityType, true))
				{
					if (registryKey == null)
					{
						result.Error = Errors.UnknownExceptionSave;
						result.Success = false;
						return result;
					}
					// CreateSubKey opens the subkey if it exists or creates it, so new records and
					// updates share this one path.
					try
					{
						// Escritura del claveValor al registro de windows
						using (var currentRegKey = registryKey.CreateSubKey(getByIdResult.SubKey, true))
						{
							if (currentRegKey == null)
							{
								throw new InvalidOperationException(
									$"Failed to create or open registry sub key '{getByIdResult.SubKey}'.");
							}

							// Non-empty values are written. An empty value removes any stored
							// value of that name, so a field cleared on the model does not leave
							// its old data behind.
							var pairs = this.mapper.Map(alvarioCredentials).EntityToKeyValuePairs();
							foreach (var pair in pairs)
							{
								var name = pair.Key;
								var value = pair.Value;

								if (!string.IsNullOrEmpty(value))
								{
									currentRegKey.SetValue(name, value);
								}
								else if (currentRegKey.GetValue(name) != null)
								{
									currentRegKey.DeleteValue(name);
								}
							}
						}
					}
					catch (Exception ex)
					{
						// Values written before the exception stay in the registry; only the error
						// result is returned.
						this.eventLog?.LogEntry($"Failed to create or write registry sub key ({getByIdResult.SubKey}). {ex}", EventLogEntryType.Error);
						result.Error = Errors.UnknownExceptionSave;
						result.Success = false;
						return result;
					}
				}

				result.Success = true;
				return result;
			});
		}

		public async Task<ResultSave> SaveAsync(IRDXCredentialsBase alvarioCredentials)
			=> await this.SaveAsync(alvarioCredentials, EntityTypes.Local);

		/// <summary>
		/// Writes each credential in turn by the same lookup, subkey and write steps as SaveAsync.
		/// There is no licence count check, no Created or Updated ticks and no reset of Deleted.
		/// The first failure returns at once, and the credentials already written stay written. An
		/// empty list returns Success.
		/// </summary>
		public async Task<ResultSaveCredentials> SaveCredentialsAsync(List<IRDXCredentialsBase> credentials, EntityTypes entityType = EntityTypes.Local)
		{
			return await Task.Run(async () =>
			{
				var result = new ResultSaveCredentials();
				foreach (var credential in credentials)
				{
					credential.EntityType = entityType;

					var getByIdResult = new ResultGetById();

					// Generar SubKey si no viene de arriba
					if (!string.IsNullOrEmpty(credential.Id))
					{
						getByIdResult = await this.GetByIdAsync(
							credential.Id,
							credential.EntityType,
							includeDeleted: true
						);

						if (!getByIdResult.Success)
						{
							result.Error = Errors.UnknownExceptionSave;
							result.Success = false;
							return result;
						}
					}

					if (getByIdResult.AlvarioCredentials == null)
					{
						if (credential.CredentialType == CredentialTypes.Finger && !string.IsNullOrEmpty(credential.Id))
						{
							getByIdResult.SubKey = credential.Id;
						}
						else
						{
							getByIdResult.SubKey = this.CreateUniqueSubKey(entityType);
						}

						if (string.IsNullOrEmpty(credential.Id))
						{
							credential.Id = getByIdResult.SubKey;
						}
					}

					// A separate writable identifiers handle is opened and disposed for each
					// credential in the list.
					using (var registryKey = this.GetIdentifiersRegistryKey(entityType, true))
					{
						if (registryKey == null)
						{
							result.Error = Errors.UnknownExceptionSave;
							result.Success = false;
							return result;
						}
						try
						{
							// Escritura del claveValor al registro de windows
							using (var currentRegKey = registryKey.CreateSubKey(getByIdResult.SubKey, true))
							{
								if (currentRegKey == null)
								{
									throw new InvalidOperationException(
										$"Failed to create or open registry sub key '{getByIdResult.SubKey}'.");
								}
								// Empty values delete stored ones here as well, matching
								// SaveAsync.
								var pairs = this.mapper.Map(credential).EntityToKeyValuePairs();
								foreach (var pair in pairs)
								{
									var name = pair.Key;
									var value = pair.Value;

									if (!string.IsNullOrEmpty(value))
									{
										currentRegKey.SetValue(name, value);
									}
									else if (currentRegKey.GetValue(name) != null)
									{
										currentRegKey.DeleteValue(name);
									}
								}
							}
						}
						catch (Exception ex)
						{
							this.eventLog?.LogEntry($"Failed to create or write registry sub key ({getByIdResult.SubKey}). {ex}", EventLogEntryType.Error);
							result.Error = Errors.UnknownExceptionSave;
							result.Success = false;
							return result;
						}
					}
				}

				result.Success = true;
				return result;
			});
		}

		public async Task<ResultSaveCredentials> SaveCredentialsAsync(List<IRDXCredentialsBase> credentials)
			=> await this.SaveCredentialsAsync(credentials, EntityTypes.Local);

		/// <summary>
		/// Soft-deletes a record by stamping TS_D; the subkey and its values remain. The lookup
		/// skips records already deleted, so deleting a missing or already deleted id returns
		/// UnknownExceptionDelete.
		/// </summary>
		public async Task<ResultDelete> DeleteAsync(string id, EntityTypes entityType)
		{
			return await Task.Run(async () =>
			{
				var result = new ResultDelete();
				var getByIdResult = await this.GetByIdAsync(id, entityType);

				if (getByIdResult.Success && getByIdResult.SubKey != null)
				{
					// The identifiers key is opened read-only; only the record subkey below is
					// opened for writing.
					using (var registryKey = this.GetIdentifiersRegistryKey(entityType))
					{

						if (registryKey == null)
						{
							result.Error = Errors.UnknownExceptionDelete;
							result.Success = false;
							return result;
						}
						// Escritura del claveValor al registro de windows
						using (var currentRegKey = registryKey.OpenSubKey(getByIdResult.SubKey, true))
						{
							if (currentRegKey != null)
							{
								try
								{
									// The tick count is stored as a 0x-prefixed hex string, for
									// example 255 ticks become "0xff", the same form
									// SaveNetworkCredential uses for Updated.
									var timestamp = DateTime.UtcNow.Ticks;

									// Timestamp on which credential is deleted
									currentRegKey.SetValue("TS_D", $"0x{Convert.ToString(timestamp, 16)}");
									result.Success = true;
									return result;

								}
								catch (Exception ex)
								{
									this.eventLog?.LogEntry($"Failed to update registry sub key ({getByIdResult.SubKey}).\n{ex}", EventLogEntryType.Error);

									result.Error = Errors.UnknownExceptionDelete;
									result.Success = false;
									return result;
								}
							}
						}
					}
				}

				// Reached when the lookup failed, found no subkey, or the subkey could not be
				// opened.
				result.Error = Errors.UnknownExceptionDelete;
				result.Success = false;
				return result;
			});

		}

		public async Task<ResultDelete> DeleteAsync(string id) => await this.DeleteAsync(id, EntityTypes.Local);

		/// <summary>
		/// Returns the non-deleted records of the given type whose CI_H matches the lowered
		/// identity and whose CP_H matches the identity combined with password. InvalidPassword is
		/// set when some identity matched but its password hash did not. With deleteInvalidated,
		/// each such record is also removed. For the Remote type, imported Pending records are
		/// converted first (see GetIdentifiers).
		/// </summary>
		public async Task<ResultGetByIdentity> GetByIdentityAsync(IRDXCredentialIdentity credentialIdentity,
			string password,
			bool deleteInvalidated = false,
			EntityTypes entityType = EntityTypes.Local)
		{
			return await Task.Run(() =>
			{
				var result = new ResultGetByIdentity();

				// Three hashes are built: identity alone, identity with the user's password, and
				// identity with the import password used for imported records.
				var identityHash = this.hashProvider.ComputeHash(credentialIdentity.ToStringLowered());
				var identityWithPasswordHash = this.hashProvider.ComputeHash(credentialIdentity.ToStringLoweredWithPassword(password));
				var identityWithImportedPasswordHash = this.hashProvider.ComputeHash(
					credentialIdentity.ToStringLoweredWithPassword(IMPORT_PASS));

				using (var registryKey = this.GetIdentifiersRegistryKey(entityType))
				{
					if (registryKey != null)
					{
						// A timestamp of -1 turns off the time filter for any record whose stamps
						// are 0 or more, and false excludes deleted records.
						var credentials = this.GetIdentifiers(
							registryKey,
							identityHash,
							identityWithPasswordHash,
							identityWithImportedPasswordHash,
							password,
							entityType,
							-1,
							false,
							deleteInvalidated,
							out var invalidPassword);

						result.Credentials = credentials;
						result.InvalidPassword = invalidPassword;
						result.Success = true;
						return result;
					}
				}

				result.Error = Errors.ErrorRegistryRead;
				result.Success = false;
				return result;
			});
		}

		public async Task<ResultGetByIdentity> GetByIdentityAsync(IRDXCredentialIdentity credentialIdentity, string password,
			bool deleteInvalidated = false) => await this.GetByIdentityAsync(
			credentialIdentity,
			password,
			deleteInvalidated,
			EntityTypes.Local);

		/// <summary>
		/// Like GetByIdentityAsync, but deleted records are included and only records changed at or
		/// after timestamp are returned. A record is kept when at least one of TS_C, TS_U or TS_D
		/// is at or after timestamp. For example, with timestamp 1000, TS_C 500, TS_U 0 and TS_D
		/// 1200 the record is kept, because 1200 is not below 1000. The invalid-password flag is
		/// not returned.
		/// </summary>
		public async Task<ResultGetByStamp> GetByStampAsync(IRDXCredentialIdentity credentialIdentity,
			string password,
			long timestamp = -1,
			EntityTypes entityType = EntityTypes.Local)
		{
			return await Task.Run(() =>
			{
				var result = new ResultGetByStamp();

				var identityHash = this.hashProvider.ComputeHash(credentialIdentity.ToStringLowered());
				var identityWithPasswordHash = this.hashProvider.ComputeHash(credentialIdentity.ToStringLoweredWithPassword(password));
				var identityWithImportedPasswordHash = this.hashProvider.ComputeHash(
					credentialIdentity.ToStringLoweredWithPassword(IMPORT_PASS));

				using (var registryKey = this.GetIdentifiersRegistryKey(entityType, false))
				{
					if (registryKey != null)
					{
						var credentials = this.GetIdentifiers(
							registryKey,
							identityHash,
							identityWithPasswordHash,
							identityWithImportedPasswordHash,
							password,
							entityType,
							timestamp,
							true,
							false,
							out var invalidPassword);
						result.Credentials = credentials;
						result.Success = true;
						return result;
					}
				}

				result.Error = Errors.ErrorRegistryRead;
				result.Success = false;
				return result;
			});
		}

		public async Task<ResultGetByStamp> GetByStampAsync(IRDXCredentialIdentity credentialIdentity,
			string password, long timestamp = -1) => await this.GetByStampAsync(
			credentialIdentity,
			password,
			timestamp,
			EntityTypes.Local);

		/// <summary>
		/// Reads the user's settings through ClientSetting; with remote set, the global settings
		/// are also read and passed to Mapper.Map along with them. A null from either read becomes
		/// ErrorRegistryRead.
		/// </summary>
		public async Task<ResultGetUserSettings> GetUserSettingsAsync(IRDXCredentialIdentity credentialIdentity, bool remote = false)
		{
			return await Task.Run(() =>
			{
				var result = new ResultGetUserSettings();

				var userSettings = this.clientSetting.GetUserSettings(credentialIdentity);
				if (userSettings == null)
				{
					result.Error = Errors.ErrorRegistryRead;
					result.Success = false;
					return result;
				}

				if (remote)
				{
					var globalSettings = this.clientSetting.GetGlobalSettings();
					if (globalSettings == null)
					{
						result.Error = Errors.ErrorRegistryRead;
						result.Success = false;
						return result;
					}

					// The mapped result replaces the object created above, so Success is set on
					// the new one.
					result = Mapper.Map(userSettings, globalSettings);
				}
				else
				{
					result = Mapper.Map(userSettings, null);
				}

				result.Success = true;
				return result;
			});
		}

		public async Task<ResultGetUserSettings> GetUserSettingsAsync(IRDXCredentialIdentity credentialIdentity)
			=> await this.GetUserSettingsAsync(credentialIdentity, false);

		/// <summary>
		/// Same pattern as GetUserSettingsAsync, keyed by machine name.
		/// </summary>
		public async Task<ResultGetMachineSettings> GetMachineSettingsAsync(string machineName, bool remote = false)
		{
			return await Task.Run(() =>
			{
				var result = new ResultGetMachineSettings();

				var machineSettings = this.clientSetting.GetMachineSettings(machineName);
				if (machineSettings == null)
				{
					result.Error = Errors.ErrorRegistryRead;
					result.Success = false;
					return result;
				}

				if (remote)
				{
					var globalSettings = this.clientSetting.GetGlobalSettings();
					if (globalSettings == null)
					{
						result.Error = Errors.ErrorRegistryRead;
						result.Success = false;
						return result;
					}

					result = Mapper.Map(machineSettings, globalSettings);
				}
				else
				{
					result = Mapper.Map(machineSettings, null);
				}

				result.Success = true;
				return result;
			});
		}

		public async Task<ResultGetMachineSettings> GetMachineSettingsAsync(string machineName)
			=> await this.GetMachineSettingsAsync(machineName, false);

		/// <summary>
		/// Passes the model to ClientSetting and turns its false result into ErrorRegistryWrite.
		/// </summary>
		public async Task<ResultSaveUserSettings> SaveUserSettingsAsync(
			IRDXCredentialIdentity credentialIdentity,
			SettingsUserModel model,
			bool remote = false)
		{
			return await Task.Run(() =>
			{
				var result = new ResultSaveUserSettings();

				if (this.clientSetting.SaveUserSettings(credentialIdentity, model))
				{
					result.Success = true;
					return result;
				}

				result.Error = Errors.ErrorRegistryWrite;
				result.Success = false;
				return result;
			});
		}

		public async Task<ResultSaveUserSettings> SaveUserSettingsAsync(IRDXCredentialIdentity credentialIdentity,
			SettingsUserModel model) => await this.SaveUserSettingsAsync(credentialIdentity, model, false);

		/// <summary>
		/// Same pattern as SaveUserSettingsAsync, keyed by machine name.
		/// </summary>
		public async Task<ResultSaveMachineSettings> SaveMachineSettingsAsync(
			string machineName,
			SettingsMachineModel model,
			bool remote = false)
		{
			return await Task.Run(() =>
			{
				var result = new ResultSaveMachineSettings();

				if (this.clientSetting.SaveMachineSettings(machineName, model))
				{
					result.Success = true;
					return result;
				}

				result.Error = Errors.ErrorRegistryWrite;
				result.Success = false;
				return result;
			});
		}

		public async Task<ResultSaveMachineSettings> SaveMachineSettingsAsync(string machineName,
			SettingsMachineModel model) => await this.SaveMachineSettingsAsync(machineName, model, false);

		/// <summary>
		/// Returns false at the first non-deleted record in the local identifiers key. ET is not
		/// checked, so every record stored there counts. An unreadable key gives true.
		/// </summary>
		public bool IsLocalStorageEmpty()
		{
			var registryKey = GetIdentifiersRegistryKey(EntityTypes.Local);
			if (registryKey != null)
			{
				var subKeyNames = registryKey.GetSubKeyNames();
				foreach (var subKey in subKeyNames)
				{
					if (!LooksLikeGuid(subKey)) continue;
					using (var currentRegKey = registryKey.OpenSubKey(subKey))
					{
						if (currentRegKey.GetValue("CI_H") != null &&
							Entities.Mapper.ParseTimestamp(currentRegKey.GetValue("TS_D")) == 0 &&
							currentRegKey.GetValue("CI_H") != null)
						{
							return false;
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Counts non-deleted records whose ET equals entityType. The ET check keeps Remote and
		/// Pending counts apart, since both live in the network key. An unreadable key gives 0.
		/// </summary>
		public int GetCountOfIdentifiers(EntityTypes entityType)
		{
			var count = 0;
			var registryKey = GetIdentifiersRegistryKey(entityType);
			if (registryKey != null)
			{
				var subKeyNames = registryKey.GetSubKeyNames();
				foreach (var subKey in subKeyNames)
				{
					if (!LooksLikeGuid(subKey)) continue;
					using (var currentRegKey = registryKey.OpenSubKey(subKey))
					{
						if (currentRegKey.GetValue("CI_H") != null &&
							Entities.Mapper.ParseTimestamp(currentRegKey.GetValue("TS_D")) == 0 &&
							Entities.Mapper.ParseEntityType(currentRegKey.GetValue("ET")) == entityType)
						{
							count++;
						}
					}
				}
			}
			return count;
		}

		#endregion

		#region Credential and entity methods

		/// <summary>
		/// Each nullable value becomes a one-element array, and null stays null, which means no
		/// filter on that field.
		/// </summary>
		public IList<IRDXCredentialsSimple> GetCredentialsByType(EntityTypes? entityType, OriginTypes? originType)
		{
			EntityTypes[] entityTypes = null;
			if (entityType != null)
			{
				entityTypes = new[] { entityType.Value };
			}

			OriginTypes[] originTypes = null;
			if (originType != null)
			{
				originTypes = new[] { originType.Value };
			}

			return GetCredentialsByType(entityTypes, originTypes);
		}

		public IList<IRDXCredentialsSimple> GetCredentialsByType(EntityTypes[] entityTypes, OriginTypes? originType)
		{
			OriginTypes[] originTypes = null;
			if (originType != null)
			{
				originTypes = new[] { originType.Value };
			}

			return GetCredentialsByType(entityTypes, originTypes);
		}

		public IList<IRDXCredentialsSimple> GetCredentialsByType(EntityTypes entityType)
		{
			var entityTypes = new[] { entityType };
			OriginTypes[] originTypes = null;
			return GetCredentialsByType(entityTypes, originTypes);
		}

		public IList<IRDXCredentialsSimple> GetCredentialsByType(OriginTypes originType)
		{
			EntityTypes[] entityTypes = null;
			var originTypes = new[] { originType };
			return GetCredentialsByType(entityTypes, originTypes);
		}

		public IList<IRDXCredentialsSimple> GetCredentialsByType(EntityTypes? entityType, OriginTypes[] originTypes)
		{
			EntityTypes[] entityTypes = null;
			if (entityType != null)
			{
				entityTypes = new[] { entityType.Value };
			}
			return GetCredentialsByType(entityTypes, originTypes);
		}

		/// <summary>
		/// Returns simple models of every non-deleted record that passes the entity and origin
		/// filters, read from each requested type's key in turn. With no entity filter, the Local
		/// and Remote keys are read. Reading the Remote key also returns Pending records, because
		/// they share the network key.
		/// </summary>
		public IList<IRDXCredentialsSimple> GetCredentialsByType(EntityTypes[] entityTypes, OriginTypes[] originTypes)
		{
			var result = new List<IRDXCredentialsSimple>();

			// Some overloads pass null when no type is given; then both identifiers keys are read
			// without filtering by stored type.
			foreach (var entityType in entityTypes ?? new[] { EntityTypes.Local, EntityTypes.Remote })
			{
				var registryKey = GetIdentifiersRegistryKey(entityType);
				if (registryKey != null)
				{
					var subKeyNames = registryKey.GetSubKeyNames();
					foreach (var subKey in subKeyNames)
					{
						if (!LooksLikeGuid(subKey)) continue;
						using (var currentRegKey = registryKey.OpenSubKey(subKey))
						{
							if (currentRegKey.GetValue("CI_H") != null && Entities.Mapper.ParseTimestamp(currentRegKey.GetValue("TS_D")) == 0)
							{
								// With an explicit filter, records of another type in the same key
								// are skipped, for example Pending records when only Remote was
								// asked for.
								if (entityTypes != null)
								{
									var tempEntityType = Entities.Mapper.ParseEntityType(currentRegKey.GetValue("ET"));
									if (entityType != tempEntityType) { continue; }
								}

								if (originTypes != null)
								{
									// The origin type is read from the OT value and must be one of
									// the requested origins.
									var tempOriginType = Entities.Mapper.ParseOriginType(currentRegKey.GetValue("OT"));
									if (!originTypes.Contains(tempOriginType)) { continue; }
								}


								var values = new Dictionary<string, string>();
								foreach (var name in currentRegKey.GetValueNames())
								{
									var value = currentRegKey.GetValue(name);
									if (value != null)
										values.Add(name, value.ToString());
								}

								var credentialEntity = new ALVARIOCredentialsEntity();
								credentialEntity.EntityFromKeyValuePairs(values);

								// The subkey name is passed so the simple model can be saved back
								// through SaveNetworkCredential.
								var credential = mapper.MapSimple(credentialEntity, subKey);
								result.Add(credential);
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Updates an existing record in the network key, found by its SubKey; it never creates
		/// one, so a missing subkey returns false. Only non-empty values are written, and empty
		/// ones leave the stored values untouched, unlike SaveAsync. Write exceptions return false
		/// without logging.
		/// </summary>
		public bool SaveNetworkCredential(IRDXCredentialsSimple alvarioSimpleCredential)
		{
			var registryKey = GetIdentifiersRegistryKey(Entities.Enums.EntityTypes.Remote, true);
			if (registryKey != null)
			{
				using (var currentRegKey = registryKey.OpenSubKey(alvarioSimpleCredential.SubKey, true))
				{
					if (currentRegKey != null)
					{
						var credentialEntity = this.mapper.Map(alvarioSimpleCredential);
						// Updated is stamped as 0x-prefixed hex UTC ticks, replacing whatever the
						// simple model carried.
						credentialEntity.Updated = $"0x{Convert.ToString(DateTime.UtcNow.Ticks, 16)}";

						var pairs = credentialEntity.EntityToKeyValuePairs();
						try
						{
							foreach (var pair in pairs)
							{
								if (!string.IsNullOrEmpty(pair.Value))
								{
									currentRegKey.SetValue(pair.Key, pair.Value);
								}
							}
						}
						catch
						{
							return false;
						}

						return true;
					}

					return false;
				}
			}

			return false;
		}

		/// <summary>
		/// Soft-deletes by subkey name without any lookup. A record already deleted gets its TS_D
		/// overwritten with the current time. A missing subkey or an unreadable key returns false.
		/// </summary>
		public bool DeleteCredentialBySubKey(EntityTypes entityType, string subKey)
		{
			var registryKey = this.GetIdentifiersRegistryKey(entityType);
			if (registryKey != null)
			{
				try
				{
					using (var currentRegKey = registryKey.OpenSubKey(subKey, true))
					{
						if (currentRegKey != null)
						{
							// Same hex tick format for TS_D as DeleteAsync.
							var timestamp = DateTime.UtcNow.Ticks;

							// TimeStamp on which credential is deleted
							currentRegKey.SetValue("TS_D", $"0x{Convert.ToString(timestamp, 16)}");
							return true;
						}
					}
				}
				catch (Exception ex)
				{
					this.eventLog?.LogEntry($"Failed to delete registry sub key ({subKey}).\n{ex}", EventLogEntryType.Error);
					return false;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the raw entities of all non-deleted records for each requested type, keyed by
		/// subkey name. If any type's key cannot be opened, the call stops with ErrorRegistryRead,
		/// and the entities gathered so far stay in the dictionary.
		/// </summary>
		public ResultGetEntities GetEntities(params EntityTypes[] entityTypes)
		{
			var result = new ResultGetEntities();
			result.Entities = new Dictionary<string, ALVARIOCredentialsEntity>();

			foreach (var entityType in entityTypes)
			{
				var registryKey = this.GetIdentifiersRegistryKey(entityType);
				if (registryKey != null)
				{
					var subKeyNames = registryKey.GetSubKeyNames();
					foreach (var subKey in subKeyNames)
					{
						if (!LooksLikeGuid(subKey)) continue;
						using (var currentRegKey = registryKey.OpenSubKey(subKey))
						{
							if (currentRegKey.GetValue("CI_H") != null && Entities.Mapper.ParseTimestamp(currentRegKey.GetValue("TS_D")) == 0)
							{
								// The ET check keeps Remote and Pending records apart inside the
								// shared network key.
								if (entityTypes != null)
								{
									var tempEntityType = Entities.Mapper.ParseEntityType(currentRegKey.GetValue("ET"));
									if (entityType != tempEntityType) { continue; }
								}

								var values = new Dictionary<string, string>();
								foreach (var name in currentRegKey.GetValueNames())
								{
									var value = currentRegKey.GetValue(name);
									if (value != null)
										values.Add(name, value.ToString());
								}

								var credentialEntity = new ALVARIOCredentialsEntity();
								credentialEntity.EntityFromKeyValuePairs(values);

								// Add throws if the same subkey name is added twice, which can
								// happen when one type appears twice in entityTypes.
								result.Entities.Add(subKey, credentialEntity);
							}
						}
					}
				}
				else
				{
					result.Error = Errors.ErrorRegistryRead;
					result.Success = false;
					return result;
				}
			}

			result.Success = true;
			return result;
		}

		/// <summary>
		/// Writes a raw entity to the given subkey, in the key chosen by the entity's own
		/// EntityType value. There is no lookup, licence check or timestamp update here. Empty
		/// values remove stored ones, as in SaveAsync.
		/// </summary>
		public ResultSaveEntity SaveEntity(string subKey, ALVARIOCredentialsEntity entity)
		{
			var result = new ResultSaveEntity();
			result.SubKey = subKey;

			var pairs = entity.EntityToKeyValuePairs();

			var entityType = Entities.Mapper.ParseEntityType(entity.EntityType);

			var registryKey = this.GetIdentifiersRegistryKey(entityType, true);
			if (registryKey != null)
			{
				RegistryKey currentRegKey;
				try
				{
					// The subkey is created if missing; a failure here is logged, but a failure
					// while writing values below is not.
					currentRegKey = registryKey.CreateSubKey(subKey, true);
				}
				catch (Exception ex)
				{
					this.eventLog?.LogEntry($"Failed to create registry sub key ({subKey}).\n{ex}", EventLogEntryType.Error);
					result.Error = Errors.UnknownExceptionSave;
					result.Success = false;
					return result;
				}

				try
				{
					foreach (var pair in pairs)
					{
						var name = pair.Key;
						var value = pair.Value;
						if (!string.IsNullOrEmpty(value))
						{
							currentRegKey.SetValue(name, value);
						}
						else
						{
							if (currentRegKey.GetValue(name) != null)
							{
								currentRegKey.DeleteValue(name);
							}
						}
					}
				}
				catch
				{
					result.Error = Errors.UnknownExceptionSave;
					result.Success = false;
					return result;
				}
			}
			else
			{
				// When the identifiers key cannot be opened, nothing is written and a write
				// error is returned.
				result.Error = Errors.ErrorRegistryWrite;
				result.Success = false;
				return result;
			}

			result.Success = true;
			return result;
		}
		#endregion

		#region Identity lookup

		/// <summary>
		/// Runs up to two passes. For the Remote type, the first pass converts or removes Pending
		/// records that match the identity. The second pass collects the records of entityType
		/// whose identity and password hashes both match. Parallel.ForEach blocks until the first
		/// pass ends, so records converted there are already Remote when the second pass reads
		/// them.
		/// </summary>
		private List<IRDXCredentialsBase> GetIdentifiers(RegistryKey registryKey,
			string identityHash,
			string identityWithPasswordHash,
			string identityWithImportedPasswordHash,
			string password,
			EntityTypes entityType,
			long timestamp,
			bool includeDeleted,
			bool deleteInvalidated,
			out bool invalidPassword)
		{
			
			// The out value is assigned first so it is always set, and it is replaced with the
			// shared flag at the end.
			invalidPassword = false;
			var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = MAX_DEGREE_OF_PARALLELISM };
			// The conversion pass runs only for Remote requests, and each subkey is opened
			// writable so its values can be rewritten.
			if (entityType == EntityTypes.Remote)
			{
				// Changes store info
				Parallel.ForEach(registryKey.GetSubKeyNames(), parallelOptions, (subKey) =>
				{
					if (!LooksLikeGuid(subKey)) return;

					using (var currentRegKey = registryKey.OpenSubKey(subKey, true))
					{
						if (currentRegKey == null) return;
						if (currentRegKey.GetValue("CI_H") == null) return;

						var deleted = Entities.Mapper.ParseTimestamp(currentRegKey.GetValue("TS_D"));
						if (!includeDeleted && deleted != 0) return;

						var created = Entities.Mapper.ParseTimestamp(currentRegKey.GetValue("TS_C"));
						var updated = Entities.Mapper.ParseTimestamp(currentRegKey.GetValue("TS_U"));
						// Skips a record when all three stamps are earlier than timestamp; with -1
						// and stamps of 0 or more, no record is skipped here.
						if (timestamp > created && timestamp > updated && timestamp > deleted) return;

						var currentEntityType = Entities.Mapper.ParseEntityType(currentRegKey.GetValue("ET"));
						// Only Pending records go through conversion; Remote ones are left for the
						// second pass.
						if (currentEntityType != EntityTypes.Pending) return;

						var currentCiHash = currentRegKey.GetValue("CI_H");
						if (currentCiHash == null || !this.hashProvider.CompareHash(identityHash, currentCiHash.ToString())) return;

						var currentCpHash = currentRegKey.GetValue("CP_H");
						// Conversion needs both CP_H and ID_E, and CP_H must match the identity
						// hashed with the import password. Otherwise the matching Pending record
						// is deleted below.
						var storedEncryptedId = currentRegKey.GetValue("ID_E");

						// Compute info
						if (currentCpHash != null && storedEncryptedId != null && this.hashProvider.CompareHash(identityWithImportedPasswordHash, currentCpHash.ToString()))
						{
							// The id is decrypted with the import password, then encrypted with
							// the user's password. The password is encrypted with the id, and CP_H
							// is set to the identity-with-password hash, so the second pass will
							// accept the record for this password.
							var id = this.cryptoProvider.Decrypt(IMPORT_PASS, (string)storedEncryptedId);
							var encryptedId = this.cryptoProvider.Encrypt(password, id);
							var encryptedPassword = this.cryptoProvider.Encrypt(id, password);

							currentRegKey.SetValue("ID_E", encryptedId);
							// The entity type is written back as a hex string, so Remote (2) is
							// stored as "0x2".
							currentRegKey.SetValue("ET", $"0x{Convert.ToString((int)EntityTypes.Remote, 16)}");
							currentRegKey.SetValue("CP_H", identityWithPasswordHash);
							currentRegKey.SetValue("PW_E", encryptedPassword);
						}
						else
						{
							// The whole subkey tree is deleted through a separate writable
							// identifiers handle. A failure is logged, and the scan goes on.
							var deleteRegistryKey = this.GetIdentifiersRegistryKey(entityType, true);
							if (deleteRegistryKey != null)
							{
								try
								{
									deleteRegistryKey.DeleteSubKeyTree(subKey);
								}
								catch (Exception ex)
								{
									this.eventLog?.LogEntry($"Failed to delete registry sub key ({subKey}).\n{ex}", EventLogEntryType.Error);
								}
							}
						}
					}
				});
			}

			// Normal run
			var subKeyNames = registryKey.GetSubKeyNames();
			// Threads add matches concurrently, so the order of the returned list is not defined.
			var resultBag = new ConcurrentBag<IRDXCredentialsBase>();
			// Shared across threads but only ever set to true, so concurrent writes cannot
			// conflict.
			var passwordInvalid = false;

			Parallel.ForEach(subKeyNames, parallelOptions, (subKey) =>
			{
				if (!LooksLikeGuid(subKey)) return;

				using (var currentRegKey = registryKey.OpenSubKey(subKey))
				{
					if (currentRegKey == null) return;
					if (currentRegKey.GetValue("CI_H") == null) return;

					var deleted = Entities.Mapper.ParseTimestamp(currentRegKey.GetValue("TS_D"));
					if (!includeDeleted && deleted != 0) return;

					var created = Entities.Mapper.ParseTimestamp(currentRegKey.GetValue("TS_C"));
					var updated = Entities.Mapper.ParseTimestamp(currentRegKey.GetValue("TS_U"));
					if (timestamp > created && timestamp > updated && timestamp > deleted) return;

					var currentEntityType = Entities.Mapper.ParseEntityType(currentRegKey.GetValue("ET"));
					if (currentEntityType != entityType) return;

					var currentCiHash = currentRegKey.GetValue("CI_H");
					if (currentCiHash == null || !this.hashProvider.CompareHash(identityHash, currentCiHash.ToString())) return;

					var currentCpHash = currentRegKey.GetValue("CP_H");
					// The identity matched but the password hash did not (or is missing). The flag
					// is raised, the record is left out, and with deleteInvalidated its subkey
					// tree is removed. A failed removal is only logged.
					if (currentCpHash == null || !this.hashProvider.CompareHash(identityWithPasswordHash, currentCpHash.ToString()))
					{
						passwordInvalid = true;
						if (deleteInvalidated)
						{
							var deleteRegistryKey = this.GetIdentifiersRegistryKey(entityType, true);
							if (deleteRegistryKey != null)
							{
								try
								{
									deleteRegistryKey.DeleteSubKeyTree(subKey);
									return; 
								}
								catch (Exception ex)
								{
									this.eventLog?.LogEntry($"Failed to delete registry sub key ({subKey}).\n{ex}", EventLogEntryType.Error);
								}
							}
						}
						return;
					}

					var values = new Dictionary<string, string>(StringComparer.Ordinal);
					foreach (var name in currentRegKey.GetValueNames())
					{
						var value = currentRegKey.GetValue(name);
						if (value != null) values[name] = value.ToString();
					}

					var entity = new ALVARIOCredentialsEntity();
					entity.EntityFromKeyValuePairs(values);

					// The model is built with the caller's password, which was just checked
					// against CP_H.
					var credential = this.mapper.MapUsingPassword(entity, subKey, password);
					resultBag.Add(credential);
				}
			});

			invalidPassword = passwordInvalid;
			return resultBag.ToList();
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Returns where information will be stored
		/// </summary>
		/// <param name="entityType">Type of entity (Local/Network)</param>
		/// <param name="writable">Case we are going to modify info True/False</param>
		/// <returns>Registry Key of identifiers for that entity type</returns>
		private RegistryKey GetIdentifiersRegistryKey(EntityTypes entityType, bool writable = false)
		{
			// Each call opens fresh handles; callers dispose only the returned identifiers key.
			// Local maps to IdentifiersLocal, and Remote and Pending map to IdentifiersNetwork.
			// CreateSubKey creates the key if it is missing. Any other type, or any registry
			// exception, gives null and an event log entry.
			RegistryKey result = null;

			if (baseRegistryKey != null)
			{
				try
				{
					// The parent key is opened for writing so the identifiers subkey can be
					// created if it is missing. It is opened afresh: on Mono, disposing another
					// handle of the Braribex key drops the kept one.
					result = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Configuration.REGISTRY_VIEW)
						.OpenSubKey("SOFTWARE", false).OpenSubKey("Braribex", false).OpenSubKey("ALVARIO", true);
					if (result != null)
					{
						switch (entityType)
						{
							case EntityTypes.Local:
								result = result.CreateSubKey("IdentifiersLocal", writable);
								break;
							case EntityTypes.Remote:
							case EntityTypes.Pending:
								result = result.CreateSubKey("IdentifiersNetwork", writable);
								break;
							default:
								// Unknown entity types are turned into the null result by the
								// catch below.
								throw new Exception();
						}
					}
					else
					{
						result = null;
						this.eventLog?.LogEntry("Failed to open ALVARIO registry key.\n", EventLogEntryType.Error);
					}
				}
				catch (Exception ex)
				{
					result = null;
					this.eventLog?.LogEntry($"Failed to open ALVARIO registry key.\n{ex}", EventLogEntryType.Error);
				}
			}

			return result;
		}

		/// <summary>
		/// Creates a new ramdom GUID in string
		/// </summary>
		/// <returns>New random Guid</returns>
		private string GenerateRandomSubkey()
		{
			// Guid.ToString gives the 36-character form with dashes, which LooksLikeGuid accepts,
			// lowercased.
			var temp = Guid.NewGuid().ToString().ToLower();
			return temp;
		}

		/// <summary>
		/// Creates a new random Guid and searches on registry if the Guid is unque, it itearates 
		/// until a new SubKey is found
		/// </summary>
		/// <param name="entityType">Type of entity (Local/Network)</param>
		/// <returns>SubKey Guid unique for local credentials</returns>
		private string CreateUniqueSubKey(EntityTypes entityType)
		{
			// Repeats until a generated name is not already a subkey. If the identifiers key
			// cannot be opened, the first name is accepted without that check.
			var subKey = string.Empty;
			var registryKey = this.GetIdentifiersRegistryKey(entityType);
			while (string.IsNullOrEmpty(subKey))
			{
				subKey = GenerateRandomSubkey();
				if (registryKey != null)
				{
					var existingKey = registryKey.OpenSubKey(subKey);
					if (existingKey != null)
					{
						subKey = string.Empty;
					}
				}
			}
			return subKey;
		}

		/// <summary>
		/// Determines whether the received value is a valid GUID
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		private static bool LooksLikeGuid(string s)
		{
			// Only the length and the four dash positions are checked, not the hex digits.
			// "12345678-abcd-abcd-abcd-123456789012" passes, while a braced GUID of 38 characters
			// fails.
			if (s == null || s.Length != 36) return false;
			return s[8] == '-' && s[13] == '-' && s[18] == '-' && s[23] == '-';
		}

		#endregion


		#region IDisposable Support
		/// <summary>
		/// Releases the licence info, the event log and the base key opened in the constructor;
		/// keys returned by GetIdentifiersRegistryKey are disposed by their callers.
		/// </summary>
		public void Dispose()
		{
			((IDisposable)this.licenseInfo)?.Dispose();
			this.eventLog?.Dispose();
			this.baseRegistryKey?.Dispose();
		}
		#endregion

	}
}
