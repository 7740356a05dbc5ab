using ALVARIO.Server.Shared.Results;

namespace ALVARIO.CredentialStorage.Results
{
	/// <summary>
	/// Результат выполнения GetUserSettings
	/// </summary>
	internal class ResultGetUserSettings : BaseResult
	{
		/// <summary>
		/// Глобальные настройки. Автоматически выходить при блокировке Windows
		/// </summary>
		public bool G_AutoSignout { get; set; }
		/// <summary>
		/// Глобальные настройки. Полностью выходить из системы при выходе
		/// </summary>
		public bool G_FullSignout { get; set; }
		/// <summary>
		/// Глобальные настройки. Использовать PIN-код
		/// </summary>
		public bool G_PinUse { get; set; }
		/// <summary>
		/// Глобальные настройки. Команда, которая выполняется после успешного входа в Windows/UAC
		/// </summary>
		public string G_OnLoginCmd { get; set; }
		/// <summary>
		/// Глобальные настройки. Дата обновления
		/// </summary>
		public long G_Updated { get; set; }
		/// <summary>
		/// Автоматически выходить при блокировке Windows
		/// </summary>
		public bool AutoSignout { get; set; }
		/// <summary>
		/// Полностью выходить из системы при выходе
		/// </summary>
		public bool FullSignout { get; set; }
		/// <summary>
		/// Использовать PIN-код
		/// </summary>
		public bool PinUse { get; set; }
		/// <summary>
		/// PIN-код
		/// </summary>
		public string PinHash { get; set; }
		/// <summary>
		/// Команда, которая выполняется после успешного входа в Windows/UAC
		/// </summary>
		public string OnLoginCmd { get; set; }
		/// <summary>
		/// Дата обновления
		/// </summary>
		public long Updated { get; set; }
	}
}
