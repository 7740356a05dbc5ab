/*
 * Carries the Type marker and format Version shared by backups; both constructors stamp DB_TYPE,
 * and the parameterless one leaves Version at 0.
 */
using System;

namespace ALVARIO.PasswordStorage
{
    using Interfaces;

    class BaseBackup : IBackup
    {
        public const String DB_TYPE = "ALVARIO.PasswordStorage";

        public string Type { get; set; }

        public int Version { get; set; }

        public BaseBackup()
        {
            Type = DB_TYPE;
            Version = 0;
        }

        public BaseBackup(int version)
        {
            Type = DB_TYPE;
            Version = version;
        }
    }
}
