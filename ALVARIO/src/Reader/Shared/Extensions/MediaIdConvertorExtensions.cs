/*
 * Turns raw media-ID bytes from a reader into a configured output string through a fixed pipeline.
 * The pipeline runs in this order: decode as UTF-8, strip trailing CR/LF, optional hex-digit
 * transforms, cut characters from the left or right, convert to an output format, strip leading
 * zeros, fix the length, add prefix and suffix, and finally put back or add a line ending. Each
 * step is a separate string extension method that returns the input unchanged when it cannot
 * apply. The steps are driven only by the flags of a MediaIdConvertorModel.
 */
using System;
using System.Text;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Models;

namespace ALVARIO.Reader.Shared.Extensions
{
    internal static class MediaIdConvertorExtensions
    {
        const char CHAR_CR = '\r';
        const char CHAR_LF = '\n';

        /// <summary>
        /// Example with Format Wiegand26 and other defaults: the bytes "0012ABCD\r\n" are trimmed
        /// to "0012ABCD" and converted to "4398100000000000". Because RemoveCrLf defaults to true,
        /// no line ending is added back.
        /// </summary>
        public static string ConvertMediaId(this byte[] data, MediaIdConvertorModel model)
        {
            string mediaId = Encoding.UTF8.GetString(data);
            string removedCrLf;

            // The stripped line ending is kept in removedCrLf so it can be appended again at the
            // end when RemoveCrLf is false.
            mediaId = mediaId.TrimCrLf(out removedCrLf);

            // TurnBytes, ReverseBits and SwapBytes together reverse the bit order of the whole hex
            // value. TurnBytes reverses byte order, SwapBytes swaps the nibbles in each byte, and
            // ReverseBits reverses the bits within each nibble, so these three steps give the same
            // result in any order.
            if (model.TurnBytes)
            {
                mediaId = mediaId.TurnBytes();
            }

            if (model.ReverseBits)
            {
                mediaId = mediaId.ReverseBits();
            }

            if (model.SwapBytes)
            {
                mediaId = mediaId.SwapBytes();
            }

            if (model.RemoveFromLeft > 0)
            {
                mediaId = mediaId.RemoveFromLeft(model.RemoveFromLeft);
            }

            if (model.RemoveFromRight > 0)
            {
                mediaId = mediaId.RemoveFromRight(model.RemoveFromRight);
            }

            // Format runs after trimming and transforming, so character offsets used by the
            // Wiegand conversions refer to the transformed string. Any format not listed,
            // including None, leaves the string as it is.
            switch (model.Format)
            {
                case MediaIdOutputFormats.DEC:
                    mediaId = mediaId.ToSignedInt64();
                    break;
                case MediaIdOutputFormats.Wiegand26:
                    mediaId = mediaId.ToWiegand26();
                    break;
                case MediaIdOutputFormats.Wiegand26_site:
                    mediaId = mediaId.ToWiegand26_site();
                    break;
                case MediaIdOutputFormats.Wiegand26_3_plus_5:
                    mediaId = mediaId.ToWiegand26_3_plus_5();
                    break;
                default:
                    break;
            }

            // Applied after formatting, so it removes leading zeros from the decimal result, not
            // from the raw hex.
            if (model.RemoveZeros)
            {
                mediaId = mediaId.RemoveZeros();
            }

            if (model.Length.HasValue)
            {
                // numeric is true, so short results are padded with zeros on the left, as for
                // numbers.
                mediaId = mediaId.ToLength(model.Length.Value, true);
            }

            // Null Prefix or Suffix formats as an empty string.
            mediaId = string.Format("{0}{1}{2}", model.Prefix, mediaId, model.Suffix);

            // AddCr is only looked at when RemoveCrLf is false. In that case it forces "\r\n";
            // otherwise the exact sequence stripped from the input is restored, after the suffix.
            if (!model.RemoveCrLf)
            {
                if (model.AddCr)
                {
                    mediaId += CHAR_CR;
                    mediaId += CHAR_LF;
                }
                else
                {
                    mediaId += removedCrLf;
                }
            }

            return mediaId;
        }

        public static string ConvertMediaId(this string data, MediaIdConvertorModel model)
        {
            // Encodes the text to UTF-8 so it goes through the same byte-based pipeline.
            byte[] dataByteArray = Encoding.UTF8.GetBytes(data);
            return dataByteArray.ConvertMediaId(model);
        }

        public static string TrimCrLf(this string s, out string removed)
        {
            removed = string.Empty;

            // Strips any mix of trailing CR and LF characters. Each one is prepended to removed,
            // so the original order survives: "12\r\n" gives "12" with removed "\r\n".
            while (s.Length > 0 && (s[s.Length - 1] == CHAR_CR || s[s.Length - 1] == CHAR_LF))
            {
                char ch = s[s.Length - 1];

                switch (ch)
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
            // If lenght is equal to or larger than the string length, the result is empty. For
            // example, "ABCDEF" with 2 gives "CDEF".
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
            // Keeps the leading part: "ABCDEF" with 2 gives "ABCD". A count of at least the length
            // gives an empty string.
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
        /// Turn bytes. Example 112233445566778899AABBCCDDEEFF --> FFEEDDCCBBAA998877665544332211
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string TurnBytes(this string s)
        {
            string res = string.Empty;
            string temp = string.Empty;

            // Collects characters in pairs and puts each pair in front of the result. A trailing
            // unpaired character never completes a pair, so it is not emitted: "ABC" gives "AB".
            foreach (char c in s)
            {
                temp += c;

                if (temp.Length == 2)
                {
                    res = temp + res;
                    temp = "";
                }
            }

            return res;
        }

        /// <summary>
        /// Reverses the bits of each hex digit, for example 31 becomes C8 etc.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string ReverseBits(this string s)
        {
            StringBuilder result = new StringBuilder();

            // Only the bits inside each digit are reversed, not the order of the digits. For
            // example, A (1010) becomes 5 (0101). Output is uppercase.
            for (int i = 0; i < s.Length; i++)
            {
                switch (s[i])
                {
                    case '0':
                        result.Append('0');
                        break;
                    case '1':
                        result.Append('8');
                        break;
                    case '2':
                        result.Append('4');
                        break;
                    case '3':
                        result.Append('C');
                        break;
                    case '4':
                        result.Append('2');
                        break;
                    case '5':
                        result.Append('A');
                        break;
                    case '6':
                        result.Append('6');
                        break;
                    case '7':
                        result.Append('E');
                        break;
                    case '8':
                        result.Append('1');
                        break;
                    case '9':
                        result.Append('9');
                        break;
                    case 'A':
                    case 'a':
                        result.Append('5');
                        break;
                    case 'B':
                    case 'b':
                        result.Append('D');
                        break;
                    case 'C':
                    case 'c':
                        result.Append('3');
                        break;
                    case 'D':
                    case 'd':
                        result.Append('B');
                        break;
                    case 'E':
                    case 'e':
                        result.Append('7');
                        break;
                    case 'F':
                    case 'f':
                        result.Append('F');
                        break;
                    // Characters that are not hex digits are left out of the result.
                    default:
                        continue;
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// For example 123456789ABC --> 2143658729CB
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string SwapBytes(this string s)
        {
            StringBuilder resultingString = new StringBuilder();

            // Swaps the two characters of each pair. A final odd character is appended unchanged:
            // "12345" gives "21435".
            while (s.Length >= 2)
            {
                resultingString.Append(s[1]);
                resultingString.Append(s[0]);
                s = s.Substring(2, s.Length - 2);
            }

            resultingString.Append(s);

            return resultingString.ToString();
        }

        public static string ToSignedInt64(this string s)
        {
            try
            {
                if (string.IsNullOrEmpty(s))
                {
                    return s;
                }

                // At most the first 8 hex digits are used, so the value fits in 32 bits. For
                // example, "00001234AB" uses "00001234" and gives "4660". If the text is not valid
                // hex, the input is returned unchanged.
                int length = Math.Min(8, s.Length);

                return (Convert.ToInt64(s.Substring(0, length), 16)).ToString();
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
                // Characters 4 to 7 are read as a 16-bit hex number, written in decimal padded to
                // 5 digits, then padded to 16 characters with zeros on the right. "0012ABCD" gives
                // "43981" and then "4398100000000000". Input shorter than 8 characters throws
                // inside the try and comes back unchanged.
                long result = Convert.ToInt64(s.Substring(4, 4), 16);
                return result.ToString().PadLeft(5, '0').PadRight(16, '0');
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
                long result = Convert.ToInt64(s.Substring(4, 4), 16);
                // Same as ToWiegand26, but padded to 14 characters and followed by the raw hex
                // characters 2 and 3. "0012ABCD" gives "43981000000000" + "12".
                return result.ToString().PadLeft(5, '0').PadRight(14, '0') + s.Substring(2, 2);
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
                // Characters 2 and 3 become a 3-digit decimal and characters 4 to 7 a 5-digit
                // decimal, joined and padded to 16. "0012ABCD" gives "018" + "43981", which
                // becomes "0184398100000000".
                string part1 = Convert.ToInt64(s.Substring(2, 2), 16).ToString().PadLeft(3, '0');
                string part2 = Convert.ToInt64(s.Substring(4, 4), 16).ToString();
                part2 = part2.PadLeft(5, '0');

                return (part1 + part2).PadRight(16, '0');
            }
            catch
            {
            }

            return s;
        }

        public static string RemoveZeros(this string s)
        {
            // Only leading zeros are removed. A string of only zeros becomes empty.
            return s.TrimStart(new char[] { '0' });
        }

        /// <summary>
        /// Longer strings are cut down to their first length characters. Shorter ones get zeros on
        /// the left when numeric is true, otherwise on the right. For example, "1234" with length 6
        /// and numeric gives "001234".
        /// </summary>
        public static string ToLength(this string s, int length, bool numeric = false)
        {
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
