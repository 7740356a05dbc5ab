/*
 * Contract for round-tripping an object through a Base64 string or a raw byte array, each
 * serialize paired with its deserialize.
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
