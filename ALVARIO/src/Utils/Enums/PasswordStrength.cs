/*
 * Password strength ratings ordered from weakest (0) to strongest (4).
 */
namespace ALVARIO.Utils.Enums
{
    internal enum PasswordStrength
    {
        VeryWeak,
        Weak,
        Moderate,
        Strong,
        VeryStrong
    };
}
