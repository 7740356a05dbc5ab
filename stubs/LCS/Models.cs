// Stand-in for the licence-server client library (LCS), which cannot be had: the response models.
// It knows no licence format, so no licence data ever parses: new LicenseResponse(string) always throws.
namespace LCS.Models
{
    using System;
    using System.Collections.Generic;

    using LCS.Enums;

    public interface IServiceResponse
    {
        ResponseStatus Status { get; }
        string LicenseData { get; }
        string Message { get; }
    }

    public interface ILicenseResponse
    {
        LicenseResponseStatus Status { get; }
        string LicenseCode { get; }
        DateTime ResponseDate { get; }
        DateTime? ValidFrom { get; }
        DateTime? ValidTo { get; }
        string HardwareStamp { get; }
        string CustomResponseData { get; }
    }

    public class LicenseActivation
    {
        public string HardwareStamp { get; set; }
        public string HardwareInfo { get; set; }
        public DateTime? Activated { get; set; }
        public DateTime? LastRequest { get; set; }
    }

    public class LicenseResponse : ILicenseResponse
    {
        public LicenseResponse(string licenseData)
        {
            throw new FormatException("The licence data cannot be read: the licence client is not available.");
        }

        public LicenseResponse(ILicenseResponse license)
        {
            Status = license.Status;
            LicenseCode = license.LicenseCode;
            ResponseDate = license.ResponseDate;
            ValidFrom = license.ValidFrom;
            ValidTo = license.ValidTo;
            HardwareStamp = license.HardwareStamp;
            CustomResponseData = license.CustomResponseData;
        }

        public LicenseResponseStatus Status { get; private set; }
        public string LicenseCode { get; private set; }
        public DateTime ResponseDate { get; private set; }
        public DateTime? ValidFrom { get; private set; }
        public DateTime? ValidTo { get; private set; }
        public string HardwareStamp { get; private set; }
        public string CustomResponseData { get; private set; }
        public string Message { get; private set; }
        public string LocalizedMessage { get; private set; }
        public List<LicenseActivation> Activations { get; private set; } = new List<LicenseActivation>();
    }
}
