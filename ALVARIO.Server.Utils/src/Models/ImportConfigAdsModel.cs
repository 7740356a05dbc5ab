using ALVARIO.Server.Utils.Interfaces;

namespace ALVARIO.Server.Utils.Models
{
    /// <summary>
    /// Import ADS (HR database) properties
    /// </summary>
    public class ImportConfigAdsModel : BaseConfigModel, IConfigDatabase
    {
        #region Enums
        /// <summary>
        /// Source of the login name, in the order of the username combo box
        /// </summary>
        public enum LoginUsernameTypes
        {
            IntrawebLogin = 0,

            AdUsername = 1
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
        /// Import the second card code too
        /// </summary>
        public bool UseCode2 { get; set; }

        /// <summary>
        /// Login name source, a LoginUsernameTypes value
        /// </summary>
        public int LoginUsername { get; set; }

        /// <summary>
        /// Use the intraweb password
        /// </summary>
        public bool UseIntrawebPassword { get; set; }

        /// <summary>
        /// Division types filter, separated by ',' or ';'
        /// </summary>
        public string DivisionTypes { get; set; } = string.Empty;

        /// <summary>
        /// Divisions filter, separated by ',' or ';'
        /// </summary>
        public string Divisions { get; set; } = string.Empty;

        /// <summary>
        /// Domain used when the login name has none
        /// </summary>
        public string Domain { get; set; }
        #endregion
    }
}
