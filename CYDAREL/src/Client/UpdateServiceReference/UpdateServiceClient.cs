#pragma warning disable 1591

namespace CYDAREL.Client.UpdateServiceReference {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IUpdateServiceChannel : IUpdateService, System.ServiceModel.IClientChannel {
    }
    
    /// <summary>
    /// Client of the update service. The default constructor takes the endpoint "UpdateServiceReference.IUpdateService"
    /// from the program's .config.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class UpdateServiceClient : System.ServiceModel.ClientBase<IUpdateService>, IUpdateService {
        
        public UpdateServiceClient() {
        }
        
        public UpdateServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public LatestVersionResponse GetLatestVersion(string request) {
            return base.Channel.GetLatestVersion(request);
        }
        
        // Mono's WCF sends a wrong message for the task-based channel operation, so the synchronous one runs on a task.
        public System.Threading.Tasks.Task<LatestVersionResponse> GetLatestVersionAsync(string request) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.GetLatestVersion(request));
        }
    }
}
#pragma warning restore 1591
