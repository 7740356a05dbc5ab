/*
 * Converts entity objects to and from flat string dictionaries, keyed by the EntityAttribute name
 * on each property. Reflection walks every public property of the runtime type and skips those
 * without the attribute. For the rest, the Name of the first attribute found is the key. The group
 * and entry overloads have identical bodies and differ only in the interface they extend, so a
 * change to one should be mirrored in the other.
 */
using ALVARIO.PasswordStorage.Entities.Attributes;
using ALVARIO.PasswordStorage.Entities.Interfaces;
using System;
using System.Collections.Generic;

namespace ALVARIO.PasswordStorage.Entities.Extensions
{
    internal static class PasswordEntityExtensions
    {
        /// <summary>
        /// Builds a key-to-value map. A null property value becomes an empty string, and any other
        /// value uses its ToString.
        /// </summary>
        public static Dictionary<string, string> EntityToKeyValuePairs(this IPasswordGroupEntity entity)
        {
            var dict = new Dictionary<string, string>();

            var props = entity.GetType().GetProperties();
            foreach (var prop in props)
            {
                var attributes = prop.GetCustomAttributes(typeof(EntityAttribute), true);
                if (attributes != null && attributes.Length > 0)
                {
                    var name = ((EntityAttribute)attributes[0]).Name;

                    var valObj = prop.GetValue(entity);
                    string valStr = String.Empty;
                    if (valObj != null) valStr = valObj.ToString();

                    // Dictionary.Add throws on a repeated key. The catch drops that pair, so the
                    // property reflected first keeps its value.
                    try
                    {
                        dict.Add(name, valStr);
                    }
                    catch
                    {
                    }
                }
            }

            return dict;
        }
        /// <summary>
        /// Same as the group overload. For example, an entry whose Title is null yields the pair ET
        /// with an empty string.
        /// </summary>
        public static Dictionary<string, string> EntityToKeyValuePairs(this IPasswordEntryEntity entity)
        {
            var dict = new Dictionary<string, string>();

            var props = entity.GetType().GetProperties();
            foreach (var prop in props)
            {
                var attributes = prop.GetCustomAttributes(typeof(EntityAttribute), true);
                if (attributes != null && attributes.Length > 0)
                {
                    var name = ((EntityAttribute)attributes[0]).Name;

                    var valObj = prop.GetValue(entity);
                    string valStr = String.Empty;
                    if (valObj != null) valStr = valObj.ToString();

                    try
                    {
                        dict.Add(name, valStr);
                    }
                    catch
                    {
                    }
                }
            }

            return dict;
        }

        /// <summary>
        /// Copies values from the map into the tagged properties. Keys missing from the map leave
        /// their property unchanged, and keys in the map that no property claims are ignored.
        /// </summary>
        public static void EntityFromKeyValuePairs(this IPasswordGroupEntity entity, Dictionary<string, string> dict)
        {
            var props = entity.GetType().GetProperties();
            foreach (var prop in props)
            {
                var attributes = prop.GetCustomAttributes(typeof(EntityAttribute), true);
                if (attributes != null && attributes.Length > 0)
                {
                    var name = ((EntityAttribute)attributes[0]).Name;

                    string value;
                    if (dict.TryGetValue(name, out value))
                    {
                        // SetValue throws if the property cannot take a string. That property is
                        // skipped, and the remaining properties still load.
                        try
                        {
                            prop.SetValue(entity, value);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Entry counterpart of the loader above, with the same skip rules.
        /// </summary>
        public static void EntityFromKeyValuePairs(this IPasswordEntryEntity entity, Dictionary<string, string> dict)
        {
            var props = entity.GetType().GetProperties();
            foreach (var prop in props)
            {
                var attributes = prop.GetCustomAttributes(typeof(EntityAttribute), true);
                if (attributes != null && attributes.Length > 0)
                {
                    var name = ((EntityAttribute)attributes[0]).Name;

                    string value;
                    if (dict.TryGetValue(name, out value))
                    {
                        try
                        {
                            prop.SetValue(entity, value);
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
