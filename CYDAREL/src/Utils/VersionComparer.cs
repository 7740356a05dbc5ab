/*
 * Orders dotted numeric version strings by parsing them with VersionHelper and comparing their
 * parts numerically from left to right.
 */
using System.Collections.Generic;

namespace CYDAREL.Utils
{
    public class VersionComparer : Comparer<string>
    {
        #region Public methods

        public override int Compare(string versionX, string versionY)
        {
            IList<int> intListX = VersionHelper.ParseVersion(versionX);
            IList<int> intListY = VersionHelper.ParseVersion(versionY);

            // Any string VersionHelper cannot parse, such as "1.a" or "1.", makes the comparison
            // throw instead of returning a value.
            if ((intListX == null) || (intListX.Count == 0))
            {
                throw new System.InvalidCastException("versionX");
            }

            if ((intListY == null) || (intListY.Count == 0))
            {
                throw new System.InvalidCastException("versionY");
            }

            int result = 0;
            // Only the shared prefix is compared part by part, and the loop stops at the first
            // part that differs.
            int count = ((intListX.Count < intListY.Count) ? intListX.Count : intListY.Count);

            for (int i = 0; i < count && result == 0; i++)
            {
                if (intListX[i] > intListY[i])
                {
                    result = 1;
                }
                else if (intListX[i] < intListY[i])
                {
                    result = -1;
                }
            }

            // When the prefixes are equal, the longer list wins: "1.2.0" against "1.2" gives 1.
            // "1.10" against "1.9" already gave 1 at the second part, since 10 > 9.
            if (result == 0)
            {
                if (intListX.Count > intListY.Count)
                {
                    result = 1;
                }
                else if (intListX.Count < intListY.Count)
                {
                    result = -1;
                }
            }

            return result;
        }

        #endregion
    }
}
