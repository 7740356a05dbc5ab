using System;

namespace ALVARIO.Comm
{
    /// <summary>
    /// Writes to the console in a colour per level. The colour is not reset, so later console
    /// output keeps it.
    /// </summary>
    internal static class Log
    {
        public static void Message(string message)
        {
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine(message);
        }

        public static void Info(string message)
        {
            Console.ForegroundColor = ConsoleColor.Gray;
            Console.WriteLine("INFO: " + message);
        }

        public static void Error(string error)
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("ERROR: " + error);
        }

        /// <summary>
        /// Writes only the exception's message, with no type or stack trace.
        /// </summary>
        public static void Exception(Exception e)
        {
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine("EXCEPTION: " + e.Message);
        }
    }
}
