using ALVARIO.Server.Utils.Interfaces;

namespace ALVARIO.Server.Utils.Models
{
    /// <summary>
    /// Import database (SQL query) properties
    /// </summary>
    public class ImportConfigDbModel : BaseConfigModel, IConfigDatabase
    {
        #region Enums
        /// <summary>
        /// Source of the users' passwords, in the order of the password source combo box
        /// </summary>
        public enum PasswordSourceTypes
        {
            None = 0,

            CsvFile = 1
        }
        #endregion

        #region Properties
        /// <summary>
        /// Database provider
        /// </summary>
        public int Provider { get; set; }

        /// <summary>
        /// Database server
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Database name or service name
        /// </summary>
        public string Database { get; set; }

        /// <summary>
        /// Use integrated security
        /// </summary>
        public bool IntegratedSecurity { get; set; }

        /// <summary>
        /// Database username
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Database password
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Remember password
        /// </summary>
        public bool RememberPassword { get; set; }

        /// <summary>
        /// Query returning domain, user, id[, name[, password]]
        /// </summary>
        public string SqlQuery { get; set; }

        /// <summary>
        /// Password source, a PasswordSourceTypes value
        /// </summary>
        public int PasswordSource { get; set; }

        /// <summary>
        /// CSV file with domain;user;password lines
        /// </summary>
        public string PasswordSourceCsvFile { get; set; }
        #endregion
    }
}
