/*
 * Request pairing a ServiceRequestTypes value with payload bytes. Equality and hash cover both,
 * and Clone copies the payload.
 */
using System;
using ALVARIO.Reader.Shared.Enums;
using System.Text;
using ALVARIO.Reader.Shared.Helpers;

namespace ALVARIO.Reader.Shared
{
	internal class ServiceRequest : Base64Serializable<ServiceRequest>
	{
		public ServiceRequestTypes RequestType { get; set; }
		public byte[] Data { get; set; }

		public ServiceRequest()
		{ }

		public ServiceRequest(string serialized) : base(serialized)
		{}

		public ServiceRequest(byte[] serializedByteArray) : base(serializedByteArray)
		{}

		public ServiceRequest(ServiceRequestTypes requestType, byte[] data)
		{
			RequestType = requestType;
			Data = data;
		}

		public override void PopulateDeserializedData(ServiceRequest t)
		{
			RequestType = t.RequestType;
			Data = t.Data;
		}

		public override int GetHashCode()
		{
			StringBuilder b = new StringBuilder();
			b.AppendLine(RequestType.ToString());
			if (Data != null)
			{
				// Without Data, only the request type line enters the hash text.
				b.AppendLine(Encoding.UTF8.GetString(Data));
			}

			return b.ToString().GetHashCode();
		}

		public override bool Equals(object obj)
		{
			ServiceRequest r = (ServiceRequest)obj;

			if (RequestType.Equals(r.RequestType))
			{
				if (CompareHelper.CompareArrays(Data, r.Data))
				{
					return true;
				}
			}

			return false;
		}

		public ServiceRequest Clone()
		{
			ServiceRequest c = new ServiceRequest();
			c.RequestType = RequestType;
			if (Data != null)
			{
				c.Data = new byte[Data.Length];
				// Clone gives the copy its own array, so changing one object's Data bytes does not
				// show in the other. PopulateDeserializedData instead assigns the same array.
				Buffer.BlockCopy(Data, 0, c.Data, 0, Data.Length);
			}
			else
			{
				c.Data = null;
			}
			return c;
		}
	}
}
