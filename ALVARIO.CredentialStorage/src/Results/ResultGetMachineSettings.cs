using ALVARIO.Server.Shared.Results;

namespace ALVARIO.CredentialStorage.Results
{
	/// <summary>
	/// Результат выполнения GetMachineSettings
	/// </summary>
	internal class ResultGetMachineSettings : BaseResult
	{
		/// <summary>
		/// Дата обновления глобальных данных
		/// </summary>
		public long G_Updated { get; set; }
		/// <summary>
		/// Данные, которые пока не уточнены
		/// </summary>
		public bool FutureProperty { get; set; }
		/// <summary>
		/// Дата обновления
		/// </summary>
		public long Updated { get; set; }
	}
}
