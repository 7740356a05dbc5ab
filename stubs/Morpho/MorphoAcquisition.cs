// Stand-in for the Morpho fingerprint SDK, namespace Morpho.MorphoAcquisition: the enrolment component (which shows its
// own window in the SDK; the stand-in shows none) and the enums shared with Morpho.MorphoSmart.
// Only the members that ALVARIO's callers use; the capture itself is FingerDevice's.
using System;
using System.Threading;
using Morpho.MorphoSmart;

namespace Morpho.MorphoAcquisition
{
    public enum DeviceType { MSO1300, Bio }

    public enum TemplateFormat { MANDATORY, PKCOMPV2, MINEX_M1, MORPHO_1, FORMAT_PKCOMP }

    public enum CoderAlgorithm { MORPHO_COD, MorphoQualoColorC, ALGO_MORPHO_2 }

    public enum ExtendedSecurityLevel { None, MORPHO_SECURITY_LEVEL_1, EXTSECLEVEL_DISABLED }

    public enum AcquisitionModeStrategy { ProcessState, ACQMODESTRATEGY_TIMOUT }

    public enum ErrorCodes
    {
        MORPHO_OK = 0,
        Ok = MORPHO_OK,
        MORPHOERR_NOT_A_FINGER_ON_SENSOR,
        MORPHOERR_TIMEOUT,
        MORPHOERR_NO_DEVICE,
        MORPHO_CALLBACK_COMMAND,
        OperationCanceled
    }

    /// <summary>A setting that the component does not implement.</summary>
    public class MethodNotImplementedException : Exception
    {
        public MethodNotImplementedException(string message) : base(message) { }
    }

    /// <summary>Enrols one finger on the scanner named by DeviceName.</summary>
    public class MorphoAcquisitionComponent
    {
        public MorphoAcquisitionComponent(DeviceType deviceType) { }

        public string DeviceName { get; set; }
        public CoderAlgorithm CoderAlgorithm { get; set; }
        public TemplateFormat TemplateFormat { get; set; }
        public bool JuvenileMode { get; set; }
        public bool Consolidation { get; set; }
        public int LiveQualityThreshold { get; set; }
        public bool RetryAcquisition { get; set; }
        public bool AcceptBadQualityEnrollment { get; set; }
        public bool ShowLiveQualityBar { get; set; }
        public bool ShowLiveQualityThreshold { get; set; }
        /// <summary>Seconds that RunEnroll waits for a finger.</summary>
        public int Timeout { get; set; }
        public int TimeoutQualityCoder { get; set; }
        public ExtendedSecurityLevel ExtSecurityLevel { get; set; }
        public AcquisitionModeStrategy AcquisitionModeStrategy { get; set; }

        public void SetCulture(string culture) { }

        /// <summary>Blocks until a finger is presented or Timeout ends, and tells which by Status.</summary>
        public EnrollmentResult RunEnroll()
        {
            if (FingerDevice.Folder(DeviceName) == null)
                return new EnrollmentResult { Status = ErrorCodes.MORPHOERR_NO_DEVICE };

            byte[] template;
            try
            {
                template = FingerDevice.Capture(DeviceName, Timeout, CancellationToken.None);
            }
            catch (System.IO.IOException)
            {
                return new EnrollmentResult { Status = ErrorCodes.MORPHOERR_NO_DEVICE };
            }

            if (template == null)
                return new EnrollmentResult { Status = ErrorCodes.MORPHOERR_TIMEOUT };
            if (template.Length == 0)
                return new EnrollmentResult { Status = ErrorCodes.MORPHOERR_NOT_A_FINGER_ON_SENSOR };
            return new EnrollmentResult { Status = ErrorCodes.MORPHO_OK, Template = template };
        }
    }
}
