/*
 * Asks a remote update service for a product's latest version and reports the outcome as an
 * IServiceResponse rather than throwing. Each method opens its own UpdateServiceClient, sends the
 * product key, wraps the reply as a success and disposes the client. Any exception, even one
 * raised during disposal, becomes an Exception-status response carrying the exception's message.
 */
using System;
using System.Threading.Tasks;
using CYDAREL.Enums;
using CYDAREL.Models;

namespace CYDAREL.Client
{
    public class Api
    {
        #region Public methods

        /// <summary>
        /// Uses the client's parameterless constructor, so the binding and endpoint come from the
        /// application's configuration.
        /// </summary>
        public static IServiceResponse GetLatestVersion(String productKey)
        {
            IServiceResponse serviceResponse = null;

            try
            {
                using (UpdateServiceReference.UpdateServiceClient service = new UpdateServiceReference.UpdateServiceClient())
                {
                    serviceResponse = new ServiceResponse(service.GetLatestVersion(productKey));
                }
            }
            catch (Exception ex)
            {
                // Response stays null here, so callers must check Status before reading Response.
                serviceResponse = new ServiceResponse(ResponseStatus.Exception, ex.Message);
            }

            return serviceResponse;
        }

        /// <summary>
        /// Same as the overload above, except that the caller sets the endpoint instead of
        /// configuration.
        /// </summary>
        public static IServiceResponse GetLatestVersion(String productKey, String remoteAddress)
        {
            IServiceResponse serviceResponse = null;

            try
            {
                // BasicHttpsBinding needs an https address. A malformed remoteAddress makes
                // EndpointAddress throw, and the catch block reports that like a failed call.
                using (UpdateServiceReference.UpdateServiceClient service = new UpdateServiceReference.UpdateServiceClient(new System.ServiceModel.BasicHttpsBinding(), new System.ServiceModel.EndpointAddress(remoteAddress)))
                {
                    serviceResponse = new ServiceResponse(service.GetLatestVersion(productKey));
                }
            }
            catch (Exception ex)
            {
                serviceResponse = new ServiceResponse(ResponseStatus.Exception, ex.Message);
            }

            return serviceResponse;
        }

        public static async Task<IServiceResponse> GetLatestVersionAsync(String productKey)
        {
            IServiceResponse serviceResponse = null;

            try
            {
                using (UpdateServiceReference.UpdateServiceClient service = new UpdateServiceReference.UpdateServiceClient())
                {
                    // The await sits inside the using block, so the client is disposed only after
                    // the reply has arrived.
                    serviceResponse = new ServiceResponse(await service.GetLatestVersionAsync(productKey));
                }
            }
            catch (Exception ex)
            {
                serviceResponse = new ServiceResponse(ResponseStatus.Exception, ex.Message);
            }

            return serviceResponse;
        }

        public static async Task<IServiceResponse> GetLatestVersionAsync(String productKey, String remoteAddress)
        {
            IServiceResponse serviceResponse = null;

            try
            {
                using (UpdateServiceReference.UpdateServiceClient service = new UpdateServiceReference.UpdateServiceClient(new System.ServiceModel.BasicHttpsBinding(), new System.ServiceModel.EndpointAddress(remoteAddress)))
                {
                    serviceResponse = new ServiceResponse(await service.GetLatestVersionAsync(productKey));
                }
            }
            catch (Exception ex)
            {
                serviceResponse = new ServiceResponse(ResponseStatus.Exception, ex.Message);
            }

            return serviceResponse;
        }

        #endregion
    }
}
