namespace ALVARIO.Server.Utils.Models
{
    /// <summary>
    /// Import configuration
    /// </summary>
    public class ImportConfigModel : BaseXmlSerializable< ImportConfigModel>
    {
        #region Properties
        /// <summary>
        /// Tab index
        /// </summary>
        public int Tab { get; set; }

        /// <summary>
        /// CSV-specific properties
        /// </summary>
        public ImportConfigCsvModel Csv { get; set; } = null;

        /// <summary>
        /// AD-specific properties
        /// </summary>
        public ImportConfigAdModel Ad { get; set; } = null;

        /// <summary>
        /// Ads SOAP service properties
        /// </summary>
        public ImportConfigAdsModel Ads { get; set; } = null;

        /// <summary>
        /// Database service properties
        /// </summary>
        public ImportConfigDbModel Db { get; set; } = null;
        #endregion

        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public ImportConfigModel()
        {
            // Every section is created up front so a fresh config never holds a null section; code
            // can read Csv, Ad, Ads or Db without a null check.
            Csv = new ImportConfigCsvModel();
            Ad = new ImportConfigAdModel();
            Ads = new ImportConfigAdsModel();
            // Each section starts with ImportNewOnly true, from the BaseConfigModel constructor,
            // so a new config never overwrites existing identifiers.
            Db = new ImportConfigDbModel();
        }
        #endregion
    }
}
