/*
 * Result contract of an update-service call, pairing a ResponseStatus and message with the
 * service's LatestVersionResponse reply.
 */
using System;
using CYDAREL.Client.UpdateServiceReference;
using CYDAREL.Enums;

namespace CYDAREL.Models
{
    public interface IServiceResponse
    {
        #region Properties

        ResponseStatus Status { get; set; }
        String Message { get; set; }
        LatestVersionResponse Response { get; set; }

        #endregion
    }
}
