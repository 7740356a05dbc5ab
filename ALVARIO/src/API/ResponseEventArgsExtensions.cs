using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;

namespace ALVARIO.API
{
    /// <summary>
    /// The status is converted by its numeric value, so both ResponseStatus enums must keep the
    /// same numbers for each member.
    /// </summary>
    internal static class ResponseEventArgsExtensions
    {
        internal static ALVARIO.Reader.Shared.ResponseEventArgs MapToOriginArgs(this ResponseEventArgs args)
        {
            // The byte arrays are passed on as the same references, so both objects share them.
            return new ALVARIO.Reader.Shared.ResponseEventArgs((ALVARIO.Reader.Shared.Enums.ResponseStatus) args.Status,
                                   args.DeviceID, args.OriginData, args.Data, args.Tag);
        }

        internal static ResponseEventArgs MapToClientArgs(this ALVARIO.Reader.Shared.ResponseEventArgs args)
        {
            return new ResponseEventArgs((ResponseStatus) args.Status,
                                   args.DeviceID, args.OriginData, args.Data, args.Tag);
        }
    }
}
