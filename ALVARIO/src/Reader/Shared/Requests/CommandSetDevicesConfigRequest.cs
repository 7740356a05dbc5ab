/*
 * Command request carrying an ordered list of device IDs to configure. The copy constructor and
 * PopulateDeserializedData assign the same array reference from the source. Hashing and equality
 * combine base state with the IDs in order, so the same IDs in another order form a different
 * request.
 */
using ALVARIO.Reader.Shared.Helpers;
using System.Text;

namespace ALVARIO.Reader.Shared.Requests
{
    internal class CommandSetDevicesConfigRequest : BaseCommandRequest<CommandSetDevicesConfigRequest>
    {
        public string[] DeviceIDs { get; set; }

        public CommandSetDevicesConfigRequest()
        {
        }

        public CommandSetDevicesConfigRequest(string serialized) : base(serialized)
        {
        }

        public CommandSetDevicesConfigRequest(byte[] serializedByteArray) : base(serializedByteArray)
        {
        }

        public CommandSetDevicesConfigRequest(CommandSetDevicesConfigRequest request) : base(request)
        {
            // Shares the source's array; it is not a new copy.
            this.DeviceIDs = request.DeviceIDs;
        }

        public CommandSetDevicesConfigRequest(string[] deviceIDs)
        {
            this.DeviceIDs = deviceIDs;
        }

        public override void PopulateDeserializedData(CommandSetDevicesConfigRequest t)
        {
            base.PopulateDeserializedData(t);
            this.DeviceIDs = t.DeviceIDs;
        }

        public override int GetHashCode()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(base.GetHashCode().ToString());

            // A null list adds no lines, so it hashes the same as an empty list; Equals still
            // tells them apart.
            if (this.DeviceIDs != null)
            {
                foreach (string deviceID in this.DeviceIDs)
                {
                    sb.AppendLine(deviceID);
                }
            }

            return sb.ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            CommandSetDevicesConfigRequest request = (CommandSetDevicesConfigRequest)obj;
            // Compared element by element in order; two null lists are equal.
            return base.Equals(request) && CompareHelper.CompareArrays(this.DeviceIDs, request.DeviceIDs);
        }
    }
}
