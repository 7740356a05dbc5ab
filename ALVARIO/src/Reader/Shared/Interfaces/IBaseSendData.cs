/*
 * Base shape for reader data payloads, each tagged with its sub-command.
 */
using ALVARIO.Reader.Shared.Enums;

namespace ALVARIO.Reader.Shared.Interfaces
{
    internal interface IBaseSendData
    {
        SendDataCommands Command { get; set; }
    }
}
