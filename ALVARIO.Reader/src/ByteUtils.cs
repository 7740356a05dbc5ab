/*
 * Byte-array helpers: finding CR and LF, cutting a buffer just after them, comparing arrays by
 * content, and turning bytes into reversed uppercase hex ASCII. The Trim methods build on the
 * IndexOf methods and return a new array every time, never the input.
 */
using System;
using System.Linq;
using System.Text;

namespace ALVARIO.Reader
{
    internal static class ByteUtils
    {
        /// <summary>
        /// Linear scan that returns the index of the first match, or -1 for an empty array or no
        /// match.
        /// </summary>
        public static int IndexOfByte(byte[] bytes, byte b)
        {
            var i = 0;
            foreach (var member in bytes)
            {
                if (member == b)
                {
                    return i;
                }
                i++;
            }
            return -1;
        }

        public static int IndexOfCR(byte[] bytes)
        {
            return IndexOfByte(bytes, 13);
        }

        public static int IndexOfLF(byte[] bytes)
        {
            return IndexOfByte(bytes, 10);
        }

        /// <summary>
        /// Only the first CR and the first LF are compared. For bytes 'A',CR,LF it returns 1. For
        /// LF,CR,LF the first LF is at 0, not 2, so it returns -1.
        /// </summary>
        public static int IndexOfCRLF(byte[] bytes)
        {
            var crIndex = IndexOfCR(bytes);
            var lfIndex = IndexOfLF(bytes);

            if (crIndex >= 0 && bytes.Length > crIndex && lfIndex == crIndex + 1)
            {
                return crIndex;
            }

            return -1;
        }

        public static bool CompareByteArrays(byte[] bytes, byte[] bytesToCompare)
        {
            // Two null arrays count as equal. A single null or a length mismatch gives false;
            // otherwise the arrays are compared byte by byte.
            if (bytes == null && bytesToCompare == null)
            {
                return true;
            }

            if (bytes != null && bytesToCompare != null &&
                bytes.Length == bytesToCompare.Length)
            {
                for (var i = 0; i < bytes.Length; i++)
                {
                    if (bytes[i] != bytesToCompare[i])
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        public static byte[] TrimAfterCR(byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("Bytes");
            }

            var crIndex = IndexOfCR(bytes);

            // if wasn't found, take the whole byte
            if (crIndex != -1)
            {
                // Keeps everything up to and including the first CR. For example, {0x41,0x0D,0x42}
                // becomes {0x41,0x0D}.
                var newByte = new byte[crIndex + 1];
                Buffer.BlockCopy(bytes, 0, newByte, 0, newByte.Length);
                return newByte;
            }
            var byteCopy = new byte[bytes.Length];
            Buffer.BlockCopy(bytes, 0, byteCopy, 0, byteCopy.Length);
            return byteCopy;
        }

        public static byte[] TrimAfterLF(byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("Bytes");
            }

            var lfIndex = IndexOfLF(bytes);

            // if wasn't found, take the whole byte
            if (lfIndex != -1)
            {
                var newByte = new byte[lfIndex + 1];
                Buffer.BlockCopy(bytes, 0, newByte, 0, newByte.Length);
                return newByte;
            }
            var byteCopy = new byte[bytes.Length];
            Buffer.BlockCopy(bytes, 0, byteCopy, 0, byteCopy.Length);
            return byteCopy;
        }

        public static byte[] TrimAfterCRLF(byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("Bytes");
            }

            var crlfIndex = IndexOfCRLF(bytes);

            // if wasn't found, take the whole byte
            if (crlfIndex != -1)
            {
                // Adds 2 so that both the CR and the LF stay in the result.
                var newByte = new byte[crlfIndex + 2];
                Buffer.BlockCopy(bytes, 0, newByte, 0, newByte.Length);
                return newByte;
            }
            var byteCopy = new byte[bytes.Length];
            Buffer.BlockCopy(bytes, 0, byteCopy, 0, byteCopy.Length);
            return byteCopy;
        }

        /// <summary>
        /// Walks the bytes backwards and writes two uppercase hex digits for each byte. For
        /// example, {0x04,0xA1} becomes "A104", returned as ASCII bytes. A null input throws on
        /// bytes.Length.
        /// </summary>
        public static byte[] ConvertOmnikeyBytes(byte[] bytes)
        {
            var sb = new StringBuilder();

            for (var i = bytes.Length - 1; i >= 0; i--)
            {
                var currentByte = bytes[i];
                var currentString = currentByte.ToString("X");
                if (currentString.Length < 2)
                {
                    sb.Append("0");
                }
                sb.Append(currentString);
            }
            var UID = sb.ToString();


            return Encoding.ASCII.GetBytes(UID);
        }
    }
}
