/*
 * Command request that selects a fingerprint template format. The single Template value is copied
 * by the copy constructor and by PopulateDeserializedData, added to the hash through its text
 * form, and compared with Equals. Two requests match when their base state and Template both
 * match.
 */
using System.Text;

namespace ALVARIO.Reader.Shared.Requests
{
    internal class CommandSetFingerprintTemplateFormatRequest : BaseCommandRequest<CommandSetFingerprintTemplateFormatRequest>
    {
        public FingerprintTemplateFormats Template { get; set; }

        public CommandSetFingerprintTemplateFormatRequest()
        {
        }

        public CommandSetFingerprintTemplateFormatRequest(string serialized) : base(serialized)
        {
        }

        public CommandSetFingerprintTemplateFormatRequest(byte[] serializedByteArray) : base(serializedByteArray)
        {
        }

        public CommandSetFingerprintTemplateFormatRequest(CommandSetFingerprintTemplateFormatRequest request) : base(request)
        {
            this.Template = request.Template;
        }

        public CommandSetFingerprintTemplateFormatRequest(FingerprintTemplateFormats template)
        {
            this.Template = template;
        }

        public override void PopulateDeserializedData(CommandSetFingerprintTemplateFormatRequest t)
        {
            base.PopulateDeserializedData(t);
            this.Template = t.Template;
        }

        public override int GetHashCode()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(base.GetHashCode().ToString());
            // The template text is appended straight after the base hash digits, without a
            // separator.
            sb.Append(this.Template.ToString());
            return sb.ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            CommandSetFingerprintTemplateFormatRequest request = (CommandSetFingerprintTemplateFormatRequest)obj;
            // Template is compared with its own Equals, not through its text form.
            return base.Equals(request) && this.Template.Equals(request.Template);
        }
    }
}
