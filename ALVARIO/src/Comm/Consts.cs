namespace ALVARIO.Comm
{
    internal class Consts
    {
        public const int BUFFER_SIZE = 2048;
        /// <summary>
        /// Maximum number of encrypted characters carried by one message packet.
        /// </summary>
        public const int MESSAGE_BLOCK_SIZE = 32768;
        public const string HANDSHAKE_STRING = "HELLO ZCONN";
        public const char END_OF_PACKET = '\n';
        public const char NULL_CHAR = '\0';
        public const int BROADCAST_TRANSMIT_INTERVAL_MS = 1;
        public const int PING_INTERVAL = 1000;
        /// <summary>
        /// Twice PING_INTERVAL. Silence longer than this disconnects.
        /// </summary>
        public const int PING_TIMEOUT = 2000;
        public const int RECONNECT_DELAY = 1000;
    }
}
