/*
 * Checks the license file on a worker thread and reports the result to an optional callback, with
 * the module name as sender. The checks run in a fixed order: valid-from, valid-to, maximum
 * version and its date, hardware stamp, then module membership. The first failing check shows its
 * own error box and reports false. A missing license file also shows a box and reports false, and
 * true is reported only when every check passes.
 */
using ALVARIO.Forms.Resources;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using StatusBar = ALVARIO.Forms.Resources.StatusBar;

namespace ALVARIO.Forms
{
    internal class LicenseCheck
    {
        /// <summary>
        /// Runs on a worker thread, so the callback fires off the UI thread and the caller returns
        /// before the check ends. The callback's sender is the module name. An error box is shown on
        /// the caller's thread (its synchronization context, the UI thread of a WinForms caller).
        /// </summary>
        public static void Perform(string module, EventHandler<bool> valid = null)
        {
            // Captured before Task.Run because Current is null on a pool thread; without a
            // context, the plain SynchronizationContext runs Send inline on the worker thread.
            SynchronizationContext caller = SynchronizationContext.Current ?? new SynchronizationContext();
            // Send blocks the worker until the box is dismissed, so a false result reaches the
            // callback only after the user closes the error.
            void Show(string text, string caption) => caller.Send(_ => MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error), null);

            Task.Run(() =>
            {
                // The license object stays alive until the callback returns, since the callback
                // runs inside this using block.
                using (ALVARIO.License.LicenseInfo licenseInfo = new License.LicenseInfo(false, null))
                {
                    if (licenseInfo.IsLicenceFile())
                    {
                        if (!licenseInfo.IsLicenseActiveValidFrom())
                        {
                            Show(StatusBar.LicenseInvalidFromTooltip, StatusBar.LicenseInvalid);

                            valid?.Invoke(module, false);
                        }
                        else if (!licenseInfo.IsLicenseActiveValidTo())
                        {
                            Show(StatusBar.LicenseInvalidToTooltip, StatusBar.LicenseInvalid);

                            valid?.Invoke(module, false);
                        }
                        else if (!licenseInfo.IsLicenseActiveMaxVer() || !licenseInfo.IsLicenseActiveMaxVerDate())
                        {
                            Show(StatusBar.LicenseInvalidMaxVerTooltip, StatusBar.LicenseInvalid);

                            valid?.Invoke(module, false);
                        }
                        else if (!licenseInfo.IsLicenseActiveHardwareStamp())
                        {
                            Show(StatusBar.LicenseInvalidHwStampTooltip, StatusBar.LicenseInvalid);

                            valid?.Invoke(module, false);
                        }
                        else if (!string.IsNullOrEmpty(module) && !licenseInfo.GetModules().Contains(module))
                        {
                            Show(StatusBar.LicenseInvalidModuleTooltip, StatusBar.LicenseInvalid);

                            valid?.Invoke(module, false);
                        }
                        else
                        {
                            valid?.Invoke(module, true);
                        }
                    }
                    else
                    {
                        Show(StatusBar.LicenseOffTooltip, StatusBar.LicenseOff);

                        valid?.Invoke(module, false);
                    }
                }
            });
        }
    }
}
