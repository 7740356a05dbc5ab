namespace ALVARIO.API.Enums
{
    /// <summary>
    /// Public card presence events; cast by number from the shared StatusEventTypes byte.
    /// </summary>
    public enum StatusEventTypes : byte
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
