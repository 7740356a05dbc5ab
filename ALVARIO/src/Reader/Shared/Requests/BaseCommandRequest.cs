/*
 * Root class for command requests. The self-referencing constraint lets Base64Serializable<T> work
 * on the concrete request type. Derived requests chain to these constructors, then build their
 * hash and equality on top of this class's results by appending and ANDing their own fields.
 */
using System.Text;

namespace ALVARIO.Reader.Shared.Requests
{
    internal abstract class BaseCommandRequest<T> : Base64Serializable<T> where T : BaseCommandRequest<T>
    {
        public BaseCommandRequest() { }

        public BaseCommandRequest(string serialized) : base(serialized) { }

        public BaseCommandRequest(byte[] serializedByteArray) : base(serializedByteArray) { }

        public BaseCommandRequest(T t) { }

        public override void PopulateDeserializedData(T t) { }

        public override int GetHashCode()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            return sb.ToString().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            T other = (T)obj;
            return true;
        }
    }
}
