using System;
using System.Collections.Generic;
using System.Text;

namespace ALVARIO.API.Cmd.Outputs
{
	/// <summary>
	/// Data that a reader delivered, or only a status when none came ("TimeoutExpired",
	/// "Cancelled"). Card data is the text the reader sent; a fingerprint template or a
	/// certificate is binary and shown in Base64.
	/// </summary>
	internal class ReceivedData : Output
	{
		public string Status { get; private set; }

		public DataEventArgs Data { get; private set; }

		public ReceivedData(DataEventArgs data)
		{
			Status = "Success";
			Data = data;
		}

		public ReceivedData(string status)
		{
			Status = status;
		}

		protected override string ItemName
		{
			get { return "ReceivedData"; }
		}

		protected override string[] Fields
		{
			get { return new[] { "Status", "DeviceID", "DataType", "DataFormat", "Data" }; }
		}

		protected override IEnumerable<object[]> Items
		{
			get
			{
				if (Data == null)
				{
					yield return new object[] { Status, null, null, null, null };
				}
				else
				{
					string data = null;
					if (Data.Data != null)
					{
						data = Data.DataType == DataEventArgs.DATA_TYPE_CARD ? Encoding.ASCII.GetString(Data.Data) : Convert.ToBase64String(Data.Data);
					}
					yield return new object[] { Status, Data.DeviceID, ((API.Enums.ReaderTypes)Data.DataType).ToString(), Data.DataFormat, data };
				}
			}
		}
	}
}
