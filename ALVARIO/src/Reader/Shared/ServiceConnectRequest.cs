/*
 * Connection request naming an app type, a client type and a reader type, rebuilt from serialized
 * text or bytes through Base64Serializable. Equality compares the three values in turn, and the
 * hash joins their text.
 */
using System;
using System.Linq;
using System.Text;
using ALVARIO.Reader.Shared.Helpers;
using ALVARIO.Reader.Shared.Enums;

namespace ALVARIO.Reader.Shared
{
	internal class ServiceConnectRequest : Base64Serializable<ServiceConnectRequest>
	{
		public AppTypes AppType { get; set; }
		public ClientTypes ClientType { get; set; }
		public ReaderTypes ReaderType { get; set; }

		public ServiceConnectRequest()
		{ }

		public ServiceConnectRequest(string serialized) : base(serialized)
		{ }

		public ServiceConnectRequest(byte[] serializedByteArray) : base(serializedByteArray)
		{ }

		public ServiceConnectRequest(ServiceConnectRequest serviceConnectRequest)
		{
			AppType = serviceConnectRequest.AppType;
			ClientType = serviceConnectRequest.ClientType;
			ReaderType = serviceConnectRequest.ReaderType;
		}

		/// <summary>
		/// A call written new ServiceConnectRequest() binds to the parameterless constructor, not
		/// this one, so the properties keep their zero enum values. These defaults apply only when
		/// at least one argument is given.
		/// </summary>
		public ServiceConnectRequest(AppTypes appType = AppTypes.None, ClientTypes clientType = ClientTypes.None, ReaderTypes readerType = ReaderTypes.All)
		{
			AppType = appType;
			ClientType = clientType;
			ReaderType = readerType;
		}

		public override void PopulateDeserializedData(ServiceConnectRequest t)
		{
			AppType = t.AppType;
			ClientType = t.ClientType;
			ReaderType = t.ReaderType;
		}

		public override int GetHashCode()
		{
			StringBuilder b = new StringBuilder();
			b.AppendLine(AppType.ToString());
			b.AppendLine(ClientType.ToString());
			b.AppendLine(ReaderType.ToString());

			return b.ToString().GetHashCode();
		}

		public override bool Equals(object obj)
		{
			ServiceConnectRequest r = (ServiceConnectRequest)obj;

			if (AppType.Equals(r.AppType))
			{
				if (ClientType.Equals(r.ClientType))
				{
					if (ReaderType.Equals(r.ReaderType))
					{
						return true;
					}
				}
			}

			return false;
		}
	}
}
