namespace ALVARIO.Server.Utils.Interfaces
{
    /// <summary>
    /// Database connection settings of an import source
    /// </summary>
    public interface IConfigDatabase
    {
        /// <summary>
        /// Database provider, a Providers value
        /// </summary>
        int Provider { get; set; }

        /// <summary>
        /// Server name ("host" or "host:port" for Oracle)
        /// </summary>
        string Server { get; set; }

        /// <summary>
        /// Database name or Oracle service name
        /// </summary>
        string Database { get; set; }

        /// <summary>
        /// Use integrated security
        /// </summary>
        bool IntegratedSecurity { get; set; }

        /// <summary>
        /// Database username
        /// </summary>
        string Username { get; set; }

        /// <summary>
        /// Database password
        /// </summary>
        string Password { get; set; }
    }
}
