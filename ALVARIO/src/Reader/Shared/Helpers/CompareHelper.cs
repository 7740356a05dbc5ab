/*
 * Null-aware array equality used by the request classes' Equals methods.
 */
using System.Linq;

namespace ALVARIO.Reader.Shared.Helpers
{
    internal static class CompareHelper
    {
        public static bool CompareArrays<T>(T[] array, T[] arrayToCompare)
        {
            // Two null arrays are equal, and a null array never equals a non-null one. Otherwise
            // the arrays must have the same length and elements in the same order, compared with
            // the default equality, so two empty arrays are equal.
            if (array == null && arrayToCompare == null)
            {
                return true;
            }

            if (array == null && arrayToCompare != null)
            {
                return false;
            }

            if (array != null && arrayToCompare == null)
            {
                return false;
            }

            return array.SequenceEqual(arrayToCompare);
        }
    }
}
