/*
 * Checks the installed license on a background task and reports the result for one module through
 * an optional callback. The checks run in a fixed order, and the first one that fails shows an
 * error message box and reports false. True is reported only when all checks pass, and a missing
 * license file also reports false.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

using ALVARIO.Forms.Resources;
using ALVARIO.License;

namespace ALVARIO.Forms
{
    internal class LicenseCheck
    {
        /// <summary>
        /// Returns at once; the callback runs on a thread-pool thread with the module name as
        /// sender, so a handler that touches controls has to marshal to the UI thread. Order of
        /// checks: valid-from date, valid-to date, maximum version and its date, hardware stamp,
        /// then module membership.
        /// </summary>
        public static void Perform(string module, EventHandler<bool> valid = null)
        {
            Task.Run(() =>
            {
                // The LicenseInfo instance is disposed as soon as the check finishes, whichever
                // branch is taken.
                using (var info = new LicenseInfo(false, null))
                {
                    if (info.IsLicenceFile())
                    {
                        if (!info.IsLicenseActiveValidFrom())
                        {
                            MessageBox.Show(StatusBar.LicenseInvalidFromTooltip, StatusBar.LicenseInvalid, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            valid?.Invoke(module, false);
                        }
                        else if (!info.IsLicenseActiveValidTo())
                        {
                            MessageBox.Show(StatusBar.LicenseInvalidToTooltip, StatusBar.LicenseInvalid, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            valid?.Invoke(module, false);
                        }
                        else if (!info.IsLicenseActiveMaxVer() || !info.IsLicenseActiveMaxVerDate())
                        {
                            MessageBox.Show(StatusBar.LicenseInvalidMaxVerTooltip, StatusBar.LicenseInvalid, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            valid?.Invoke(module, false);
                        }
                        else if (!info.IsLicenseActiveHardwareStamp())
                        {
                            MessageBox.Show(StatusBar.LicenseInvalidHwStampTooltip, StatusBar.LicenseInvalid, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            valid?.Invoke(module, false);
                        }
                        else if (!string.IsNullOrEmpty(module) && !info.GetModules().Contains(module))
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
