/*
 * Converts between an int bit mask of days and a list of Day values, where each Day's integer
 * value is its bit position. IsDayOfWeekInMask builds on DaysFromMask to test a System.DayOfWeek.
 */
using System;
using System.Collections.Generic;

namespace ALVARIO.Server.Utils.Helpers
{
    /// <summary>
    /// Day helper
    /// </summary>
    internal class DayHelpers
    {
        public static IList<Day> DaysFromMask(int dayMask)
        {
            var days = new List<Day>();

            // Enum.GetValues returns members in ascending order of value, so the resulting list
            // follows that order whatever the bit order in the mask.
            foreach (Day item in Enum.GetValues(typeof(Day)))
            {
                var i = (int)item;

                // For example, a mask of 5 (binary 101) selects the members whose values are 0 and
                // 2. Mask bits that match no Day member are ignored.
                if ((dayMask & (1 << i)) != 0)
                {
                    days.Add(item);
                }
            }

            return days;
        }

        public static int DaysToMask(IList<Day> days)
        {
            var mask = 0;

            // Setting an already-set bit changes nothing, so duplicate days are harmless. An empty
            // list returns 0.
            foreach (var day in days)
            {
                var i = (int)day;
                mask |= (1 << i);
            }

            return mask;
        }

        public static bool IsDayOfWeekInMask(int dayMask, DayOfWeek dayOfWeek)
        {
            var days = DaysFromMask(dayMask);

            // The match is made by day name, not by numeric value, because the Day values need not
            // equal the DayOfWeek values.
            switch (dayOfWeek)
            {
                case DayOfWeek.Monday: return days.Contains(Day.Monday);
                case DayOfWeek.Tuesday: return days.Contains(Day.Tuesday);
                case DayOfWeek.Wednesday: return days.Contains(Day.Wednesday);
                case DayOfWeek.Thursday: return days.Contains(Day.Thursday);
                case DayOfWeek.Friday: return days.Contains(Day.Friday);
                case DayOfWeek.Saturday: return days.Contains(Day.Saturday);
                case DayOfWeek.Sunday: return days.Contains(Day.Sunday);
            }

            // Reached only for a DayOfWeek value outside the seven named days.
            return false;
        }
    }
}
