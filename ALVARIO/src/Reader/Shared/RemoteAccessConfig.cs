/*
 * Holds Host and TpcPort, loaded from and saved to XML through BaseSerializableXml.
 */
using System;
using System.Runtime.InteropServices;

namespace ALVARIO.Reader.Shared
{
    [Serializable]
    [ComVisible(false)]
    public class RemoteAccessConfig : BaseSerializableXml<RemoteAccessConfig>
    {
        public string Host { get; set; }
		public int TpcPort { get; set; }
	}
}
