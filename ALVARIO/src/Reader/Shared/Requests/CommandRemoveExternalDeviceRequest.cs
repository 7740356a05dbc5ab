/*
 * Command request naming one external device, by its identity in text form, on top of the state in
 * BaseCommandRequest. The copy constructor and PopulateDeserializedData both copy DeviceID after
 * the base data. Hashing and equality combine the base result with DeviceID.
 */
using ALVARIO.Devices;
using System.Text;

namespace ALVARIO.Reader.Shared.Requests
{
    internal class CommandRemoveExternalDeviceRequest : BaseCommandRequest<CommandRemoveExternalDeviceRequest>
    {
        public string DeviceID { get; set; }

        public CommandRemoveExternalDeviceRequest()
        {
        }

        public CommandRemoveExternalDeviceRequest(string serialized) : base(serialized)
        {
        }

        public CommandRemoveExternalDeviceRequest(byte[] serializedByteArray) : base(serializedByteArray)
        {
        }

        public CommandRemoveExternalDeviceRequest(CommandRemoveExternalDeviceRequest request) : base(request)
        {
            this.DeviceID = request.DeviceID;
        }

        /// <summary>
        /// Stores the identity's ToString form, because the request keeps only text.
        /// </summary>
        public CommandRemoveExternalDeviceRequest(DeviceIdentity deviceID)
        {
            this.DeviceID = deviceID.ToString();
        }

        public override void PopulateDeserializedData(CommandRemoveExternalDeviceRequest t)
        {
            base.PopulateDeserializedData(t);
            this.DeviceID = t.DeviceID;
        }

        public override int GetHashCode()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(base.GetHashCode().ToString());
            // Adds the ID and a line break to the base hash text, so requests that differ only in
            // DeviceID usually get different hashes.
            sb.AppendLine(this.DeviceID);
            return sb.ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            CommandRemoveExternalDeviceRequest request = (CommandRemoveExternalDeviceRequest)obj;
            // DeviceID is compared with ordinal, case-sensitive string equality.
            return base.Equals(request) && this.DeviceID.Equals(request.DeviceID);
        }
    }
}
