using System;
using System.Text;
using ALVARIO.Comm.Enums;
using ALVARIO.Comm.Helpers;



namespace ALVARIO.Comm.Packets
{
    // Message
    class PacketMessage : IPacketData
    {
        private const int MIN_LEN = 48;

        public Guid Uid { get; set; }

        public ushort Index { get; set; }

        public string Message { get; set; }

        public PacketMessage(Guid uid, ushort index, string message)
        {
            this.Uid = uid;
            this.Index = index;
            this.Message = message;
        }

        public static IPacketData ParsePacketData(string packet)
        {
            if (packet.Length >= MIN_LEN)
            {
                if (PacketHelpers.CheckPacketCRC(packet) == true)
                {
                    try
                    {
                        // Parse string
                        int i = 2;

                        // Uid
                        var uidString = packet.Substring(i, 0x24); i += 0x24;
                        var uid = new Guid(uidString);

                        // Index
                        var indexString = packet.Substring(i, 4);
                        var index = ushort.Parse(indexString, System.Globalization.NumberStyles.HexNumber); i += 4;

                        // Length
                        var sizeString = packet.Substring(i, 4);
                        var size = ushort.Parse(sizeString, System.Globalization.NumberStyles.HexNumber); i += 4;

                        // Data
                        var valueString = packet.Substring(i, size); i += size;
                        var value = PacketHelpers.FromBase64(valueString);

                        return new PacketMessage(uid, index, value);
                    }
                    catch (Exception e)
                    {
                    }
                }
            }

            return null;
        }

        public string ToPacket()
        {
            // Build packet string
            var packet = new StringBuilder();
            packet.Append(PacketHelpers.PacketTypeAsHex(PacketTypes.Message));

            // Uid
            packet.Append(Uid.ToString());

            // Index
            packet.Append(PacketHelpers.NumberAsHex(Index));

            // Message
            {
                string message = PacketHelpers.ToBase64(Message);
                packet.Append(PacketHelpers.NumberAsHex((ushort)message.Length));
                packet.Append(message);

                // Append CRC
                PacketHelpers.AppendCRC(packet);

                return packet.ToString();
            }
        }
    }
}
