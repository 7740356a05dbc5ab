namespace ALVARIO.Devices.Enums
{
    /// <summary>
    /// Reader models that DeviceUtils can list; None and Any are filters, the others one model
    /// each. The values travel in requests and replies between the programs and never change.
    /// </summary>
    public enum DeviceTypes
    {
        None = 0,
        Any = 1,
        RD3 = 2,
        RD3F = 3,
        RD3F2 = 4,
        RD3F3 = 5,
        RD5 = 6,
        CTA05 = 7,
        OMNIKEY_5x21 = 8,
        SCL3711 = 9,
        ACR122U = 10,
        ACR1281U = 11,
        OMNIKEY_5422 = 12,
        RD3B_TCP = 13,
        AXAGON = 14,
        DELL_KB813 = 15,
        OMNIKEY_3121 = 16,
        GEMALTO_CT30 = 17,
        AKASA = 18,
        GENERIC = 19,
        RRD5 = 20,
        EDK5X = 21
    }
}
