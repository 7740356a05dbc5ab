/*
 * Holds the type string and version that both backup kinds serialize. The parameterless
 * constructor sets them to empty and zero, and the other constructor sets both.
 */
using ALVARIO.CredentialStorage.Interfaces;
using System;

namespace ALVARIO.CredentialStorage
{
    internal class BaseBackup : IBackup
    {
        public string Type { get; set; }
        public int Version { get; set; }

        public BaseBackup()
        {
            this.Type = string.Empty;
            this.Version = 0;
        }

        public BaseBackup(string dbType, int version)
        {
            this.Type = dbType;
            this.Version = version;
        }
    }
}
