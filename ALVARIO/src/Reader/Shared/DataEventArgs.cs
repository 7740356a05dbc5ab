/*
 * Carries one reading from a device (its ID, raw bytes, a kind code and a format number) and can
 * be rebuilt from a serialized string or byte array through the Base64Serializable base. Equality
 * compares all four fields and the hash is built from the same fields, so equal objects hash
 * alike.
 */
using System;
using System.Text;
using ALVARIO.Reader.Shared.Helpers;

namespace ALVARIO.Reader.Shared
{
	internal class DataEventArgs : Base64Serializable<DataEventArgs>
	{
		public const short DATA_TYPE_CARD = 0x0000;
		public const short DATA_TYPE_FINGERPRINT = 0x0001;
		public const short DATA_TYPE_CERTIFICATE = 0x0002;

		public string DeviceID { get; set; }
		public byte[] Data { get; set; }
		public short DataType { get; set; }
		public int DataFormat { get; set; }

		public DataEventArgs()
		{ }

		public DataEventArgs(string serialized) : base(serialized)
		{ }

		public DataEventArgs(byte[] serializedByteArray) : base(serializedByteArray)
		{ }

		/// <summary>
		/// Copy constructor; Data is assigned by reference, so the copy and the source share one
		/// byte array.
		/// </summary>
		public DataEventArgs(DataEventArgs dataEventArgs)
		{
			DeviceID = dataEventArgs.DeviceID;
			Data = dataEventArgs.Data;
			DataType = dataEventArgs.DataType;
			DataFormat = dataEventArgs.DataFormat;
		}

		public DataEventArgs(string deviceID, byte[] data, short dataType, int dataFormat = 0)
		{
			DeviceID = deviceID;
			Data = data;
			DataType = dataType;
			DataFormat = dataFormat;
		}

		public override void PopulateDeserializedData(DataEventArgs t)
		{
			DeviceID = t.DeviceID;
			Data = t.Data;
			DataType = t.DataType;
			DataFormat = t.DataFormat;
		}

		public override int GetHashCode()
		{
			StringBuilder b = new StringBuilder();
			b.AppendLine(DeviceID);
			if (Data != null)
			{
				// Raw bytes enter the hash by being decoded as UTF-8 text.
				b.AppendLine(Encoding.UTF8.GetString(Data));
			}
			b.AppendLine(DataType.ToString());
			b.AppendLine(DataFormat.ToString());

			return b.ToString().GetHashCode();
		}

		public override bool Equals(object obj)
		{
			DataEventArgs d = (DataEventArgs)obj;

			if (DeviceID.Equals(d.DeviceID))
			{
				if (CompareHelper.CompareArrays(Data, d.Data))
				{
					if (DataType.Equals(d.DataType))
					{
						if (DataFormat.Equals(d.DataFormat))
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
