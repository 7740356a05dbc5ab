using System;
using ALVARIO.CredentialStorage.Entities.Interfaces;

namespace ALVARIO.CredentialStorage.Interfaces
{
	/// <summary>
	/// Базовый класс для реализации backup
	/// </summary>
	internal class IBackup
	{
		/// <summary>
		/// Тип файла ALVARIO.Client.Sign
		/// </summary>
		private String Type { get; set; }
		/// <summary>
		/// Версия текущего файла 1 - устаревший AES-128, 2 - TripleDES
		/// </summary>
		private int Version { get; set; }
	}
}
