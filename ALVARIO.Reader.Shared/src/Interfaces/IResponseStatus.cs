/*
 * Pairs a ResponseStatus code with an error string, both settable.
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
