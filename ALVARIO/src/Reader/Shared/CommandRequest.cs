using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Interfaces;
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace ALVARIO.Reader.Shared
{
    /// <summary>
    /// A command plus an optional byte payload, round-tripped through its Base64Serializable base.
    /// </summary>
    internal class CommandRequest : Base64Serializable<CommandRequest>
    {
        #region Properties

        public Commands Command { get; set; }

        public byte[] Data { get; set; }

        #endregion

        #region Constructors

        public CommandRequest() { }

        public CommandRequest(string serialized) : base(serialized) { }

        public CommandRequest(CommandRequest commandRequest)
        {
            this.Command = commandRequest.Command;
            // Shares the source's Data array instead of copying it.
            this.Data = commandRequest.Data;
        }

        public CommandRequest(Commands command, byte[] data = null)
        {
            this.Command = command;
            this.Data = data;
        }

        #endregion

        #region IBase64Serializable Override

        /// <summary>
        /// Copies every property from the deserialized instance. A property added to the class but
        /// not copied here stays unset.
        /// </summary>
        public override void PopulateDeserializedData(CommandRequest t)
        {
            this.Command = t.Command;
            this.Data = t.Data;
        }

        #endregion

        #region Object Overrides

        /// <summary>
        /// Built from the same two fields that Equals compares, with the payload read as UTF-8
        /// text.
        /// </summary>
        public override int GetHashCode()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(this.Command.ToString());
            sb.AppendLine(Encoding.UTF8.GetString(this.Data));

            var result = sb.ToString().GetHashCode();

            return result;
        }

        public override bool Equals(object obj)
        {
            var arg = (CommandRequest)obj;
            var result = (this.Command.Equals(arg.Command)) &&
                        (this.Data.SequenceEqual(arg.Data));

            return result;
        }

        #endregion
    }
}
