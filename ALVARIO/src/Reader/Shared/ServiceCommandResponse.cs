/*
 * Response carrying a command, payload bytes and a Guid tag, rebuilt from a serialized string or
 * byte array through Base64Serializable. Hash and equality cover all three fields.
 */
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Helpers;
using System;
using System.Text;

namespace ALVARIO.Reader.Shared
{
	internal class ServiceCommandResponse : Base64Serializable<ServiceCommandResponse>
	{
		public Commands Command { get; set; }
		public byte[] Data { get; set; }
		public Guid Tag { get; set; }

		public ServiceCommandResponse()
		{ }

		public ServiceCommandResponse(string serialized) : base(serialized)
		{ }

		public ServiceCommandResponse(byte[] serializedByteArray) : base(serializedByteArray)
		{ }

		/// <summary>
		/// Copy constructor; the Data array is shared, not duplicated.
		/// </summary>
		public ServiceCommandResponse(ServiceCommandResponse response)
		{
			Command = response.Command;
			Data = response.Data;
			Tag = response.Tag;
		}

		public ServiceCommandResponse(Commands command, byte[] data, Guid tag)
		{
			Command = command;
			Data = data;
			Tag = tag;
		}

		/// <summary>
		/// Takes Command and Tag from the request it answers, so the response carries the same tag
		/// as that request. The request's AppType is not kept.
		/// </summary>
		public ServiceCommandResponse(ServiceCommandRequest request, byte[] data)
		{
			Command = request.Command;
			Tag = request.Tag;

			Data = data;
		}

		public override void PopulateDeserializedData(ServiceCommandResponse t)
		{
			Command = t.Command;
			Data = t.Data;
			Tag = t.Tag;
		}

		public override int GetHashCode()
		{
			StringBuilder b = new StringBuilder();
			b.AppendLine(Command.ToString());
			if (Data != null)
			{
				b.AppendLine(Encoding.UTF8.GetString(Data));
			}
			// The Guid enters the hash as its standard hyphenated text.
			b.AppendLine(Tag.ToString());

			return b.ToString().GetHashCode();
		}

		public override bool Equals(object obj)
		{
			ServiceCommandResponse c = (ServiceCommandResponse)obj;

			if (Command.Equals(c.Command))
			{
				if (CompareHelper.CompareArrays(Data, c.Data))
				{
					if (Tag.Equals(c.Tag))
					{
						return true;
					}
				}
			}

			return false;
		}
	}
}
