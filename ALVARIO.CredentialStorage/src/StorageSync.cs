using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using ALVARIO.CredentialStorage.Entities;
using ALVARIO.CredentialStorage.Entities.Enums;
using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.CredentialStorage.Interfaces;
using ALVARIO.CredentialStorage.Results;
using ALVARIO.Server.Shared;

namespace ALVARIO.CredentialStorage
{
	/// <summary>
	/// Reconciles a credential set against a local store and a remote store, reading both from the
	/// last successful sync stamp onward.
	/// </summary>
	internal class StorageSync
	{
		/// <summary>
		/// Синхронизация локального хранилища с удаленным.
		/// Сравнение данных из локального хранилища с удаленным.
		/// Передать в удаленное хранилище актуальные данные (если они отили на локальной машине).
		/// Передать в локальное хранилище актуальные данные, (если они есть удлененном хранилище).
		/// </summary>
		/// <param name="credentialsCurrent">Данные из локального хранилища</param>
		/// <param name="credentialsRemote">Данные из удаленного хранилища</param>
		/// <returns></returns>
		private static List<IRDXCredentialsBase> Sync(IList<IRDXCredentialsBase> credentialsCurrent, IList<IRDXCredentialsBase> credentialsRemote)
		{
			// Collects the entries from the second list that the first list's owner must receive,
			// either newer or absent.
			var uploadRemote = new List<IRDXCredentialsBase>();

			//Текушие данные в локальном хранилище
			//Передать в удаленное хранилище актуальные данные
			foreach (var credentialCurrent in credentialsCurrent)
			{
				// Picks the newest matching entry by its latest of Created, Updated and Deleted,
				// so duplicates of one Id resolve to one.
				var credentialRemote = credentialsRemote.Where(x => x.Id == credentialCurrent.Id).OrderByDescending(x => Math.Max(x.Created, Math.Max(x.Updated, x.Deleted))).FirstOrDefault();

				//Сравниваем время изменения данных
				var currentStamp = Math.Max(credentialCurrent.Created, Math.Max(credentialCurrent.Updated, credentialCurrent.Deleted));
				// A missing match counts as stamp zero, but the add below also requires a match,
				// so absent entries are handled only by the second loop.
				var remoteStamp = credentialRemote == null ? 0 : Math.Max(credentialRemote.Created, Math.Max(credentialRemote.Updated, credentialRemote.Deleted));

				//Если данные в удаленном хранилище новее - помещяем в массив для передачи
				if (credentialRemote != null && currentStamp < remoteStamp) uploadRemote.Add(credentialRemote);
			}

			//Текущие данные в удаленном хранилище
			//Передать в локальное хранилище актуальные данные
			foreach (var credentialRemote in credentialsRemote)
			{
				// Entries whose Id is absent from the first list are always taken, whatever their
				// stamps.
				if (!credentialsCurrent.Where(x => x.Id == credentialRemote.Id).Any()) uploadRemote.Add(credentialRemote);
			}

			return uploadRemote;
		}
		/// <summary>
		/// Same reconciliation as above for stored entities, matched on IdentityHash and IdHash
		/// together, with stamps parsed from their text fields.
		/// </summary>
		private static List<IRDXCredentialsEntity> Sync(List<IRDXCredentialsEntity> entitiesCurrent, List<IRDXCredentialsEntity> entitiesRemote)
		{
			var uploadRemote = new List<IRDXCredentialsEntity>();

			//Текушие данные в локальном хранилище
			//Передать в удаленное хранилище актуальные данные
			foreach (var entityCurrent in entitiesCurrent)
			{
				// Only entries sharing both hashes count as the same entity; the newest of them is
				// compared.
				var entityRemote = entitiesRemote.Where(x => x.IdentityHash == entityCurrent.IdentityHash && x.IdHash == entityCurrent.IdHash).OrderByDescending(x => Math.Max(Entities.Mapper.ParseTimestamp(x.Created), Math.Max(Entities.Mapper.ParseTimestamp(x.Updated), Entities.Mapper.ParseTimestamp(x.Deleted)))).FirstOrDefault();

				//Сравниваем время изменения данных
				var currentStamp = Math.Max(Entities.Mapper.ParseTimestamp(entityCurrent.Created), Math.Max(Entities.Mapper.ParseTimestamp(entityCurrent.Updated), Entities.Mapper.ParseTimestamp(entityCurrent.Deleted)));
				var remoteStamp = entityRemote == null ? 0 : Math.Max(Entities.Mapper.ParseTimestamp(entityRemote.Created), Math.Max(Entities.Mapper.ParseTimestamp(entityRemote.Updated), Entities.Mapper.ParseTimestamp(entityRemote.Deleted)));

				//Если данные в удаленном хранилище новее - помещяем в массив для передачи
				if (entityRemote != null && currentStamp < remoteStamp) uploadRemote.Add(entityRemote);
			}

			//Текущие данные в удаленном хранилище
			//Передать в локальное хранилище актуальные данные
			foreach (var entityRemote in entitiesRemote)
			{
				// Any entity whose hash pair is absent from the first list is taken.
				if (!entitiesCurrent.Where(x => x.IdentityHash == entityRemote.IdentityHash && x.IdHash == entityRemote.IdHash).Any()) uploadRemote.Add(entityRemote);
			}

			return uploadRemote;
		}
		/// <summary>
		/// Синхронизация локального хранилища с удаленным.
		/// </summary>
		/// <param name="credentialIdentity">Информация по подключению к локальному хранилищу</param>
		/// <param name="password">Пароль</param>
		/// <param name="clientSetting">Клиентские настройки</param>
		/// <param name="storageLocal">Способ подключения к локальному хранилищу</param>
		/// <param name="storageRemote">Способ подключения к удаленному хранилищу</param>
		/// <returns></returns>
		public static async Task<bool> Synchronize(IRDXCredentialIdentity credentialIdentity, string password, ClientSetting clientSetting, IStorage storageLocal, IStorage storageRemote)
		{
			//Полсденяя успешная синхронизация
			var lastSync = clientSetting.GetLastSyncStamp(credentialIdentity);

			//Текущее время синхронизации
			var newSync = DateTime.UtcNow.Ticks;

			//Проверяем текущие данные в локальном хранилище
			var credentialsLocal = await storageLocal.GetByStampAsync(credentialIdentity, password, lastSync);

			//Проверяем данные в удаленном хранилище
			var credentialsRemote = await storageRemote.GetByStampAsync(credentialIdentity, password, lastSync);

			// A failed read or a null list on either side skips the sync and leaves the last sync
			// stamp unchanged.
			if (credentialsLocal.Success && credentialsRemote.Success && credentialsLocal.Credentials != null && credentialsRemote.Credentials != null)
			{
				// With nothing changed on either side, false is returned and the stamp is not
				// advanced.
				if (credentialsLocal.Credentials.Count > 0 || credentialsRemote.Credentials.Count > 0)
				{
					//Выполняем синхронизацию
					var localUpdate = Sync(credentialsLocal.Credentials, credentialsRemote.Credentials);

					for (var i = 0; i < localUpdate.Count; i++)
					{
						localUpdate[i].EntityType = EntityTypes.Local;

						if (String.IsNullOrEmpty(localUpdate[i].Domain) || localUpdate[i].Domain == "*")
						{
							var userIdentity = WindowsIdentity.GetCurrent().Name;
							if (userIdentity.Contains("\\"))
							{
								var domainArray = userIdentity.Split('\\');
								localUpdate[i].Domain = domainArray[0];
							}
						}
					}

					// Arguments are swapped, so this yields remote-bound entries: local ones newer
					// than or missing from the remote set.
					var remoteUpdate = Sync(credentialsRemote.Credentials, credentialsLocal.Credentials);

					for (var i = 0; i < remoteUpdate.Count; i++) remoteUpdate[i].EntityType = EntityTypes.Remote;

					//Обновляем данные в локальном хранилище
					await storageLocal.SaveCredentialsAsync(localUpdate);

					//Обновляем данные в удаленном хранилище
					await storageRemote.SaveCredentialsAsync(remoteUpdate);

					//Сохраняем дату последней успешной синхронизации
					clientSetting.SetLastSyncStamp(credentialIdentity, newSync);

					// The stamp is taken before reading, so changes made during the sync are
					// picked up next time.
					return true;
				}
			}

			return false;
		}
	}
}
