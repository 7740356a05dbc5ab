/*
 * Picks the transport from the server name: a null, blank or "." name gives the named-pipe client,
 * and any other name gives the WebSocket client. Both overloads apply the same rule and pass the
 * name on unchanged.
 */
using System;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;

namespace ALVARIO.Reader.Client
{
	internal static class ALVARIOReaderClientFactory
	{
		public static IRDXReaderClient Instance(AppTypes appType = AppTypes.NONE, ClientTypes clientType = ClientTypes.NONE, ReaderTypes readerType = ReaderTypes.NONE, string serverName = ".")
		{
			if (String.IsNullOrWhiteSpace(serverName) || serverName == ".")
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
			if (String.IsNullOrWhiteSpace(serverName) || serverName == ".")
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
