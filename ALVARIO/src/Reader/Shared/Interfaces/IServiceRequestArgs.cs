using System;
using System.Xml.Serialization;

namespace ALVARIO.Reader.Shared.Interfaces
{
    /// <summary>
    /// Serialized Object
    /// </summary>
    internal interface IServiceRequestArgs : IBase64Serializable
    {
        /// <summary>
        /// Every request carries its app type and is serialized as Base64.
        /// </summary>
        AppTypes AppType { get; set; }
    }
}
