/*
 * Holds a version-1 backup of password groups and their entries keyed by group, and turns it into
 * or out of a password-encrypted file. Export serializes the whole object to JSON, including the
 * inherited Type and Version, then encrypts it with CryptoProvider and writes the text. Import
 * reads, decrypts and deserializes the file, then checks Type and Version. Both report failure
 * through the out error string rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace ALVARIO.PasswordStorage
{
    using Entities;
    using Resources;
    using Utils.Cryptography;

    class BackupV1 : BaseBackup
    {
        public BackupV1() : base(1) { }

        public List<PasswordGroupModel> PasswordGroups { get; set; }

        public Dictionary<String, List<PasswordEntryModel>> PasswordEntriesByGroups { get; set; }

        public static Boolean Export(BackupV1 db, String filePath, String password, out String error)
        {
            error = null;

            try
            {
                var serializer = new JavaScriptSerializer();
                // Lifts the serializer's default length cap so large backups are not rejected;
                // Import sets the same limit so whatever Export writes can be read back.
                serializer.MaxJsonLength = int.MaxValue;
                var json = serializer.Serialize(db);

                var cryptoProvider = new CryptoProvider();
                var cipherText = cryptoProvider.Encrypt(password, json);

                System.IO.File.WriteAllText(filePath, cipherText);
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }

            return true;
        }

        public static BackupV1 Import(String filePath, String password, out String error)
        {
            error = null;

            try
            {
                var cipherText = System.IO.File.ReadAllText(filePath);

                String json = null;

                var cryptoProvider = new CryptoProvider();
                json = cryptoProvider.Decrypt(password, cipherText);

                // An empty or null result is treated as a wrong password or an unreadable file.
                if (String.IsNullOrEmpty(json))
                {
                    error = Errors.FileInvalidDecrypt;

                    return null;
                }

                var serializer = new JavaScriptSerializer();
                serializer.MaxJsonLength = int.MaxValue;
                var backup = serializer.Deserialize<BackupV1>(json);

                // Rejects JSON that decrypted fine but carries another backup type or a version
                // other than 1.
                if (backup.Type != BackupV1.DB_TYPE || backup.Version != 1)
                {
                    error = Errors.FileBackupInvalid;

                    return null;
                }

                return backup;
            }
            catch (Exception e)
            {
                // Any failure, such as a missing file or malformed JSON, returns null with the
                // exception message as the error.
                error = e.Message;
                return null;
            }
        }
    }
}
