using ALVARIO.CredentialStorage.Entities.Enums;
using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.Server.Shared.Enums;
using ALVARIO.Server.Shared.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ALVARIO.CredentialStorage.Interfaces
{
	using ALVARIO.CredentialStorage.Results;

	/// <summary>
	/// Интерфейс для работы с хранилищем
	/// </summary>
	internal interface IStorage : IDisposable
	{
		/// <summary>
		/// Типа хранилища
		/// </summary>
		StorageTypes StorageType { get; }

		/// <summary>
		/// Получить данные по идентификатору
		/// </summary>
		/// <param name="id">Идентификатор</param>
		/// <param name="loginRequest">От подключения к сервису</param>
		/// <param name="hostName">Имя локального компьютера</param>
		/// <returns></returns>
		Task<ResultGetById> GetByIdAsync(string id, bool loginRequest = false, string hostName = null, CredentialTypes? credentialType = null);

		/// <summary>
		/// Получить пачку данных по идентификаторам.
		/// </summary>
		/// <param name="ids">Идентификаторы</param>
		/// <returns></returns>
		Task<ResultGetByIds> GetByIdsAsync(List<string> ids);

		/// <summary>
		/// Получить данные по идентификатору
		/// </summary>
		/// <param name="template">Шаблон по которому произвудится получение идентификатора хранилища</param>
		/// <returns></returns>
		Task<ResultGetIdByTemplate> GetIdByTemplateAsync(string template);

		/// <summary>
		/// Сохранить данные
		/// </summary>
		/// <param name="alvarioCredentials">Данные для сохранения</param>
		/// <returns></returns>
		Task<ResultSave> SaveAsync(IRDXCredentialsBase alvarioCredentials);

		/// <summary>
		/// Сохранить данные
		/// </summary>
		/// <param name="credentials">Данные для сохранения</param>
		/// <returns></returns>
		Task<ResultSaveCredentials> SaveCredentialsAsync(List<IRDXCredentialsBase> credentials);

		/// <summary>
		/// Удалить данные
		/// </summary>
		/// <param name="id">Идентификатор</param>
		/// <returns></returns>
		Task<ResultDelete> DeleteAsync(string id);

		/// <summary>
		/// Получить данные для проведения синхронизации с локальным/удаленным хранилищем.
		/// </summary>
		/// <param name="credentialIdentity">Информация о подключении к хранилищу данных</param>
		/// <param name="password">Пароль от хранилища</param>
		/// <param name="deleteInvalidated">Удалить поврежденные данные</param>
		/// <returns></returns>
		Task<ResultGetByIdentity> GetByIdentityAsync(IRDXCredentialIdentity credentialIdentity, string password, bool deleteInvalidated = false);

		/// <summary>
		/// Получить данные выборочно по дате обновления. Работает только с serverStorage == true.
		/// </summary>
		/// <param name="credentialIdentity">Информация о подключении к хранилищу данных</param>
		/// <param name="password">Пароль от хранилища</param>
		/// <param name="timestamp">Timestamp</param>
		/// <returns>ResultGetByStamp</returns>
		Task<ResultGetByStamp> GetByStampAsync(IRDXCredentialIdentity credentialIdentity, string password, long timestamp = -1);

		/// <summary>
		/// Получить сохраненные пользовательские настройки
		/// </summary>
		/// <param name="credentialIdentity"></param>
		Task<ResultGetUserSettings> GetUserSettingsAsync(IRDXCredentialIdentity credentialIdentity);

		/// <summary>
		/// Сохранить пользовательские настройки
		/// </summary>
		/// <param name="credentialIdentity"></param>
		/// <param name="model">Пользовательские настройки</param>
		Task<ResultSaveUserSettings> SaveUserSettingsAsync(IRDXCredentialIdentity credentialIdentity, SettingsUserModel model);

		/// <summary>
		/// Получить сохраненные настройки для компьютера
		/// </summary>
		/// <param name="machineName">Имя компьютера</param>
		Task<ResultGetMachineSettings> GetMachineSettingsAsync(string machineName);

		/// <summary>
		/// Сохранить настройки для компьютера
		/// </summary>
		/// <param name="machineName">Имя компьютера</param>
		/// <param name="model">Настройки компьютера</param>
		Task<ResultSaveMachineSettings> SaveMachineSettingsAsync(string machineName, SettingsMachineModel model);

		/// <summary>
		/// Освобождает ресурсы, занятые экземпляром объекта <see cref="IStorage"/>.
		/// </summary>
		void Dispose();
	}
}
