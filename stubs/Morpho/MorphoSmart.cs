// Stand-in for the Morpho fingerprint SDK, namespace Morpho.MorphoSmart: direct capture on a MorphoSmart scanner.
// Only the members that ALVARIO's fingerprint reader calls; the capture itself is FingerDevice's.
using System;
using System.Threading;
using Morpho.MorphoAcquisition;

namespace Morpho.MorphoSmart
{
    /// <summary>Result of one enrolment: its status and, on success, the template.</summary>
    public class EnrollmentResult
    {
        public ErrorCodes Status { get; set; }
        public byte[] Template { get; set; }
    }

    /// <summary>An enrolment that failed on the scanner.</summary>
    public class EnrollmentException : Exception
    {
        public EnrollmentException(string message) : base(message) { }
    }

    /// <summary>The scanner cannot be reached.</summary>
    public class CommunicationException : Exception
    {
        public CommunicationException(string message) : base(message) { }
    }

    /// <summary>One MorphoSmart scanner, chosen by SetActiveDevice.</summary>
    public class MorphoSmartDevice : IDisposable
    {
        private string deviceName;
        private int timeout;
        private readonly CancellationTokenSource disposed = new CancellationTokenSource();

        public void SetActiveDevice(string deviceName)
        {
            if (FingerDevice.Folder(deviceName) == null)
                throw new CommunicationException("The device " + deviceName + " is not connected.");
            this.deviceName = deviceName;
        }

        public void SetCoderAlgorithm(CoderAlgorithm coderAlgorithm) { }
        public void SetTemplateFormat(TemplateFormat templateFormat) { }
        public void SetJuvenileMode(bool juvenileMode) { }
        public void SetConsolidation(bool consolidation) { }
        public void SetLiveQualityThreshold(int threshold) { }
        public void SetExtendedSecurityLevel(ExtendedSecurityLevel level) { }

        /// <summary>Seconds that Enroll waits for a finger.</summary>
        public void SetTimeout(int seconds)
        {
            timeout = seconds;
        }

        /// <summary>
        /// Blocks until a finger is presented or the timeout ends; a timeout throws as the SDK does.
        /// </summary>
        public EnrollmentResult Enroll()
        {
            if (deviceName == null)
                throw new CommunicationException("No active device.");

            byte[] template;
            try
            {
                template = FingerDevice.Capture(deviceName, timeout, disposed.Token);
            }
            catch (System.IO.IOException ex)
            {
                throw new CommunicationException(ex.Message);
            }

            if (template == null)
                throw new Exception("The finger detection timeout has expired.");
            if (template.Length == 0)
                return new EnrollmentResult { Status = ErrorCodes.MORPHOERR_NOT_A_FINGER_ON_SENSOR };
            return new EnrollmentResult { Status = ErrorCodes.MORPHO_OK, Template = template };
        }

        public void Dispose()
        {
            disposed.Cancel();
        }
    }
}
