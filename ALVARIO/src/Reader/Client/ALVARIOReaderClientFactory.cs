using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using System.Linq;

namespace ALVARIO.Reader.Client
{
    /// <summary>
    /// A blank, whitespace or "." server name selects the local named pipe; any other name selects
    /// the socket client.
    /// </summary>
    static class ALVARIOReaderClientFactory
    {
        public static IRDXReaderClient Instance(AppTypes appType = AppTypes.None, ClientTypes clientType = ClientTypes.None, ReaderTypes readerType = ReaderTypes.All, string serverName = ".")
        {
            if (string.IsNullOrWhiteSpace(serverName) || serverName == ".")
            {
                return new ALVARIOReaderClientNP(appType, clientType, readerType, serverName);
            }
            else
            {
                return new ALVARIOReaderClientWS(appType, clientType, readerType, serverName);
            }
        }

        public static IRDXReaderClient Instance(ServiceConnectRequest serviceConnectRequest, string serverName = ".")
        {
            if (string.IsNullOrWhiteSpace(serverName) || serverName == ".")
            {
                return new ALVARIOReaderClientNP(serviceConnectRequest, serverName);
            }
            else
            {
                return new ALVARIOReaderClientWS(serviceConnectRequest, serverName);
            }
        }
    }
}
