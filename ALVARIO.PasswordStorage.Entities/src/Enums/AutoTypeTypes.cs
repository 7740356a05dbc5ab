/*
 * Auto-type modes, stored as hex strings; Window is the parse fallback.
 */
namespace ALVARIO.PasswordStorage.Entities.Enums
{
    internal enum AutoTypeTypes
    {
        Window = 0,
        RDP = 1
    }
}
