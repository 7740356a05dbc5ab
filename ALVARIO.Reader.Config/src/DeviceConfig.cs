/*
 * Holds one configured device as just its ID, compares configs by that ID, and converts lists of
 * them to and from the JSON string kept in the registry.
 */
using System.Collections.Generic;

namespace ALVARIO.Reader.Config
{
    internal interface IDeviceConfig
    {
        string DeviceID { get; set; }
    }

    class DeviceConfig : IDeviceConfig
    {
        public string DeviceID { get; set; }

        /// <summary>
        /// JavaScriptSerializer needs this parameterless constructor to create instances when it
        /// deserializes.
        /// </summary>
        public DeviceConfig() { }

        public DeviceConfig(string deviceID) { DeviceID = deviceID; }

        public DeviceConfig(IDeviceConfig deviceConfig) { DeviceID = deviceConfig.DeviceID; }

        /// <summary>
        /// Equality and the hash code both use DeviceID alone, which lets dictionaries group
        /// configs read for different app types under one key.
        /// </summary>
        public override int GetHashCode() { return this.DeviceID.GetHashCode(); }
        
        public override bool Equals(object obj)
        {
            IDeviceConfig _config = (IDeviceConfig)obj;
            return this.DeviceID == _config.DeviceID;
        }
    }

    internal static class DeviceConfigExtensions
    {
        public static string SerializeConfig(this IList<IDeviceConfig> list) { return list.SerializeAsJSON(); }

        public static IList<DeviceConfig> DeserializeConfig(this string serialized) { return serialized.DeserializeFromJSON<List<DeviceConfig>>(); }
    }
}
