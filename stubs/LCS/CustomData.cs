// Stand-in for the licence-server client library (LCS), which cannot be had: the custom data sent with
// a licence request and read from a licence, as JSON.
namespace LCS.Server.LicenseProvider.SQL.Utils
{
    using System;
    using System.Web.Script.Serialization;

    public class CustomRequestData
    {
        public CustomRequestData()
        {
        }

        public CustomRequestData(string name, string email, string productVersion)
        {
            Name = name;
            Email = email;
            ProductVersion = productVersion;
        }

        public string Name { get; set; }
        public string Email { get; set; }
        public string ProductVersion { get; set; }

        public string SerializeAsJSON()
        {
            return new JavaScriptSerializer().Serialize(this);
        }
    }

    public class CustomResponseData
    {
        public string Modules { get; set; }
        public string MaxVersion { get; set; }
        public DateTime? MaxVersionDate { get; set; }
        public string LicenseNumber { get; set; }
        public int? LicenseCount { get; set; }
        public int? ModulesParam { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }

    public static class JsonExtensions
    {
        public static T DeserializeFromJSON<T>(this string json)
        {
            return new JavaScriptSerializer().Deserialize<T>(json);
        }
    }
}
