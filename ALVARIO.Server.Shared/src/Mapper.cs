/*
 * Converts deserialized server responses into the Result objects that callers receive, and turns a
 * stored storage-type text into a StorageTypes value. Each Map overload copies the status fields
 * and its payload fields one to one. ParseStorageType falls back to Local when a string input is
 * null, empty or cannot be parsed as hex.
 */
using System;
using System.Globalization;

using ALVARIO.Server.Shared.Enums;
using ALVARIO.Server.Shared.Responses;
using ALVARIO.Server.Shared.Results;

namespace ALVARIO.Server.Shared
{
    internal static class Mapper
    {
        /// <summary>
        /// Each Map overload copies Success, Error and ErrorCode and then the response's own
        /// payload fields, with no validation or transformation.
        /// </summary>
        public static ResultGetLicense Map(this ResponseGetLicense response)
        {
            return new ResultGetLicense
            {
                Success = response.Success,
                Error = response.Error,
                ErrorCode = response.ErrorCode,

                LicenseCode = response.LicenseCode
            };
        }

        public static ResultHello Map(this ResponseHello response)
        {
            return new ResultHello
            {
                Success = response.Success,
                Error = response.Error,
                ErrorCode = response.ErrorCode
            };
        }

        public static ResultImAlive Map(this ResponseImAlive response)
        {
            return new ResultImAlive
            {
                Success = response.Success,
                Error = response.Error,
                ErrorCode = response.ErrorCode
            };
        }

        public static ResultAddLoginHistory Map(this ResponseAddLoginHistory response)
        {
            return new ResultAddLoginHistory
            {
                Success = response.Success,
                Error = response.Error,
                ErrorCode = response.ErrorCode
            };
        }

        public static ResultGetClientUpdate Map(this ResponseGetClientUpdate response)
        {
            return new ResultGetClientUpdate
            {
                Success = response.Success,
                Error = response.Error,
                ErrorCode = response.ErrorCode,

                FileName = response.FileName,
                FileData = response.FileData,

                BlockIndex = response.BlockIndex,
                BlockSize = response.BlockSize
            };
        }

        /// <summary>
        /// Accepts hex with or without a 0x prefix, for example "0x1A" becomes "1a" and then 26. A
        /// null, empty or non-hex value, or one beyond int range, gives Local because the parse
        /// exception is swallowed. The cast does not check that the number is a defined
        /// StorageTypes member.
        /// </summary>
        public static StorageTypes ParseStorageType(string type)
        {
            StorageTypes result = StorageTypes.Local;
            if (!string.IsNullOrEmpty(type))
            {
                try
                {
                    result = (StorageTypes)int.Parse(type.ToLower().Replace("0x", ""), NumberStyles.HexNumber);
                }
                catch { }
            }

            return result;
        }

        /// <summary>
        /// Takes the raw registry value. Null gives Local, and a value that is not a string throws
        /// InvalidCastException at the cast, outside the try in the string overload.
        /// </summary>
        public static StorageTypes ParseStorageType(object type)
        {
            StorageTypes result = StorageTypes.Local;
            if (type != null)
            {
                result = ParseStorageType((string)type);
            }

            return result;
        }
    }
}
