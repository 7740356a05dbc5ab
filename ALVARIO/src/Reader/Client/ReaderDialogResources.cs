using ALVARIO.Reader.Client.Resources;

namespace ALVARIO.Reader.Client
{
    using System.Resources;

    /// <summary>
    /// ReaderDialogResources.
    /// </summary>
    internal class ReaderDialogResources
    {
        /// <summary>
        /// Gets or sets the NoDeviceFound.
        /// </summary>
        public string NoDeviceFound { get; set; }

        /// <summary>
        /// Gets or sets the NoDeviceConfigured.
        /// </summary>
        public string NoDeviceConfigured { get; set; }

        /// <summary>
        /// Gets or sets the ConnectAnyDevice.
        /// </summary>
        public string ConnectAnyDevice { get; set; }

        /// <summary>
        /// Gets or sets the ConnectCardDevice.
        /// </summary>
        public string ConnectCardDevice { get; set; }

        /// <summary>
        /// Gets or sets the ConnectFingerDevice.
        /// </summary>
        public string ConnectFingerDevice { get; set; }

        /// <summary>
        /// Gets or sets the UseAnyDevice.
        /// </summary>
        public string UseAnyDevice { get; set; }

        /// <summary>
        /// Gets or sets the UseCardDevice.
        /// </summary>
        public string UseCardDevice { get; set; }

        /// <summary>
        /// Gets or sets the UseFingerDevice.
        /// </summary>
        public string UseFingerDevice { get; set; }

        /// <summary>
        /// Gets or sets the UseCardOrFingerDevice.
        /// </summary>
        public string UseCardOrFingerDevice { get; set; }

        /// <summary>
        /// Gets or sets the UseCardOrCertificateDevice.
        /// </summary>
        public string UseCardOrCertificateDevice { get; set; }

        /// <summary>
        /// Gets or sets the UseFingerOrCertificateDevice.
        /// </summary>
        public string UseFingerOrCertificateDevice { get; set; }

        /// <summary>
        /// Gets or sets the UseCertificateDevice.
        /// </summary>
        public string UseCertificateDevice { get; set; }

        /// <summary>
        /// Gets or sets the ConnectCardOrFingerDevice.
        /// </summary>
        public string ConnectCardOrFingerDevice { get; set; }

        /// <summary>
        /// Gets or sets the ConnectCardOrCertificateDevice.
        /// </summary>
        public string ConnectCardOrCertificateDevice { get; set; }

        /// <summary>
        /// Gets or sets the ConnectFingerOrCertificateDevice.
        /// </summary>
        public string ConnectFingerOrCertificateDevice { get; set; }

        /// <summary>
        /// Gets or sets the ConnectCertificateDevice.
        /// </summary>
        public string ConnectCertificateDevice { get; set; }
    }
}
