namespace ALVARIO.Comm.Enums
{
    /// <summary>
    /// Packet type code, sent as the first two hex characters of every packet.
    /// </summary>
    internal enum PacketTypes : byte
    {
        Unknown = 0,
        Ping = 1,
        Handshake = 2,
        RSA = 3,
        AES = 4,
        Message = 5,
        MessagePartial = 6
    }
}
