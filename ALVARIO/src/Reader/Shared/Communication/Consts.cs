namespace ALVARIO.Reader.Shared.Communication
{
    internal class Consts
    {
        public const int AesKeySize = 32;
        public const int AesIVSize = 16;
        public const int TIMESTAMP_INTERVAL_SEC = 15;
        public const int BROADCAST_TRANSMIT_INTERVAL_MS = 250;
        public const int CLOSE_SOCKET_TIMEOUT_MS = 2500;
        public const int CLIENT_LOOP_DELAY = 100;
        public const int SOCKET_BUFFER_SIZE = 8192;
    }
}
