/*
 * Converts server response and settings model objects into the client's result objects, and
 * settings results back into models, by copying properties one at a time. Every Map is an
 * extension method, so the overload is chosen by the static type of the object it is called on.
 * Every mapping from a response copies Success, Error and ErrorCode. The mappings from settings
 * models and back to models do not set them. ParseStorageType turns a hex string, or a string
 * passed as an object, into a storage type value, and returns Local when it cannot.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ALVARIO.CredentialStorage
{
    internal static class Mapper
    {
        public static Results.ResultGetById Map(this Server.Shared.Responses.ResponseGetById response)
        {
            Results.ResultGetById result = new Results.ResultGetById();
            result.Success = response.Success;
            result.Error = response.Error;
            result.ErrorCode = response.ErrorCode;
            // The credentials object is assigned by reference, so the result and the response
            // share the same instance.
            result.AlvarioCredentials = response.AlvarioCredentials;
            result.SubKey = response.SubKey;
            return result;
        }

        public static Results.ResultGetByIds Map(this Server.Shared.Responses.ResponseGetByIds response)
        {
            Results.ResultGetByIds result = new Results.ResultGetByIds();
            result.Success = response.Success;
            result.Error = response.Error;
            result.ErrorCode = response.ErrorCode;
            // response.AlvarioCredentials must not be null here. The identity and stamp mappings below
            // pass a null list through instead.
            result.AlvarioCredentials = new List<Entities.Interfaces.IRDXCredentialsBase>();
            // A new list is filled instead of reusing the response's collection, so changes to the
            // result list leave the response untouched.
            foreach (Entities.ALVARIOCredentialsCompat credential in response.AlvarioCredentials)
            {
                // The explicit cast throws InvalidCastException for an element that does not
                // implement the interface, and nothing here catches it.
                result.AlvarioCredentials.Add((Entities.Interfaces.IRDXCredentialsBase)credential);
            }
            return result;
        }

        public static Results.ResultGetByIdentity Map(this Server.Shared.Responses.ResponseGetByIdentity response)
        {
            Results.ResultGetByIdentity result = new Results.ResultGetByIdentity();
            result.Success = response.Success;
            result.Error = response.Error;
            result.ErrorCode = response.ErrorCode;
            // ToList builds a separate list, so adding to or removing from the result does not
            // alter the response's collection.
            result.Credentials = response.Credentials != null ? response.Credentials.Select(x => { return (Entities.Interfaces.IRDXCredentialsBase)x; }).ToList() : null;
            result.InvalidPassword = response.InvalidPassword;
            return result;
        }

        /// <summary>
        /// Same shape as the identity mapping, but it carries Timestamp instead of InvalidPassword.
        /// </summary>
        public static Results.ResultGetByStamp Map(this Server.Shared.Responses.ResponseGetByStamp response)
        {
            Results.ResultGetByStamp result = new Results.ResultGetByStamp();
            result.Success = response.Success;
            result.Error = response.Error;
            result.ErrorCode = response.ErrorCode;
            result.Credentials = response.Credentials != null ? response.Credentials.Select(x => { return (Entities.Interfaces.IRDXCredentialsBase)x; }).ToList() : null;
            result.Timestamp = response.Timestamp;
            return result;
        }

        public static Results.ResultGetIdByTemplate Map(this Server.Shared.Responses.ResponseGetIdByTemplate response)
        {
            Results.ResultGetIdByTemplate result = new Results.ResultGetIdByTemplate();
            result.Success = response.Success;
            result.Error = response.Error;
            result.ErrorCode = response.ErrorCode;
            result.Id = response.Id;

            return result;
        }

        public static Results.ResultSave Map(this Server.Shared.Responses.ResponseSave response)
        {
            Results.ResultSave result = new Results.ResultSave();
            result.Id = response.Id;
            result.SubKey = response.SubKey;
            result.Success = response.Success;
            result.Error = response.Error;
            result.ErrorCode = response.ErrorCode;

            return result;
        }

        /// <summary>
        /// Save-credentials, delete and both settings-save responses carry only status fields, so
        /// their mappings copy just Success, Error and ErrorCode.
        /// </summary>
        public static Results.ResultSaveCredentials Map(this Server.Shared.Responses.ResponseSaveCredentials response)
        {
            Results.ResultSaveCredentials result = new Results.ResultSaveCredentials();
            result.Success = response.Success;
            result.Error = response.Error;
            result.ErrorCode = response.ErrorCode;

            return result;
        }

        public static Results.ResultDelete Map(this Server.Shared.Responses.ResponseDelete response)
        {
            Results.ResultDelete result = new Results.ResultDelete();
            result.Success = response.Success;
            result.Error = response.Error;
            result.ErrorCode = response.ErrorCode;

            return result;
        }
        
        /// <summary>
        /// The global values (G_ prefix) and the per-user values are copied side by side, so both
        /// sets reach the caller unchanged.
        /// </summary>
        public static Results.ResultGetUserSettings Map(this Server.Shared.Responses.ResponseGetUserSettings response)
        {
            Results.ResultGetUserSettings result = new Results.ResultGetUserSettings();
            result.Success = response.Success;
            result.Error = response.Error;
            result.ErrorCode = response.ErrorCode;
            result.G_AutoSignout = response.G_AutoSignout;
            result.G_FullSignout = response.G_FullSignout;
            result.G_PinUse = response.G_PinUse;
            result.G_OnLoginCmd = response.G_OnLoginCmd;
            result.G_Updated = response.G_Updated;
            result.AutoSignout = response.AutoSignout;
            result.FullSignout = response.FullSignout;
            result.PinUse = response.PinUse;
            result.PinHash = response.PinHash;
            result.OnLoginCmd = response.OnLoginCmd;
            result.Updated = response.Updated;
            return result;
        }

        /// <summary>
        /// Builds a result from stored settings instead of a server response, so Success, Error and
        /// ErrorCode are not set. With no global model, each G_ field takes its type default,
        /// except G_OnLoginCmd, which becomes an empty string instead of null.
        /// </summary>
        public static Results.ResultGetUserSettings Map(this Server.Shared.Models.SettingsUserModel response, Server.Shared.Models.SettingsGlobalModel global = null)
        {
            Results.ResultGetUserSettings result = new Results.ResultGetUserSettings();
            result.G_AutoSignout = global != null ? global.AutoSignout : default;
            result.G_FullSignout = global != null ? global.FullSignout : default;
            result.G_PinUse = global != null ? global.PinUse : default;
            result.G_OnLoginCmd = global != null ? global.OnLoginCmd : string.Empty;
            result.G_Updated = global != null ? global.Updated : default;
            // Unlike global, response is read without a null check, so a null response throws
            // here.
            result.AutoSignout = response.AutoSignout;
            result.FullSignout = response.FullSignout;
            result.PinUse = response.PinUse;
            result.PinHash = response.PinHash;
            result.OnLoginCmd = response.OnLoginCmd;
            result.Updated = response.Updated;
            return result;
        }

        public static Results.ResultGetMachineSettings Map(this Server.Shared.Responses.ResponseGetMachineSettings response)
        {
            Results.ResultGetMachineSettings result = new Results.ResultGetMachineSettings();
            result.Success = response.Success;
            result.Error = response.Error;
            result.ErrorCode = response.ErrorCode;
            result.G_Updated = response.G_Updated;
            result.FutureProperty = response.FutureProperty;
            result.Updated = response.Updated;
            return result;
        }

        /// <summary>
        /// Works like the user settings overload: without a global model G_Updated takes its
        /// default, and the status fields are not set.
        /// </summary>
        public static Results.ResultGetMachineSettings Map(this Server.Shared.Models.SettingsMachineModel model, Server.Shared.Models.SettingsGlobalModel global = null)
        {
            Results.ResultGetMachineSettings result = new Results.ResultGetMachineSettings();
            result.G_Updated = global != null ? global.Updated : default;
            result.FutureProperty = model.FutureProperty;
            result.Updated = model.Updated;
            return result;
        }

        public static Results.ResultSaveUserSettings Map(this Server.Shared.Responses.ResponseSaveUserSettings response)
        {
            Results.ResultSaveUserSettings result = new Results.ResultSaveUserSettings();
            result.Success = response.Success;
            result.Error = response.Error;
            result.ErrorCode = response.ErrorCode;
            return result;
        }

        public static Results.ResultSaveMachineSettings Map(this Server.Shared.Responses.ResponseSaveMachineSettings response)
        {
            Results.ResultSaveMachineSettings result = new Results.ResultSaveMachineSettings();
            result.Success = response.Success;
            result.Error = response.Error;
            result.ErrorCode = response.ErrorCode;
            return result;
        }

        /// <summary>
        /// The reverse step for user settings keeps only the per-user fields. The G_ values and the
        /// status fields are dropped, so mapping a model to a result and back loses the global
        /// part.
        /// </summary>
        public static Server.Shared.Models.SettingsUserModel Map(this Results.ResultGetUserSettings result)
        {
            Server.Shared.Models.SettingsUserModel model = new Server.Shared.Models.SettingsUserModel();
            model.AutoSignout = result.AutoSignout;
            model.FullSignout = result.FullSignout;
            model.PinUse = result.PinUse;
            model.PinHash = result.PinHash;
            model.OnLoginCmd = result.OnLoginCmd;
            model.Updated = result.Updated;
            return model;
        }

        /// <summary>
        /// The reverse step for machine settings carries only FutureProperty and Updated, leaving
        /// G_Updated and the status fields behind.
        /// </summary>
        public static Server.Shared.Models.SettingsMachineModel Map(this Results.ResultGetMachineSettings result)
        {
            Server.Shared.Models.SettingsMachineModel model = new Server.Shared.Models.SettingsMachineModel();
            model.FutureProperty = result.FutureProperty;
            model.Updated = result.Updated;
            return model;
        }

        /// <summary>
        /// Parse storage type from the string that was received from <see cref="Server.Shared.Clients.ClientCredentials"/> class.
        /// </summary>
        /// <param name="type">Value that was received from <see cref="Server.Shared.Clients.ClientCredentials"/> class to be converted.</param>
        /// <returns>The converted value.</returns>
        public static Server.Shared.Enums.StorageTypes ParseStorageType(string type)
        {
            //Default to the local storage.
            Server.Shared.Enums.StorageTypes storage = Server.Shared.Enums.StorageTypes.Local;

            // Null or empty input skips parsing and keeps the Local default.
            if (!string.IsNullOrEmpty(type))
            {
                // Text that is not valid hex, or that overflows an int, throws inside this try.
                // The exception is swallowed and Local is returned.
                try
                {
                    // ToLower plus Replace remove a 0x or 0X prefix and the rest is read as hex:
                    // "0x1" gives 1 and "0X10" gives 16. Replace removes "0x" anywhere in the
                    // text, so "10x2" becomes "12", which is 18. The number is cast without
                    // checking that the enum defines it.
                    storage = (Server.Shared.Enums.StorageTypes)int.Parse(type.ToLower().Replace("0x", ""), System.Globalization.NumberStyles.HexNumber);
                }
                catch { }
            }

            return storage;
        }

        /// <summary>
        /// Parse storage type from the object that was received from <see cref="Server.Shared.Clients.ClientCredentials"/> class.
        /// </summary>
        /// <param name="type">Value that was received from <see cref="Server.Shared.Clients.ClientCredentials"/> class to be converted.</param>
        /// <returns>The converted value.</returns>
        public static Server.Shared.Enums.StorageTypes ParseStorageType(object type)
        {
            //Default to the local storage.
            Server.Shared.Enums.StorageTypes storage = Server.Shared.Enums.StorageTypes.Local;

            if (type != null)
            {
                // A non-null value must be a string. The cast throws InvalidCastException for
                // anything else, such as a boxed int, and it is not inside a try.
                storage = ParseStorageType((string)type);
            }

            return storage;
        }
    }
}
