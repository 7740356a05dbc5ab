/*
 * Builds and checks text packets whose last four characters are a lowercase hex CRC-16 of the
 * UTF-8 bytes before them. AppendCRC writes that trailer and CheckPacketCRC verifies it, both
 * through Crc16Ccitt; NumberAsHex zero-pads fields to 2, 4 or 8 hex digits.
 */
using ALVARIO.Comm.Enums;
using System;
using System.Globalization;
using System.Text;

namespace ALVARIO.Comm.Helpers
{
    internal class PacketHelpers
    {
        public static UInt16 Crc16Ccitt(byte[] bytes)
        {
            int initial_value = 0;

            // The table is rebuilt on every call; entry i is byte i run through eight rounds of
            // the bitwise algorithm.
            ushort[] table = new ushort[256];
            ushort temp;
            ushort a;
            for (int i = 0; i < table.Length; ++i)
            {
                temp = 0;
                a = (ushort)(i << 8);
                for (int j = 0; j < 8; ++j)
                {
                    // If the top bit would shift out, the shifted value is XORed with the
                    // polynomial 4129.
                    if (((temp ^ a) & 0x8000) != 0)
                    {
                        temp = (ushort)((temp << 1) ^ 4129);
                    }
                    else
                    {
                        temp <<= 1;
                    }
                    a <<= 1;
                }
                table[i] = temp;
            }
            ushort crc = (ushort)initial_value;
            for (int i = 0; i < bytes.Length; ++i)
            {
                // The CRC's high byte XOR the input byte picks the entry; the cast drops bits
                // above 16.
                crc = (ushort)((crc << 8) ^ table[((crc >> 8) ^ (0xff & bytes[i]))]);
            }

            return crc;
        }
        
        public static bool CheckPacketCRC(string packet)
        {
            var len = packet.Length;

            // At least one body character must precede the four CRC characters, or the result is
            // false.
            if(len > 4)
            {
                var crcStr = packet.Substring(len-4, 4);
                try
                {
                    // Either hex case parses; non-hex text throws into the empty catch, giving
                    // false.
                    var crcInPacket = UInt16.Parse(crcStr, NumberStyles.HexNumber);
                    var calcedCRC = Crc16Ccitt(Encoding.UTF8.GetBytes(packet.Substring(0, len - 4)));
                    return (calcedCRC == crcInPacket);
                }
                catch
                {

                }
            }

            return false;
        }

        public static string PacketTypeAsHex(PacketTypes type)
        {
            // For example, an enum value of 10 becomes "0a".
            return Convert.ToString((byte)type, 16).PadLeft(2, '0');
        }

        public static string NumberAsHex(byte number)
        {
            return Convert.ToString(number, 16).PadLeft(2, '0');
        }
        
        public static string NumberAsHex(UInt16 number)
        {
            return Convert.ToString(number, 16).PadLeft(4, '0');
        }

        public static string NumberAsHex(Int32 number)
        {
            // A negative value prints as 32-bit two's complement, so -1 gives "ffffffff".
            return Convert.ToString(number, 16).PadLeft(8, '0');
        }

        /// <summary>
        /// Hashes the builder's whole content, so all other fields must be appended first.
        /// </summary>
        public static void AppendCRC(StringBuilder sb)
        {
            var packetBytes = Encoding.UTF8.GetBytes(sb.ToString());

            var crc = Crc16Ccitt(packetBytes);

            sb.Append(NumberAsHex(crc));
        }

        public static string ToBase64(string s)
        {
            byte[] data = Encoding.UTF8.GetBytes(s);
            return Convert.ToBase64String(data);
        }

        public static string FromBase64(string s)
        {
            var data = Convert.FromBase64String(s);
            return Encoding.UTF8.GetString(data);
        }
    }
}
