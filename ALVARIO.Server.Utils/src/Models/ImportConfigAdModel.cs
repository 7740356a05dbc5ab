namespace ALVARIO.Server.Utils.Models
{
    /// <summary>
    /// Import AD properties
    /// </summary>
    public class ImportConfigAdModel : BaseConfigModel
    {
        #region Properties
        /// <summary>
        /// AD path
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Use integrated security
        /// </summary>
        public bool IntegratedSecurity { get; set; }

        /// <summary>
        /// AD username
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// AD password
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Remember password
        /// </summary>
        public bool RememberPassword { get; set; }

        /// <summary>
        /// LDAP query
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// Domain property name
        /// </summary>
        public string PropDomain { get; set; }

        /// <summary>
        /// Domain regex
        /// </summary>
        public string RegexDomain { get; set; }

        /// <summary>
        /// User property name
        /// </summary>
        public string PropUsername { get; set; }

        /// <summary>
        /// User regex
        /// </summary>
        public string RegexUsername { get; set; }

        /// <summary>
        /// Identifier property name
        /// </summary>
        public string PropId { get; set; }

        /// <summary>
        /// Identifier regex
        /// </summary>
        public string RegexId { get; set; }

        /// <summary>
        /// Name property name
        /// </summary>
        public string PropName { get; set; }

        /// <summary>
        /// Name regex
        /// </summary>
        public string RegexName { get; set; }

        /// <summary>
        /// Password property name
        /// </summary>
        public string PropPassword { get; set; }

        /// <summary>
        /// Password regex
        /// </summary>
        public string RegexPassword { get; set; }
        #endregion
    }
}
