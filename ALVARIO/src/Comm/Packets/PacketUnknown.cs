/*
 * Holds a raw packet string in Packet. ToPacket writes only the two-digit Unknown type code, with
 * neither the stored Packet nor a CRC.
 */
using ALVARIO.Comm.Helpers;
using ALVARIO.Comm.Enums;
using ALVARIO.Comm.Packets;
using Newtonsoft.Json;
using System.Text;

namespace ALVARIO.Comm.Packets
{
    internal class PacketUnknown : IPacketData
    {
        public string Packet { get; set; }
        public static IPacketData ParsePacketData(string packet)
        {
            return new PacketUnknown() { Packet = packet };
        }

        public string ToPacket()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(PacketHelpers.PacketTypeAsHex(PacketTypes.Unknown));
            return sb.ToString();
        }
    }
}
