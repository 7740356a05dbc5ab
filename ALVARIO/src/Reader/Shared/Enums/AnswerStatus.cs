/*
 * Answer outcomes; None is -1, so the zero default means Success.
 */
namespace ALVARIO.Reader.Shared.Enums
{
    internal enum AnswerStatus
    {
        None = -1,
        Success = 0x00,
        TimeoutException = 0x01,
        NoResponse = 0x02,
        Error = 0x03
    }
}
