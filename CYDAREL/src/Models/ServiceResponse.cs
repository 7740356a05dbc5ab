/*
 * Carries an update-service outcome. Its two filled constructors keep the fields consistent: a
 * success has an empty message plus the reply, and a failure has a null reply.
 */
using System;
using CYDAREL.Client.UpdateServiceReference;
using CYDAREL.Enums;

namespace CYDAREL.Models
{
    public class ServiceResponse : IServiceResponse
    {
        #region Properties

        public ResponseStatus Status { get; set; }
        public String Message { get; set; }
        public LatestVersionResponse Response { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves every property at its default, including a Success status, because Success is the
        /// enum's first value.
        /// </summary>
        public ServiceResponse() { }

        public ServiceResponse(LatestVersionResponse response)
        {
            this.Status = ResponseStatus.Success;
            this.Message = String.Empty;
            this.Response = response;
        }

        public ServiceResponse(ResponseStatus status, String message)
        {
            this.Status = status;
            this.Message = message;
            this.Response = null;
        }

        #endregion
    }
}
