namespace ALVARIO.Server
{
    /// <summary>
    /// Day of the import schedule; value n is bit 1 &lt;&lt; n of the schedule mask (DayHelpers).
    /// Declared in ALVARIO.Server, where it does not clash with System.Windows.Forms.Day.
    /// </summary>
    internal enum Day
    {
        Monday = 0,

        Tuesday = 1,

        Wednesday = 2,

        Thursday = 3,

        Friday = 4,

        Saturday = 5,

        Sunday = 6
    }
}
