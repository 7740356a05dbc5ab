using System;
using System.Text;
using ALVARIO.Comm.Enums;
using ALVARIO.Comm.Helpers;



namespace ALVARIO.Comm.Packets
{
    // AES keys
    class PacketAES : IPacketData
    {
        private const int MIN_LEN = 6;

        public byte[] Key { get; set; }

        public byte[] IV { get; set; }

        public PacketAES(byte[] key, byte[] iv)
        {
            this.Key = key;
            this.IV = iv;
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

                        // Key size
                        var sizeString = packet.Substring(i, 4);
                        var keySize = ushort.Parse(sizeString, System.Globalization.NumberStyles.HexNumber); i += 4;

                        // Key
                        var keyString = packet.Substring(i, keySize);
                        var key = Convert.FromBase64String(keyString); i += keySize;

                        // IV size
                        packet.Substring(i, 4);
                        var ivSize = ushort.Parse(sizeString, System.Globalization.NumberStyles.HexNumber); i += 4;

                        // IV
                        var ivString = packet.Substring(i, ivSize);
                        var iv = Convert.FromBase64String(ivString); i += keySize;

                        // Create instance
                        if (key != null && iv != null)
                        {
                            return new PacketAES(key, iv);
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
            packet.Append(PacketHelpers.PacketTypeAsHex(PacketTypes.AES));

            // Key
            string key = Convert.ToBase64String(Key);
            packet.Append(PacketHelpers.NumberAsHex((ushort)key.Length));
            packet.Append(key);

            // IV
            string iv = Convert.ToBase64String(IV);
            packet.Append(PacketHelpers.NumberAsHex((ushort)iv.Length));
            packet.Append(iv);

            // Append CRC
            PacketHelpers.AppendCRC(packet);

            return packet.ToString();
        }
    }
}
