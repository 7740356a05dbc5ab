using System;
using System.Text;
using ALVARIO.Comm.Enums;
using ALVARIO.Comm.Helpers;



namespace ALVARIO.Comm.Packets
{
    // RSA Key
    class PacketRSA : IPacketData
    {
        private const int MIN_LEN = 10;

        // String RSA Key
        public string RsaPublicKey { get; set; }

        public PacketRSA(string rsaPublicKey)
        {
            this.RsaPublicKey = rsaPublicKey;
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

                        // RSA Key
                        var sizeString = packet.Substring(i, 4);
                        var size = ushort.Parse(sizeString, System.Globalization.NumberStyles.HexNumber); i += 4;
                        var keyString = packet.Substring(i, size);
                        var key = PacketHelpers.FromBase64(keyString); i += size;

                        if (string.IsNullOrEmpty(key) == false)
                        {
                            return new PacketRSA(key);
                        }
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
            packet.Append(PacketHelpers.PacketTypeAsHex(PacketTypes.RSA));

            // RSA Key
            string rsaKey = PacketHelpers.ToBase64(RsaPublicKey);
            packet.Append(PacketHelpers.NumberAsHex((ushort)rsaKey.Length));
            packet.Append(rsaKey);

            // Append CRC
            PacketHelpers.AppendCRC(packet);

            return packet.ToString();
        }
    }
}
