/*
 * Which of three message box buttons was pressed, or None (zero).
 */
namespace ALVARIO.Forms
{
    internal enum ALVARIOMessageBoxResults
    {
        None = 0,
        LeftButton = 1,
        MiddleButton = 2,
        RightButton = 3
    }
}
