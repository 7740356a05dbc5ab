/*
 * Names the kind of pipe server in use; zero means none chosen.
 */
namespace ALVARIO.Reader.Service
{
    enum PipeServerType
    {
        NOT_SPECIFIED = 0,
        NAMED_PIPE_SERVER = 1,
        WEB_SOCKET_SERVER = 2
    }
}
