/*
 * Plain data holder for a client's license state: hardware details, an active flag, a hash and an
 * optional last-alive time.
 */
using System;

namespace ALVARIO.Server.Shared.Models
{
    internal class ClientLicenseModel
    {
        public String HardwareInfo { get; set; }
        public String HardwareStamp { get; set; }
        public Boolean ActiveLicense { get; set; }
        public String LicenseCodeHash { get; set; }
        /// <summary>
        /// Null when no alive report time is set.
        /// </summary>
        public DateTime? LastAliveReport { get; set; }
    }
}
