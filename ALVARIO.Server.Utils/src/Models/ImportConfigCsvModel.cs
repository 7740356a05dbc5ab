namespace ALVARIO.Server.Utils.Models
{
    /// <summary>
    /// Import CSV properties
    /// </summary>
    public class ImportConfigCsvModel : BaseConfigModel
    {
        #region Properties
        /// <summary>
        /// Path to CSV file
        /// </summary>
        public string FilePath { get; set; }
        #endregion
    }
}
