/*
 * Status fields that the Result classes inherit: a success flag, error text and a numeric code.
 */
namespace ALVARIO.Server.Shared.Results
{
    internal class BaseResult
    {
        public bool Success { get; set; }

        public string Error { get; set; }

        public int ErrorCode { get; set; }

    }
}
