using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using ALVARIO.Comm.Enums;
using ALVARIO.Comm.Helpers;



namespace ALVARIO.Comm.Packets
{
    class PacketHandshake : IPacketData
    {
        private const int MIN_LEN = 18;

        private const string HANDSHAKE_STRING = "HELLO ZCONN";

        public byte VersionMajor { get; set; }
        public byte VersionMinor { get; set; }
        public ushort VersionPatch { get; set; }

        public PacketHandshake()
        {
            var versionSplit = GetVersion().Split('.');
            if (versionSplit.Length >= 3 &&
                int.TryParse(versionSplit[0], out var major) == true &&
                int.TryParse(versionSplit[1], out var minor) == true &&
                int.TryParse(versionSplit[2], out var patch) == true)
            {
                this.VersionMajor = (byte)major;
                this.VersionMinor = (byte)minor;
                this.VersionPatch = (ushort)patch;
            }
            else
            {
                this.VersionMajor = 0;
                this.VersionMinor = 0;
                this.VersionPatch = 0;
            }
        }

        public PacketHandshake(
            byte versionMajor,
            byte versionMinor,
            ushort versionPatch)
        {
            this.VersionMajor = versionMajor;
            this.VersionMinor = versionMinor;
            this.VersionPatch = versionPatch;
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

                        // Size
                        var len = ushort.Parse(packet.Substring(i, 4), System.Globalization.NumberStyles.HexNumber); i += 4;

                        // Handshake string
                        var handshakeString = packet.Substring(i, len); i += len;
                        handshakeString = PacketHelpers.FromBase64(handshakeString);

                        // Check if is right handshake
                        if (handshakeString.Equals(HANDSHAKE_STRING) == true)
                        {
                            var major = byte.Parse(packet.Substring(i, 2), System.Globalization.NumberStyles.HexNumber); i += 2;
                            var minor = byte.Parse(packet.Substring(i, 2), System.Globalization.NumberStyles.HexNumber); i += 2;
                            var patch = ushort.Parse(packet.Substring(i, 4), System.Globalization.NumberStyles.HexNumber); i += 4;

                            return new PacketHandshake(major, minor, patch);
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
            packet.Append(PacketHelpers.PacketTypeAsHex(PacketTypes.Handshake));

            // Handshake string
            string handshakeString = PacketHelpers.ToBase64(HANDSHAKE_STRING);
            packet.Append(PacketHelpers.NumberAsHex((ushort)handshakeString.Length));
            packet.Append(handshakeString);

            // Major
            packet.Append(PacketHelpers.NumberAsHex(VersionMajor));

            // Minor
            packet.Append(PacketHelpers.NumberAsHex(VersionMinor));

            // Patch
            packet.Append(PacketHelpers.NumberAsHex(VersionPatch));

            // Append CRC
            PacketHelpers.AppendCRC(packet);

            return packet.ToString();
        }

        public static string GetVersion()
        {
            var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

            return version;
        }
    }
}
