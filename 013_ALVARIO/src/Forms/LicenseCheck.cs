using ALVARIO.Forms.Resources;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using StatusBar = ALVARIO.Forms.Resources.StatusBar;

namespace ALVARIO.Forms
{
    /// <summary>
    /// Checks the licence file in a fixed order and stops at the first failure.
    /// </summary>
    internal class LicenseCheck
    {
        /// <summary>
        /// Runs on a worker thread, so the callback fires off the UI thread and the caller returns
        /// before the check ends. The callback's sender is the module name.
        /// </summary>
        public static void Perform(string module, EventHandler<bool> valid = null)
        {
            Task.Run(() =>
            {
                using (ALVARIO.License.LicenseInfo licenseInfo = new License.LicenseInfo(false, null))
                {
                    if (licenseInfo.IsLicenceFile())
                    {
                        if (!licenseInfo.IsLicenseActiveValidFrom())
                        {
                            // Each failure shows its own error box and then reports false; the box
                            // blocks the worker until it is closed.
                            MessageBox.Show(StatusBar.LicenseInvalidFromTooltip, StatusBar.LicenseInvalid, MessageBoxButtons.OK, MessageBoxIcon.Error);

                            valid?.Invoke(module, false);
                        }
                        else if (!licenseInfo.IsLicenseActiveValidTo())
                        {
                            MessageBox.Show(StatusBar.LicenseInvalidToTooltip, StatusBar.LicenseInvalid, MessageBoxButtons.OK, MessageBoxIcon.Error);

                            valid?.Invoke(module, false);
                        }
                        else if (!licenseInfo.IsLicenseActiveMaxVer() || !licenseInfo.IsLicenseActiveMaxVerDate())
                        {
                            MessageBox.Show(StatusBar.LicenseInvalidMaxVerTooltip, StatusBar.LicenseInvalid, MessageBoxButtons.OK, MessageBoxIcon.Error);

                            valid?.Invoke(module, false);
                        }
                        else if (!licenseInfo.IsLicenseActiveHardwareStamp())
                        {
                            MessageBox.Show(StatusBar.LicenseInvalidHwStampTooltip, StatusBar.LicenseInvalid, MessageBoxButtons.OK, MessageBoxIcon.Error);

                            valid?.Invoke(module, false);
                        }
                        else if (!string.IsNullOrEmpty(module) && !licenseInfo.GetModules().Contains(module))
                        {
                            MessageBox.Show(StatusBar.LicenseInvalidModuleTooltip, StatusBar.LicenseInvalid, MessageBoxButtons.OK, MessageBoxIcon.Error);

                            valid?.Invoke(module, false);
                        }
                        else
                        {
                            valid?.Invoke(module, true);
                        }
                    }
                    else
                    {
                        MessageBox.Show(StatusBar.LicenseOffTooltip, StatusBar.LicenseOff, MessageBoxButtons.OK, MessageBoxIcon.Error);

                        valid?.Invoke(module, false);
                    }
                }
            });
        }
    }
}
