/*
 * Turns credential bytes into strings, either as ASCII text with its line breaks removed or as
 * Base64.
 */
using System;
using System.Text;

namespace ALVARIO.CredentialManager.Shared
{
    internal static class Extensions
    {
        public static string ToCredentialId(this byte[] data)
        {
            string str = Encoding.ASCII.GetString(data);
            char[] separator = new char[2] { '\n', '\r' };
            // Splitting on CR and LF and joining with nothing removes every break, so "AB\r\nC"
            // becomes "ABC".
            return String.Join(string.Empty, str.Split(separator));
        }

        public static string ToCredentialTemplate(this byte[] data)
        {
            return Convert.ToBase64String(data);
        }
    }
}
