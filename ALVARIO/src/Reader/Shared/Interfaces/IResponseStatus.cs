/*
 * Response outcome status paired with an error message text.
 */
using ALVARIO.Reader.Shared.Enums;

namespace ALVARIO.Reader.Shared.Interfaces
{
    internal interface IResponseStatus
    {
        ResponseStatus Status { get; set; }
        string Error { get; set; }
    }
}
