/*
 * Turns raw bytes from a reader into the text typed as keyboard input by running a string through
 * a fixed pipeline of optional steps chosen by KeyboardOptions. ToKeyboardString decodes UTF-8 and
 * strips trailing CR/LF. It then applies byte turning, nibble bit reversal, left and right
 * trimming, one output format, zero stripping, fixed length and prefix/suffix, in that order, and
 * finally decides which line ending to append. Each step is a string extension that can also be
 * used alone. The format converters read fixed hex positions and return their input unchanged when
 * it is too short or not hex.
 */
using System.Text;

namespace ALVARIO.Keyboard
{
    public static class Extensions
    {
        private const char CHAR_CR = '\r';
        private const char CHAR_LF = '\n';

        public static string ToKeyboardString(this byte[] data, KeyboardOptions keyboardOptions)
        {
            string s = Encoding.UTF8.GetString(data);
            // Line endings come off first so they don't shift the offsets used by later steps; the
            // exact removed sequence is kept so it can be restored at the end.
            s = s.TrimCrLf(out var removed);

            if (keyboardOptions.TurnBytes)
            {
                s = s.TurnBytes();
            }

            if (keyboardOptions.ReverseBits)
            {
                s = s.ReverseBits();
            }

            if (keyboardOptions.RemoveFromLeft > 0)
            {
                s = s.RemoveFromLeft(keyboardOptions.RemoveFromLeft);
            }

            if (keyboardOptions.RemoveFromRight > 0)
            {
                s = s.RemoveFromRight(keyboardOptions.RemoveFromRight);
            }

            // OutputFormat.None has no case and leaves the string as it is.
            switch (keyboardOptions.Format)
            {
                case OutputFormat.DEC:
                    s = s.ToSignedInt64();
                    break;

                case OutputFormat.Wiegand26:
                    s = s.ToWiegand26();
                    break;

                case OutputFormat.Wiegand26_site:
                    s = s.ToWiegand26_site();
                    break;

                case OutputFormat.Wiegand26_3_plus_5:
                    s = s.ToWiegand26_3_plus_5();
                    break;
            }

            if (keyboardOptions.RemoveZeros)
            {
                s = s.RemoveZeros();
            }

            // A short value gets zeros at the start, e.g. "123" at length 5 becomes "00123".
            if (keyboardOptions.Length != null)
            {
                s = s.ToLength(keyboardOptions.Length.Value, true);
            }

            s = $"{keyboardOptions.Prefix}{s}{keyboardOptions.Suffix}";
            if (!keyboardOptions.RemoveCrLf)
            {
                // AddCr replaces whatever ending arrived with CR LF; otherwise the original
                // trailing characters are put back.
                if (keyboardOptions.AddCr)
                {
                    s += CHAR_CR;
                    s += CHAR_LF;
                }
                else
                {
                    s += removed;
                }
            }

            return s;
        }

        /// <summary>
        /// Strips any mix of trailing CR and LF and returns them in their original order, e.g. "12"
        /// followed by CR LF gives "12" with removed holding CR LF.
        /// </summary>
        public static string TrimCrLf(this string s, out string removed)
        {
            removed = string.Empty;
            while (s.Length > 0 && (s[s.Length - 1] == CHAR_LF || s[s.Length - 1] == CHAR_CR))
            {
                switch (s[s.Length - 1])
                {
                    case CHAR_LF:
                        s = s.Remove(s.Length - 1);
                        removed = CHAR_LF + removed;
                        break;
                    case CHAR_CR:
                        s = s.Remove(s.Length - 1);
                        removed = CHAR_CR + removed;
                        break;
                }
            }
            return s;
        }

        public static string RemoveFromLeft(this string s, int lenght)
        {
            // A count equal to or longer than the string empties it.
            if (s.Length > lenght)
            {
                s = s.Substring(lenght, s.Length - lenght);
            }
            else
            {
                s = string.Empty;
            }
            return s;
        }

        public static string RemoveFromRight(this string s, int lenght)
        {
            if (s.Length > lenght)
            {
                s = s.Substring(0, s.Length - lenght);
            }
            else
            {
                s = string.Empty;
            }
            return s;
        }

        /// <summary>
        /// Reverses the order of two-character groups, e.g. "A1B2C3" becomes "C3B2A1"; a trailing
        /// odd character never completes a pair and is dropped, so "ABC" becomes "AB".
        /// </summary>
        public static string TurnBytes(this string s)
        {
            string newStr = string.Empty;
            string newSubstr = string.Empty;

            foreach (char ch in s)
            {
                newSubstr += ch.ToString();
                if (newSubstr.Length == 2)
                {
                    newStr = newSubstr + newStr;
                    newSubstr = "";
                }
            }

            return newStr;
        }

        /// <summary>
        /// Replaces each hex digit with the digit whose four bits are in reverse order, e.g. 1
        /// (0001) becomes 8 (1000) and 3 (0011) becomes C (1100); lowercase input is accepted,
        /// output is uppercase, and any non-hex character is dropped.
        /// </summary>
        public static string ReverseBits(this string s)
        {
            int i;
            StringBuilder sb = new StringBuilder();

            for (i = 0; i < s.Length; i++)
            {
                switch (s[i])
                {
                    case '0': sb.Append('0'); break;
                    case '1': sb.Append('8'); break;
                    case '2': sb.Append('4'); break;
                    case '3': sb.Append('C'); break;
                    case '4': sb.Append('2'); break;
                    case '5': sb.Append('A'); break;
                    case '6': sb.Append('6'); break;
                    case '7': sb.Append('E'); break;
                    case '8': sb.Append('1'); break;
                    case '9': sb.Append('9'); break;
                    case 'a':
                    case 'A': sb.Append('5'); break;
                    case 'b':
                    case 'B': sb.Append('D'); break;
                    case 'c':
                    case 'C': sb.Append('3'); break;
                    case 'd':
                    case 'D': sb.Append('B'); break;
                    case 'e':
                    case 'E': sb.Append('7'); break;
                    case 'f':
                    case 'F': sb.Append('F'); break;
                }
            }

            return sb.ToString();
        }

        public static string ToSignedInt64(this string s)
        {
            try
            {
                // Reads only the first eight hex characters, e.g. "0000FFFF" gives "65535"; a
                // shorter or non-hex string makes Substring or Convert throw, and the input is
                // returned as it was.
                var dec = System.Convert.ToInt64(s.Substring(0, 8), 16);
                return dec.ToString();
            }
            catch
            {
            }

            return s;
        }

        public static string ToWiegand26(this string s)
        {
            try
            {
                // Characters 4 to 7 hold the number: for "12AB00FF", "00FF" is 255, padded to
                // "00255" and then filled with zeros on the right to 16 characters.
                var dec = System.Convert.ToInt64(s.Substring(4, 4), 16);
                return dec.ToString().PadLeft(5, '0').PadRight(16, '0');
            }
            catch
            {
            }

            return s;
        }

        public static string ToWiegand26_site(this string s)
        {
            try
            {
                var dec = System.Convert.ToInt64(s.Substring(4, 4), 16);
                // Same number as ToWiegand26, but padded to 14 and followed by characters 2 and 3
                // as raw hex, so "12AB00FF" gives "00255000000000AB".
                return dec.ToString().PadLeft(5, '0').PadRight(14, '0') + s.Substring(2, 2);
            }
            catch
            {
            }

            return s;
        }

        public static string ToWiegand26_3_plus_5(this string s)
        {
            try
            {
                // Both parts are converted to decimal: for "12AB00FF" the site AB is 171 and the
                // number 00FF is 255, giving "17100255", which is padded to "1710025500000000".
                var site = System.Convert.ToInt64(s.Substring(2, 2), 16);
                var number = System.Convert.ToInt64(s.Substring(4, 4), 16);
                var siteDigits = site.ToString().PadLeft(3, '0');
                var newValue = siteDigits + number.ToString().PadLeft(5, '0');
                return newValue.PadRight(16, '0');
            }
            catch
            {
            }

            return s;
        }

        public static string RemoveZeros(this string s)
        {
            // An all-zero string becomes empty.
            return s.TrimStart(new char[] { '0' });
        }

        public static string ToLength(this string s, int length, bool numeric = false)
        {
            // A string that is too long keeps its leftmost characters; one that is too short is
            // padded with zeros on the left when numeric, otherwise on the right.
            if (s.Length > length)
            {
                s = s.Substring(0, length);
            }
            else if (s.Length < length)
            {
                if (numeric)
                {
                    s = s.PadLeft(length, '0');
                }
                else
                {
                    s = s.PadRight(length, '0');
                }
            }
            return s;
        }
    }
}
