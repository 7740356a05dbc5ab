using ALVARIO.CredentialStorage.Attributes;
using ALVARIO.CredentialStorage.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ALVARIO.CredentialStorage.Extensions
{
    static class ALVARIOCredentialsEntityExtensions
    {
        /// <summary>
        /// Builds one entry per property marked with EntityAttribute, keyed by the attribute name.
        /// A null value is stored as an empty string, and a duplicate key keeps the first value
        /// met.
        /// </summary>
        public static Dictionary<string, string> EntityToKeyValuePairs(this IRDXCredentialsEntity entity)
        {
            // Create an empty dictionary.
            Dictionary<string, string> dict = new Dictionary<string, string>();

            // Loop through the properties of the provided credential set entity.
            foreach (PropertyInfo propertyInfo in entity.GetType().GetProperties())
            {
                // Get any custom attributes associated with the property.
                object[] attributes = propertyInfo.GetCustomAttributes(typeof(EntityAttribute), true);

                // Properties without the attribute are left out of the dictionary.
                if (attributes != null && attributes.Length > 0)
                {
                    // Get the property name from the custom attributes.
                    string name = ((EntityAttribute)attributes[0]).Name;

                    // Get the property value from the property itself.
                    object nameValue = propertyInfo.GetValue(entity);
                    string nameValueString = String.Empty;
                    if (nameValue != null) { nameValueString = nameValue.ToString(); }

                    // Add the value name and value to the dictionary.
                    try { dict.Add(name, nameValueString); }
                    catch { }
                }
            }
            return dict;
        }

        /// <summary>
        /// Fills marked properties from the dictionary by attribute name. Missing keys leave the
        /// property unchanged, and a value that cannot be set is ignored.
        /// </summary>
        public static void EntityFromKeyValuePairs(this IRDXCredentialsEntity entity, Dictionary<string, string> dict)
        {
            // Loop through the properties of the provided credential entity.
            foreach (PropertyInfo propertyInfo in entity.GetType().GetProperties())
            {
                // Get any custom attributes associated with the property.
                object[] attributes = propertyInfo.GetCustomAttributes(typeof(EntityAttribute), true);

                if (attributes != null && attributes.Length > 0)
                {
                    // Get the property name from the custom attributes.
                    string name = ((EntityAttribute)attributes[0]).Name;

                    string nameValueString;
                    // TryGetValue avoids an exception for keys absent from older or partial
                    // records.
                    if (dict.TryGetValue(name, out nameValueString))
                    {
                        try { propertyInfo.SetValue(entity, nameValueString); }
                        catch { }
                    }
                }
            }
        }
    }
}
