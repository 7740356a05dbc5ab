using System.Xml.Serialization;

namespace ALVARIO.Reader.Shared.Interfaces
{
    /// <summary>
    /// Serialized Object
    /// </summary>
    internal interface IServiceResponseArgs : IBase64Serializable
    {
        /// <summary>
        /// Every response names the device it concerns.
        /// </summary>
        string DeviceID { get; set; }
    }
}
