/*
 * Saves a client storage snapshot, a list of credential entries plus a type string and version, as
 * password-encrypted JSON in a file, and loads it back. Export serializes, encrypts and writes the
 * file. Import reads, decrypts, deserializes and then checks the type and version. Both methods
 * catch every exception and return its message through the error out parameter instead of
 * throwing.
 */
using ALVARIO.CredentialStorage.Entities;
using ALVARIO.CredentialStorage.Resources;
using ALVARIO.Utils.Cryptography;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;

namespace ALVARIO.CredentialStorage
{
    /// <summary>
    /// Represents an encrypted backup of the client storage.
    /// </summary>
    internal class BackupClientV1 : BaseBackup
    {
        /// <summary>
        /// Written into every export through the base constructor and compared on import. It
        /// differs from the server backup's value, so one kind of file is rejected when loaded as
        /// the other.
        /// </summary>
        public const string DB_TYPE = "ALVARIO.CredentialStorage.Client";

        /// <summary>
        /// Initialize a new instance of <see cref="BackupClientV1"/> class.
        /// </summary>
        public BackupClientV1() : base(DB_TYPE, 1)
        {
        }

        public List<ALVARIOCredentialsCompat> Identifiers { get; set; }

        public static bool Export(BackupClientV1 db, string filePath, string password, out string error)
        {
            error = null;
            try
            {
                // MaxJsonLength is raised above the serializer's default limit so that a long list
                // of identifiers still serializes.
                JavaScriptSerializer jsh = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
                string serial = jsh.Serialize(db);

                CryptoProvider crypto = new CryptoProvider();
                string encrypted = crypto.Encrypt(password, serial);

                // WriteAllText replaces any existing file at this path.
                File.WriteAllText(filePath, encrypted);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
            return true;
        }

        public static BackupClientV1 Import(string filePath, string password, out string error)
        {
            error = null;
            try
            {
                string encrypted = File.ReadAllText(filePath);

                string serial = null;
                CryptoProvider crypto = new CryptoProvider();
                serial = crypto.Decrypt(password, encrypted);
                // A null or empty decryption result gets the resource error message, and nothing
                // is deserialized.
                if (string.IsNullOrEmpty(serial))
                {
                    error = Errors.FileInvalidDecrypt;
                    return null;
                }

                JavaScriptSerializer jsh = new JavaScriptSerializer() { MaxJsonLength = int.MaxValue };
                BackupClientV1 db = jsh.Deserialize<BackupClientV1>(serial);
                if (db.Type != DB_TYPE || db.Version != 1)
                {
                    error = Errors.FileBackupInvalid;
                    return null;
                }
                return db;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }
    }
}
