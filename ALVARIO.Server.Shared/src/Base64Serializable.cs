/*
 * Gives a concrete type T, declared as deriving from Base64Serializable<T>, a JSON text form and a
 * Base64 transport form, both built on JavaScriptSerializer. Every read path deserializes into a
 * fresh T and passes it to the subclass's PopulateDeserializedData, which copies the values into
 * the current instance. The Base64 text is the encoded UTF-8 JSON bytes. The byte-array form is
 * the UTF-8 bytes of that Base64 text, not the raw JSON.
 */
using System;
using System.Text;
using System.Web.Script.Serialization;

namespace ALVARIO.Server.Shared
{
    internal abstract class Base64Serializable<T> where T : Base64Serializable<T>
    {
        /// <summary>
        /// Receives the freshly deserialized T. The subclass must copy what it needs from it into
        /// this instance, because nothing else transfers the data.
        /// </summary>
        public abstract void PopulateDeserializedData(T t);

        public Base64Serializable() {}

        public Base64Serializable(string serialized)
        {
            // This runs before the derived constructor body, so anything that body assigns
            // replaces what PopulateDeserializedData set.
            this.DeserializeFromBase64(serialized);
        }

        public Base64Serializable(byte[] serializedByteArray)
        {
            this.DeserializeFromByteArray(serializedByteArray);
        }

        public virtual string ToJson()
        {
            var jsonSerializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
            return jsonSerializer.Serialize(this);
        }

        public void FromJson(string jsonString)
        {
            var jsonSerializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
            var d = jsonSerializer.Deserialize<T>(jsonString);
            this.PopulateDeserializedData(d);
        }

        public void FromJson(byte[] json)
        {
            // This overload takes raw UTF-8 JSON bytes. DeserializeFromByteArray instead expects
            // the bytes of Base64 text.
            var jsonString = Encoding.UTF8.GetString(json);
            var jsonSerializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
            var d = jsonSerializer.Deserialize<T>(jsonString);
            this.PopulateDeserializedData(d);
        }

        public virtual string SerializeAsBase64()
        {
            var jsonSerializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
            var jsonString = jsonSerializer.Serialize(this);
            var base64String = Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonString));
            return base64String;
        }

        public virtual void DeserializeFromBase64(string serializedBase64)
        {
            var jsonSerializer = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
            var jsonBytes = Convert.FromBase64String(serializedBase64);
            var jsonString = Encoding.UTF8.GetString(jsonBytes);
            var d = jsonSerializer.Deserialize<T>(jsonString);
            this.PopulateDeserializedData(d);
        }

        public virtual byte[] SerializeAsByteArray()
        {
            var serializedBase64 = this.SerializeAsBase64();
            return Encoding.UTF8.GetBytes(serializedBase64);
        }

        public virtual void DeserializeFromByteArray(byte[] serializedByteArray)
        {
            var serializedBase64 = Encoding.UTF8.GetString(serializedByteArray);
            this.DeserializeFromBase64(serializedBase64);
        }
    }
}
