/*
 * A command request that asks for devices, filtered by an array of DeviceTypes. The array is set
 * by the constructor, taken from another request by the copy constructor, or taken from t after
 * deserialization. Hashing walks the array, and equality hands it to CompareHelper.CompareArrays.
 */
using System.Text;
using ALVARIO.Devices.Enums;
using ALVARIO.Reader.Shared.Helpers;

namespace ALVARIO.Reader.Shared.Requests
{
    internal class CommandGetDevicesRequest : BaseCommandRequest<CommandGetDevicesRequest>
    {
        public DeviceTypes[] Types { get; set; }

        public CommandGetDevicesRequest() { }

        public CommandGetDevicesRequest(string serialized) : base(serialized) { }

        public CommandGetDevicesRequest(byte[] serializedByteArray) : base(serializedByteArray) { }

        /// <summary>
        /// The copy constructor shares the same array instance, so a later change to an element
        /// shows in both requests.
        /// </summary>
        public CommandGetDevicesRequest(CommandGetDevicesRequest request) : base(request) { this.Types = request.Types; }

        public CommandGetDevicesRequest(DeviceTypes[] deviceTypes)
        {
            this.Types = deviceTypes;
        }

        public override void PopulateDeserializedData(CommandGetDevicesRequest t)
        {
            base.PopulateDeserializedData(t);

            this.Types = t.Types;
        }

        public override int GetHashCode()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(base.GetHashCode().ToString());
            // A null Types adds nothing past the base hash. Otherwise each element adds its enum
            // name and a newline, so two types give two lines after the base digits.
            if (this.Types != null)
            {
                foreach (var type in this.Types)
                {
                    sb.AppendLine(type.ToString());
                }
            }

            return sb.ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            CommandGetDevicesRequest other = (CommandGetDevicesRequest)obj;
            return base.Equals(other) &&
                CompareHelper.CompareArrays<DeviceTypes>(this.Types, other.Types);
        }
    }
}
