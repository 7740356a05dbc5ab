using System;
using System.Linq;
using ALVARIO.Devices.Interfaces;

namespace ALVARIO.Devices.Forms.Helpers
{
    /// <summary>
    /// Static helpers that map a reader's version string to its picture and display name by its
    /// three-letter model prefix. The image lookup prefers the connected device's own image and
    /// falls back to the version prefix only when no device is given.
    /// </summary>
    internal class FormHelpers
    {
        /// <summary>
        /// Gets the device image.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="version">The version.</param>
        /// <returns></returns>
        public static System.Drawing.Image GetDeviceImage(IDeviceBase device, string version)
        {
            // check if deivce exists.
            if (device != null)
            {
                // image from device.
                return device.DeviceImage;
            }

            // check if version exists.
            if (!string.IsNullOrEmpty(version) && version.Length >= 3)
            {
                // RD3?
                if (version.IndexOf("RD3") == 0)
                {
                    // match to resource image.
                    return ALVARIO.Devices.Resources.Assets.RD3;
                }
                else
                {
                    // RD5?
                    if (version.IndexOf("RD5") == 0)
                    {
                        // match to resource image.
                        return ALVARIO.Devices.Resources.Assets.RD5;
                    }
                    else
                    {
                        // RH5?
                        if (version.IndexOf("RH5") == 0)
                        {
                            // match to resource image.
                            return ALVARIO.Devices.Resources.Assets.RH5MC;
                        }
                    }
                }
            }

            // return null, no image.
            return null;
        }

        /// <summary>
        /// Gets the device title.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <returns></returns>
        public static string GetDeviceTitle(string version)
        {
            // return title.
            if (version.IndexOf("RD3") == 0)
            {
                // A match at index 0 means the version starts with the prefix, so "RD3" followed
                // by anything selects this title. The version must not be null, because IndexOf is
                // called on it without a check.
                return Devices.Forms.Resources.FormGlobal.ReaderRD3;
            }
            else
            {
                // The three prefixes cannot overlap, so the order of these checks does not change
                // the result.
                if (version.IndexOf("RD5") == 0)
                {
                    return Devices.Forms.Resources.FormGlobal.ReaderRD5;
                }
                else
                {
                    if (version.IndexOf("RH5") == 0)
                    {
                        return Devices.Forms.Resources.FormGlobal.ReaderRH5;
                    }
                }
            }

            // An unknown or too-short version returns null, so callers must handle a missing
            // title.
            return null;
        }
    }
}
