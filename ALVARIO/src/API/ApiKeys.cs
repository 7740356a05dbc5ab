/*
 * Resolves an API key to its AppTypes value through the key table taken from APIConsts.
 * IsValidApiKey answers yes or no, while GetAppType throws for an unknown key. A null key makes
 * either lookup throw ArgumentNullException.
 */
using ALVARIO.Reader.Shared;
using System;
using System.Collections.Generic;

namespace ALVARIO.API
{
    internal static class ApiKeys
    {
        internal static readonly Dictionary<String, AppTypes> API_KEYS = APIConsts.API_KEYS;

        internal static bool IsValidApiKey(String apiKey)
        {
            AppTypes temp;
            return API_KEYS.TryGetValue(apiKey, out temp);
        }

        internal static AppTypes GetAppType(String apiKey)
        {
            AppTypes temp;
            if (API_KEYS.TryGetValue(apiKey, out temp))
            {
                return temp;
            }
            else
            {
                throw new Exception("Invalid API key.");
            }
        }
    }
}
