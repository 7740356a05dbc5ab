/*
 * Validates the name, email address and license code typed into an activation dialog, and defines
 * the event payload that carries those three values. Each helper returns true or false and always
 * sets a localized error message, which is empty on success. Inputs must not be null, because
 * every check reads the Length of its argument.
 */
using ALVARIO.Forms;
using System;
using System.Net.Mail;

namespace ALVARIO.Live
{
    public class LicenseCodeEventArgs : EventArgs
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string LicenseCode { get; set; }

        public LicenseCodeEventArgs()
        { }

        public LicenseCodeEventArgs(string name, string email, string licenseCode)
        {
            Name = name;
            Email = email;
            LicenseCode = licenseCode;
        }
    }

    internal class ActivationForm : ALVARIOForm
    {
        /// <summary>
        /// This is a public delegate field rather than an event, so any holder of the form can
        /// replace it or invoke it directly. It stays null until something assigns it.
        /// </summary>
        public EventHandler<LicenseCodeEventArgs> OnActivateClick;
    }

    public static class LicenseFormHelpers
    {
        /// <summary>
        /// Any non-empty string passes, including whitespace only such as "   ". An empty string
        /// passes only when optional is true.
        /// </summary>
        public static bool IsNameValid(string name, bool optional, out string errorMessage)
        {
            if (optional && name.Length == 0)
            {
                errorMessage = string.Empty;
                return true;
            }

            if (name.Length > 0)
            {
                errorMessage = string.Empty;
                return true;
            }
            else
            {
                errorMessage = Resources.Validation.NameIsRequired;
                return false;
            }
        }

        /// <summary>
        /// The checks run in order: an allowed empty value, then a required empty value, then the
        /// format check. Only the format check reports ValidEmailIsRequired.
        /// </summary>
        public static bool IsEmailValid(string emailAddress, bool optional, out string errorMessage)
        {
            if (optional && emailAddress.Length == 0)
            {
                errorMessage = string.Empty;
                return true;
            }

            if (emailAddress.Length == 0)
            {
                errorMessage = Resources.Validation.EmailIsRequired;
                return false;
            }

            if (IsValidEmail(emailAddress))
            {
                errorMessage = string.Empty;
                return true;
            }
            else
            {
                errorMessage = Resources.Validation.ValidEmailIsRequired;
                return false;
            }
        }

        public static bool IsLicenseCodeValid(string licenseCode, out string errorMessage)
        {
            if (licenseCode.Length > 0)
            {
                errorMessage = string.Empty;
                return true;
            }
            else
            {
                errorMessage = Resources.Validation.LicenseCodeIsRequired;
                return false;
            }
        }

        private static bool IsValidEmail(string email)
        {
            try
            {
                var addr = new MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }
    }
}
