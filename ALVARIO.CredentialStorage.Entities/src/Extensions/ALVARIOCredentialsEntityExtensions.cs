/*
 * Converts an IRDXCredentialsEntity to and from a string dictionary by reflection over its public
 * properties. Each property's EntityAttribute name is used as its key, and properties without the
 * attribute are skipped.
 */
namespace ALVARIO.CredentialStorage.Entities.Extensions
{
	using Attributes;
	using Interfaces;

	using System;
	using System.Collections.Generic;
	using System.Reflection;

	internal static class ALVARIOCredentialsEntityExtensions
	{
		public static Dictionary<string, string> EntityToKeyValuePairs(this IRDXCredentialsEntity entity)
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
			Type t = entity.GetType();
			PropertyInfo[] properties = t.GetProperties();
			foreach (PropertyInfo pinfo in properties)
			{
				object[] attrs = pinfo.GetCustomAttributes(typeof(EntityAttribute), true);
				if (attrs != null && attrs.Length > 0)
				{
					// Only the first EntityAttribute is used. A null value is stored as an empty
					// string, so a null Password comes back as "" after a round trip.
					string key = ((EntityAttribute)attrs[0]).Name;
					object val = pinfo.GetValue(entity);
					string value = string.Empty;
					if (val != null)
					{
						value = val.ToString();
					}
					try
					{
						// Add throws on a repeated key; the catch drops the later property, so the
						// first one keeps the key.
						result.Add(key, value);
					}
					catch
					{

					}
				}
			}
			return result;
		}

		public static void EntityFromKeyValuePairs(this IRDXCredentialsEntity entity, Dictionary<string, string> dict)
		{
			Type t = entity.GetType();
			PropertyInfo[] properties = t.GetProperties();
			foreach (PropertyInfo pinfo in properties)
			{
				object[] attrs = pinfo.GetCustomAttributes(typeof(EntityAttribute), true);
				if (attrs != null && attrs.Length > 0)
				{
					string key = ((EntityAttribute)attrs[0]).Name;
					string value;
					if (dict.TryGetValue(key, out value))
					{
						try
						{
							// SetValue throws for a property that cannot take a string, and the
							// catch skips it. A key missing from dict leaves its property
							// untouched.
							pinfo.SetValue(entity, value);
						}
						catch
						{
						}
					}
				}
			}
		}
	}
}
