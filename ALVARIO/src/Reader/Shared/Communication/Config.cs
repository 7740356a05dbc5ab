/*
 * Exposes the reader's remote WebSocket settings: whether remote access is on, and which host and
 * port to use. Remote access is on when a marker file sits in the assembly's directory, and this
 * is checked again on every read. Host and port come from an XML config through one lazy loader.
 * The loader caches both in static fields, so both getters share that state.
 */
using System;
using System.IO;
using System.Reflection;

namespace ALVARIO.Reader.Shared.Communication
{
    internal class Config
    {
        private const string REMOTE_ACCESS_FILE_NAME = "RemoteAccess.Allowed";
        private const string REMOTE_ACCESS_CONFIG_NAME = "RemoteAccess.Config";

        public const int DEFAULT_REMOTE_WEB_SOCKET_CONNECTION_PORT = 8080;

        private static string remoteWebSocketConnectionHost;
        private static int remoteWebSocketConnectionPort;

        /// <summary>
        /// Evaluated on every access, so creating or deleting the marker file takes effect without
        /// restarting the process.
        /// </summary>
        public static bool ALLOW_REMOTE_WEB_SOCKET_CONNECTION => GetAllowRemoteWebSocketConnection();

        private static bool GetAllowRemoteWebSocketConnection()
        {
            return File.Exists(AssemblyDirectory + "\\" + REMOTE_ACCESS_FILE_NAME);
        }

        private static void GetRemoteWebSocketConnectionHostAndPort()
        {
            // A port of zero means "not loaded yet". A zero port from the config is replaced by
            // the default below, so after a successful load the config is not read again. If
            // LoadFromXml throws, the port stays zero and the next getter call tries again.
            if (remoteWebSocketConnectionPort == 0)
            {
                RemoteAccessConfig remoteAccessConfig = RemoteAccessConfig.LoadFromXml(REMOTE_ACCESS_CONFIG_NAME);
                remoteWebSocketConnectionPort = remoteAccessConfig.TpcPort;

                if (remoteWebSocketConnectionPort == 0)
                {
                    remoteWebSocketConnectionPort = DEFAULT_REMOTE_WEB_SOCKET_CONNECTION_PORT;
                }

                remoteWebSocketConnectionHost = remoteAccessConfig.Host;
            }
        }

        public static string REMOTE_WEB_SOCKET_CONNECTION_HOST
        {
            get
            {
                GetRemoteWebSocketConnectionHostAndPort();

                return remoteWebSocketConnectionHost;
            }
        }

        public static int REMOTE_WEB_SOCKET_CONNECTION_PORT
        {
            get
            {
                GetRemoteWebSocketConnectionHostAndPort();

                return remoteWebSocketConnectionPort;
            }
        }

        private static string AssemblyDirectory
        {
            get
            {
                // EscapedCodeBase is a URI. UriBuilder extracts its path, and UnescapeDataString
                // turns escapes such as %20 back into characters, which gives the directory the
                // assembly was loaded from.
                UriBuilder uri = new UriBuilder(Assembly.GetAssembly(typeof(Config)).EscapedCodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }
    }
}
