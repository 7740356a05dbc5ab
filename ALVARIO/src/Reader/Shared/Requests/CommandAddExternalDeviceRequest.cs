/*
 * A command request that names an external device by product id, host and port. It can be built
 * from those three values, copied from another request, or restored from a serialized string or
 * byte array; in the restore case PopulateDeserializedData copies the three fields from t after
 * the base step. Hashing and equality both start from the base class's result and then add the
 * three fields.
 */
using System.Text;

namespace ALVARIO.Reader.Shared.Requests
{
    internal class CommandAddExternalDeviceRequest : BaseCommandRequest<CommandAddExternalDeviceRequest>
    {
        public string ProductId { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }

        public CommandAddExternalDeviceRequest() { }

        public CommandAddExternalDeviceRequest(string serialized) : base(serialized) { }

        public CommandAddExternalDeviceRequest(byte[] serializedByteArray) : base(serializedByteArray) { }

        /// <summary>
        /// The base copy constructor receives the source, then the three fields are assigned here.
        /// The strings are immutable, so sharing them is harmless.
        /// </summary>
        public CommandAddExternalDeviceRequest(CommandAddExternalDeviceRequest request) : base(request) { this.ProductId = request.ProductId; this.Host = request.Host; this.Port = request.Port; }

        public CommandAddExternalDeviceRequest(string productID, string host, int port)
        {
            this.ProductId = productID;
            this.Host = host;
            this.Port = port;
        }

        public override void PopulateDeserializedData(CommandAddExternalDeviceRequest t)
        {
            base.PopulateDeserializedData(t);

            this.ProductId = t.ProductId;
            this.Host = t.Host;
            this.Port = t.Port;
        }

        public override int GetHashCode()
        {
            StringBuilder sb = new StringBuilder();
            // The base hash goes in without a newline, then each field gets its own line. For
            // example, "P1", "host" and 5000 give the base digits followed by "P1", "host" and
            // "5000", one per line. A null ProductId or Host adds just a newline.
            sb.Append(base.GetHashCode().ToString());
            sb.AppendLine(this.ProductId);
            sb.AppendLine(this.Host);
            sb.AppendLine(this.Port.ToString());

            return sb.ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            CommandAddExternalDeviceRequest other = (CommandAddExternalDeviceRequest)obj;
            // ProductId and Host must be non-null on this instance, because Equals is called on
            // them. obj must be of this type or the cast throws InvalidCastException.
            return base.Equals(other) &&
                this.ProductId.Equals(other.ProductId) &&
                this.Host.Equals(other.Host) &&
                this.Port.Equals(other.Port);
        }
    }
}
