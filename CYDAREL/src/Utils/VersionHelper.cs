/*
 * Checks dotted version strings and splits them into integer lists. ParseVersion returns null
 * rather than throwing for any text it rejects.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace CYDAREL.Utils
{
    public static class VersionHelper
    {
        #region Constants

        /// <summary>
        /// Matches digit groups separated by dots but allows empty groups, so "", "1." and "1..2"
        /// all pass the check.
        /// </summary>
        private const String VERSION_REGEX = @"^(?:[0-9]*)(?:\.([0-9]*))*$";

        #endregion

        #region Public methods

        public static Boolean IsValidVersion(String version)
        {
            Regex r = new Regex(VERSION_REGEX);
            return r.IsMatch(version);
        }

        public static IList<int> ParseVersion(string version)
        {
            if (VersionHelper.IsValidVersion(version))
            {
                List<int> intList = new List<int>();
                foreach (String item in version.Split('.'))
                {
                    Int32 converted;

                    // Fails for empty groups and for values beyond Int32 range, such as
                    // "99999999999", which makes the whole result null.
                    if (Int32.TryParse(item, out converted))
                    {
                        intList.Add(converted);
                    }
                    else
                    {
                        return null;
                    }
                }

                return (intList.Count > 0 ? intList : null);
            }

            return null;
        }

        #endregion
    }
}
