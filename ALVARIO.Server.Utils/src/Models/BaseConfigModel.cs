namespace ALVARIO.Server.Utils.Models
{
    /// <summary>
    /// Base DB model
    /// </summary>
    public class BaseConfigModel
    {
        #region Properties
        /// <summary>
        /// Import new external identifiers only
        /// </summary>
        public bool ImportNewOnly { get; set; }

        /// <summary>
        /// Remove external identifiers, that is not present in imported list
        /// </summary>
        public bool RemoveNotPresented { get; set; }

        /// <summary>
        /// Overwrite activated identifier
        /// </summary>
        public bool OverwriteActivated { get; set; }

        /// <summary>
        /// Schedule time - days in mask
        /// </summary>
        public int ScheduleDays { get; set; }

        /// <summary>
        /// Schedule time - hour minutes
        /// </summary>
        public int ScheduleHour { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public BaseConfigModel() => ImportNewOnly = true;
        #endregion
    }
}
