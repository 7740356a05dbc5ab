// Stand-in for the licence-server client library (LCS), which cannot be had: the status enums, with
// every name its callers use. Aliases name one status: Success and Valid are Ok, Exception is Error,
// RegisterRequired is Warning.
namespace LCS.Enums
{
    public enum ResponseStatus
    {
        Ok = 0,
        Error = 1,
        Success = Ok,
    }

    public enum LicenseResponseStatus
    {
        Ok = 0,
        Warning = 1,
        Error = 2,
        Valid = Ok,
        Success = Ok,
        RegisterRequired = Warning,
        Exception = Error,
    }
}
