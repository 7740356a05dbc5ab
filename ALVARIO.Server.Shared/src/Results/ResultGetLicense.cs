/*
 * Status fields plus the LicenseCode string, copied by Mapper from ResponseGetLicense.
 */
namespace ALVARIO.Server.Shared.Results
{
    internal class ResultGetLicense : BaseResult
    {
        public string LicenseCode { get; set; }
    }
}
