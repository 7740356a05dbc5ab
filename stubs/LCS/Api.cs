// Stand-in for the licence-server client library (LCS), which cannot be had: every call to the licence
// server is refused with an error status and a message, and carries no licence data.
namespace LCS.Client
{
    using System.Threading.Tasks;

    using LCS.Enums;
    using LCS.Models;

    public static class Api
    {
        public const string NOT_AVAILABLE = "The licence server is not available.";

        public static Task<IServiceResponse> CallAsync(string action, string licenseCode, string hardwareStamp, string hardwareInfo, string customRequestData)
        {
            return Task.FromResult<IServiceResponse>(new Refusal { Message = action + ": " + NOT_AVAILABLE });
        }

        private class Refusal : IServiceResponse
        {
            public ResponseStatus Status { get { return ResponseStatus.Error; } }
            public string LicenseData { get { return null; } }
            public string Message { get; set; }
        }
    }
}
