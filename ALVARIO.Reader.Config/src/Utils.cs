/*
 * Wraps JavaScriptSerializer for JSON conversion and creates a new serializer for each call.
 */
using System.Web.Script.Serialization;

namespace ALVARIO.Reader.Config
{
    static class Utils
    {
        internal static string SerializeAsJSON<T>(this T t)
        {
            // Raising MaxJsonLength to int.MaxValue stops the default length limit from throwing
            // on large inputs.
            JavaScriptSerializer _serializer = new JavaScriptSerializer
            {
                MaxJsonLength = int.MaxValue
            };
            return _serializer.Serialize(t);
        }

        internal static T DeserializeFromJSON<T>(this string s)
        {
            JavaScriptSerializer _serializer = new JavaScriptSerializer
            {
                MaxJsonLength = int.MaxValue
            };
            return _serializer.Deserialize<T>(s);
        }
    }
}
