using System;
using System.Globalization;
using ALVARIO.Comm.Enums;



namespace ALVARIO.Comm.Packets
{
    class Packet
    {
        public PacketTypes Type
        {
            get
            {
                if (this.Data == null || this.Data is PacketUnknown)
                {
                    return PacketTypes.Unknown;
                }

                if (this.Data is PacketPing)
                {
                    return PacketTypes.Ping;
                }

                if (this.Data is PacketHandshake)
                {
                    return PacketTypes.Handshake;
                }

                if (this.Data is PacketRSA)
                {
                    return PacketTypes.RSA;
                }

                if (this.Data is PacketAES)
                {
                    return PacketTypes.AES;
                }

                if (this.Data is PacketMessage)
                {
                    return PacketTypes.Message;
                }

                if (this.Data is PacketMessagePartial)
                {
                    return PacketTypes.MessagePartial;
                }

                return PacketTypes.Unknown;
            }
        }

        public IPacketData Data { get; set; }

        public Packet(IPacketData data)
        {
            this.Data = data;
        }

        public Packet(string packet)
        {
            if (packet != null)
            {
                if (packet.Length >= 2)
                {
                    var hex = packet.Substring(0, 2);
                    var packetType = PacketTypes.Unknown;
                    try
                    {
                        packetType = (PacketTypes)byte.Parse(hex, NumberStyles.HexNumber);
                    }
                    catch
                    {
                    }

                    switch (packetType)
                    {
                        case PacketTypes.Ping:
                            this.Data = PacketPing.ParsePacketData(packet);
                            break;
                        case PacketTypes.Handshake:
                            this.Data = PacketHandshake.ParsePacketData(packet);
                            break;
                        case PacketTypes.RSA:
                            this.Data = PacketRSA.ParsePacketData(packet);
                            break;
                        case PacketTypes.AES:
                            this.Data = PacketAES.ParsePacketData(packet);
                            break;
                        case PacketTypes.Message:
                            this.Data = PacketMessage.ParsePacketData(packet);
                            break;
                        case PacketTypes.MessagePartial:
                            this.Data = PacketMessagePartial.ParsePacketData(packet);
                            break;
                        default:
                            this.Data = PacketUnknown.ParsePacketData(packet);
                            break;
                    }
                }
            }
        }
    }
}
