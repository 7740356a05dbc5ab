/*
 * Carries a device ID and a one-byte event type, can be rebuilt from serialized text or bytes
 * through Base64Serializable, and has equality and hash over both fields.
 */
using System;
using System.Text;
using ALVARIO.Reader.Shared.Helpers;

namespace ALVARIO.Reader.Shared
{
	internal class StatusEventArgs : Base64Serializable<StatusEventArgs>
	{
		public string DeviceID { get; set; }
		public byte EventType { get; set; }

		public StatusEventArgs()
		{ }

		public StatusEventArgs(string serialized) : base(serialized)
		{ }

		public StatusEventArgs(byte[] serializedByteArray) : base(serializedByteArray)
		{ }

		public StatusEventArgs(StatusEventArgs args)
		{
			DeviceID = args.DeviceID;
			EventType = args.EventType;
		}

		public StatusEventArgs(string deviceID, byte eventType)
		{
			DeviceID = deviceID;
			EventType = eventType;
		}

		public override void PopulateDeserializedData(StatusEventArgs t)
		{
			DeviceID = t.DeviceID;
			EventType = t.EventType;
		}

		public override int GetHashCode()
		{
			StringBuilder b = new StringBuilder();
			b.AppendLine(DeviceID);
			// Example: device ID "R1" with event type 3 hashes the text of two lines, "R1" then
			// "3", so equal objects always share a hash.
			b.AppendLine(EventType.ToString());

			return b.ToString().GetHashCode();
		}

		public override bool Equals(object obj)
		{
			StatusEventArgs s = (StatusEventArgs)obj;

			if (DeviceID.Equals(s.DeviceID))
			{
				if (EventType.Equals(s.EventType))
				{
					return true;
				}
			}

			return false;
		}
	}
}
