namespace ALVARIO.Server.Utils.Models
{
    /// <summary>
    /// External identifier read from an import source (CSV, AD, ADS or database)
    /// </summary>
    public class ExternalIdentifierModel
    {
        #region Properties
        /// <summary>
        /// User domain
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Username
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// Converted identifier
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Identifier name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Password, empty when the source has none
        /// </summary>
        public string Password { get; set; }
        #endregion
    }
}
