/*
 * Mifare, smartcard and RFID field events: odd codes mark entry and nonzero even codes mark exit.
 */
namespace ALVARIO.Reader.Shared.Enums
{
    internal enum StatusEventTypes : byte
    {
        None = 0x00,
        InFieldMifare = 0x01,
        OutFieldMifare = 0x02,
        InFieldSmartcard = 0x03,
        OutFieldSmartcard = 0x04,
        InFieldRfid = 0x05,
        OutFieldRfid = 0x06
    }
}
