/*
 * Serialization to and from both Base64 text and raw bytes; the void deserializers fill the
 * existing instance.
 */
namespace ALVARIO.Reader.Shared.Interfaces
{
    internal interface IBase64Serializable
    {
        string SerializeAsBase64();
        void DeserializeFromBase64(string serializedBase64);

        byte[] SerializeAsByteArray();
        void DeserializeFromByteArray(byte[] serializedByteArray);
    }
}
