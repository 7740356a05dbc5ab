/*
 * Builds raw ASCII commands for a reader. The blink command takes a count that is clamped to 0–999
 * and padded with zeros to three digits. The identify command is a single byte.
 */
using ALVARIO.Reader.Shared.Enums;
using System.Text;

namespace ALVARIO.Reader.Shared.ReaderOperations
{
    internal static class ReaderCommands
    {
        internal static byte[] Blink(int count)
        {
            // Clamping keeps the count to at most three digits, and to no fewer than zero, so the
            // padding loop below never sees a minus sign. For example, 1500 becomes 999 and -3
            // becomes 0.
            if (count > 999)
            {
                count = 999;
            }
            else if (count < 0)
            {
                count = 0;
            }

            string command = count.ToString();

            while (command.Length < 3)
            {
                command = "0" + command;
            }

            // For example, count 7 becomes "007" and returns the seven bytes of "$G007\r\n".
            return Encoding.ASCII.GetBytes("$G" + command + "\r\n");
        }

        internal static byte[] Identify()
        {
            return Encoding.ASCII.GetBytes("#");
        }
    }
}
