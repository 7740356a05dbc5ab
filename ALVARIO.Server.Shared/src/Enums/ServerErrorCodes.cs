/*
 * Named integer error codes, with zero standing for an unspecified error.
 */
namespace ALVARIO.Server.Shared.Enums
{
    internal class ServerErrorCodes
    {
        public const int NOT_SPECIFIED = 0;
        public const int SERVER_ERROR_PING = 1;
        public const int SERVER_ERROR_TIMEOUT = 2;
    }
}
