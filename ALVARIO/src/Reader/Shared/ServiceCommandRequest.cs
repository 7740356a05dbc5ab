/*
 * Request carrying an app type, a command, payload bytes and a Guid tag. It is rebuilt from a
 * serialized string or byte array through Base64Serializable, and equality and hash both cover all
 * four fields.
 */
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Helpers;
using System;
using System.Text;

namespace ALVARIO.Reader.Shared
{
	internal class ServiceCommandRequest : Base64Serializable<ServiceCommandRequest>
	{
		public AppTypes AppType { get; set; }
		public Commands Command { get; set; }
		public byte[] Data { get; set; }
		public Guid Tag { get; set; }

		public ServiceCommandRequest()
		{ }

		public ServiceCommandRequest(string serialized) : base(serialized)
		{ }

		public ServiceCommandRequest(byte[] serializedByteArray) : base(serializedByteArray)
		{ }

		/// <summary>
		/// Data is shared by reference with the source request, not copied.
		/// </summary>
		public ServiceCommandRequest(ServiceCommandRequest request)
		{
			AppType = request.AppType;
			Command = request.Command;
			Data = request.Data;
			Tag = request.Tag;
		}

		public ServiceCommandRequest(AppTypes appType, Commands command, byte[] data, Guid tag)
		{
			AppType = appType;
			Command = command;
			Data = data;
			Tag = tag;
		}

		public override void PopulateDeserializedData(ServiceCommandRequest t)
		{
			AppType = t.AppType;
			Command = t.Command;
			Data = t.Data;
			Tag = t.Tag;
		}

		public override int GetHashCode()
		{
			StringBuilder b = new StringBuilder();
			b.AppendLine(Command.ToString());
			b.AppendLine(AppType.ToString());
			if (Data != null)
			{
				// Payload bytes enter the hash as UTF-8 text. Bytes that are not valid UTF-8
				// decode to replacement characters, so different payloads can share a hash text,
				// which is allowed because Equals still compares the arrays themselves.
				b.AppendLine(Encoding.UTF8.GetString(Data));
			}
			b.AppendLine(Tag.ToString());

			return b.ToString().GetHashCode();
		}

		public override bool Equals(object obj)
		{
			ServiceCommandRequest c = (ServiceCommandRequest)obj;

			if (AppType.Equals(c.AppType))
			{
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
			}

			return false;
		}
	}
}
