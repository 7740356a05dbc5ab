namespace ALVARIO.Comm.Packets
{
    /// <summary>
    /// Content of one packet; ToPacket gives its text without the end-of-packet character.
    /// </summary>
    internal interface IPacketData
    {
        string ToPacket();
    }
}
