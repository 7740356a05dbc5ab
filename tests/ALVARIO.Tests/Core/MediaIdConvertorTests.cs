using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Extensions;
using ALVARIO.Reader.Shared.Models;
using Xunit;

namespace ALVARIO.Tests.Core
{
    /// <summary>Card numbers as the import converts them (ConvertMediaId with the saved import options).</summary>
    public class MediaIdConvertorTests
    {
        [Fact]
        public void ConvertsCardNumbersAsTheImportOptionsSay()
        {
            // Decimal of the first 8 hex digits; the reader's line end is dropped by default.
            Assert.Equal("305441741", "1234ABCD\r\n".ConvertMediaId(new MediaIdConvertorModel { Format = MediaIdOutputFormats.DEC }));

            // Wiegand 26: facility code dropped, card number (hex digits 5-8) as 5 decimal digits padded to 16.
            Assert.Equal("4398100000000000", "0012ABCD".ConvertMediaId(new MediaIdConvertorModel { Format = MediaIdOutputFormats.Wiegand26 }));
            Assert.Equal("0184398100000000", "0012ABCD".ConvertMediaId(new MediaIdConvertorModel { Format = MediaIdOutputFormats.Wiegand26_3_plus_5 }));

            // Reversed byte order before the decimal conversion, leading zeros removed, fixed length, prefix and CR LF.
            var model = new MediaIdConvertorModel { TurnBytes = true, Format = MediaIdOutputFormats.DEC, RemoveZeros = true, Length = 12, Prefix = "ID", RemoveCrLf = false, AddCr = true };
            Assert.Equal("ID000305441741\r\n", "CDAB3412\n".ConvertMediaId(model));

            // Bits of each hex digit reversed and cut from the left; the line end read from the reader is kept.
            Assert.Equal("4D\n", "1A2B\n".ConvertMediaId(new MediaIdConvertorModel { ReverseBits = true, RemoveFromLeft = 2, RemoveCrLf = false }));
        }
    }
}
