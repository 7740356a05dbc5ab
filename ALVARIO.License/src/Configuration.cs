/*
 * Holds fixed licensing settings as constants: a license file name, a one-day delay value, two
 * license code strings and five module key names.
 */
using System;


namespace ALVARIO.License
{
    class Configuration
    {
        public const string LICENSE_FILE = "ALVARIO.lic";

        /// <summary>
        /// The constructor takes hours, minutes and seconds, so 24, 0, 0 is exactly one day.
        /// </summary>
        public static readonly TimeSpan CHECK_FOR_NEW_LICENSE_DELAY = new TimeSpan(24, 0, 0);

        public const string TRIAL_LICENSE_CODE = "TRIAL-ALVARIO";
        public const string TOOLS_LICENSE_CODE = "TOOLS-ALVARIO";

        public const string MODULE_KEY_KEYBOARD = "Keyboard";
        public const string MODULE_KEY_LOGIN = "Login";
        public const string MODULE_KEY_TOOLS = "Tools";
        public const string MODULE_KEY_SERVER = "Server";
        public const string MODULE_KEY_PASSWORDS = "Passwords";
    }
}
