/*
 * Login history kinds: credential types from 1 to 3, Other at 16, and logouts from 256.
 */
namespace ALVARIO.Services.Shared
{
    internal enum LoginHistoryType
    {
        Unknown = 0,

        Card = 1,      
        Fingerprint = 2,
        Certificate = 3,
        
        Other = 16,

        Logout = 256,
        LogoutAuto = 257
    }
}
