/*
 * Holds a string Type and an integer Version as auto-properties.
 */
using System;

namespace ALVARIO.PasswordStorage.Interfaces
{
	class IBackup
	{
		string Type { get; set; }

		int Version { get; set; }
	}
}
