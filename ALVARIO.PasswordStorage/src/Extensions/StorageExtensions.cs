/*
 * Converts a Guid to its default string form, lowercased.
 */
using System;

namespace ALVARIO.PasswordStorage.Extensions
{
	static class StorageExtensions
	{
		public static string ToRegistryKey(this Guid uid)
		{
			return uid.ToString().ToLower();
		}
	}
}
