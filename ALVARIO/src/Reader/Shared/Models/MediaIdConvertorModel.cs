/*
 * XML-serializable settings that drive ConvertMediaId. Each property turns one pipeline step on or
 * sets its argument: left or right cuts and the target length, the three hex-digit transforms,
 * strip leading zeros, prefix and suffix, output format, and how the line ending is handled. Both
 * constructors produce the same defaults, which leave the ID unchanged apart from removing
 * trailing CR/LF.
 */
using System;
using System.Runtime.InteropServices;
using ALVARIO.Reader.Shared.Enums;

namespace ALVARIO.Reader.Shared.Models
{
    [Serializable]
    [ComVisible(false)]
    public class MediaIdConvertorModel : BaseXmlSerializable<MediaIdConvertorModel>
    {
        public bool RemoveCrLf { get; set; }

        public bool AddCr { get; set; }

        /// <summary>
        /// Zero or negative values skip the cut; ConvertMediaId only cuts when the value is greater
        /// than zero.
        /// </summary>
        public int RemoveFromLeft { get; set; }

        public int RemoveFromRight { get; set; }

        public bool TurnBytes { get; set; }

        public bool ReverseBits { get; set; }

        public bool SwapBytes { get; set; }

        public bool RemoveZeros { get; set; }

        /// <summary>
        /// Null skips the length step. A value makes the result exactly that many characters long.
        /// </summary>
        public int? Length { get; set; }

        public string Prefix { get; set; }

        public string Suffix { get; set; }

        public MediaIdOutputFormats Format { get; set; }

        /// <summary>
        /// RemoveZeros is not assigned here, so it keeps the default value false, which matches the
        /// other constructor's default. A call with no arguments binds to this constructor, not the
        /// optional-parameter one.
        /// </summary>
        public MediaIdConvertorModel()
        {
            this.RemoveCrLf = true;
            this.AddCr = false;
            this.RemoveFromLeft = 0;
            this.RemoveFromRight = 0;
            this.TurnBytes = false;
            this.ReverseBits = false;
            this.SwapBytes = false;
            this.Length = null;
            this.Prefix = string.Empty;
            this.Suffix = string.Empty;
            this.Format = MediaIdOutputFormats.None;
        }

        /// <summary>
        /// The argument order differs from the property order, so callers should pass named
        /// arguments.
        /// </summary>
        public MediaIdConvertorModel(
            bool removeCrLf = true,
            bool addCr = false,
            int removeFromLeft = 0,
            int removeFromRight = 0,
            bool turnBytes = false,
            bool reverseBits = false,
            bool swapBytes = false,
            bool removeZeros = false,
            int? length = null,
            string prefix = "",
            string suffix = "",
            MediaIdOutputFormats format = MediaIdOutputFormats.None)
        {
            this.RemoveCrLf = removeCrLf;
            this.AddCr = addCr;
            this.RemoveFromLeft = removeFromLeft;
            this.RemoveFromRight = removeFromRight;
            this.TurnBytes = turnBytes;
            this.ReverseBits = reverseBits;
            this.RemoveZeros = removeZeros;
            this.SwapBytes = swapBytes;
            this.Length = length;
            this.Prefix = prefix;
            this.Suffix = suffix;
            this.Format = format;
        }
    }
}
