/*
 * Holds the settings that drive the keyboard string conversion and is stored as XML through its
 * base class.
 */
using System;

namespace ALVARIO.Keyboard
{
    [Serializable]
    public class KeyboardOptions : BaseSerializableOptions<KeyboardOptions>
    {
        public bool RemoveCrLf { get; set; }
        public bool AddCr { get; set; }
        public int RemoveFromLeft { get; set; }
        public int RemoveFromRight { get; set; }
        public bool TurnBytes { get; set; }
        public bool ReverseBits { get; set; }
        public bool RemoveZeros { get; set; }
        public int? Length { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public OutputFormat Format { get; set; }

        /// <summary>
        /// Used by XmlSerializer and by the load fallback, so these values are what a missing or
        /// reset options file produces; RemoveZeros is left at its default of false.
        /// </summary>
        public KeyboardOptions()
        {
            RemoveCrLf = true;
            AddCr = false;
            RemoveFromLeft = 0;
            RemoveFromRight = 0;
            TurnBytes = false;
            ReverseBits = false;
            Length = null;
            Prefix = string.Empty;
            Suffix = string.Empty;
            Format = OutputFormat.None;
        }

        /// <summary>
        /// Every argument is optional, yet a call with no arguments still binds to the
        /// parameterless constructor.
        /// </summary>
        public KeyboardOptions(
            bool removeCrLf = true,
            bool addCr = false,
            int removeFromLeft = 0,
            int removeFromRight = 0,
            bool turnBytes = false,
            bool reverseBits = false,
            bool removeZeros = false,
            int? length = null,
            string prefix = "",
            string suffix = "",
            OutputFormat format = OutputFormat.None
        )
        {
            RemoveCrLf = removeCrLf;
            AddCr = addCr;
            RemoveFromLeft = removeFromLeft;
            RemoveFromRight = removeFromRight;
            TurnBytes = turnBytes;
            ReverseBits = reverseBits;
            RemoveZeros = removeZeros;
            Length = length;
            Prefix = prefix;
            Suffix = suffix;
            Format = format;
        }
    }

    /// <summary>
    /// The form converts the selected combo box index straight to this enum and back, so the
    /// members must stay in the same order as the items added there.
    /// </summary>
    public enum OutputFormat
    {
        None,
        DEC,
        Wiegand26,
        Wiegand26_site,
        Wiegand26_3_plus_5
    }
}
