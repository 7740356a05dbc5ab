using System.Text;
using ALVARIO.Comm.Enums;
using ALVARIO.Comm.Helpers;



namespace ALVARIO.Comm.Packets
{
    class PacketPing : IPacketData
    {
        public PacketPing()
        {
        }

        public static IPacketData ParsePacketData(string packet)
        {
            return new PacketPing();
        }

        public string ToPacket()
        {
            // Build packet string
            var packet = new StringBuilder();
            packet.Append(PacketHelpers.PacketTypeAsHex(PacketTypes.Ping));

            return packet.ToString();
        }
    }
}
