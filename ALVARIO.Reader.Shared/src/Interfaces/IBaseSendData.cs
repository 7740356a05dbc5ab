/*
 * Exposes the SendDataCommands code an object carries, both readable and settable.
 */
using ALVARIO.Reader.Shared.Enums;

namespace ALVARIO.Reader.Shared.Interfaces
{
    internal interface IBaseSendData
    {
        SendDataCommands Command { get; set; }
    }
}
