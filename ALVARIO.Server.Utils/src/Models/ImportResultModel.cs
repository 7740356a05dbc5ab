using System.Collections.Generic;

namespace ALVARIO.Server.Utils.Models
{
    /// <summary>
    /// Import result
    /// </summary>
    internal class ImportResultModel
    {
        /// <summary>
        /// Imported count
        /// </summary>
        public int Imported { get; set; }

        /// <summary>
        /// Skipped count
        /// </summary>
        public int Skipped { get; set; }

        /// <summary>
        /// Removed count
        /// </summary>
        public int Removed { get; set; }

        /// <summary>
        /// Parsing errors
        /// </summary>
        public List<string> Errors { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public ImportResultModel()
        { 
            // Errors starts empty rather than null, so callers can add to it and count it at once;
            // a run with no problems reports zero errors.
            Errors = new List<string>(); 
        }
    }
}
