/*
 * Response pairing a ServiceResponseTypes value with payload bytes. Equality and hash cover both,
 * and Clone duplicates the payload.
 */
using System;
using System.Text;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Helpers;

namespace ALVARIO.Reader.Shared
{
	internal class ServiceResponse : Base64Serializable<ServiceResponse>
	{
		public ServiceResponseTypes ResponseType { get; set; }
		public byte[] Data { get; set; }

		public ServiceResponse()
		{ }

		public ServiceResponse(string serialized) : base(serialized)
		{ }

		public ServiceResponse(byte[] serializedByteArray) : base(serializedByteArray)
		{ }

		public ServiceResponse(ServiceResponseTypes responseType, byte[] data)
		{
			ResponseType = responseType;
			Data = data;
		}

		public override void PopulateDeserializedData(ServiceResponse t)
		{
			ResponseType = t.ResponseType;
			// Assigns the same array as t, so the two objects share payload bytes.
			Data = t.Data;
		}

		public override int GetHashCode()
		{
			StringBuilder b = new StringBuilder();
			b.AppendLine(ResponseType.ToString());
			if (Data != null)
			{
				b.AppendLine(Encoding.UTF8.GetString(Data));
			}

			return b.ToString().GetHashCode();
		}

		public override bool Equals(object obj)
		{
			ServiceResponse r = (ServiceResponse)obj;

			if (ResponseType.Equals(r.ResponseType))
			{
				if (CompareHelper.CompareArrays(Data, r.Data))
				{
					return true;
				}
			}

			return false;
		}

		public ServiceResponse Clone()
		{
			ServiceResponse c = new ServiceResponse();
			c.ResponseType = ResponseType;
			if (Data != null)
			{
				c.Data = new byte[Data.Length];
				// Copies the bytes into a new array of equal length, so the clone and this
				// response do not share a buffer; an empty array gives an empty copy.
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
