/*
 * Generates random passwords and rates password strength. GenerateStrongPassword takes every
 * random choice from a cryptographic random number generator through NextRandom, which maps random
 * 32-bit values into a range without modulo bias. CheckPasswordStrength is independent of the
 * generator. A generated password of 16 or more characters always contains all four character
 * classes, so it is rated VeryStrong.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ALVARIO.Utils.Enums;

namespace ALVARIO.Utils
{
    internal class PasswordGenerator
    {
        public static string GenerateStrongPassword(int passwordLength = 16)
        {
            var builder = new StringBuilder();
            var random = RandomNumberGenerator.Create();

            // Ensure at least one lowercase, uppercase, digit, and special add
            builder.Append("abcdefghijklmnopqrstuvwxyz"[NextRandom(random, "abcdefghijklmnopqrstuvwxyz".Length)]);
            // These lines, together with the one before, place one lowercase letter, one uppercase
            // letter, one digit and one symbol first. A passwordLength below 4 therefore still
            // returns 4 characters, because the fill loop below does not run.
            builder.Append("ABCDEFGHIJKLMNOPQRSTUVWXYZ"[NextRandom(random, "ABCDEFGHIJKLMNOPQRSTUVWXYZ".Length)]);
            builder.Append("0123456789"[NextRandom(random, "0123456789".Length)]);
            builder.Append("!@#$%^&*()-_=+[]{}|;:'\",.<>/?"[NextRandom(random, "!@#$%^&*()-_=+[]{}|;:'\",.<>/?".Length)]);

            // Add random chars to fill the rest of the password
            for (int i = builder.Length; i < passwordLength; i++)
            {
                // Filler characters are drawn from all four sets combined.
                string chars =
                    "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789!@#$%^&*()-_=+[]{}|;:'\",.<>/?";
                builder.Append(chars[NextRandom(random, chars.Length)]);
            }

            // Shuffle the characters randomly
            char[] charArray = builder.ToString().ToCharArray(); // Simple shuffle
            // Each position is swapped with a random position anywhere in the array, which moves
            // the four required characters away from the front.
            for (int i = 0; i < charArray.Length; i++)
            {
                var j = NextRandom(random, charArray.Length);
                var temp = charArray[i];
                charArray[i] = charArray[j];
                charArray[j] = temp;
            }

            // Return the result
            return new string(charArray);
        }

        /// <summary>
        /// maxValue must be positive; a value of zero would make the remainder below divide by
        /// zero. The result is in the range 0 to maxValue − 1.
        /// </summary>
        private static int NextRandom(RandomNumberGenerator random, int maxValue)
        {
            byte[] bytes = new byte[4];
            uint range = (uint)maxValue;
            // limit is the largest multiple of range that fits in a uint. For range 10,
            // uint.MaxValue % 10 is 5, so limit is 4294967290. Values at or above it are drawn
            // again, which gives each remainder exactly the same share.
            uint limit = uint.MaxValue - (uint.MaxValue % range);
            uint value;

            do
            {
                random.GetBytes(bytes);
                value = BitConverter.ToUInt32(bytes, 0);
            }
            while (value >= limit);

            return (int)(value % range);
        }

        /// <summary>
        /// Null throws ArgumentNullException. "Special" means any character that is not a letter or
        /// digit, including spaces.
        /// </summary>
        public static PasswordStrength CheckPasswordStrength(string password)
        {
            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            int length = password.Length;
            bool hasUpper = password.Any(char.IsUpper);
            bool hasLower = password.Any(char.IsLower);
            bool hasDigit = password.Any(char.IsDigit);
            bool hasSpecial = password.Any(ch => !char.IsLetterOrDigit(ch));

            // Length sets the tier first. At most 4 characters is VeryWeak and 5 to 7 is Weak,
            // whatever the characters are.
            if (length <= 4)
            {
                return PasswordStrength.VeryWeak;
            }
            if (length <= 7)
            {
                return PasswordStrength.Weak;
            }
            if (length <= 10)
            {
                // && binds tighter than ||, so 8 to 10 characters need either both cases or one
                // digit. "abcdefgh" is Weak, while "abcdefg1" is Moderate.
                if (!(hasUpper && hasLower || hasDigit))
                {
                    return PasswordStrength.Weak;
                }

                return PasswordStrength.Moderate;
            }
            else if (length <= 15)
            {
                // 11 to 15 characters need upper, lower and digit to reach Strong; without them
                // the rating stays Moderate.
                if (!(hasUpper && hasLower && hasDigit))
                {
                    return PasswordStrength.Moderate;
                }

                return PasswordStrength.Strong;
            }
            else // (length > 15)
            {
                // From 16 characters on, a special character is also needed for VeryStrong;
                // otherwise the rating is Strong.
                if (!(hasUpper && hasLower && hasDigit && hasSpecial))
                {
                    return PasswordStrength.Strong;
                }

                return PasswordStrength.VeryStrong;
            }
        }
    }
}
