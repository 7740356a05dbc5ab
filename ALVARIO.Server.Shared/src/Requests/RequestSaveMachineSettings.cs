/*
 * Request payload pairing a machine name with the machine settings model to save. It can be built
 * empty or from a serialized string or byte array.
 */
using ALVARIO.Server.Shared.Models;
using System;

namespace ALVARIO.Server.Shared.Requests
{
    internal class RequestSaveMachineSettings : Base64Serializable<RequestSaveMachineSettings>
    {
        public String MachineName { get; set; }
        public SettingsMachineModel Model { get; set; }

        public RequestSaveMachineSettings()
        {
        }

        public RequestSaveMachineSettings(String serialized)
            : base(serialized)
        {
        }

        public RequestSaveMachineSettings(Byte[] serializedByteArray)
            : base(serializedByteArray)
        {
        }

        /// <summary>
        /// Takes the name and the model reference from t. The model is not copied, so both requests
        /// point to one settings object.
        /// </summary>
        public override void PopulateDeserializedData(RequestSaveMachineSettings t)
        {
            MachineName = t.MachineName;
            Model = t.Model;
        }
    }
}
